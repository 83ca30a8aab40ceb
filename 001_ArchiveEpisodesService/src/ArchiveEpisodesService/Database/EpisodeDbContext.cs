/*
 * EF Core context over the episode metadata table; unlike the drive context it does not migrate
 * itself, as its factory does that.
 */
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodesService.Database
{
    /// <summary>
    /// БД метаданных для эпизодов.
    /// </summary>
    public class EpisodeDbContext : DbContext
    {
        public EpisodeDbContext(DbContextOptions<EpisodeDbContext> options) : base(options)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder options)
        {
            // Npgsql is added only when the supplied options configured no provider.
            if (!options.IsConfigured)
                options.UseNpgsql();
        }

        public DbSet<EpisodeData> Episodes { get; set; }
    }
}
