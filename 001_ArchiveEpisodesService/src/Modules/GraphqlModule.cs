/*
 * Autofac module that registers the episode, archive stats and drive GraphQL types by their
 * concrete types, so schema code can resolve them from the container.
 */
using ArchiveEpisodesService.GraphQl;
using Autofac;
using AutoMapper;
using GraphQL.Types;

namespace ArchiveEpisodesService.Modules
{
    internal class GraphqlModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<EpisodeType>()
                .AsSelf();

            builder.RegisterType<ArchiveStats>()
                .AsSelf();

            builder.RegisterType<DriveType>()
                .AsSelf();
        }
    }
}
