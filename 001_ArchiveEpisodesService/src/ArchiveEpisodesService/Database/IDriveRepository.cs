/*
 * Gives asynchronous access to drive records: read all of them, read one by id or several by a
 * list of ids, add one, and update a batch.
 */
using ArchiveEpisodesService.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Database
{
    public interface IDriveRepository
    {
        Task<List<DriveData>> GetAllAsync();
        Task<List<DriveData>> GetByIdsAsync(List<Guid> ids);
        Task<DriveData> GetByIdAsync(Guid driveId);
        Task UpdateAsync(List<DriveData> drives);
        Task AddAsync(DriveData drive);
    }
}
