/*
 * Internal interface that pairs a cancellable asynchronous check for an available frame with
 * access to the current raw frame.
 */
using System.Threading;
using System.Threading.Tasks;
using LongTermArchiveService.Archive.RealTimeFrameProviding;

namespace ArchiveEpisodesCore {
    internal interface IRawFrameSource {
        RawFrameWrapper CurrentRawFrame();
        Task<bool> IsFrameAvailableAsync(CancellationToken cancellationToken);
    }
}
