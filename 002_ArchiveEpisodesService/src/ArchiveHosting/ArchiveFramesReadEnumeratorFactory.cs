using System.Threading;
using ArchiveEpisodesService.Archive;
using LongTermArchiveService.Archive.Archiving;

namespace ArchiveHosting
{
    internal class ArchiveFramesReadEnumeratorFactory : IArchiveFramesReadEnumeratorFactory
    {
        private readonly IArchiveReader _archive;
        public ArchiveFramesReadEnumeratorFactory(IArchiveReader archive)
        {
            _archive = archive;
        }
        public IArchiveFramesReadEnumerator CreateArchiveFramesReaderEnumerator(ArchiveFramesReceiverParams
                camSettings, int frameQueueRetryDelayMs, LongTermArchiveService.Archive.NewArchive.ArchiveTypes recordType, CancellationToken token)
        {
            var frameReceiver = new ArchiveFramesReadEnumerator(_archive, camSettings, frameQueueRetryDelayMs, recordType, token);
            return frameReceiver;
        }
    }
}
