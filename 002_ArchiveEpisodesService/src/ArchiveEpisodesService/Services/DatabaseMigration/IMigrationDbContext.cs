/*
 * Exposes only the migration set and saving, the two things MigrationRepository needs from a
 * database context.
 */
using System.Threading;
using System.Threading.Tasks;
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodesService.Database;

public interface IMigrationDbContext
{
    DbSet<MigrationData> Migrations { get; set; }
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default(CancellationToken));
}
