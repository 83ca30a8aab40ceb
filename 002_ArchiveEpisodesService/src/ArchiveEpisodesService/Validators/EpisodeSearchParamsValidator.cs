/*
 * Checks paging and the time range of a search: limit and offset must not be negative, and the
 * start-time bounds are compared only when both are given.
 */
using ArchiveEpisodesService.Dtos;
using FluentValidation;

namespace ArchiveEpisodesService.Validators;

public class EpisodeSearchParamsValidator : AbstractValidator<EpisodeSearchParams>
{
    public EpisodeSearchParamsValidator()
    {
        RuleFor(x => x.Limit).GreaterThanOrEqualTo(0);
        RuleFor(x => x.Offset).GreaterThanOrEqualTo(0);
        RuleFor(x => x.MinStartTimeUtc)
            .LessThanOrEqualTo(x => x.MaxStartTimeUtc)
            .When(x => x.MinStartTimeUtc.HasValue && x.MaxStartTimeUtc.HasValue);
    }
}
