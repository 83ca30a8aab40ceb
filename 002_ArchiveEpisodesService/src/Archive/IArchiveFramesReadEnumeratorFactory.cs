/*
 * Builds a frame read enumerator for one archive type from receiver parameters, a buffered read
 * portion and a cancellation token for the read.
 */
using System.Threading;
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.NewArchive;

namespace ArchiveEpisodesService.Archive;

internal interface IArchiveFramesReadEnumeratorFactory
{
    IArchiveFramesReadEnumerator CreateArchiveFramesReaderEnumerator(ArchiveFramesReceiverParams framesReceiverParams, int bufferedReadPortion,
        ArchiveTypes archiveType, CancellationToken archiveReadingCancellationToken);
}
