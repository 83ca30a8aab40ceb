/*
 * Validates every drive in a request list: its maximum archive space in MB must not be negative,
 * and its roles must be a defined enum value.
 */
using System.Collections.Generic;
using ArchiveEpisodesService.Dtos;
using FluentValidation;

namespace ArchiveEpisodesService.Validators;

public class DriveRequestDtoValidator : AbstractValidator<List<DriveRequestDto>>
{
    public DriveRequestDtoValidator()
    {
        RuleForEach(x => x).ChildRules(drive =>
        {
            drive.RuleFor(x => x.MaxArchiveUsedSpaceMb).GreaterThanOrEqualTo(0);
            drive.RuleFor(x => x.DriveRoles).IsInEnum();
        });
    }
}
