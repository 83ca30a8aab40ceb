/*
 * Names one episode by id and a UTC time window for requesting its fragments.
 */
using System;

namespace ArchiveEpisodesService.Dtos
{
    public class EpisodeFragmentRequestDto
    {
        public long EpisodeId { get; init; }

        public DateTime FromTimeUtc { get; init; }
        public DateTime ToTimeUtc { get; init; }
    }
}
