using Autofac;
using ArchiveEpisodesService.GraphQL;

namespace ArchiveEpisodesService.Modules
{
    internal class GraphqlModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Builds the GraphQL schema and query objects fresh for each lifetime scope.
            builder.RegisterType<GraphqlSchema>()
                .AsSelf()
                .InstancePerLifetimeScope();
            builder.RegisterType<GraphqlQuery>()
                .AsSelf()
                .InstancePerLifetimeScope();
        }
    }
}
