/*
 * Wires up the user and authentication services in Autofac, each scoped per lifetime scope. The
 * user database context is built by hand from configuration so that it points at the database
 * named "users". UserRepository, UsersService and AuthenticationService are all resolved within
 * the same scope, so they share one context instance.
 */
using ArchiveEpisodesService.Authorization;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Services;
using Autofac;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace ArchiveEpisodesService.Modules
{
    internal class AuthorizationModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c =>
                {
                    var configuration = c.Resolve<IConfiguration>();
                    var optionsBuilder = new DbContextOptionsBuilder<UserDbContext>();
                    // The template is expected to hold a {0} placeholder for the database name.
                    // string.Format fills it with "users", so the same template can also serve the
                    // "drives" database in DrivesModule.
                    var connectionTemplate = configuration.GetConnectionString("DatabaseConnectionTemplateWithoutDbName");
                    var dbConnectionString = string.Format(connectionTemplate, "users");
                    optionsBuilder.UseNpgsql(dbConnectionString);
                    return new UserDbContext(optionsBuilder.Options);
                })
                .As<IUserDbContext>()
                .InstancePerLifetimeScope();

            builder.RegisterType<UserRepository>()
                .As<IUserRepository>()
                .InstancePerLifetimeScope();

            builder.RegisterType<UsersService>()
                .As<IUsersService>()
                .InstancePerLifetimeScope();

            // AuthenticationService is exposed only through IAuthorizationService, so consumers
            // must ask for that interface.
            builder.RegisterType<AuthenticationService>()
                .As<IAuthorizationService>()
                .InstancePerLifetimeScope();
        }
    }
}
