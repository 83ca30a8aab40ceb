using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodesService.Database
{
    /// <summary>
    /// Основной контекст БД.
    /// </summary>
    public class DriveDbContext : DbContext, IDriveDbContext
    {
        protected override void OnConfiguring(DbContextOptionsBuilder options)
        {
            options.UseNpgsql();
        }

        public DbSet<DriveData> Drives { get; set; }
    }
}
