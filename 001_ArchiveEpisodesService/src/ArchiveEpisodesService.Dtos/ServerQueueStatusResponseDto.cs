/*
 * Reports a server's episode queue status, optionally with the queue element that is currently
 * ready to upload.
 */
namespace ArchiveEpisodesService.Dtos
{
    
    public class ServerQueueStatusResponseDto
    {
        /// <summary>
        /// The episode argument defaults to null, so a caller may pass only the status.
        /// </summary>
        public ServerQueueStatusResponseDto(ServerEpisodesQueueStatus status, EpisodeQueueElementDto currentReadyToUploadEpisode = null)
        {
            Status = status;
            CurrentReadyToUploadEpisode = currentReadyToUploadEpisode;
        }

        public ServerEpisodesQueueStatus Status { get; init; }
        public EpisodeQueueElementDto? CurrentReadyToUploadEpisode { get; init; }
    }
}
