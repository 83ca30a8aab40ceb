/*
 * EF Core context for user accounts stored in PostgreSQL. It applies pending migrations whenever
 * it is constructed and seeds one root user.
 */
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;
using Services.Common;

namespace ArchiveEpisodesService.Database
{
    public class UserDbContext : DbContext, IUserDbContext
    {
        public UserDbContext(DbContextOptions<UserDbContext> options) : base(options)
        {
            // Each context instance brings the schema up to date before any query runs.
            // Construction fails if the database cannot be reached.
            Database.Migrate();
        }

        public DbSet<UserData> Users { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder options)
        {
            // This fallback connection is used only when the injected options were not already
            // configured.
            if (!options.IsConfigured)
                options.UseNpgsql("Host=localhost;Username=postgres;Password=<password>;Database=userdb");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The seeded root user gets Id 1, and its password is stored as a SHA-256 hash
            // produced by StringHasher.
            modelBuilder.Entity<UserData>()
                .HasData(
                    new UserData()
                    {
                        Id = 1,
                        Username = "root",
                        PasswordHash = StringHasher.GetSha256Hash("")
                    });
        }
    }
}
