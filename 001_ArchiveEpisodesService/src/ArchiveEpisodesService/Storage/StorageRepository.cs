/*
 * Serves drive records for the drive repository. Reading merges stored records with live volume
 * data, updating passes records straight through, and adding or fetching by id throw
 * NotSupportedException.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArchiveEpisodesService.Models;
using ArchiveEpisodesService.Database;

namespace ArchiveEpisodesService.Storage
{
    internal partial class StorageRepository : IDriveRepository
    {
        public Task AddAsync(DriveData drive)
        {
            throw new NotSupportedException();
        }

        public async Task<List<DriveData>> GetAllAsync()
        {
            var drives = await GetDrivesInfo();

            foreach (var driveInfo in GetAvailableDrives())
            {
                // A DriveInfo name such as C:\ is matched by its first character. SingleOrDefault
                // throws if two records fit, and a volume with no fitting record changes nothing
                // in the result.
                var drive = drives.SingleOrDefault(x => x.Letter == driveInfo.Name[0] && x.DriveId == Guid.Empty);
                if (drive != null)
                    drive.FromInfo(driveInfo);
            }
            return drives;
        }

        public Task<List<DriveData>> GetByIdsAsync(List<Guid> ids)
        {
            throw new NotSupportedException();
        }

        public Task<DriveData> GetByIdAsync(Guid driveId)
        {
            throw new NotSupportedException();
        }

        public async Task UpdateAsync(List<DriveData> drives)
        {
            await UpdateDriveInfo(drives);
        }
    }
}
