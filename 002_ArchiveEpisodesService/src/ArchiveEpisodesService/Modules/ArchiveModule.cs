/*
 * Registers the archive storage and frame read/write components with Autofac, where two singletons
 * also run as hosted services and the rest are resolved per lifetime scope.
 */
using ArchiveEpisodesService.Archive;
using ArchiveEpisodesService.Services;
using Autofac;
using ArchiveHosting;

namespace ArchiveEpisodesService.Modules
{
    internal class ArchiveModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // A single shared instance backs the change detector, configuration provider and
            // hosted service registrations, so all three resolve to one object.
            builder.RegisterType<ArchiveStorageConfigurationController>()
                .As<IArchiveStorageConfigurationChangeDetector>()
                .As<IArchiveStorageConfigurationProvider>()
                .As<Microsoft.Extensions.Hosting.IHostedService>()
                .SingleInstance();

            // Registered only as a hosted service, not under its own type.
            builder.RegisterType<ArchiveEngine>()
                .As<Microsoft.Extensions.Hosting.IHostedService>()
                .SingleInstance();

            // Each lifetime scope resolves its own instance.
            builder.RegisterType<StorageStatusService>()
                .As<IStorageStatusService>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ArchiveFramesWriterStreamsFactory>()
                .As<IArchiveFramesWriterStreamsFactory>()
                .InstancePerLifetimeScope();

            builder.RegisterType<ArchiveFramesReadEnumeratorFactory>()
                .As<IArchiveFramesReadEnumeratorFactory>()
                .InstancePerLifetimeScope();
        }
    }
}
