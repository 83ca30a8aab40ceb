/*
 * Creates frame-read enumerators over the archive. The single IArchiveReader passed to the
 * constructor is handed to every enumerator, together with each call's frame parameters, buffered
 * read portion, archive type and cancellation token.
 */
using System.Threading;
using ArchiveEpisodesService.Archive;
using LongTermArchiveService.Archive.Archiving;

namespace ArchiveHosting
{
    internal class ArchiveFramesReadEnumeratorFactory : IArchiveFramesReadEnumeratorFactory
    {
        private readonly IArchiveReader _archiveReader;
        public ArchiveFramesReadEnumeratorFactory(IArchiveReader archiveReader)
        {
            _archiveReader = archiveReader;
        }
        public IArchiveFramesReadEnumerator CreateArchiveFramesReaderEnumerator(ArchiveFramesReceiverParams
                framesReceiverParams, int bufferedReadPortion, LongTermArchiveService.Archive.NewArchive.ArchiveTypes archiveType, CancellationToken archiveReadingCancellationToken)
        {
            // A new enumerator is built per call; only the reader is shared between them.
            return new ArchiveFramesReadEnumerator(_archiveReader, framesReceiverParams, bufferedReadPortion, archiveType, archiveReadingCancellationToken);
        }
    }
}
