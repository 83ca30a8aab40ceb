/*
 * Entity Framework Core context view over the users table, whose SaveChangesAsync persists tracked
 * changes and returns the count of written entries.
 */
using System.Threading;
using System.Threading.Tasks;
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodesService.Database;

/// <summary>
/// Контекст для таблицы пользователей
/// </summary>
public interface IUserDbContext
{
	public DbSet<UserData> Users { get; set; }
	
	public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
