/*
 * Pull-style reader of archived frames, where callers await MoveToNextFrameAsync with a
 * cancellation token and then read CurrentFrame.
 */
using System.Threading;
using System.Threading.Tasks;
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.NewArchive;
using LongTermArchiveService.Archive.RealTimeFrameProviding;

namespace ArchiveEpisodesService.Archive;

internal interface IArchiveFramesReadEnumerator
{
    public RawFrameWrapper CurrentFrame { get; }

    Task<bool> MoveToNextFrameAsync(CancellationToken token);
}
