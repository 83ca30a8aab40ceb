/*
 * AutoMapper profile that maps FluentValidation failures and validation exceptions to response
 * models, using AutoMapper's default member-name matching because no custom member rules are
 * given.
 */
using AutoMapper;
using ArchiveEpisodesService.Models.Validation;
using FluentValidation;
using FluentValidation.Results;


namespace EpisodeQueueResolution
{


    public class ValidationMappingProfile : Profile
    {
        public ValidationMappingProfile()
        {
            // Маппинг ошибки FluentValidation
            CreateMap<ValidationFailure, ValidationFailureResponse>();

            // Маппинг исключения ValidationException
            CreateMap<ValidationException, ValidationExceptionResponse>();
        }
    }


}
