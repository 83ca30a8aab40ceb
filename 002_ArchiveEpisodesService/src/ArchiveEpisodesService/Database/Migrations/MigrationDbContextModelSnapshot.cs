/*
 * Records the EF Core model of MigrationDbContext for migration tooling. MigrationData maps to the
 * Migrations table, keyed by SystemId plus Version, matching what MigrationsInitialCreate creates.
 */
using System;
using ArchiveEpisodesService.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace ArchiveEpisodesService.Migrations
{
    [DbContext(typeof(MigrationDbContext))]
    partial class MigrationDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("Relational:MaxIdentifierLength", 63)
                .HasAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

            modelBuilder.Entity("ArchiveEpisodesService.Models.MigrationData", b =>
            {
                b.Property<Guid>("SystemId").HasColumnType("uuid");
                b.Property<int>("Version").HasColumnType("integer");
                b.Property<DateTime>("DateTime").HasColumnType("timestamp with time zone");

                // Key order SystemId then Version matches the composite primary key built in
                // MigrationsInitialCreate.
                b.HasKey("SystemId", "Version");

                b.ToTable("Migrations");
            });
        }
    }
}
