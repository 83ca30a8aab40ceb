using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodesService.Database
{
    /// <summary>
    /// БД метаданных для эпизодов.
    /// </summary>
    public class EpisodeDbContext : DbContext
    {
        protected override void OnConfiguring(DbContextOptionsBuilder options)
        {
            options.UseNpgsql();
        }

        public DbSet<EpisodeData> Episodes { get; set; }
    }
}
