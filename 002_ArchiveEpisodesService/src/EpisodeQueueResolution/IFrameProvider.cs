/*
 * Declares a frame source that is started asynchronously and then queried for its current raw
 * frame.
 */
using LongTermArchiveService.Archive.RealTimeFrameProviding;
using System.Threading;
using System.Threading.Tasks;


namespace EpisodeQueueResolution
{


    internal interface IFrameProvider
    {
        Task<bool> StartFrameProvider(CancellationToken token);
        RawFrameWrapper CurrentRawFrame();
    }


}
