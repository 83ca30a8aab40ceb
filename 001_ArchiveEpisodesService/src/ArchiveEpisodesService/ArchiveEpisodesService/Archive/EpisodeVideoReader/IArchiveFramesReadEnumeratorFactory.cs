/*
 * Declares creation of an archive frame read enumerator from four inputs: receiver parameters, a
 * buffered read portion size, an archive type, and a cancellation token scoped to that reading.
 */
using LongTermArchiveService.Archive;
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.NewArchive;
using LongTermArchiveService.Archive.RealTimeFrameProviding;
using System.Threading;

namespace ArchiveEpisodesService.Archive
{
    internal interface IArchiveFramesReadEnumeratorFactory
    {
        IArchiveFramesReadEnumerator CreateArchiveFramesReaderEnumerator(
            ArchiveFramesReceiverParams framesReceiverParams,
            int bufferedReadPortion,
            ArchiveTypes archiveType,
            CancellationToken archiveReadingCancellationToken);
    }
}
