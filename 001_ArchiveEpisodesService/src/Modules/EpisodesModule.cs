/*
 * Autofac module that registers the episode services, the repository, the episode state service
 * and the creator of episode databases. Each of these can be resolved both by its concrete type
 * and by its interface.
 */
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Services;
using Autofac;

namespace ArchiveEpisodesService.Modules
{
    internal class EpisodesModule: Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Default Autofac lifetime applies, so each resolve creates a new service.
            builder.RegisterType<EpisodesService>().AsSelf().As<IEpisodesService>();
                
            builder.Register(c => new EpisodeRepository())
                .AsSelf();

            builder.RegisterType<EpisodeRepository>()
                .AsSelf()
                .As<IEpisodeRepository>();

            builder.RegisterType<EpisodeStateService>()
                .AsSelf()
                .As<IEpisodeStateService>();

            builder.RegisterType<EpisodesDatabaseCreator>()
                .AsSelf()
                .As<IEpisodesDatabaseCreator>();
        }
    }
}
