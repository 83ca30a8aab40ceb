/*
 * Supplies the current archive storage configuration and raises an event carrying the new
 * configuration when it changes.
 */
using System;
using ArchiveEpisodesService.Archive.Configuration;

namespace ArchiveEpisodesService.Archive;

public interface IArchiveStorageConfigurationProvider
{
    event Action<ArchiveStorageConfiguration> ArchiveStorageConfigurationChanged;
    ArchiveStorageConfiguration GetArchiveStorageConfiguration();
}
