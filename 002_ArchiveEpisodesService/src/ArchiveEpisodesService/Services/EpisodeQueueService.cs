/*
 * Keeps an in-memory, first-in-first-out upload queue of episodes and mirrors each change into the
 * episode state store. Upload servers poll GetQueueStatusForServer, and only the server that owns
 * the head element is told an episode is ready. Status reports move the head along or clear the
 * queue. A timer drops the head as a connection error if it does not start uploading in time. As a
 * hosted service it loads queued episodes from the database on start and reloads them after a
 * database engine restart, with the semaphore making start, stop and reload run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArchiveEpisodesService.Database.Episodes;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using AutoMapper;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace ArchiveEpisodesService.Services
{
    public class EpisodeQueueService : IEpisodeQueueStatusProvider, IEpisodeQueueManager, IHostedService, IDisposable
    {
        /// <summary>
        /// 3 * 60 * 1000 = 180000 ms, so the head element gets three minutes to report Uploading
        /// before it is dropped.
        /// </summary>
        private const int StartUploadTimeoutMs = 3 * 60 * 1000;
        
        private readonly ILogger _logger;
        private readonly IMapper _mapper;
        private readonly IEpisodeStateService _episodeStateService;
        private readonly IEpisodesDbStatusProvider _episodesDbStatusProvider;
        private readonly IEpisodeStateRepairer _episodeStateRepairer;

        private readonly System.Timers.Timer _startUploadTimer;
        private readonly List<EpisodeQueueElement> _episodes = new();
        /// <summary>
        /// Guards _episodes and the decisions about starting or stopping the timer; Monitor locks
        /// are re-entrant, so AddEpisodeToQueueInternal can lock again inside
        /// AddEpisodesToQueueAsync.
        /// </summary>
        private readonly object _lockerObj = new();
        /// <summary>
        /// Allows one holder at a time, so StartAsync, StopAsync and the restart reload never clear
        /// and refill the queue at the same time.
        /// </summary>
        private readonly SemaphoreSlim _startStopSemaphore = new(1,1);

        public EpisodeQueueService(IEpisodeStateService episodeStateService,
                                   IEpisodesDbStatusProvider episodesDbStatusProvider,
                                   IEpisodeStateRepairer episodeStateRepairer,
                                   IMapper mapper,
                                   ILogger logger)
        {
            _episodeStateService = episodeStateService;
            _episodesDbStatusProvider = episodesDbStatusProvider;
            _episodeStateRepairer = episodeStateRepairer;
            _mapper = mapper;
            _logger = logger;
            _startUploadTimer = new System.Timers.Timer(StartUploadTimeoutMs);

            // AutoReset is left at its default, so the handler stops the timer itself before doing
            // any work.
            _startUploadTimer.Elapsed += RemoveEpisodeFromQueueAfterTimeoutAsync;
        }

        /// <summary>
        /// The head of the list, or null when the queue is empty.
        /// </summary>
        public EpisodeQueueElement CurrentReadyToUploadEpisode
        {
            get
            {
                lock (_lockerObj)
                {
                    return _episodes.FirstOrDefault();
                }
            }
        }

        public void Dispose()
        {
            _startUploadTimer.Dispose();
        }

        public async Task UpdateEpisodeStatusAsync(long episodeId, EpisodeStatus episodeStatus)
        {
            switch (episodeStatus)
            {
                // Once the head starts uploading, its timeout no longer applies.
                case EpisodeStatus.Uploading:
                    _startUploadTimer.Stop();
                    await _episodeStateService.UpdateEpisodeStateAsync(episodeId, episodeStatus);
                    break;

                // Final outcomes remove the episode, which restarts the timer for the next head if
                // this one was the head.
                case EpisodeStatus.Uploaded:
                case EpisodeStatus.ArchiveNotFound:
                case EpisodeStatus.ConnectionError:
                case EpisodeStatus.UnknownError:
                    RemoveEpisodeFromQueue(episodeId);
                    await _episodeStateService.UpdateEpisodeStateAsync(episodeId, episodeStatus);
                    break;

                // Lack of space empties the whole queue, not just this episode.
                case EpisodeStatus.NotEnoughSpace:
                    _startUploadTimer.Stop();
                    await UpdateEpisodesStatusToNotEnoughSpaceAsync();
                    break;

                // A paused upload gets a new three-minute window to resume, and the head element
                // is refreshed from the database.
                case EpisodeStatus.UploadingPaused:
                    _startUploadTimer.Start();
                    await UpdateEpisodeStatusToUploadingPausedAsync(episodeId, episodeStatus);
                    break;

                case EpisodeStatus.InQueue:
                    await _episodeStateService.UpdateEpisodeStateAsync(episodeId, episodeStatus);
                    break;
            }
        }

        public async Task AddEpisodeToQueueAsync(EpisodeData episode)
        {
            var episodes = new List<EpisodeData> {episode};
            await AddEpisodesToQueueAsync(episodes);
        }

        public async Task AddEpisodesToQueueAsync(List<EpisodeData> episodes)
        {
            lock (_lockerObj)
            {
                foreach (var episode in episodes)
                {
                    AddEpisodeToQueueInternal(episode);
                }

                // The timer is only started when idle, so adding episodes never resets the
                // countdown already running for the current head.
                if (_episodes.Count > 0 && !_startUploadTimer.Enabled)
                {
                    _startUploadTimer.Start();
                }
            }
            
            // Every passed id is marked InQueue in the store, including ones skipped as
            // duplicates.
            var episodeIds = episodes.Select(x => x.Id);
            await _episodeStateService.UpdateEpisodeStateForRangeAsync(episodeIds, EpisodeStatus.InQueue);
        }

        public void RemoveEpisodeFromQueue(long episodeId)
        {
            var episodeIds = new List<long>
            {
                episodeId,
            };
            RemoveEpisodesFromQueue(episodeIds);
        }

        public void RemoveEpisodesFromQueue(List<long> episodeIds)
        {
            lock (_lockerObj)
            {
                if (!_episodes.Any())
                {
                    return;
                }

                var episodeIdsHashSet = new HashSet<long>(episodeIds);
                
                // The head is captured before removal so the timer is only reset when the head
                // itself leaves, e.g. queue [5,7,9] with ids {5} becomes [7,9] and 7 gets a fresh
                // timeout, while ids {7} leave 5's countdown untouched.
                var currentReadyToUploadEpisode = _episodes.First();
                _episodes.RemoveAll(element => episodeIdsHashSet.Contains(element.Id));
                
                if (!episodeIdsHashSet.Contains(currentReadyToUploadEpisode.Id)) return;
                
                // Stop followed by Start restarts the full interval for the new head.
                _startUploadTimer.Stop();

                if (_episodes.Count > 0)
                {
                    _startUploadTimer.Start();
                }
            }
        }

        public ServerQueueStatusResponseDto GetQueueStatusForServer(Guid serverId)
        {
            lock (_lockerObj)
            {
                // Returns RetryLater while the database is not ready, while the queue is empty, or
                // while the head belongs to another server; only a match gets the mapped head
                // element.
                if (_episodesDbStatusProvider.CurrentStatus != EpisodesDbStatus.Ready)
                {
                    return new ServerQueueStatusResponseDto(ServerEpisodesQueueStatus.RetryLater);
                }

                var isQueueEmpty = !_episodes.Any();
                if (isQueueEmpty)
                {
                    return new ServerQueueStatusResponseDto(ServerEpisodesQueueStatus.RetryLater);
                }

                var episode = _episodes.First();
                if (episode.ServerId != serverId)
                {
                    return new ServerQueueStatusResponseDto(ServerEpisodesQueueStatus.RetryLater);
                }

                var episodeQueueElementDto = _mapper.Map<EpisodeQueueElementDto>(episode);
                
                var result = new ServerQueueStatusResponseDto(ServerEpisodesQueueStatus.EpisodeReadyForUpload,
                                                              episodeQueueElementDto);
                
                return result;
            }
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // Subscribes before taking the semaphore, so a restart event can arrive while the
            // initial load is still running; the reload then waits for it.
            _episodesDbStatusProvider.EpisodesDbEngineRestarted += OnEpisodesDbEngineRestarted;

            await _startStopSemaphore.WaitAsync(cancellationToken);
            try
            {
                await InitializeQueueAsync();
            }
            finally
            {
                _startStopSemaphore.Release();
            }
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _episodesDbStatusProvider.EpisodesDbEngineRestarted -= OnEpisodesDbEngineRestarted;

            await _startStopSemaphore.WaitAsync(cancellationToken);
            try
            {
                StopInternal();
            }
            finally
            {
                _startStopSemaphore.Release();
            }
        }

        /// <summary>
        /// Only clears the in-memory queue and timer; stored episode states are left as they are.
        /// </summary>
        private void StopInternal()
        {
            lock (_lockerObj)
            {
                _episodes.Clear();
            }

            _startUploadTimer.Stop();
        }

        private void OnEpisodesDbEngineRestarted()
        {
            // Runs the reload on the thread pool so the event raiser is not blocked, and releases
            // the semaphore even if the reload fails.
            Task.Run(async () =>
            {
                try
                {
                    await _startStopSemaphore.WaitAsync();
                    StopInternal();
                    await InitializeQueueAsync();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error reloading the queue after the episodes database restarted");
                }
                finally
                {
                    _startStopSemaphore.Release();
                }
            });
        }

        private void AddEpisodeToQueueInternal(EpisodeData episode)
        {
            lock (_lockerObj)
            {
                // Duplicate ids are ignored, keeping each episode in the queue at most once.
                var isEpisodeAlreadyAdded = _episodes.Any(queueEpisode => queueEpisode.Id == episode.Id);
                if (isEpisodeAlreadyAdded)
                {
                    return;
                }

                var episodeQueueElement = _mapper.Map<EpisodeQueueElement>(episode);
                _episodes.Add(episodeQueueElement);
            }
        }

        private async Task UpdateEpisodeStatusToUploadingPausedAsync(long episodeId, EpisodeStatus episodeStatus)
        {
            try
            {
                await _episodeStateService.UpdateEpisodeStateAsync(episodeId, episodeStatus);
                
                var episodesUploadingPaused 
                    = await _episodeStateService.GetEpisodeWithStatusAsync(EpisodeStatus.UploadingPaused);
                
                lock (_lockerObj)
                {
                    // Refreshes the current head rather than looking up episodeId; if the queue is
                    // empty or the head is not among the paused episodes, First throws and the
                    // error is only logged.
                    var currentEpisode = _episodes.First();
                    var uploadingPausedEpisode = episodesUploadingPaused
                        .First(x => x.Id == currentEpisode.Id);
                    var updatedEpisodeElement = _mapper.Map<EpisodeQueueElement>(uploadingPausedEpisode);
                    _episodes[0] = updatedEpisodeElement;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error processing an episode conservation");
            }
        }

        private async Task UpdateEpisodesStatusToNotEnoughSpaceAsync()
        {
            try
            {
                List<EpisodeQueueElement> queuedEpisodes;

                lock (_lockerObj)
                {
                    // The snapshot is taken under the lock, while the state update, which is
                    // awaited, runs outside it.
                    queuedEpisodes = _episodes.ToList();
                    _episodes.Clear();
                }
                
                var episodeIds = queuedEpisodes.Select(x => x.Id);
                await _episodeStateService.UpdateEpisodeStateForRangeAsync(episodeIds, 
                                                                           EpisodeStatus.NotEnoughSpace);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error processing lack of disk space");
            }
        }

        /// <summary>
        /// An async void timer handler, so every exception must be caught here or it would escape
        /// to the timer thread.
        /// </summary>
        private async void RemoveEpisodeFromQueueAfterTimeoutAsync(object state, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                _startUploadTimer.Stop();
                long episodeId;

                lock (_lockerObj)
                {
                    var episode = _episodes.FirstOrDefault();
                    if (episode == null)
                        return;
                    episodeId = episode.Id;
                    _episodes.Remove(episode);
                }

                // Awaited outside the lock, since a lock cannot span an await; the head has
                // already been removed, so a concurrent poll will not see it.
                await _episodeStateService.UpdateEpisodeStateAsync(episodeId, EpisodeStatus.ConnectionError);

                lock (_lockerObj)
                {
                    // Checked again under the lock because episodes may have been added, and the
                    // timer started, during the await.
                    if (_episodes.Count > 0 && !_startUploadTimer.Enabled)
                    {
                        _startUploadTimer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error deleting an unloaded episode from the queue");
            }
        }

        private async Task InitializeQueueAsync()
        {
            // Returns with an empty queue when the database is not ready; a later engine-restart
            // event is what triggers loading.
            if (_episodesDbStatusProvider.CurrentStatus != EpisodesDbStatus.Ready)
            {
                return;
            }

            // State is repaired before reading InQueue episodes so the queue is built from
            // corrected statuses.
            await _episodeStateRepairer.SetCorrectStateForEpisodesAsync();

            var episodesInQueue = await _episodeStateService.GetEpisodeWithStatusAsync(EpisodeStatus.InQueue);
            
            if (!episodesInQueue.Any())
            {
                return;
            }

            // Oldest creation time first, so the earliest-created episode becomes the head.
            var orderedEpisodes = episodesInQueue.OrderBy(episode => episode.CreationTimeUtc);
            
            foreach (var episode in orderedEpisodes)
            {
                AddEpisodeToQueueInternal(episode);
            }

            _startUploadTimer.Start();
        }
    }
}
