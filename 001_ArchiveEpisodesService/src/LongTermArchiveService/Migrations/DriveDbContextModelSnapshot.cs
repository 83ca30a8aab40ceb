/*
 * Records the model EF Core expects for DriveDbContext. The migration tooling compares this
 * snapshot with the code model to work out the next migration. It maps DriveData to the Drives
 * table with the same seven columns that the initial migration creates. The two files must stay in
 * step, or a later migration will try to add or alter those columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace LongTermArchiveService.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ArchiveEpisodesService.Database.DriveDbContext))]
    class DriveDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
            // EF shortens generated names longer than 63 characters to fit PostgreSQL's identifier
            // limit.
            modelBuilder
                .HasAnnotation("Relational:MaxIdentifierLength", 63)
                .HasAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

            modelBuilder.Entity("ArchiveEpisodesService.Models.DriveData", b =>
            {
                b.Property<System.Guid>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("uuid");

                b.Property<int>("DriveRoles")
                    .HasColumnType("integer");

                b.Property<int>("DriveStatus")
                    .HasColumnType("integer");

                b.Property<int>("DriveType")
                    .HasColumnType("integer");

                b.Property<string>("EpisodesDbName")
                    .HasColumnType("text");

                b.Property<int>("MaxArchiveUsedSpaceMb")
                    .HasColumnType("integer");

                b.Property<string>("MountPoint")
                    .HasColumnType("text");

                b.HasKey("Id");

                b.ToTable("Drives");
            });
        }
    }
}
