/*
 * EF Core context over the drive records, which brings the database schema up to date whenever an
 * instance is built.
 */
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodesService.Database
{
    /// <summary>
    /// Основной контекст БД.
    /// </summary>
    public class DriveDbContext : DbContext, IDriveDbContext
    {
        public DriveDbContext(DbContextOptions<DriveDbContext> options) : base(options)
        {
            // Runs synchronously in the constructor, so creating each context blocks until pending
            // migrations are applied.
            Database.Migrate();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder options)
        {
            if (!options.IsConfigured)
                options.UseNpgsql();
        }

        public DbSet<DriveData> Drives { get; set; }
    }
}
