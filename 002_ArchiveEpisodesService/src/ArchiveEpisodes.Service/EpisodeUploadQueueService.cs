/*
 * Keeps an in-memory first-in-first-out list of episodes waiting for upload and mirrors each
 * change as a status in the episode repository. On host start it reloads the `InQueue` episodes,
 * oldest first. Servers poll `GetQueueStatusForServer` and receive only the head of the list, and
 * only when it belongs to them. Calls to `UpdateEpisodeStatusAsync` remove, pause or flush
 * episodes. A timer drops the head and marks it `ConnectionError` when it sits too long. `_locker`
 * guards the list for every caller, while the semaphore keeps start, stop and post-restart reloads
 * from overlapping.
 */
using System.Collections.Generic;
using System.Linq;

namespace ArchiveEpisodes.Service;

using ArchiveEpisodesService.Archive;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using AutoMapper;
using Microsoft.Extensions.Hosting;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

public class EpisodeUploadQueueService : QueueServiceBase, IEpisodeQueue, IHostedService, IDisposable
{
    private readonly ILogger _logger;
    private readonly IMapper _mapper;
    private readonly EpisodeRepository _episodeStatusRepository;
    private readonly EpisodesDbEngine _archiveEpisodesQueueManager;
    private readonly ServerClient _serverClient;
    private readonly System.Timers.Timer _fileDeleteTimer;
    /// <summary>
    /// Index 0 is the only episode ever offered for upload; the list order is the upload order.
    /// </summary>
    private readonly List<EpisodeQueueElement> _episodesQueue = [];
    private readonly object _locker = new();
    /// <summary>
    /// A single-slot async gate, separate from `_locker`, because a reload awaits repository calls
    /// and `lock` cannot span an `await`.
    /// </summary>
    private readonly SemaphoreSlim _queueAccessSemaphore = new(1, 1);

    public EpisodeUploadQueueService(EpisodeRepository episodeRepository, EpisodesDbEngine episodesDbEngine, ServerClient serverClient, IMapper mapper, ILogger logger)
    {
        _episodeStatusRepository = episodeRepository;
        _archiveEpisodesQueueManager = episodesDbEngine;
        _serverClient = serverClient;
        _mapper = mapper;
        _logger = logger;
        // 180000 ms is 3 minutes. When it elapses, the head has waited that long without the timer
        // being stopped, so it is dropped.
        _fileDeleteTimer = new System.Timers.Timer(180000);
        _fileDeleteTimer.Elapsed += FileDeleteTimerOnElapsed;
    }

    /// <summary>
    /// When the episodes database engine restarts, the current state may be different so the queue is reloaded from the database.
    /// </summary>
    private void OnEpisodesDbEngineRestarted()
    {
        // Runs on the thread pool so the engine's event raiser is not held up by the reload;
        // `EpisodesStorageRestarted` catches and logs its own errors.
        Task.Run(EpisodesStorageRestarted);
    }

    public EpisodeQueueElement CurrentReadyToUploadEpisode
    {
        get
        {
            lock (_locker)
            {
                // `First()` throws `InvalidOperationException` when the queue is empty.
                return _episodesQueue.First();
            }
        }
    }

    public void Dispose()
    {
        _fileDeleteTimer.Dispose();
    }

    public async Task UpdateEpisodeStatusAsync(long episodeId, EpisodeStatus newStatus)
    {
        // Statuses not listed here fall through with no effect. `NotEnoughSpace` does not persist
        // the given id alone; it marks every queued episode.
        switch (newStatus)
        {
            case EpisodeStatus.Uploaded:
            case EpisodeStatus.ArchiveNotFound:
            case EpisodeStatus.ConnectionError:
            case EpisodeStatus.UnknownError:
                // Removal runs before persisting. If the removed episode was the head, this also
                // restarts the countdown for the next one.
                RemoveEpisodeFromQueue(episodeId);
                await _episodeStatusRepository.UpdateEpisodeStatus(episodeId, newStatus);
                break;
            case EpisodeStatus.NotEnoughSpace:
                _fileDeleteTimer.Stop();
                await HandleNotEnoughSpaceAsync();
                break;
            case EpisodeStatus.Uploading:
                _fileDeleteTimer.Stop();
                await _episodeStatusRepository.UpdateEpisodeStatus(episodeId, newStatus);
                break;
            case EpisodeStatus.UploadingPaused:
                // Re-arms the timeout so a paused upload that never resumes is eventually dropped.
                _fileDeleteTimer.Start();
                await PauseEpisodeUploadAsync(episodeId, newStatus);
                break;
            case EpisodeStatus.InQueue:
                await _episodeStatusRepository.UpdateEpisodeStatus(episodeId, newStatus);
                break;
        }
    }

