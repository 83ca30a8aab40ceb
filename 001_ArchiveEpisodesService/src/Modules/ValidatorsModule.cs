/*
 * Autofac module that registers the request DTO validators for resolution.
 */
using ArchiveEpisodesService.Validators;
using Autofac;
using FluentValidation;

namespace ArchiveEpisodesService.Modules
{
    internal class ValidatorsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<UsersDtoValidator>()
                .AsSelf();

            // Unlike the users validator, this one is resolvable only through its interfaces.
            builder.RegisterType<EpisodesDtoValidator>()
                .AsImplementedInterfaces();
        }
    }
}
