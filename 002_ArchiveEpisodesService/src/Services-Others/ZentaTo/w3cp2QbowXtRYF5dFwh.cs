using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArchiveEpisodesService.Database.Episodes;
using ArchiveEpisodesService.Archive.Configuration;


namespace EpisodeQueueResolution
{


    public interface IDatabaseMigrator
    {
        Task<ArchiveEpisodesService.Services.DatabaseMigration.MigrationStatus> GetMigrationStatus(Guid connectionId);
        Task<bool> TryMigrateArchive(Guid connectionId, Dictionary<Guid, EpisodeRecord> episodes);
    }

    internal interface IStorageDriveValidator
    {
        Task<EpisodesDbStatus> GetStorageDriveStatus(ArchiveStorageDriveConfiguration driveConfiguration);
    }


}
