/*
 * Upload result values; SuccessfullyUploaded is zero, so a default-initialized status reads as
 * success rather than an error.
 */
namespace ArchiveEpisodesService
{
    public enum EpisodeUploadStatus
    {
        SuccessfullyUploaded = 0,
        UploadPaused = 1,
        Unauthorized = 2,
        EpisodeNotFound = 3,
        NotEnoughSpace = 4,
        ConnectionLost = 5,
        UnknownError = 6,
        QueueError = 7,
        ArchiveNotFound = 8
    }
}
