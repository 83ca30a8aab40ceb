/*
 * Wraps the list of episode fragments sent back for a fragment request.
 */
using System.Collections.Generic;

namespace ArchiveEpisodesService.Dtos
{
    public class EpisodeFragmentsResponseDto
    {
        public List<EpisodeFragmentDto> EpisodeFragments { get; set; }
    }
}
