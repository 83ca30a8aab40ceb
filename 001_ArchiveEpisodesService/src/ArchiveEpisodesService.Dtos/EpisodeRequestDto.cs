/*
 * Input for creating an episode: the camera, user and server ids, UTC creation, start and end
 * times, and a free-text comment.
 */
using System;

namespace ArchiveEpisodesService.Dtos
{
    public class EpisodeRequestDto
    {
        public DateTime CreationTimeUtc { get; init; }
        public DateTime StartTimeUtc { get; init; }
        public DateTime EndTimeUtc { get; init; }
        public Guid CameraId { get; init; }
        public Guid UserId { get; init; }
        public Guid ServerId { get; init; }
        public string Comment { get; init; }
    }
}
