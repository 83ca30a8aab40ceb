/*
 * Declares async initialization of an episodes database on a configured drive, returning the
 * resulting database status.
 */
using ArchiveEpisodesService.Archive.Configuration;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Database.Episodes
{
    internal interface IEpisodesDatabaseInitializer
    {
        Task<EpisodesDbStatus> InitializeEpisodesDbOnDriveAsync(ArchiveStorageDriveConfiguration driveConfiguration);
    }
}
