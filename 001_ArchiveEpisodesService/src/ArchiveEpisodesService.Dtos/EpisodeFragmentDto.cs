/*
 * Holds an init-only pair of UTC start and end times bounding one span.
 */
using System;

namespace ArchiveEpisodesService.Dtos
{
    public class EpisodeFragmentDto
    {
        public DateTime StartTimeUtc { get; init; }
        public DateTime EndTimeUtc { get; init; }
    }
}
