/*
 * Holds the drive settings for the episode archive and compares two configurations by value
 * through the drive's own Equals.
 */
namespace ArchiveEpisodesService.Archive.Configuration;

/// <summary>
/// Конфигурация архива
/// </summary>
public class ArchiveStorageConfiguration
{
    public ArchiveStorageDriveConfiguration ArchiveEpisodesDrive { get; init; }

    public bool Equals(ArchiveStorageConfiguration other)
    {
        if (other == null)
        {
            return false;
        }
        
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Two configurations with no drive set count as equal, and a missing drive never equals a
        // set one.
        if (ArchiveEpisodesDrive == null)
        {
            return other.ArchiveEpisodesDrive == null;
        }
        
        return this.ArchiveEpisodesDrive.Equals(other.ArchiveEpisodesDrive);
    }
}
