/*
 * Holds an episode's ids and time bounds in init-only properties, fixed after initialization; it
 * carries no comment, status or size.
 */
using System;

namespace ArchiveEpisodesService.Models;

public class EpisodeQueueElement
{
    public long Id { get; init; }
    public Guid ServerId { get; init; }
    public Guid CameraId { get; init; }
    public Guid UserId { get; init; }
    public DateTime CreationTimeUtc { get; init; }
    public DateTime StartTimeUtc { get; init; }
    public DateTime EndTimeUtc { get; init; }
    public DateTime ActualEndTimeUtc { get; init; }
    public Guid InternalCameraId { get; init; }
}
