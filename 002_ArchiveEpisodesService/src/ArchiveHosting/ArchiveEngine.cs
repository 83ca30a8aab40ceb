/*
 * Hosts a local episodes archive on the drive named by the storage configuration, and restarts it
 * whenever that drive changes. StartAsync records the configured drive, subscribes to change
 * notifications and starts the archive. StopAsync unsubscribes and stops it. A change notification
 * is compared with the recorded drive, and only a real change stops and restarts the archive.
 * Start, stop and every restart run under one single-slot semaphore, so they never overlap on the
 * shared _archive and _currentEpisodesDrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ArchiveEpisodesService.Archive;
using ArchiveEpisodesService.Archive.Configuration;
using ArchiveEpisodesService.Archive.FakeServices;
using ArchiveEpisodesService.Storage;
using AutoMapper;
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.Config;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using ArchiveEpisodesService.Database;

namespace ArchiveHosting
{
    public class ArchiveEngine : IHostedService
    {
        /// <summary>
        /// Single-slot lock held around every StartArchive and StopArchive call, so a restart
        /// triggered by a configuration change cannot interleave with host start or stop.
        /// </summary>
        private readonly SemaphoreSlim _configCheckLock = new SemaphoreSlim(1, 1);
        private readonly IServiceProvider _serviceProvider;
        private readonly IArchiveStorageConfigurationProvider _archiveStorageConfigurationProvider;
        private readonly ILocalArchive _archive;
        private readonly IDrivesInfoProvider _drivesInfoProvider;
        private readonly IMapper _mapper;
        private readonly ILogger _logger;
        /// <summary>
        /// Starts as Empty so StartArchive can tell that no drive has been chosen yet; it is
        /// replaced only in StartAsync and when a change notification carries a different drive.
        /// </summary>
        private ArchiveStorageDriveConfiguration _currentEpisodesDrive =
            ArchiveStorageDriveConfiguration.Empty;

        public ArchiveEngine(IServiceProvider serviceProvider,
            IArchiveStorageConfigurationProvider archiveStorageConfigurationProvider,
            IDrivesInfoProvider drivesInfoProvider,
            ILocalArchive archive, IMapper mapper, ILogger logger)
        {
            _serviceProvider = serviceProvider;
            _archiveStorageConfigurationProvider = archiveStorageConfigurationProvider;
            _drivesInfoProvider = drivesInfoProvider;
            _archive = archive;
            _mapper = mapper;
            _logger = logger;
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            _currentEpisodesDrive = _archiveStorageConfigurationProvider.GetArchiveStorageConfiguration().ArchiveEpisodesDrive;
            // The handler is attached before the lock is taken, so a change raised during startup
            // waits on the lock and is compared against the drive recorded just above.
            _archiveStorageConfigurationProvider.ArchiveStorageConfigurationChanged += CheckChangeArchiveStorageConfiguration;
            await _configCheckLock.WaitAsync(cancellationToken);
            try
            {
                await StartArchive();
            }
            finally
            {
                _configCheckLock.Release();
            }
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _archiveStorageConfigurationProvider.ArchiveStorageConfigurationChanged -= CheckChangeArchiveStorageConfiguration;
            await _configCheckLock.WaitAsync(cancellationToken);
            try
            {
                StopArchive();
            }
            finally
            {
                _configCheckLock.Release();
            }
        }

        private void CheckChangeArchiveStorageConfiguration(ArchiveStorageConfiguration storageConfiguration)
        {
            // The handler returns at once and the restart runs in the background; the catch below
            // logs its failures because nothing awaits this task.
            Task.Run(async () =>
            {
                await _configCheckLock.WaitAsync();
                try
                {
                    var newEpisodesDrive = storageConfiguration.ArchiveEpisodesDrive;
                    // Unchanged drive settings are ignored, so repeated notifications with the
                    // same drive cause no restart.
                    var changed = !_currentEpisodesDrive.Equals(newEpisodesDrive);
                    if (!changed)
                        return;
                    _currentEpisodesDrive = newEpisodesDrive;
                    await ArchiveConfigurationChanged();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error while restarting the archive after a storage configuration change");
                }
                finally
                {
                    _configCheckLock.Release();
                }
            });
        }

        private async Task ArchiveConfigurationChanged()
        {
            StopArchive();
            await StartArchive();
        }

        private async Task StartArchive()
        {
            // With no drive selected, nothing is initialized or started; a later change
            // notification with a real drive starts the archive.
            if (_currentEpisodesDrive.IsEmpty)
            {
                _logger.Information("No disc is selected for the episodes archive.");
                return;
            }

            // The scope and the repository resolved from it are disposed when StartArchive
            // returns.
            using var scope = _serviceProvider.CreateScope();
            var driveRepo = scope.ServiceProvider.GetService<IDriveRepository>();
            var archiveConfig = CreateArchiveConfig(_currentEpisodesDrive);

            _archive.Init(archiveConfig, false, new FakeArchiveDrivesService(_drivesInfoProvider), new FakeFrameDecodingService(), new FakeCommonConfigReader());
            _archive.AddRing(_currentEpisodesDrive.DriveId, false);

             // Only the current drive's id is requested, and the loop below loads each drive
             // record the repository returns.
             var archiveDrives = await driveRepo.GetByIdsAsync(new List<Guid> {_currentEpisodesDrive.DriveId});


             foreach (var archiveDrive in archiveDrives)
             {
                 var indexStoragePath = Path.Combine(archiveDrive.MountPoint, "ArchiveServiceData");
                 var logicDriveConfig = new ArchiveLogicDriveConfig(indexStoragePath,
                     archiveDrive.Id, indexStoragePath);
                 // Sizes are stored in megabytes and converted to bytes; the long literals make
                 // the multiplication 64-bit. For example, TotalSizeMb 1000 and
                 // MaxArchiveUsedSpaceMb 800 give a normal space of 200 × 1,048,576 = 209,715,200
                 // bytes and an archive space of 838,860,800 bytes.
                 var normalSpaceSize = (archiveDrive.TotalSizeMb - archiveDrive.MaxArchiveUsedSpaceMb) * 1024L * 1024L;
                 var maxArchiveUsedSpace = archiveDrive.MaxArchiveUsedSpaceMb * 1024L * 1024L;
                 _archive.LoadLogicDriveFromDisk(logicDriveConfig, normalSpaceSize, maxArchiveUsedSpace, false, false, false);
             }

             var drivesSettings = _mapper.Map<List<ArchiveDriveSettings>>(archiveDrives);

             // 16 × 1024 × 1024 = 16,777,216 bytes per archive file.
             var oneFileLengthInBytes = 16L * 1024 * 1024;
             var readonlyMode = false;
             _archive.InitializeNewArchive(archiveConfig, drivesSettings, null, oneFileLengthInBytes, readonlyMode);

             _archive.Start();
        }

        public void StopArchive()
        {
            // Blocks the caller until the archive thread stops or the 60000 limit passes, while
            // the caller still holds the lock.
            _archive.StopAndWaitThread(60000);
        }

        private ArchiveConfig CreateArchiveConfig(ArchiveStorageDriveConfiguration driveConfiguration)
        {
            // The archive folder sits under the drive's mount point. Because the start time is
            // taken at each call, every restart gets a fresh NewArchiveStartTime.
            var result = new ArchiveConfig(Path.Combine(driveConfiguration.MountPoint, "ArchiveEpisodes"))
            {
                NewArchiveStartTime = DateTime.UtcNow,
                ArchiveId = driveConfiguration.DriveId
            };
            return result;
        }
    }
}
