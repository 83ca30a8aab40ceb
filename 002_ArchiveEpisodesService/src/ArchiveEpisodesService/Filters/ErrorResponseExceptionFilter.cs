/*
 * Turns known service exceptions thrown from MVC actions into HTTP error responses. Validation
 * failures become 400 results carrying the mapped validation details. Episode-not-found and three
 * episode-database states map to 404, 503, 507 and 500, each with a fixed ErrorResponse body built
 * by Error. Any other exception leaves Result null and unhandled, so it continues through the rest
 * of the pipeline.
 */
using ArchiveEpisodesService.Exceptions;
using ArchiveEpisodesService.Models;
using ArchiveEpisodesService.Models.Validation;
using AutoMapper;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace ArchiveEpisodesService.Filters;

/// <summary>
/// Ответы контроллеров на исключения сервиса
/// </summary>
public class ErrorResponseExceptionFilter : IExceptionFilter
{
    private readonly IMapper _mapper;

    public ErrorResponseExceptionFilter(IMapper mapper)
    {
        _mapper = mapper;
    }

    public void OnException(ExceptionContext context)
    {
        context.Result = context.Exception switch
        {
            ValidationException exception => new BadRequestObjectResult(_mapper.Map<ValidationExceptionResponse>(exception)),
            EpisodeNotFoundException => Error(StatusCodes.Status404NotFound, "Episode is not found."),
            EpisodesDbInitializingException => Error(StatusCodes.Status503ServiceUnavailable, "Episodes database is initializing"),
            EpisodesDbNotConfiguredException => Error(StatusCodes.Status507InsufficientStorage, "Drive for episodes database is not configured"),
            EpisodesDbFailedToInitializeException => Error(StatusCodes.Status500InternalServerError, "Episodes database failed to initialize"),
            _ => null
        };
        // Marking the exception as handled only when a result was chosen lets unrecognised
        // exceptions propagate.
        context.ExceptionHandled = context.Result != null;
    }

    private static ObjectResult Error(int statusCode, string message)
    {
        // The status code is set both in the body and on the result, so the HTTP status and the
        // payload always agree.
        return new ObjectResult(new ErrorResponse { StatusCode = statusCode, Message = message }) { StatusCode = statusCode };
    }
}
