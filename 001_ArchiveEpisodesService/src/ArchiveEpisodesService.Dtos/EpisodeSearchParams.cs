/*
 * Filter, paging and sort options for listing episodes; the nullable time bounds, limit and offset
 * let a caller leave any of them unset.
 */
using System;
using System.Collections.Generic;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.Dtos
{
    public class EpisodeSearchParams
    {
        public List<Guid> CameraIds { get; init; }
        public List<Guid> UserIds { get; init; }

        public DateTime? MinStartTimeUtc { get; init; }
        public DateTime? MaxStartTimeUtc { get; init; }

        public string Comment { get; init; }

        public int? Limit { get; init; }
        public int? Offset { get; init; }

        public List<EpisodeStatus> EpisodeStatuses { get; init; }

        /// <summary>
        /// Not nullable, so an omitted value takes the enum's default member.
        /// </summary>
        public SortOrder StartTimeUtcSortOrder { get; init; }
    }
}
