/*
 * Attempts to create an episodes database on a configured drive, returning a success flag and the
 * database name.
 */
using ArchiveEpisodesService.Archive.Configuration;
using ArchiveEpisodesService.Database.Episodes;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Services
{
    public interface IEpisodesDatabaseCreator
    {
        Task<(bool IsSuccessfull, string DbName)> TryCreateDbOnDriveAsync(ArchiveStorageDriveConfiguration driveConfiguration);
    }
}
