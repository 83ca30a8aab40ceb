/*
 * Carries the numeric ids of episodes whose upload is to be retried.
 */
using System.Collections.Generic;

namespace ArchiveEpisodesService.Dtos
{
    public class EpisodesRetryUploadRequestDto
    {
        public List<long> Ids { get; init; }
    }
}
