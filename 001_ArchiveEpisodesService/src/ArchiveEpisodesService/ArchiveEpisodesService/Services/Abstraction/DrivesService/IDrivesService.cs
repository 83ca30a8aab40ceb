/*
 * Declares async reading of drives as response DTOs and patching them from a list of request DTOs.
 */
using ArchiveEpisodesService.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Services
{
    public interface IDrivesService
    {
        Task<List<DriveResponseDto>> GetDrivesAsync();
        Task PatchDrivesAsync(List<DriveRequestDto> requestDrives);
    }
}
