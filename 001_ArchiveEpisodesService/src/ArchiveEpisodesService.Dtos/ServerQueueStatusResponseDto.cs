namespace ArchiveEpisodesService.Dtos
{
    
    public class ServerQueueStatusResponseDto
    {
        public ServerEpisodesQueueStatus Status { get; init; }
        public EpisodeQueueElementDto? CurrentReadyToUploadEpisode { get; init; }
    }
}
