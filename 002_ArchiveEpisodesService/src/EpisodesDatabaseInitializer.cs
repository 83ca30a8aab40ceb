/*
 * Makes sure a drive has a usable episodes database. If the drive configuration already names a
 * database and the tablespace directory under the mount point has content, a connection test
 * decides readiness. Otherwise, or if that test fails, IEpisodesDatabaseCreator creates a
 * database. Its name is then saved in the stored drive record, through an IDriveRepository
 * resolved from a fresh DI scope, and in the passed configuration object. The outcome is reported
 * as EpisodesDbStatus.Ready or ErrorDuringInitialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArchiveEpisodesService.Archive.Configuration;
using ArchiveEpisodesService.Exceptions;
using ArchiveEpisodesService.Models;
using ArchiveEpisodesService.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Microsoft.Extensions.Configuration;

namespace ArchiveEpisodesService.Database.Episodes
{
    internal class EpisodesDatabaseInitializer : IEpisodesDatabaseInitializer
    {
        private readonly IEpisodesDbContextFactory _episodesDbContextFactory;
        private readonly ILogger _logger;
        /// <summary>
        /// The drive repository is resolved from a new scope of this provider on each creation
        /// rather than injected through the constructor.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly IEpisodesDatabaseCreator _episodesDatabaseCreator;
        private readonly IConfiguration _configuration;

        public EpisodesDatabaseInitializer(IEpisodesDbContextFactory episodesDbContextFactory,
            ILogger logger,
            IServiceProvider serviceProvider,
            IEpisodesDatabaseCreator episodesDatabaseCreator,
            IConfiguration configuration

        )
        {
            _episodesDbContextFactory = episodesDbContextFactory;
            _logger = logger;
            _serviceProvider = serviceProvider;
            _episodesDatabaseCreator = episodesDatabaseCreator;
            _configuration = configuration;
        }

        public async Task<EpisodesDbStatus> InitializeEpisodesDbOnDriveAsync(ArchiveStorageDriveConfiguration driveConfiguration)
        {
            // A null or empty EpisodesDbName is taken to mean no database exists for this drive
            // yet.
            bool isDatabaseCreated = !string.IsNullOrEmpty(driveConfiguration.EpisodesDbName);
            bool isDataBaseDirectoryExistAndNotEmpty = IsTablespaceDirectoryExistAndNotEmpty(driveConfiguration.MountPoint);

            // Creation is skipped only when both hold. A name without tablespace content, or
            // content without a name, falls through to creation.
            if (isDatabaseCreated && isDataBaseDirectoryExistAndNotEmpty)
            {
                // A failed ping also falls through, so an unreachable existing database leads to a
                // new one being created and its name replacing the old one.
                var isPingOk = TryPingDatabase(driveConfiguration.EpisodesDbName);
                if (isPingOk)
                {
                    return EpisodesDbStatus.Ready;
                }
            }

            var isInitializeOk = await TryCreateEpisodesDbOnDriveAsync(driveConfiguration);
            return isInitializeOk ? EpisodesDbStatus.Ready : EpisodesDbStatus.ErrorDuringInitialization;
        }

        private bool TryPingDatabase(string episodesDriveEpisodesDbName)
        {
            // Guards direct calls, since the only caller here already passes a non-empty name.
            if (string.IsNullOrEmpty(episodesDriveEpisodesDbName)){
                return false;
            }

            using var episodesDbContext = _episodesDbContextFactory.Create(episodesDriveEpisodesDbName);
            // Only connectivity is tested; the schema and data are not checked.
            return episodesDbContext.Database.CanConnect();
        }

        private async Task<bool> TryCreateEpisodesDbOnDriveAsync(ArchiveStorageDriveConfiguration drive)
        {
            // The creator returns success together with the new database name. On failure nothing
            // is persisted and the configuration keeps its previous name.
            var (isSuccess, dbName) = await _episodesDatabaseCreator.TryCreateDbOnDriveAsync(drive);

            if (!isSuccess)
            {
                _logger.Error($"Could not create episodes db on drive {drive.DriveId} ({drive.MountPoint}" );
                return false;
            }

            // The scope is disposed when the method returns, so the repository lives only for this
            // update.
            using var scope = _serviceProvider.CreateScope();
            
            var driveRepo = scope.ServiceProvider.GetService<IDriveRepository>();
            // A missing registration is logged and reported as failure, even though the database
            // was already created by this point.
            if (driveRepo == null)
            {
                _logger.Error($"Service {typeof(IDriveRepository)} is not registered in DI container!");
                return false;
            }

            var driveData = await driveRepo.GetByIdAsync(drive.DriveId);
            // The stored record is updated first and the in-memory configuration second, so the
            // passed drive object shows the new name only after the repository update succeeds.
            driveData.EpisodesDbName = dbName;

            await driveRepo.UpdateAsync(new List<DriveData> { driveData });
            drive.EpisodesDbName = dbName;

            return true;
        }

        private bool IsTablespaceDirectoryExistAndNotEmpty(string mountPoint)
        {
            string episodesRelativePath = _configuration.GetValue<string>("EpisodesDbRelativePath");
            // For example, mount point /mnt/d1 with relative path episodes/db gives
            // /mnt/d1/episodes/db, and GetFullPath resolves any ".." segments.
            var tablespacePath = Path.GetFullPath(Path.Combine(mountPoint, episodesRelativePath));
            
            var isDirectoryExist = Directory.Exists(tablespacePath);
            if (!isDirectoryExist) return false;

            var directoryInfo = new DirectoryInfo(tablespacePath);
            var fileInfos = directoryInfo.GetFileSystemInfos();

            // Any file or subdirectory counts as content, so an existing but empty directory is
            // treated like a missing one.
            var isDirectoryHasFiles = fileInfos.Any();
            return isDirectoryHasFiles;
        }
    }
}
