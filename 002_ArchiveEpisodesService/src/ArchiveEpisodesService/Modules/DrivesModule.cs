/*
 * Registers drive storage services in Autofac. ProcessService and MountedDriveLister are single
 * shared instances. The drive context targets the "drives" database, built from the same
 * connection template as the users database. DriveRepository is registered only as itself. This
 * lets it be injected into StorageRepository, which combines it with the mounted-drive provider
 * and is what callers receive as IDriveRepository. Because the repository, the storage wrapper and
 * DrivesService are per-scope, they share one DriveDbContext within a request.
 */
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Services;
using ArchiveEpisodesService.Storage;
using Autofac;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using ArchiveEpisodesService.Utils;

namespace ArchiveEpisodesService.Modules;

internal class DrivesModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ProcessService>()
            .As<IProcessService>()
            .SingleInstance();

        builder.RegisterType<ArchiveEpisodes.Service.MountedDriveLister>()
            .As<IDrivesInfoProvider>()
            .SingleInstance();

        builder.Register(c =>
            {
                var configuration = c.Resolve<IConfiguration>();
                var optionsBuilder = new DbContextOptionsBuilder<DriveDbContext>();
                var connectionTemplate = configuration.GetConnectionString("DatabaseConnectionTemplateWithoutDbName");
                var dbConnectionString = string.Format(connectionTemplate, "drives");
                optionsBuilder.UseNpgsql(dbConnectionString);
                return new DriveDbContext(optionsBuilder.Options);
            })
            .As<IDriveDbContext>()
            .InstancePerLifetimeScope();

        // Registering as self only keeps the concrete repository out of IDriveRepository
        // resolution. The decorator below can still get it by its concrete type.
        builder.RegisterType<DriveRepository>()
            .AsSelf()
            .InstancePerLifetimeScope();

        // StorageRepository is built explicitly from the concrete DriveRepository. Resolving
        // IDriveRepository here would resolve this same registration again.
        builder.Register(c =>
            {
                var driveRepository = c.Resolve<DriveRepository>();
                var driveInfoProvider = c.Resolve<IDrivesInfoProvider>();
                return new StorageRepository(driveRepository, driveInfoProvider);
            })
            .As<IDriveRepository>()
            .InstancePerLifetimeScope();

        builder.RegisterType<DrivesService>()
            .As<IDrivesService>()
            .InstancePerLifetimeScope();
    }
}
