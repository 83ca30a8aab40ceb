/*
 * Describes one queued episode: its numeric id, the server, camera and user it belongs to, and its
 * UTC start, end and actual end times.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ArchiveEpisodesService.Dtos
{
    public class EpisodeQueueElementDto
    {
        public long Id { get; init; }
        public Guid ServerId { get; init; }
        public Guid CameraId { get; init; }
        public Guid UserId { get; init; }

        public DateTime StartTimeUtc { get; init; }
        public DateTime EndTimeUtc { get; init; }
        public DateTime ActualEndTimeUtc { get; init; }
    }
}
