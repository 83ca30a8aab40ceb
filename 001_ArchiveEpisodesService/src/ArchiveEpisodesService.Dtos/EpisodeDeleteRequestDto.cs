/*
 * Carries the numeric ids of episodes named in a delete request.
 */
using System.Collections.Generic;

namespace ArchiveEpisodesService.Dtos
{
    public class EpisodeDeleteRequestDto
    {
        public List<long> Ids { get; init; }
    }
}
