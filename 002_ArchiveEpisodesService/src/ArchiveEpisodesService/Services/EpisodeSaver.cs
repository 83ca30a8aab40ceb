/*
 * Receives a stream of frame DTOs for one queued episode, writes them into the temporary archive
 * through a writer stream and records the outcome as episode statuses through the queue manager.
 * Before writing, InitArchiveFramesWriterStream opens the writer and, when the episode already
 * holds archived frames, replays them from the archive so the writer's chain and
 * _lastProcessedSeqNumber continue from where the earlier upload stopped. Incoming frames are then
 * filtered by sequence number and written, with a hub status message every ten frames and on the
 * end-of-archive marker. The episode moves to Uploading at the start and ends as Uploaded,
 * ArchiveNotFound, ConnectionError, NotEnoughSpace, UnknownError or UploadingPaused.
 */
using ArchiveEpisodesService.Archive;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Hub;
using ArchiveEpisodesService.Models;
using AutoMapper;
using LongTermArchiveService.Archive.NewArchive;
using LongTermArchiveService.Archive.RealTimeFrameProviding;
using Serilog;
using ArchiveFramesReceiverParams = LongTermArchiveService.Archive.Archiving.ArchiveFramesReceiverParams;
using ArchvieFrameWriteStatus = LongTermArchiveService.Archive.Archiving.ArchvieFrameWriteStatus;

namespace ArchiveEpisodesService.Services;

internal class EpisodeSaver : IEpisodeSaver
{
    /// <summary>
    /// Number of counted frames between two hub status messages; the counter is incremented before
    /// the check, so messages go out on the 10th, 20th, 30th frame and so on.
    /// </summary>
    private const int PackageSize = 10;
    /// <summary>
    /// Milliseconds (60 seconds) allowed for the writer to finish the last frame after a successful
    /// upload.
    /// </summary>
    private const int DownloadFramesTimeout = 60000;
    private readonly IArchiveFramesWriterStreamsFactory _archiveFramesWriterStreamsFactory;
    private readonly IArchiveFramesReadEnumeratorFactory _archiveFramesReadEnumeratorFactory;
    private readonly IEpisodeQueueManager _episodeQueueManager;
    private readonly IMapper _mapper;

    private readonly EpisodeQueueElement _currentEpisode;
    private readonly ILogger _logger;
    /// <summary>
    /// Sequence number of the last frame written or replayed; 0 means none yet, which lets the next
    /// frame through the filter unconditionally.
    /// </summary>
    private long _lastProcessedSeqNumber;

    /// <summary>
    /// Set only when the end-of-archive marker arrives; a stream that ends without it counts as a
    /// connection error.
    /// </summary>
    private bool _isEpisodeSavedSuccessfully;
    /// <summary>
    /// While true, the outer finally turns any exit into UploadingPaused; every path that sets a
    /// final status clears it first.
    /// </summary>
    private bool _isEpisodeSavingInProgress;

    public EpisodeSaver(
        EpisodeQueueElement episode,
        IEpisodeQueueManager episodeQueueManager,
        IArchiveFramesWriterStreamsFactory archiveFramesWriterStreamsFactory,
        IArchiveFramesReadEnumeratorFactory archiveFramesReadEnumeratorFactory,
        IMapper mapper,
        ILogger logger
    )
    {
        _currentEpisode = episode;
        _episodeQueueManager = episodeQueueManager;
        _archiveFramesWriterStreamsFactory = archiveFramesWriterStreamsFactory;
        _mapper = mapper;
        _logger = logger;
        _archiveFramesReadEnumeratorFactory = archiveFramesReadEnumeratorFactory;
    }

