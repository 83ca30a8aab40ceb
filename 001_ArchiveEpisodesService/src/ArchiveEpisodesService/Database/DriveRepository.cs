/*
 * Reads and writes drive records through an Entity Framework Core context. Each write method saves
 * its changes at once, so callers need no separate save step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodesService.Database
{
    internal class DriveRepository : IDriveRepository
    {
        private readonly IDriveDbContext _dbContext;

        public DriveRepository(IDriveDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<List<DriveData>> GetAllAsync()
        {
            return await _dbContext.Drives.ToListAsync();
        }

        public async Task<List<DriveData>> GetByIdsAsync(List<Guid> ids)
        {
            // Returns only drives whose id is in the list. Ids with no matching drive are skipped,
            // so the result can be shorter than the input.
            var res = from entity in _dbContext.Drives
                where ids.Any(id => id == entity.Id)
                select entity;
            return await res.ToListAsync();
        }

        public async Task<DriveData> GetByIdAsync(Guid driveId)
        {
            // FindAsync returns null when no drive has this key.
            return await _dbContext.Drives.FindAsync(driveId);
        }

        public async Task UpdateAsync(List<DriveData> drives)
        {
            _dbContext.Drives.UpdateRange(drives);
            await _dbContext.SaveChangesAsync();
        }

        public async Task AddAsync(DriveData drive)
        {
            _dbContext.Drives.Add(drive);
            await _dbContext.SaveChangesAsync();
        }
    }
}
