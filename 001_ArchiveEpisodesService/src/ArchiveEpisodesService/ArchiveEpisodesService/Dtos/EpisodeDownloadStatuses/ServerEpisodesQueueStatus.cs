/*
 * Queue states for a server: retry later, or episode ready for upload.
 */
namespace ArchiveEpisodesService.Dtos
{
    public enum ServerEpisodesQueueStatus
    {
        RetryLater = 0,
        EpisodeReadyForUpload = 1
    }
}
