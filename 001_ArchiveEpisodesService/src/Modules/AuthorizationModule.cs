/*
 * Autofac module that registers the user service, the user database context and the user
 * repository for authorization.
 */
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Services;
using Autofac;

namespace ArchiveEpisodesService.Modules
{
    internal class AuthorizationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<UsersService>()
                .AsSelf()
                .As<IUsersService>();

            // The context is built with its parameterless constructor, and the default lifetime
            // gives each resolve its own instance.
            builder.Register(c => new UserDbContext())
                .AsSelf();

            builder.RegisterType<UserRepository>()
                .AsSelf()
                .As<IUserRepository>();
        }
    }
}
