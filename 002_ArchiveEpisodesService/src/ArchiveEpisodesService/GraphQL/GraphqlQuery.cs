/*
 * Defines the root query with a single "episodes" field. The field reads the optional searchParams
 * argument and passes it to the episodes service. The service result is returned as a list of
 * ArchiveEpisodeGraphType items.
 */
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Services;
using GraphQL;
using GraphQL.Types;

namespace ArchiveEpisodesService.GraphQL;

public class GraphqlQuery : ObjectGraphType
{
    private const string SearchParamsArgumentName = "searchParams";
    public GraphqlQuery(IEpisodesService episodesService)
    {
        FieldAsync<ListGraphType<ArchiveEpisodeGraphType>>(
            "episodes",
            arguments: new QueryArguments(
                new QueryArgument<ArchiveEpisodesSearchParamsType>{Name = SearchParamsArgumentName}),
            resolve: ctx => GetEpisodesAsync(ctx, episodesService));
    }

    private async Task<object> GetEpisodesAsync(IResolveFieldContext context, IEpisodesService episodesService)
    {
        // When the client omits the argument, GetArgument yields null, so a default-constructed
        // search object is used instead.
        var searchParams = context.GetArgument<EpisodeSearchParams>(SearchParamsArgumentName)
            ?? new EpisodeSearchParams();

        var episodes = await episodesService.GetEpisodesAsync(searchParams);
        return episodes;
    }
}
