/*
 * SignalR hub, guarded by BasicAuthorization, that moves episode frames in both directions. An
 * upload is accepted only for the episode the queue manager currently marks as ready. The hub
 * resolves a saver for it in a scope that lasts for the call and delegates the frame stream to
 * that saver. Failures are returned as EpisodeUploadStatus values, not thrown. A download looks up
 * the episode, points the read parameters at its internal camera and streams frames from the
 * preserved archive until they run out or the client cancels.
 */
using ArchiveEpisodesService.Archive;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Services;
using AutoMapper;
using LongTermArchiveService.Archive.Archiving;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using ArchiveEpisodesService.Authorization;
namespace ArchiveEpisodesService.Hub;

[BasicAuthorization]
class ArchiveEpisodesServiceHub : Microsoft.AspNetCore.SignalR.Hub<IArchiveEpisodesServiceClientHub>
{
    private readonly IArchiveFramesReadEnumeratorFactory _archiveFramesReadEnumeratorFactory;
    /// <summary>
    /// Supplies the single episode currently ready to upload, which gates UploadArchiveEpisode.
    /// </summary>
    private readonly IEpisodeQueueManager _episodeQueueManager;
    private readonly IEpisodeRepository _episodeRepository;
    private readonly IMapper _mapper;
    /// <summary>
    /// Used to open a fresh scope for each upload, so scoped savers do not outlive the call.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger _logger;
    
    public ArchiveEpisodesServiceHub(
        IArchiveFramesReadEnumeratorFactory archiveFramesReadEnumeratorFactory,
        IEpisodeQueueManager episodeQueueManager,
        IEpisodeRepository episodeRepository,
        IMapper mapper, IServiceProvider serviceProvider,
        ILogger logger)
    {
        _archiveFramesReadEnumeratorFactory = archiveFramesReadEnumeratorFactory;
        _episodeRepository = episodeRepository;
        _mapper = mapper;
        _serviceProvider = serviceProvider;
        _logger = logger;
        _episodeQueueManager = episodeQueueManager;
    }

    public async Task<EpisodeUploadStatus> UploadArchiveEpisode(
        long episodeId,
        IAsyncEnumerable<RawFrameWrapperDto> framesStream)
    {
        // The using declaration disposes the scope when the method returns, which happens only
        // after the awaited upload has finished.
        using var scope = _serviceProvider.CreateScope();

        var episodeSaverFactory = scope.ServiceProvider.GetService<IEpisodeSaverFactory>();
        if (episodeSaverFactory == null)
        {
            _logger.Error("IEPISODESAURFACTORY instance creation error");
            return EpisodeUploadStatus.UnknownError;
        }

        var activeEpisode = _episodeQueueManager.CurrentReadyToUploadEpisode;
        if (activeEpisode == null)
        {
            _logger.Error($"In the queue there are no ready to preserve episodes");
            return EpisodeUploadStatus.EpisodeNotFound; //episode not active
        }

        // A mismatched id returns QueueError, so a client cannot upload any episode except the one
        // at the front of the queue.
        if (activeEpisode.Id != episodeId)
        {
            _logger.Error("Error trying to save the episode." +
                          "The episode identifier does not coincide with the identifiers ready to be preserved." +
                         $" Current Episode Ready to Conservation: {activeEpisode.Id}" +
                         $" Attempt to maintain an episode: {episodeId}");
            return EpisodeUploadStatus.QueueError;
        }

        var episodeSaver = episodeSaverFactory.CreateEpisodeSaver(activeEpisode);
        if (episodeSaver == null)
        {
            _logger.Error("IEPISODESAUR instance creation error");
            return EpisodeUploadStatus.UnknownError;
        }

        // Passing Clients.Caller lets the saver send progress or status back to the uploading
        // connection; its status is returned unchanged.
        var uploadStatus = await episodeSaver.UploadArchiveEpisodeAsync(framesStream, Clients.Caller);
        return uploadStatus;
    }
    

    /// <summary>
    /// Frames are produced lazily and streamed to the client as they are yielded. The
    /// EnumeratorCancellation attribute binds the token to cancellation of the stream.
    /// </summary>
    public async IAsyncEnumerable<RawFrameWrapperDto> DownloadArchiveEpisode(
        Guid downloadId,
        long episodeId,
        DateTime startTime,
        ArchiveFramesReceiverParamsDto archiveFramesReceiverParamsDto,
        int bufferedReadPortion,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        
        Console.WriteLine(startTime > DateTime.MinValue ? $"Request to download episode {episodeId} from time {startTime}" : $"Request to download episode {episodeId}");
        
        var framesReceiverParams = _mapper.Map<ArchiveFramesReceiverParams>(archiveFramesReceiverParamsDto);
        // When no episode exists, the status goes to the caller through a separate callback keyed
        // by downloadId, and the stream ends with no frames.
        var episodeData = await _episodeRepository.GetAsync(episodeId);
        if (episodeData == null)
        {
            await Clients.Caller.SendDownloadStatusAsync(downloadId, EpisodeDownloadStatus.EpisodeNotFound);
            yield break;
        }

        // The with-expression produces a copy that differs only in ChannelId, so reading uses the
        // episode's stored camera rather than the client's channel.
        framesReceiverParams = framesReceiverParams with { ChannelId = episodeData.InternalCameraId };
        var archiveFramesEnumerator = _archiveFramesReadEnumeratorFactory.CreateArchiveFramesReaderEnumerator(
            framesReceiverParams,
            bufferedReadPortion,
            LongTermArchiveService.Archive.NewArchive.ArchiveTypes.ArchivePreserved,
            cancellationToken);
        
        // The token is checked before each read and is also passed into the read. The loop ends
        // when MoveToNextFrameAsync returns false.
        while (!cancellationToken.IsCancellationRequested && await archiveFramesEnumerator.MoveToNextFrameAsync(cancellationToken))
        {
            yield return _mapper.Map<RawFrameWrapperDto>(archiveFramesEnumerator.CurrentFrame);    
        }
    }
}
