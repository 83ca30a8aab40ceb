/*
 * Entity Framework context over PostgreSQL that stores MigrationData rows, keyed by system and
 * version. It applies pending schema migrations when it is constructed with options.
 */
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodesService.Database;

public class MigrationDbContext: DbContext, IMigrationDbContext
{
    public MigrationDbContext()
    { }

    public MigrationDbContext(DbContextOptions<MigrationDbContext> options) : base(options)
    {
        // Pending schema migrations run each time the context is built with options, so every
        // injected instance reaches the database before its first query.
        Database.Migrate();
    }
    
    public DbSet<MigrationData> Migrations { get; set; }
    
    protected override void OnConfiguring(DbContextOptionsBuilder options) 
    {
        // The fixed local connection is used only when no options were supplied, as with the
        // parameterless constructor.
        if (!options.IsConfigured)
        {
            options.UseNpgsql("Host=localhost; " +
                              $"Port=5432;" +
                              $"Database=migrations;" +
                              $"Username=postgres;" +
                              $"Password=YOUR_PASSWORD");
        }
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder) 
    {
        // With this composite key one system can hold many versions, but a second row with the
        // same version for the same system conflicts.
        modelBuilder.Entity<MigrationData>()
            .HasKey(x => new { x.SystemId, x.Version} );  // Modify primary key

        base.OnModelCreating(modelBuilder);
    }
}
