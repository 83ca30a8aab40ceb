using System.Threading;
using LongTermArchiveService.Archive.Archiving;

namespace ArchiveHosting
{
    internal class ArchiveFramesReceiverFactory : ArchiveFramesReceiverFactoryBase
    {
        private readonly NLUt99ESIEphwgtomFR.ArchiveServiceOptions _archive;
        public ArchiveFramesReceiverFactory(NLUt99ESIEphwgtomFR.ArchiveServiceOptions archive)
        {
            _archive = archive;
        }
        public ArchiveReceiverResult CreateReceiver(ArchiveFramesReceiverParams
                camSettings, int frameQueueRetryDelayMs, LongTermArchiveService.Archive.NewArchive.ArchiveTypes recordType, CancellationToken token)
        {
            var frameReceiver = new ArchiveFramesReceiver(_archive, camSettings, frameQueueRetryDelayMs, recordType, token);
            return frameReceiver;
        }
    }
}
