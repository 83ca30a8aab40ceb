/*
 * Registers AutoMapper maps from FluentValidation's ValidationFailure and ValidationException to
 * their response types, so validation errors can be returned as response objects.
 */
using ArchiveEpisodesService.Models.Validation;
using AutoMapper;
using FluentValidation;
using FluentValidation.Results;

namespace ArchiveEpisodesCore {
    public class ValidationMappingProfile: Profile {
        public ValidationMappingProfile() {
            CreateMap<ValidationFailure, ValidationFailureResponse>();
            CreateMap<ValidationException, ValidationExceptionResponse>();
        }
    }
}