    public async Task AddEpisodeToQueueAsync(EpisodeData episode)
    {
        var episodes = new List<EpisodeData> { episode };
        await AddEpisodesToQueueAsync(episodes);
    }

    public async Task AddEpisodesToQueueAsync(List<EpisodeData> episodes)
    {
        // `Monitor` locks are reentrant, so the nested lock in `AddEpisodeToQueue` does not
        // deadlock.
        lock (_locker)
        {
            foreach (var episode in episodes)
            {
                AddEpisodeToQueue(episode);
            }

            // The timer starts only when it is idle, so appending episodes does not restart the
            // head's countdown.
            if (_episodesQueue.Count > 0 && _fileDeleteTimer.Enabled == false)
            {
                _fileDeleteTimer.Start();
            }
        }

        // Every id passed in is persisted as `InQueue`, including ones skipped as duplicates. This
        // repository write happens outside the lock.
        var episodeIds = episodes.Select(x => x.Id);
        await _episodeStatusRepository.UpdateEpisodesStatus(episodeIds, EpisodeStatus.InQueue);
    }

    private void AddEpisodeToQueue(EpisodeData episode)
    {
        lock (_locker)
        {
            // Duplicates are matched by `Id`; an existing entry keeps its place and the new data
            // is discarded.
            var episodeAlreadyAdded = _episodesQueue.Any(queueEpisode => queueEpisode.Id == episode.Id);

            if (episodeAlreadyAdded)
            {
                return;
            }

            var element = _mapper.Map<EpisodeQueueElement>(episode);
            _episodesQueue.Add(element);
        }
    }

    public void RemoveEpisodeFromQueue(long episodeId)
    {
        var episodeIds = new List<long> { episodeId };
        RemoveEpisodesFromQueue(episodeIds);
    }

    public void RemoveEpisodesFromQueue(List<long> episodeIds)
    {
        lock (_locker)
        {
            if (_episodesQueue.Any() == false)
            {
                return;
            }

            // A hash set makes each `RemoveAll` membership check constant time instead of scanning
            // `episodeIds`.
            var episodeIdsHashSet = new HashSet<long>(episodeIds);

            // The head is captured before removal to tell whether it was among the removed ids.
            var currentEpisode = _episodesQueue.First();

            _episodesQueue.RemoveAll(element => episodeIdsHashSet.Contains(element.Id));

            var currentEpisodeUploaded = episodeIdsHashSet.Contains(currentEpisode.Id);

            if (currentEpisodeUploaded == false)
            {
                return;
            }

            // Stop then Start gives the new head a full countdown. For example, with queue `[5, 7,
            // 9]`, removing 5 restarts 3 minutes for 7, while removing 9 leaves the timer as it
            // was.
            _fileDeleteTimer.Stop();

            if (_episodesQueue.Count > 0)
            {
                _fileDeleteTimer.Start();
            }
        }
    }


    public ServerQueueStatusResponseDto GetQueueStatusForServer(Guid serverId)
    {
        lock (_locker)
        {
            // `RetryLater` is returned when the archive is not `Enabled`, the queue is empty, or
            // the head belongs to another server. Episodes go out one at a time across all
            // servers.
            var archiveReaderIsDisabled = _archiveEpisodesQueueManager.CurrentStatus != ArchiveStatus.Enabled;

            if (archiveReaderIsDisabled)
            {
                return new(ServerEpisodesQueueStatus.RetryLater);
            }

            var emptyResponse = _episodesQueue.Any() == false;

            if (emptyResponse)
            {
                return new(ServerEpisodesQueueStatus.RetryLater);
            }

            var readyEpisode = _episodesQueue.First();

            var currentEpisodeDoesntBelongToRequestedServer = readyEpisode.ServerId != serverId;

            if (currentEpisodeDoesntBelongToRequestedServer)
            {
                return new(ServerEpisodesQueueStatus.RetryLater);
            }

            var readyEpisodeDto = _mapper.Map<EpisodeQueueElementDto>(readyEpisode);
            var response = new ServerQueueStatusResponseDto(ServerEpisodesQueueStatus.EpisodeReadyForUpload, readyEpisodeDto);

            return response;
        }
    }

    /// <summary>
    /// When the service application starts we get the episodes from db. They will be uploaded in order.
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Subscribes before the initial load, so a restart raised meanwhile schedules a reload
        // that waits on the semaphore.
        _archiveEpisodesQueueManager.EpisodesDbEngineRestarted += OnEpisodesDbEngineRestarted;
        await _queueAccessSemaphore.WaitAsync(cancellationToken);

        try
        {
            await RestoreQueueStateFromDbAsync();
        }
        finally
        {
            _queueAccessSemaphore.Release();
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _archiveEpisodesQueueManager.EpisodesDbEngineRestarted -= OnEpisodesDbEngineRestarted;

        await _queueAccessSemaphore.WaitAsync(cancellationToken);

        try
        {
            ResetQueueInMemory();
        }
        finally
        {
            _queueAccessSemaphore.Release();
        }
    }

