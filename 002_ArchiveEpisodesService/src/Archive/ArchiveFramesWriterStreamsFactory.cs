/*
 * Creates streams for writing frames into the local archive by passing the archive type and source
 * id straight to the injected local archive, so callers depend only on the factory interface.
 */
using System;
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.NewArchive;

namespace ArchiveEpisodesService.Archive;

/// <summary>
/// Фабрика потоков записи кадров в локальный архив
/// </summary>
public class ArchiveFramesWriterStreamsFactory : IArchiveFramesWriterStreamsFactory
{
    private readonly ILocalArchive _localArchive;

    public ArchiveFramesWriterStreamsFactory(ILocalArchive localArchive)
    {
        _localArchive = localArchive;
    }

    public IArchiveFramesWriterStream CreateFramesWriterStream(ArchiveTypes archiveType, Guid srcId)
    {
        return _localArchive.CreateFramesWriterStream(archiveType, srcId);
    }
}
