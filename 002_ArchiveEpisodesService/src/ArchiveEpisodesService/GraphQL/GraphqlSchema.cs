/*
 * Builds the GraphQL schema and resolves its root query from dependency injection;
 * GetRequiredService throws if GraphqlQuery is not registered.
 */
using GraphQL.Types;
using Microsoft.Extensions.DependencyInjection;

namespace ArchiveEpisodesService.GraphQL;

public class GraphqlSchema : Schema
{
    public GraphqlSchema(IServiceProvider serviceProvider)
    {
        Query = serviceProvider.GetRequiredService<GraphqlQuery>();
    }
}
