/*
 * Autofac module that registers the episode saver, its factory and the client hub, so each can be
 * resolved through its interface; the saver can also be resolved by its own type.
 */
using ArchiveEpisodesService.Hub;
using ArchiveEpisodesService.Services;
using Autofac;

namespace ArchiveEpisodesService.Modules
{
    internal class ArchiveModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<EpisodeSaver>()
                .AsSelf()
                .As<IEpisodeSaver>();

            // The factory is exposed only through the interfaces it implements, not as its
            // concrete type.
            builder.RegisterType<EpisodeSaverFactory>()
                .AsImplementedInterfaces();

            builder.RegisterType<ArchiveEpisodesServiceClientHub>()
                .As<IArchiveEpisodesServiceClientHub>();
        }
    }
}
