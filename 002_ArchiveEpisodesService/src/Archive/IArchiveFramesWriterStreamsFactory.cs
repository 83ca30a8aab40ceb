/*
 * Creates a frame writer stream for one source id in a given archive type.
 */
using System;
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.NewArchive;

namespace ArchiveEpisodesService.Archive;

public interface IArchiveFramesWriterStreamsFactory
{
    IArchiveFramesWriterStream CreateFramesWriterStream(ArchiveTypes archiveType, Guid srcId); 
}
