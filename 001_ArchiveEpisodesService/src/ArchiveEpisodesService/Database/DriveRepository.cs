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
        public async Task<List<DriveData>> GetAllAsync()
        {
            await using var dbContext = new DriveDbContext();
            var entities = dbContext.Drives;
            var res = await entities.ToListAsync();
            return res;
        }

        public async Task<List<DriveData>> GetByIdsAsync(List<Guid> ids)
        {
            await using var dbContext = new DriveDbContext();
            var entities = dbContext.Drives;
            var res = from entity in entities
                where ids.Any(id => id == entity.Id)
                select entity;
            return await res.ToListAsync();
        }

        public async Task<DriveData> GetByIdAsync(Guid driveId)
        {
            await using var dbContext = new DriveDbContext();
            var entity = await dbContext.Drives.FindAsync(driveId);
            return entity;
        }

        public async Task UpdateAsync(List<DriveData> drives)
        {
            await using var dbContext = new DriveDbContext();
            dbContext.Drives.UpdateRange(drives);
            await dbContext.SaveChangesAsync();
        }

        public async Task AddAsync(DriveData drive)
        {
            await using var dbContext = new DriveDbContext();
            dbContext.Drives.Add(drive);
            await dbContext.SaveChangesAsync();
        }
    }
}
