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
        private readonly SemaphoreSlim _configCheckLock = new SemaphoreSlim(1, 1);
        private readonly IServiceProvider _serviceProvider;
        private readonly IArchiveStorageConfigurationProvider _archiveStorageConfigurationProvider;
        private readonly ILocalArchive _archive;
        private readonly IDrivesInfoProvider _drivesInfoProvider;
        private readonly IMapper _mapper;
        private readonly ILogger _logger;
        private ArchiveStorageDriveConfiguration _currentArchiveStorageConfiguration =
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
            _currentArchiveStorageConfiguration = _archiveStorageConfigurationProvider.GetArchiveStorageConfiguration().ArchiveEpisodesDrive;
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
                WaitOneMinute();
            }
            finally
            {
                _configCheckLock.Release();
            }
        }

        private void CheckChangeArchiveStorageConfiguration(ArchiveStorageConfiguration storageConfiguration)
        {
            Task.Run(async () =>
            {
                await _configCheckLock.WaitAsync();
                try
                {
                    var newArchiveStorageConfiguration = storageConfiguration.ArchiveEpisodesDrive;
                    var changed = !_currentArchiveStorageConfiguration.Equals(newArchiveStorageConfiguration);
                    if (!changed)
                        return;
                    _currentArchiveStorageConfiguration = newArchiveStorageConfiguration;
                    await ArchiveConfigurationChanged();
                }
                finally
                {
                    _configCheckLock.Release();
                }
            });
        }

        private async Task ArchiveConfigurationChanged()
        {
            WaitOneMinute();
            await StartArchive();
        }

        private async Task StartArchive()
        {
            if (_currentArchiveStorageConfiguration.IsEmpty)
            {
                _logger.Information("No disc is selected for the episodes archive.");
                return;
            }

            using var scope = _serviceProvider.CreateScope();
            var driveRepo = scope.ServiceProvider.GetService<IDriveRepository>();
            var baseArchPath = GetArchivePath(_currentArchiveStorageConfiguration);

            _archive.Init(baseArchPath, false, new FakeArchiveDrivesService(_drivesInfoProvider), new FakeFrameDecodingService(), new FakeCommonConfigReader());
            _archive.AddRing(_currentArchiveStorageConfiguration.DriveId, false);

             var archivesParams = await driveRepo.GetByIdsAsync(new List<Guid> {_currentArchiveStorageConfiguration.DriveId});


             foreach (var storageItem in archivesParams)
             {
                 var indexStoragePath = Path.Combine(storageItem.MountPoint, "ArchiveServiceData");
                 var archAccessData = new ArchiveLogicDriveConfig(indexStoragePath,
                     storageItem.Id, indexStoragePath);
                 var normalSpaceSize = (storageItem.TotalSizeMb - storageItem.MaxArchiveUsedSpaceMb) * 1024L * 1024L;
                 var maxArchiveUsedSpace = storageItem.MaxArchiveUsedSpaceMb * 1024L * 1024L;
                 _archive.LoadLogicDriveFromDisk(archAccessData, normalSpaceSize, maxArchiveUsedSpace, false, false, false);
             }

             var arch = _mapper.Map<List<ArchiveDriveSettings>>(archivesParams);

             var periodLength = 16L * 1024 * 1024;
             var useAutoMax = false;
             _archive.InitializeNewArchive(baseArchPath, arch, null, periodLength, useAutoMax);

             _archive.Start();
        }

        public void WaitOneMinute()
        {
            _archive.StopAndWaitThread(60000);
        }

        private ArchiveConfig GetArchivePath(ArchiveStorageDriveConfiguration driveConfiguration)
        {
            var result = new ArchiveConfig(Path.Combine(driveConfiguration.MountPoint, "ArchiveEpisodes"))
            {
                NewArchiveStartTime = DateTime.UtcNow,
                ArchiveId = driveConfiguration.DriveId
            };
            return result;
        }
    }
}
