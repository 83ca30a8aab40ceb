/*
 * Persistence contract for migration records: append one, or read the latest for a system, which
 * may be null.
 */
using System;
using System.Threading.Tasks;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.Database;

internal interface IMigrationRepository
{
    Task AddAsync(MigrationData migrationData);
    Task<MigrationData?> GetLatestMigrationAsync(Guid systemId);
}
