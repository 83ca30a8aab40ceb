/*
 * Declares one operation for checking the archive storage configuration.
 */
using LongTermArchiveService.Archive.NewArchive;

namespace ArchiveHosting
{
    public interface IArchiveStorageConfigurationWatcher
    {
        void CheckIfArchiveStorageConfigurationChanged();
    }
}