    public async Task<EpisodeUploadStatus> UploadArchiveEpisodeAsync(
        IAsyncEnumerable<RawFrameWrapperDto> framesStream,
        IArchiveEpisodesServiceClientHub archiveEpisodesServiceClientHub)
    {
        try
        {
            _logger.Information($"Start recording archive episode {_currentEpisode.Id}");
            await _episodeQueueManager.UpdateEpisodeStatusAsync(_currentEpisode.Id, EpisodeStatus.Uploading);
            _isEpisodeSavingInProgress = true;
            // Reset before InitArchiveFramesWriterStream, which may raise it again from the
            // replayed frames; reversing the order would discard the replayed position.
            _lastProcessedSeqNumber = 0;
            int packageSavedFramesCount = 0;
            // An episode whose ActualEndTimeUtc still equals StartTimeUtc has nothing archived;
            // EpisodesService.CreateEpisodeAsync sets them equal on creation.
            var isNoFrameArchivedYet = _currentEpisode.ActualEndTimeUtc.Equals(_currentEpisode.StartTimeUtc);
            var archiveWriterStream = await InitArchiveFramesWriterStream(_currentEpisode);
            try
            {
                await foreach (var frame in framesStream)
                {
                    // The marker is not written; it triggers a final status message and stops
                    // reading.
                    if (frame.IsEndOfArchive)
                    {
                        await archiveEpisodesServiceClientHub.SendFramesPackageUploadStatus();
                        _isEpisodeSavedSuccessfully = true;
                        break;
                    }

                    // Every non-marker frame is counted here, including frames the sequence filter
                    // below drops.
                    if (++packageSavedFramesCount == PackageSize)
                    {
                        await archiveEpisodesServiceClientHub.SendFramesPackageUploadStatus();
                        packageSavedFramesCount = 0;
                    }

                    var receivedFrame = _mapper.Map<RawFrameWrapper>(frame);

                    // A frame is written if nothing was processed yet, if it directly follows the
                    // last number, or if it has no dependencies. Example: last = 41; frame 43 with
                    // one dependency is dropped and the last number stays 41, so later dependent
                    // frames are dropped too until frame 42 or a frame with no dependencies
                    // arrives.
                    if (_lastProcessedSeqNumber == 0 || receivedFrame.Id.NumInSeq == _lastProcessedSeqNumber + 1 ||
                        receivedFrame.DependenciesCount <= 0)
                    {
                        // Only the two failure statuses below are acted on; any other value is
                        // treated as a written frame.
                        var frameWriteStatus = archiveWriterStream.TryWriteAsync(receivedFrame);
                        if (frameWriteStatus == ArchvieFrameWriteStatus.FramesQueueBroken)
                        {
                            _logger.Error("Error while maintaining the Episode frame.The sequence of frames is broken.");
                            await _episodeQueueManager.UpdateEpisodeStatusAsync(_currentEpisode.Id,
                                EpisodeStatus.UnknownError);
                            _isEpisodeSavingInProgress = false;
                            // The early return still passes through the finally blocks, so the
                            // writer is closed.
                            return EpisodeUploadStatus.UnknownError;
                        }

                        if (frameWriteStatus == ArchvieFrameWriteStatus.NotEnoughSpace)
                        {
                            _logger.Error("Error while maintaining the Episode frame.Perhaps lacking space on the disk.");
                            await _episodeQueueManager.UpdateEpisodeStatusAsync(_currentEpisode.Id,
                                EpisodeStatus.NotEnoughSpace);
                            _isEpisodeSavingInProgress = false;
                            return EpisodeUploadStatus.NotEnoughSpace;
                        }

                        if (isNoFrameArchivedYet)
                            isNoFrameArchivedYet = false;

                        _lastProcessedSeqNumber = receivedFrame.Id.NumInSeq;
                    }
                }
            }
            finally
            {
                try
                {
                    // Waiting for the last frame happens only after the marker; on failure paths
                    // the stream is just closed.
                    if (_isEpisodeSavedSuccessfully)
                    {
                        using(var cts = new CancellationTokenSource())
                        {
                            cts.CancelAfter(DownloadFramesTimeout);
                            await archiveWriterStream.WaitWritingLastFrameAsync(cts.Token);
                        }
                    }
                }
                finally
                {
                    // Runs on every path out of the loop, including the early returns and
                    // exceptions.
                    archiveWriterStream.CloseStream();
                }
            }

            // Cleared here so the outer finally does not overwrite the status set below with
            // UploadingPaused.
            _isEpisodeSavingInProgress = false;
            if (!_isEpisodeSavedSuccessfully)
            {
                // Stream ended without the end-of-archive marker; the status records a connection
                // error, while the caller receives UnknownError.
                await _episodeQueueManager.UpdateEpisodeStatusAsync(_currentEpisode.Id, EpisodeStatus.ConnectionError);
                return EpisodeUploadStatus.UnknownError;
            }

            // Marker received but no frame was ever written now or in an earlier upload.
            if (isNoFrameArchivedYet)
            {
                await _episodeQueueManager.UpdateEpisodeStatusAsync(_currentEpisode.Id, EpisodeStatus.ArchiveNotFound);
                return EpisodeUploadStatus.ArchiveNotFound;
            }

            await _episodeQueueManager.UpdateEpisodeStatusAsync(_currentEpisode.Id, EpisodeStatus.Uploaded);
            return EpisodeUploadStatus.SuccessfullyUploaded;
        }
        catch (Exception e)
        {
            // Reached for any exception, including one from InitArchiveFramesWriterStream or the
            // last-frame wait.
            _logger.Error(e, "Error while maintaining an archive episode");
            return EpisodeUploadStatus.UnknownError;
        }
        finally
        {
            // Still true only if an exception escaped after the status became Uploading, so the
            // episode is left as UploadingPaused instead of Uploading.
            if (_isEpisodeSavingInProgress)
                await _episodeQueueManager.UpdateEpisodeStatusAsync(_currentEpisode.Id,
                    EpisodeStatus.UploadingPaused);
        }
    }

