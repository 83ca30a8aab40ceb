/*
 * Runs the episodes database as a hosted service on whichever drive the archive storage
 * configuration names, and hands out DB contexts only while the status is Ready. StartAsync
 * subscribes to configuration changes, then reads the drive and initializes the database under
 * _startSemaphore. Each change notification runs RestartEngineIfNeedAsync on the thread pool,
 * which takes the same semaphore and restarts only if the drive differs. When the drive moves away
 * from a non-empty one, episodes still InQueue in the old database are marked ConnectionError by a
 * separate background task. EpisodesDbEngineRestarted fires after every completed start, including
 * one that finds no drive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArchiveEpisodesService.Archive;
using ArchiveEpisodesService.Archive.Configuration;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace ArchiveEpisodesService.Database.Episodes
{
    /// <summary>
    /// Движок базы данных архивов эпизодов
    /// </summary>
    internal class EpisodesDatabaseEngine : IEpisodesDbContextProvider, IEpisodesDbStatusProvider, IHostedService
    {
        private readonly IArchiveStorageConfigurationProvider _archiveStorageConfigurationProvider;
        private readonly IEpisodesDbContextFactory _episodesDbContextFactory;
        private readonly IEpisodesDatabaseInitializer _episodesDatabaseInitializer;
        private readonly ILogger _logger;

        /// <summary>
        /// Initial and maximum count of 1 make this a mutex over start, stop and restart, so
        /// _episodesDrive and _episodesDbStatus are changed by one caller at a time.
        /// </summary>
        private readonly SemaphoreSlim _startSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Null until the configuration is first read; it is compared with Equals against later
        /// configurations to decide whether to restart.
        /// </summary>
        private ArchiveStorageDriveConfiguration _episodesDrive;
        private EpisodesDbStatus _episodesDbStatus = EpisodesDbStatus.Stopped;
        
        public EpisodesDatabaseEngine(
            IArchiveStorageConfigurationProvider archiveStorageConfigurationProvider,
            IEpisodesDbContextFactory episodesDbContextFactory,
            IEpisodesDatabaseInitializer episodesDatabaseInitializer,
            ILogger logger)
        {
            _archiveStorageConfigurationProvider = archiveStorageConfigurationProvider;
            _episodesDbContextFactory = episodesDbContextFactory;
            _episodesDatabaseInitializer = episodesDatabaseInitializer;
            _logger = logger;
        }

        public event Action EpisodesDbEngineRestarted;

        public EpisodesDbStatus CurrentStatus => _episodesDbStatus;

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.Information("Starting episodes db engine as hosted service");
            // Subscribing before taking the semaphore means a change that arrives during startup
            // queues a restart, which waits here and then finds the drive unchanged unless it
            // really moved.
            _archiveStorageConfigurationProvider.ArchiveStorageConfigurationChanged += OnArchiveStorageConfigurationChanged;

            await _startSemaphore.WaitAsync(cancellationToken);
            try
            {
                // On first start the field is null, so this stores the configured drive unless
                // that is null too; StartInternalAsync then reads the configuration again anyway.
                UpdateEpisodesDriveFromConfiguration();
                await StartInternalAsync();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the host keeps running with the
                // status StartInternalAsync last set, for example Initializing if the initializer
                // threw.
                _logger.Error(ex, "Error while starting DB engine");
            }
            finally
            {
                _startSemaphore.Release();
            }
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.Information("Stopping episodes db engine as hosted service");
            _archiveStorageConfigurationProvider.ArchiveStorageConfigurationChanged -= OnArchiveStorageConfigurationChanged;

            await _startSemaphore.WaitAsync(cancellationToken);
            try
            {
                StopInternal();
            }
            finally
            {
                _startSemaphore.Release();
            }
        }

        /// <summary>
        /// Reads the status once, so the returned value and whether a context was created always
        /// agree; a new context is created on each Ready call, otherwise the out value stays null.
        /// </summary>
        public EpisodesDbStatus TryGetEpisodesDbContext(out EpisodeDbContext episodesDbContext)
        {
            episodesDbContext = null;

            var status = CurrentStatus;
            if (status == EpisodesDbStatus.Ready)
            {
                episodesDbContext = _episodesDbContextFactory.Create(_episodesDrive.EpisodesDbName);
            }

            return status;
        }

        private async Task StartInternalAsync()
        {
            // Невозможен случай, когда база данных уже запущена
            _episodesDbStatus = EpisodesDbStatus.Initializing;

            var currentConfiguration = _archiveStorageConfigurationProvider.GetArchiveStorageConfiguration();
            _episodesDrive = currentConfiguration.ArchiveEpisodesDrive;

            // No drive configured leaves the engine Stopped, but listeners are still told it
            // restarted.
            if (_episodesDrive.IsEmpty)
            {
                _logger.Debug("No drive is configured for episodes db");
                _episodesDbStatus = EpisodesDbStatus.Stopped;

                EpisodesDbEngineRestarted?.Invoke();

                return;
            }

            _logger.Debug("Initializing episodes DB");
            _episodesDbStatus = EpisodesDbStatus.Initializing;
            // The initializer decides the final status, so a start can end in a state other than
            // Ready.
            var episodesDbStatus = await _episodesDatabaseInitializer.InitializeEpisodesDbOnDriveAsync(_episodesDrive);
            _episodesDbStatus = episodesDbStatus;

            _logger.Debug($"Episodes DB started with status {episodesDbStatus}");

            EpisodesDbEngineRestarted?.Invoke();
        }

        private bool UpdateEpisodesDriveFromConfiguration()
        {
            var currentConfiguration = _archiveStorageConfigurationProvider.GetArchiveStorageConfiguration();

            var oldEpisodesDrive = _episodesDrive;
            var currentEpisodesDrive = currentConfiguration.ArchiveEpisodesDrive;
            // Equal by Equals, or both null, counts as unchanged; old null with new non-null
            // counts as changed.
            var isEpisodesDriveUnchanged = oldEpisodesDrive != null && oldEpisodesDrive.Equals(currentEpisodesDrive)
                                     || oldEpisodesDrive == null && currentEpisodesDrive == null;

            if (isEpisodesDriveUnchanged)
            {
                return false;
            }

            // Status drops to Stopped before the drive is swapped, so TryGetEpisodesDbContext does
            // not create a context for the new, not yet initialized drive's database.
            StopInternal();
            _episodesDrive = currentEpisodesDrive;
            return true;
        }

        private void StopInternal()
        {
            _episodesDbStatus = EpisodesDbStatus.Stopped;
        }

        private void OnArchiveStorageConfigurationChanged(ArchiveStorageConfiguration archiveStorageConfiguration)
        {
            // The discarded task keeps the notifier from blocking on the semaphore; errors are
            // caught inside RestartEngineIfNeedAsync.
            _ = Task.Run(async () => { await RestartEngineIfNeedAsync(); });
        }

        private async Task RestartEngineIfNeedAsync()
        {
            try
            {
                await _startSemaphore.WaitAsync();

                _logger.Debug("Restarting episodes db engine");

                // Сохраняем данные старого каталога архива
                var oldEpisodesDrive = _episodesDrive;
                var isEpisodesDriveChanged = UpdateEpisodesDriveFromConfiguration();

                if (!isEpisodesDriveChanged)
                {
                    _logger.Debug("Episodes drive did not change, not restarting");
                    return;
                }

                // Only a previously configured, non-empty drive has a database whose queued
                // episodes need updating.
                if (oldEpisodesDrive != null && !oldEpisodesDrive.IsEmpty)
                {
                    _logger.Debug("Changing status InQueue to ConnectionError of episodes in previous database");
                    // The name is copied out because _episodesDrive already holds the new drive.
                    var oldDriveEpisodesDbName = oldEpisodesDrive.EpisodesDbName;

                    // Not awaited, so the restart does not wait for the old database update; the
                    // two can run at the same time.
                    _ = Task.Run(async () =>
                    {
                        await ChangeStatusInQueueToConnectionErrorAsync(oldDriveEpisodesDbName);
                    });
                }

                _logger.Debug("Episodes drive changed, restarting the engine");

                StopInternal();
                await StartInternalAsync();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error while restarting DB engine");
            }
            finally
            {
                _startSemaphore.Release();
            }
        }

        /// <summary>
        /// Opens a context on the named old database and wraps it in a repository marked Ready
        /// regardless of the engine's own status. Every InQueue episode found is set to
        /// ConnectionError and saved in one UpdateAsync call; any failure is only logged.
        /// </summary>
        private async Task ChangeStatusInQueueToConnectionErrorAsync(string episodesDbName)
        {
            try
            {
                await using var episodesDbContext = _episodesDbContextFactory.Create(episodesDbName);
                var episodesRepo = new EpisodeRepository(EpisodesDbStatus.Ready, episodesDbContext);

                var searchParam = new EpisodeSearchParams { EpisodeStatuses = new List<EpisodeStatus> { EpisodeStatus.InQueue } };
                var episodesToUpdate = await episodesRepo.GetAllAsync(searchParam);

                foreach (var episode in episodesToUpdate)
                {
                    episode.Status = EpisodeStatus.ConnectionError;
                }

                await episodesRepo.UpdateAsync(episodesToUpdate);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error while changing episodes statutses " +
                                 $"from {EpisodeStatus.InQueue} to {EpisodeStatus.ConnectionError} in previous episodes database");
            }
        }
    }
}
