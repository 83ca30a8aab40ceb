 /*
  * Lets AutoMapper turn FluentValidation failures and validation exceptions into the service's own
  * response models, matching members by name.
  */
 using ArchiveEpisodesService.Models.Validation;
 using AutoMapper;
 using FluentValidation;
 using FluentValidation.Results;

 namespace ArchiveEpisodesService.AutoMapProfiles;

public class ValidationErrorsMappingProfile : Profile
{
    public ValidationErrorsMappingProfile()
    {
        this.CreateMap<ValidationFailure, ValidationFailureResponse>();
        this.CreateMap<ValidationException, ValidationExceptionResponse>();
    }
}
