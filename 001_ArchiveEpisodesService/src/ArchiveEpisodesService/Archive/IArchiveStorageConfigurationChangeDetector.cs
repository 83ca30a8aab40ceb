/*
 * Declares one call that checks whether the archive storage configuration has changed.
 */
namespace ArchiveEpisodesService.Archive
{
    public interface IArchiveStorageConfigurationChangeDetector
    {
        void CheckIfArchiveStorageConfigurationChanged();
    }
}
