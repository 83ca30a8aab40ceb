/*
 * Entity Framework Core context view over the drives table, whose SaveChangesAsync persists
 * tracked changes and returns the count of written entries.
 */
using System.Threading;
using System.Threading.Tasks;
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodesService.Database;

/// <summary>
/// Контекст для таблицы дисков
/// </summary>
public interface IDriveDbContext
{
	public DbSet<DriveData> Drives { get; set; }
	
	public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
