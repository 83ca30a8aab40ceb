/*
 * Drive state values; Ok is zero and therefore the default value.
 */
namespace ArchiveEpisodesService.Models
{
    public enum DriveStatus
    {
        Ok = 0,
        NotFound = 1
    }
}
