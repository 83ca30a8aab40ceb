/*
 * Accepts an empty new password; a non-empty one may use only the characters listed in the
 * pattern.
 */
using System.ComponentModel.DataAnnotations;

namespace ArchiveEpisodesService.Dtos
{
    public class ChangePasswordDto
    {
        [Required(AllowEmptyStrings = true)]
        [RegularExpression(pattern: @"^[a-zA-Z0-9а-яёА-ЯЁ!@#$%&()_-]*$")]
        public string NewPassword { get; init; } = null!;
    }
}
