/*
 * Registers FluentValidation validators, creating a new one on every resolve.
 */
using System.Collections.Generic;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Validators;
using Autofac;
using FluentValidation;

namespace ArchiveEpisodesService.Modules
{
    internal class ValidatorsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<EpisodeSearchParamsValidator>()
                .As<IValidator<EpisodeSearchParams>>()
                .InstancePerDependency();

            // This validator checks the whole request list at once. Consumers must therefore
            // request IValidator<List<DriveRequestDto>>, not a validator for a single DTO.
            builder.RegisterType<DriveRequestDtoValidator>()
                .As<IValidator<List<DriveRequestDto>>>()
                .InstancePerDependency();
        }
    }
}
