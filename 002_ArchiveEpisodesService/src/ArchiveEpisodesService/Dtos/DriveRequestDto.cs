/*
 * Request body describing a drive by its identifier, archive space cap in megabytes and roles,
 * each marked required for validation.
 */
using System.ComponentModel.DataAnnotations;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.Dtos
{
    public class DriveRequestDto
    {
        [Required]
        public Guid Id { get; init; }
        
        [Required]
        public int MaxArchiveUsedSpaceMb { get; init; }
        
        [Required]
        public DriveRoles DriveRoles { get; init; }
    }
}
