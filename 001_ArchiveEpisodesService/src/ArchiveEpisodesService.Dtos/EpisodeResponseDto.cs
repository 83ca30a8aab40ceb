/*
 * An episode as sent to clients: its numeric id, the same fields as a creation request, a status
 * from the models enum and an integer size.
 */
using System;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.Dtos
{
    public class EpisodeResponseDto
    {
        public long Id { get; init; }

        public DateTime CreationTimeUtc { get; init; }
        public DateTime StartTimeUtc { get; init; }
        public DateTime EndTimeUtc { get; init; }

        public Guid CameraId { get; init; }
        public Guid UserId { get; init; }
        public Guid ServerId { get; init; }

        public string Comment { get; init; }

        public EpisodeStatus Status { get; init; }

        public int Size { get; init; }
    }
}
