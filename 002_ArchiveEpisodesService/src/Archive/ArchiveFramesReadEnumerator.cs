/*
 * Reads the video frames of one channel forward from a start time out of an archive, one frame per
 * call. The frame stream is opened lazily on the first MoveToNextFrameAsync call and then reused,
 * so each later call continues where the previous one stopped. CurrentFrame holds the result of
 * the last read. Either cancellation token, the per-call one or the one given at construction,
 * ends reading by returning false.
 */
using System.Threading;
using System.Threading.Tasks;
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.NewArchive;
using LongTermArchiveService.Archive.RealTimeFrameProviding;

namespace ArchiveEpisodesService.Archive;

/// <summary>
/// Чтение кадров канала из архива, начиная со времени начала, вперёд
/// </summary>
internal class ArchiveFramesReadEnumerator : IArchiveFramesReadEnumerator
{
    private readonly IArchiveReader _archiveReader;
    private readonly ArchiveFramesReceiverParams _framesReceiverParams;
    private readonly ArchiveTypes _archiveType;
    private readonly CancellationToken _archiveReadingCancellationToken;
    /// <summary>
    /// Null until the first read; it is opened once and never reset, so this enumerator cannot
    /// restart reading from the start time.
    /// </summary>
    private IRawFramesStream _framesStream;

    public ArchiveFramesReadEnumerator(IArchiveReader archiveReader, ArchiveFramesReceiverParams framesReceiverParams,
        int bufferedReadPortion, ArchiveTypes archiveType, CancellationToken archiveReadingCancellationToken)
    {
        _archiveReader = archiveReader;
        _framesReceiverParams = framesReceiverParams;
        _archiveType = archiveType;
        _archiveReadingCancellationToken = archiveReadingCancellationToken;
    }

    public RawFrameWrapper CurrentFrame { get; private set; }

    public Task<bool> MoveToNextFrameAsync(CancellationToken token)
    {
        // Checked before the stream is opened, so an enumerator cancelled from the start never
        // opens an archive stream.
        if (token.IsCancellationRequested || _archiveReadingCancellationToken.IsCancellationRequested)
        {
            return Task.FromResult(false);
        }

        _framesStream ??= OpenFramesStream();
        var isFrameRead = _framesStream.TryReadNextFrame(out var frame);
        // Assigned whatever TryReadNextFrame produced, even when it returned false.
        CurrentFrame = frame;
        return Task.FromResult(isFrameRead);
    }

    private IRawFramesStream OpenFramesStream()
    {
        // Always asks for video media of the configured archive type and channel.
        var description = new MediaDescription(_archiveType, MediaTypes.Video, _framesReceiverParams.ChannelId);
        using var reader = _archiveReader.TryCreateNewArchiveMediaReader(description);
        // Positions the stream at the channel's video start time, where forward reading begins.
        var mediaStream = reader.OpenStream(_framesReceiverParams.VideoStartTimeUtc);
        return _archiveReader.CreateRawFramesStream(mediaStream, description);
    }
}
