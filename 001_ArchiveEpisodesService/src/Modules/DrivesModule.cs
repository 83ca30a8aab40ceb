/*
 * Autofac module that wires drive handling: the storage status service and the drives repository
 * by interface, plus the drive context and the storage repository by their own types.
 */
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Services;
using ArchiveEpisodesService.Storage;
using Autofac;

namespace ArchiveEpisodesService.Modules
{
    internal class DrivesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<StorageStatusService>()
                .AsSelf()
                .As<IStorageStatusService>();

            // Both lambdas call parameterless constructors, so these two objects get no injected
            // dependencies.
            builder.Register(c => new DriveDbContext())
                .AsSelf();

            builder.Register(c => new StorageRepository())
                .AsSelf();

            builder.RegisterType<DrivesRepository>()
                .AsSelf()
                .As<IDrivesRepository>();
        }
    }
}
