using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ArchiveEpisodesService.Archive.Configuration;
using AutoMapper;
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.Config;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using ArchiveEpisodesService.Database;

namespace ArchiveHosting
{
    public class ArchiveEpisodesHostedService : IHostedService
    {
        private readonly SemaphoreSlim _configCheckLock = new SemaphoreSlim(1, 1);
        private readonly IServiceProvider _serviceProvider;
        private readonly StorageConfigurationProvider _archiveStorageConfigurationProvider;
        private readonly ArchiveJobService _archive;
        private readonly CommonConfigSource _ipCameraSource;
        private readonly IMapper _mapper;
        private readonly ILogger _logger;
        private ArchiveStorageDriveConfiguration _currentArchiveStorageConfiguration =
            ArchiveStorageDriveConfiguration.Empty;

        public ArchiveEpisodesHostedService(IServiceProvider serviceProvider,
            StorageConfigurationProvider archiveStorageConfigurationProvider,
            CommonConfigSource ipCameraSource,
            ArchiveJobService archive, IMapper mapper, ILogger logger)
        {
            _serviceProvider = serviceProvider;
            _archiveStorageConfigurationProvider = archiveStorageConfigurationProvider;
            _ipCameraSource = ipCameraSource;
            _archive = archive;
            _mapper = mapper;
            _logger = logger;
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            _currentArchiveStorageConfiguration = _archiveStorageConfigurationProvider.GetArchiveStorageConfiguration().ToDriveConfiguration();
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

        private void CheckChangeArchiveStorageConfiguration(StorageConfigurationArgs storageConfiguration)
        {
            Task.Run(async () =>
            {
                await _configCheckLock.WaitAsync();
                try
                {
                    var newArchiveStorageConfiguration = storageConfiguration.ToDriveConfiguration();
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
            var configAdapter = new ArchiveConfigAdapter(_ipCameraSource);
            var progressSink = new ArchiveProgressSink();
            var commonConfigReader = new CommonConfigReader();

            _archive.EstablishConnection(baseArchPath, false, configAdapter, progressSink, commonConfigReader);
            _archive.SetArchiveCollection(NLUt99ESIEphwgtomFR.ArchiveRunMode.Episodes, false);

             var archivesParams = await driveRepo.GetByIdsAsync(new List<Guid> {_currentArchiveStorageConfiguration.DriveId});


             foreach (var storageItem in archivesParams)
             {
                 var indexStoragePath = Path.Combine(storageItem.MountPoint, "ArchiveServiceData");
                 var archAccessData = new ArchiveLogicDriveConfig(indexStoragePath,
                     storageItem.Id, NLUt99ESIEphwgtomFR.ArchiveRunMode.Episodes, indexStoragePath);
                 var normalSpaceSize = (storageItem.TotalSizeMb - storageItem.MaxArchiveUsedSpaceMb) * 1024 * 1024;
                 var maxArchiveUsedSpace = storageItem.MaxArchiveUsedSpaceMb * 1024L * 1024L;
                 _archive.AddArchiveStorageAccessData(archAccessData, normalSpaceSize, maxArchiveUsedSpace, false, false, false);
             }

             var arch = _mapper.Map<List<ArchiveDriveSettings>>(archivesParams);

             var network = new NLUt99ESIEphwgtomFR.ArchiveSettingsHandle(commonConfigReader,
                 baseArchPath);
             var periodLength = 16L * 1024 * 1024;
             var useAutoMax = false;
             _archive.SetArchiveLogic(baseArchPath, arch, network, periodLength, useAutoMax);

             _archive.StartOrResumeArchive();
        }

        public void WaitOneMinute()
        {
            _archive.CloseArchive(60000);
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