    private void ResetQueueInMemory()
    {
        lock (_locker)
        {
            _episodesQueue.Clear();
        }

        _fileDeleteTimer.Stop();
    }

    private async Task RestoreQueueStateFromDbAsync()
    {
        // When the archive is not `Enabled`, nothing is loaded and the queue stays empty until a
        // restart event runs another reload.
        var archiveReaderIsDisabled = _archiveEpisodesQueueManager.CurrentStatus != ArchiveStatus.Enabled;

        if (archiveReaderIsDisabled)
        {
            return;
        }

        await _serverClient.SynchronizeAsync();

        List<EpisodeData> episodes = await _episodeStatusRepository.GetEpisodesStatusInfo(EpisodeStatus.InQueue);

        var noEpisodesOnQueue = episodes.Any() == false;

        if (noEpisodesOnQueue)
        {
            return;
        }

        // Oldest `CreationTimeUtc` first, so the earliest-created episode becomes the head.
        var episodesOrdered = episodes.OrderBy(episode => episode.CreationTimeUtc);

        foreach (var episode in episodesOrdered)
        {
            AddEpisodeToQueue(episode);
        }

        // Callers reset the queue before this, so reaching here means at least one episode was
        // added and the timer has something to guard.
        _fileDeleteTimer.Start();
    }


    /// <summary>
    /// An `async void` handler. Everything is wrapped in try/catch because an exception escaping an
    /// `async void` method cannot be awaited and would surface on the thread pool.
    /// </summary>
    private async void FileDeleteTimerOnElapsed(object o, ElapsedEventArgs elapsedEventArgs)
    {
        try
        {
            // Stopped first so it cannot fire again while the repository update below is awaited.
            _fileDeleteTimer.Stop();

            EpisodeQueueElement readyToUploadEpisode;
            long episodeId;

            // The head is removed under the lock and its status is persisted afterwards, because
            // `await` is not allowed inside `lock`.
            lock (_locker)
            {
                readyToUploadEpisode = _episodesQueue.FirstOrDefault();
                if (readyToUploadEpisode == null)
                    return;
                episodeId = readyToUploadEpisode.Id;
                _episodesQueue.Remove(readyToUploadEpisode);
            }

            await _episodeStatusRepository.UpdateEpisodeStatus(episodeId, EpisodeStatus.ConnectionError);

            lock (_locker)
            {
                // Restarts only if episodes remain, giving the new head a full 3 minutes.
                if (_episodesQueue.Count > 0 && _fileDeleteTimer.Enabled == false)
                {
                    _fileDeleteTimer.Start();
                }
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error deleting an unloaded episode from the queue");
        }
    }

    private async Task EpisodesStorageRestarted()
    {
        // Waits for any in-flight start, stop or earlier reload so two rebuilds never interleave.
        await _queueAccessSemaphore.WaitAsync();

        try
        {
            // The in-memory list is discarded and rebuilt from the repository, so it matches the
            // database after the restart.
            ResetQueueInMemory();
            await RestoreQueueStateFromDbAsync();
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error reloading the queue after the episodes database restarted");
        }
        finally
        {
            _queueAccessSemaphore.Release();
        }
    }

    private async Task PauseEpisodeUploadAsync(long episodeId, EpisodeStatus newStatus)
    {
        try
        {
            await _episodeStatusRepository.UpdateEpisodeStatus(episodeId, newStatus);

            // The head is replaced with the stored copy of the paused episode. If the head is not
            // in the paused list, `First` throws, the error is logged and the queue is left
            // unchanged.
            var pausedEpisodes =
                await _episodeStatusRepository.GetEpisodesStatusInfo(EpisodeStatus.UploadingPaused);

            lock (_locker)
            {
                var currentEpisode = _episodesQueue.First();
                var currentEpisodeData = pausedEpisodes.First(x => x.Id == currentEpisode.Id);
                var currentElement = _mapper.Map<EpisodeQueueElement>(currentEpisodeData);
                _episodesQueue[0] = currentElement;
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error processing an episode conservation");
        }
    }

    private async Task HandleNotEnoughSpaceAsync()
    {
        try
        {
            List<EpisodeQueueElement> queuedEpisodes;

            lock (_locker)
            {
                // A snapshot is taken and the list cleared under the lock; the bulk status write
                // runs afterwards outside it. The caller has already stopped the timer.
                queuedEpisodes = _episodesQueue.ToList();
                _episodesQueue.Clear();
            }

            var episodeIds = queuedEpisodes.Select(x => x.Id);
            await _episodeStatusRepository.UpdateEpisodesStatus(episodeIds, EpisodeStatus.NotEnoughSpace);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error processing lack of disk space");
        }
    }
}
