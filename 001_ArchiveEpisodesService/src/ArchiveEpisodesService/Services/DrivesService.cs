/*
 * Returns drive records as DTOs and applies partial updates from request DTOs before saving them
 * through UpdateDriveInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using ArchiveEpisodesService.Utils;
using ArchiveEpisodesService.Database;

using Microsoft.Extensions.Logging;

namespace ArchiveEpisodesService.Services
{
    public partial class DrivesService : IDrivesService
    {
        public async Task<List<DriveResponseDto>> GetDrivesAsync()
        {
            return (await GetDrivesInfo()).ToDto();
        }

        public async Task PatchDrivesAsync(List<DriveRequestDto> requestDrives)
        {
            var drives = await GetDrivesInfo();

            // Single throws when a request DriveId matches no record or more than one. That
            // happens before UpdateDriveInfo, so nothing from the request is saved.
            foreach (var requestDrive in requestDrives)
                drives.Single(d => d.DriveId == requestDrive.DriveId).FromDto(requestDrive);

            await UpdateDriveInfo(drives);
        }
        
    }
}
