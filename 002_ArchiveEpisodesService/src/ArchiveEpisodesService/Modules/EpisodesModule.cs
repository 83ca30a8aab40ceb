/*
 * Registers the episode archive pipeline in Autofac. LocalArchiveWrapper, EpisodesDatabaseEngine
 * and EpisodeQueueService are each registered under several interfaces. Because each is a single
 * registration marked SingleInstance, one object serves every interface it is registered under.
 * The engine and the queue service also run as hosted services, so the host starts and stops them.
 * The episode repository is created per scope from whatever database context the engine can supply
 * at that moment. The database factory, creator and initializer are transient, so each resolve
 * gets a fresh instance.
 */
using ArchiveEpisodesService.Archive;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Database.Episodes;
using ArchiveEpisodesService.Services;
using Autofac;
using Microsoft.Extensions.Hosting;
using LongTermArchiveService.Archive.Archiving;

namespace ArchiveEpisodesService.Modules;

internal class EpisodesModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<LocalArchiveWrapper>()
            .As<ILocalArchive>()
            .As<IArchiveReader>()
            .SingleInstance();

        builder.RegisterType<EpisodesDbContextFactory>()
            .As<IEpisodesDbContextFactory>()
            .InstancePerDependency();

        builder.RegisterType<EpisodesDatabaseCreator>()
            .As<IEpisodesDatabaseCreator>()
            .InstancePerDependency();

        builder.RegisterType<EpisodesDatabaseInitializer>()
            .As<IEpisodesDatabaseInitializer>()
            .InstancePerDependency();

        // The same engine instance answers context requests, reports database status and runs as a
        // background hosted service.
        builder.RegisterType<EpisodesDatabaseEngine>()
            .As<IEpisodesDbContextProvider>()
            .As<IEpisodesDbStatusProvider>()
            .As<IHostedService>()
            .SingleInstance();

        // TryGetEpisodesDbContext is called once per lifetime scope. The repository keeps the
        // status and the context it got then, even if the engine's state changes later in that
        // scope.
        builder.Register(c =>
            {
                var episodesContextProvider = c.Resolve<IEpisodesDbContextProvider>();
                var dbStatus = episodesContextProvider.TryGetEpisodesDbContext(out var dbContext);
                return new EpisodeRepository(dbStatus, dbContext);
            })
            .As<IEpisodeRepository>()
            .InstancePerLifetimeScope();

        builder.RegisterType<EpisodesService>()
            .As<IEpisodesService>()
            .InstancePerLifetimeScope();

        // One queue instance is both read for status and used for management, so both see the same
        // queue.
        builder.RegisterType<EpisodeQueueService>()
            .As<IEpisodeQueueStatusProvider>()
            .As<IEpisodeQueueManager>()
            .As<IHostedService>()
            .SingleInstance();

        builder.RegisterType<EpisodeStateService>()
            .As<IEpisodeStateService>()
            .SingleInstance();

        builder.RegisterType<EpisodeSaverFactory>()
            .As<IEpisodeSaverFactory>()
            .InstancePerLifetimeScope();

        builder.RegisterType<EpisodeSaver>()
            .As<IEpisodeSaver>()
            .InstancePerLifetimeScope();

        builder.RegisterType<EpisodeStateRepairer>()
            .As<IEpisodeStateRepairer>()
            .SingleInstance();
    }
}
