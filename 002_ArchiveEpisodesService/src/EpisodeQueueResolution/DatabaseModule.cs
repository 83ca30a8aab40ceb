/*
 * Registers the drive database types in the Autofac container. The state tracker and the
 * connection cache are shared as one instance each, and everything else is created once per
 * lifetime scope. Each scope gets its own PostgreSQL context and plain repository. Any request for
 * IDriveRepository returns a caching wrapper that pairs that scoped repository with the single
 * shared connection cache.
 */
using ArchiveEpisodesService.Database;
using Autofac;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace EpisodeQueueResolution
{
    /// <summary>
    /// Модуль регистрации классов взаимодействия с базой данных.
    /// </summary>
    internal class DatabaseRegistrationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<StateTracker>()
                .As<IStateTracker>()
                .SingleInstance();

            builder
                .RegisterType<ConnectionCache>()
                .As<IConnectionCache>()
                .SingleInstance();

            // The connection string comes from the "DatabaseConnectionTemplateWithoutDbName"
            // template, with "drives" put into its {0} placeholder. string.Format throws if that
            // entry is missing from configuration.
            builder
                .Register(c =>
                {
                    var configuration = c.Resolve<IConfiguration>();

                    var optionsBuilder = new DbContextOptionsBuilder<DriveDbContext>();
                    var connectionStringTemplate = configuration.GetConnectionString("DatabaseConnectionTemplateWithoutDbName");
                    var connectionString = string.Format(connectionStringTemplate, "drives");
                    optionsBuilder.UseNpgsql(connectionString);

                    return new DriveDbContext(optionsBuilder.Options);
                })
                .As<IDriveDbContext>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<DriveRepository>()
                .AsSelf()
                .InstancePerLifetimeScope();

            // DriveRepository is registered only as itself, so IDriveRepository resolves solely to
            // this wrapper, which is built on the same scope's repository.
            builder
                .Register(c =>
                {
                    var driveRepository = c.Resolve<DriveRepository>();
                    var connectionCache = c.Resolve<IConnectionCache>();

                    return new CachedDriveRepository(driveRepository, connectionCache);
                })
                .As<IDriveRepository>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<EpisodeQueueService>()
                .As<IEpisodeQueueService>()
                .InstancePerLifetimeScope();
        }
    }
}
