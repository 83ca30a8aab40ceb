/*
 * Writes migration records and looks up the newest one for a system, using the injected migration
 * context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodesService.Database;

internal class MigrationRepository: IMigrationRepository
{
    private readonly IMigrationDbContext _migrationDbContext;

    public MigrationRepository(IMigrationDbContext migrationDbContext)
    {
        _migrationDbContext = migrationDbContext;
    }


    /// <summary>
    /// Changes are saved right after each add, so every record is committed on its own.
    /// </summary>
    public async Task AddAsync(MigrationData migrationModel)
    {
        await _migrationDbContext.Migrations.AddAsync(migrationModel);
        await _migrationDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Returns the record with the highest Version for the given system, or null when that system
    /// has none.
    /// </summary>
    public async Task<MigrationData?> GetLatestMigrationAsync(Guid systemId)
    {
        var result = await _migrationDbContext.Migrations
            .Where(migration => migration.SystemId == systemId)
            .OrderByDescending(migration => migration.Version)
            .FirstOrDefaultAsync();

        return result;
    }
}
