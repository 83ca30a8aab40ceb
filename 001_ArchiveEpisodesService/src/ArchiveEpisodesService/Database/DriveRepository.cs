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
            var dbContext = _dbContext;
            var entities = dbContext.Drives;
            var res = await entities.ToListAsync();
            return res;
        }

        public async Task<List<DriveData>> GetByIdsAsync(List<Guid> ids)
        {
            var dbContext = _dbContext;
            var entities = dbContext.Drives;
            var res = from entity in entities
                where ids.Any(id => id == entity.Id)
                select entity;
            return await res.ToListAsync();
        }

        public async Task<DriveData> GetByIdAsync(Guid driveId)
        {
            var dbContext = _dbContext;
            var entity = await dbContext.Drives.FindAsync(driveId);
            return entity;
        }

        public async Task UpdateAsync(List<DriveData> drives)
        {
            var dbContext = _dbContext;
            dbContext.Drives.UpdateRange(drives);
            await dbContext.SaveChangesAsync();
        }

        public async Task AddAsync(DriveData drive)
        {
            var dbContext = _dbContext;
            dbContext.Drives.Add(drive);
            await dbContext.SaveChangesAsync();
        }
    }
}
