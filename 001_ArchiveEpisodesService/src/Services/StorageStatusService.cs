/*
 * Builds the storage status summary from the resolved drives. Free and archive-used megabytes are
 * summed over active drives only, while every drive, active or not, is mapped into the per-drive
 * list. The mapper comes from a scope opened on ServiceActivator, and that scope is disposed when
 * the method returns.
 */
using System.Linq;
using System.Threading.Tasks;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;

namespace ArchiveEpisodesService.Services
{
    public partial class StorageStatusService : IStorageStatusService
    {
        public async Task<StorageStatusResponseDto> GetStorageStatusAsync()
        {
            var drives = await _storage.GetResolvedDrivesAsync();

            var sortedDriveSpace = drives
                .Where(data => data.DriveStatus == DriveStatus.Active)
                .OrderBy(data => data.CurrentArchiveUsedSpaceMb)
                .ThenByDescending(data => data.FreeSpaceMb);

            // The int megabyte values are summed as long to avoid overflow: two drives with
            // 1500000000 MB free each give 3000000000, which is above int's maximum.
            long freeSpace = 0;
            long usedSpace = 0;
            foreach (DriveData resolvedDrive in sortedDriveSpace)
            {
                freeSpace += resolvedDrive.FreeSpaceMb;
                usedSpace += resolvedDrive.CurrentArchiveUsedSpaceMb;
            }

            using var scope = ServiceActivator.GetScope();
            IMapper mapper = scope.ServiceProvider.GetService<IMapper>();

            StorageStatusResponseDto storageResponse = new StorageStatusResponseDto()
            {
                FreeStorageMb = freeSpace,
                CurrentArchiveUsedSpaceMb = usedSpace,
                TotalSizeMb = usedSpace + freeSpace,
                Drives = mapper!.Map<DriveStatusResponseDto[]>(drives)
            };

            return storageResponse;
        }
    }
}
