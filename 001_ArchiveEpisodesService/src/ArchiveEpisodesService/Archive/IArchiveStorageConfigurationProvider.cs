/*
 * Returns the archive storage configuration on request and announces changes through an event that
 * carries the new configuration.
 */
using ArchiveEpisodesService.Archive.Configuration;
using System;

namespace ArchiveEpisodesService.Archive
{
    public interface IArchiveStorageConfigurationProvider
    {
        event Action<ArchiveStorageConfiguration> ArchiveStorageConfigurationChanged;
        
        ArchiveStorageConfiguration GetArchiveStorageConfiguration();
    }
}
