/*
 * GraphQL input type bound to EpisodeSearchParams, with every field declared nullable so clients
 * may omit any filter, paging value or sort order. Explicit graph types make the integers, dates
 * and lists map to the intended scalar and element types.
 */
using ArchiveEpisodesService.Dtos;
using GraphQL.Types;

namespace ArchiveEpisodesService.GraphQL;

public class ArchiveEpisodesSearchParamsType : InputObjectGraphType<EpisodeSearchParams>
{
    public ArchiveEpisodesSearchParamsType()
    {
        Field(x => x.Comment, true);
        Field(x => x.Limit, true, typeof(IntGraphType));
        Field(x => x.Offset, true, typeof(IntGraphType));
        Field(x => x.CameraIds, true, typeof(ListGraphType<GuidGraphType>));
        // Statuses are given by the names defined in EpisodeStatusEnumType rather than as numbers.
        Field(x => x.EpisodeStatuses, true, typeof(ListGraphType<EpisodeStatusEnumType>));
        Field(x => x.UserIds, true, typeof(ListGraphType<GuidGraphType>));
        
        Field(x => x.MaxStartTimeUtc, true, typeof(DateTimeGraphType));
        Field(x => x.MinStartTimeUtc, true, typeof(DateTimeGraphType));
        
        Field(x => x.StartTimeUtcSortOrder, true);
    }
}
