/*
 * Registers the migration database types in the Autofac container. The PostgreSQL context and the
 * repository are created once per lifetime scope, while the migration service is shared as one
 * instance for the whole container.
 */
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Services.DatabaseMigration;
using Autofac;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace EpisodeQueueResolution
{
    /// <summary>
    /// Модуль регистрации классов миграций базы данных.
    /// </summary>
    internal class MigrationRegistrationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Uses the same connection string template as the drive context but fills its {0}
            // placeholder with "migrations" instead of "drives". string.Format throws if the
            // configuration entry is missing.
            builder
                .Register(c =>
                {
                    var configuration = c.Resolve<IConfiguration>();

                    var optionsBuilder = new DbContextOptionsBuilder<MigrationDbContext>();
                    var connectionStringTemplate = configuration.GetConnectionString("DatabaseConnectionTemplateWithoutDbName");
                    var connectionString = string.Format(connectionStringTemplate, "migrations");
                    optionsBuilder.UseNpgsql(connectionString);

                    return new MigrationDbContext(optionsBuilder.Options);
                })
                .As<IMigrationDbContext>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<MigrationRepository>()
                .As<IMigrationRepository>()
                .InstancePerLifetimeScope();

            // Unlike the context and the repository, the service is a single instance, so every
            // scope receives the same MigrationService object.
            builder
                .RegisterType<MigrationService>()
                .As<IMigrationService>()
                .SingleInstance();
        }
    }
}
