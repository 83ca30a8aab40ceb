using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArchiveEpisodesService.Database.Episodes;
using ArchiveEpisodesService.Archive.Configuration;


namespace EpisodeQueueResolution
{


    public interface IMigrationService
    {
        Task<ArchiveEpisodesService.Services.DatabaseMigration.MigrationStatus> GetMigrationStatusAsync(Guid connectionId);
        Task<bool> MigrateExternalEpisodeUsersAsync(Guid connectionId, Dictionary<Guid, ArchiveEpisodesService.Models.ExternalUserInfo> episodes);
    }

    internal interface IStorageDriveValidator
    {
        Task<EpisodesDbStatus> GetStorageDriveStatus(ArchiveStorageDriveConfiguration driveConfiguration);
    }


}
