/*
 * Declares a cursor over archive frames. Each awaited MoveToNextFrameAsync call reports through
 * its bool, and CurrentFrame exposes the frame.
 */
using LongTermArchiveService.Archive.RealTimeFrameProviding;
using System.Threading.Tasks;
using System.Threading;

namespace ArchiveEpisodesService.Archive
{
    internal interface IArchiveFramesReadEnumerator
    {
        RawFrameWrapper CurrentFrame { get; }

        Task<bool> MoveToNextFrameAsync(CancellationToken token);
    }
}