    /// <summary>
    /// Creates a Temporary archive writer for the episode's camera id. For a fresh episode it is
    /// returned as is; otherwise archived frames from ActualEndTimeUtc onward are read and passed
    /// to TryPrepareChainAsync, so the writer can continue the existing chain. A rejected frame or
    /// any read error closes the writer and rethrows, which the caller turns into UnknownError and
    /// UploadingPaused.
    /// </summary>
    private async Task<LongTermArchiveService.Archive.Archiving.IArchiveFramesWriterStream> InitArchiveFramesWriterStream(
        EpisodeQueueElement currentReadyToUploadEpisode)
    {
        var internalCameraId = currentReadyToUploadEpisode.InternalCameraId;
        var archiveWriterStream =
            _archiveFramesWriterStreamsFactory.CreateFramesWriterStream(ArchiveTypes.Temporary, internalCameraId);
        if (currentReadyToUploadEpisode.ActualEndTimeUtc == currentReadyToUploadEpisode.StartTimeUtc)
            return archiveWriterStream;
        _logger.Information("Initialization of the recording flow to the archive for dirty episode " +
                            $"ActualTime = {currentReadyToUploadEpisode.ActualEndTimeUtc} " +
                            $"StartTime = {currentReadyToUploadEpisode.StartTimeUtc}");
        // Video and sound are both read forward from the last archived time on the same channel
        // the writer uses.
        var archiveFramesReceiverParams = new ArchiveFramesReceiverParams
        {
            Speed = 2,
            ChannelId = internalCameraId,
            OneVideoFrameOnly = true,
            IsForward = true,
            SoundStartTimeUtc = currentReadyToUploadEpisode.ActualEndTimeUtc,
            VideoStartTimeUtc = currentReadyToUploadEpisode.ActualEndTimeUtc,
            ForceOnlyI = false,
            SearchType = SearchTypes.FramesWithDependenciesBehind,
            CanSkipFrames = false
        };
        var readEnumerator =
            _archiveFramesReadEnumeratorFactory.CreateArchiveFramesReaderEnumerator(
                archiveFramesReceiverParams,
                0,
                ArchiveTypes.Temporary,
                CancellationToken.None);
        try
        {
            while (await readEnumerator.MoveToNextFrameAsync(CancellationToken.None))
            {
                if (!archiveWriterStream.TryPrepareChainAsync(readEnumerator.CurrentFrame))
                    throw new Exceptions.IncorrectFramesSequenceExceptions(
                        "Error initializing the recording flow into the archive.Invalid frame sequence");
                // After the loop this holds the number of the last replayed frame, so the first
                // uploaded frame must follow it or have no dependencies.
                _lastProcessedSeqNumber = readEnumerator.CurrentFrame.Id.NumInSeq;
            }
        }
        catch
        {
            archiveWriterStream.CloseStream();
            throw;
        }

        return archiveWriterStream;
    }
}
