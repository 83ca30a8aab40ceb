/*
 * Declares two async contracts: one reports a system's database migration status and remaps its
 * external episode users, the other reports the episodes database status for a storage drive
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArchiveEpisodesService.Database.Episodes;
using ArchiveEpisodesService.Archive.Configuration;


namespace EpisodeQueueResolution
{


    public interface IMigrationService
    {
        Task<ArchiveEpisodesService.Services.DatabaseMigration.MigrationStatus> GetMigrationStatusAsync(Guid systemId);
        /// <summary>
        /// Keys are the old user ids, and each value is the external user info that replaces that
        /// user.
        /// </summary>
        Task<bool> MigrateExternalEpisodeUsersAsync(Guid systemId, Dictionary<Guid, ArchiveEpisodesService.Models.ExternalUserInfo> newExternalUserInfoByOldUserIds);
    }

    internal interface IStorageDriveValidator
    {
        Task<EpisodesDbStatus> GetStorageDriveStatus(ArchiveStorageDriveConfiguration driveConfiguration);
    }


}
