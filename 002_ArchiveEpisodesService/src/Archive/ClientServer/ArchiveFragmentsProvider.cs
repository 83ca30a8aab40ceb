/*
 * Looks up the recorded video fragments of one channel within a time window through the injected
 * archive reader and returns them as a list. Any failure is logged and then rethrown.
 */
using System;
using System.Collections.Generic;
using LongTermArchiveService.Archive;
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.NewArchive;

namespace ArchiveEpisodesService.Archive.ClientServer;

/// <summary>
/// Провайдер фрагментов архива
/// </summary>
internal class ArchiveFragmentsProvider
{
    private readonly IArchiveReader _archiveReader;

    public ArchiveFragmentsProvider(IArchiveReader archiveReader)
    {
        _archiveReader = archiveReader;
    }

    public List<RecordFragment> GetFragments(Guid channelId, DateTime fromTime, DateTime toTime, ArchiveTypes archiveType = ArchiveTypes.DeepArchive)
    {
        try
        {
            // The media type is always Video, and the archive type defaults to DeepArchive. The
            // reader is disposed when the method leaves, after FindFragments has produced the
            // list.
            using var reader = _archiveReader.TryCreateNewArchiveMediaReader(new MediaDescription(archiveType, MediaTypes.Video, channelId));

            var fragments = reader.FindFragments(fromTime, toTime);

            return fragments;
        }
        catch (Exception ex)
        {
            AlrLogMgr.LogException(ex, "Error getting fragments from archive");
            // A bare throw rethrows the same exception with its stack trace kept, so callers still
            // see the failure after it is logged.
            throw;
        }
    }
}
