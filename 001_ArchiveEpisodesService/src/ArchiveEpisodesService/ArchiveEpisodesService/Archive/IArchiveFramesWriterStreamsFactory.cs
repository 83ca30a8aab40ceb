/*
 * Declares creation of a frame writer stream for a given archive type and source Guid.
 */
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.NewArchive;
using System;

namespace ArchiveEpisodesService.Archive
{
    public interface IArchiveFramesWriterStreamsFactory
    {
        IArchiveFramesWriterStream CreateFramesWriterStream(ArchiveTypes archiveType, Guid srcId);
    }
}
