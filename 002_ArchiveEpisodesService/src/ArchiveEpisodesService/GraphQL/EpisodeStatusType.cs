/*
 * Exposes EpisodeStatus to GraphQL under the name EpisodeStatusEnum instead of the name derived
 * from the type.
 */
using ArchiveEpisodesService.Models;
using GraphQL.Types;

namespace ArchiveEpisodesService.GraphQL;

public class EpisodeStatusEnumType : EnumerationGraphType<EpisodeStatus>
{
    public EpisodeStatusEnumType()
    {
        Name = "EpisodeStatusEnum";
    }
}
