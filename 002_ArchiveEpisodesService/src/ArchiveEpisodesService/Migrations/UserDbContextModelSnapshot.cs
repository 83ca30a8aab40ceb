/*
 * Holds EF Core's picture of the current UserDbContext model, with the Users table and its seeded
 * root row. The next migration is compared against this picture to decide what changes to
 * generate. The seed hash is recomputed here with StringHasher. It must give the same value as the
 * migration's seed, or EF Core will detect a data change. Any edit to UserData or the seed has to
 * be reflected here and in a new migration together.
 */
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Services.Common;

#nullable disable

namespace ArchiveEpisodesService.Migrations
{
    [DbContext(typeof(UserDbContext))]
    partial class UserDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("Relational:MaxIdentifierLength", 63)
                .HasAnnotation("ProductVersion", "5.0.11")
                .HasAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

            modelBuilder.Entity("ArchiveEpisodesService.Models.UserData", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("integer")
                    .HasAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

                b.Property<string>("PasswordHash")
                    .HasColumnType("text");

                b.Property<string>("Username")
                    .HasColumnType("text");

                b.HasKey("Id");

                b.ToTable("Users");

                var hash = StringHasher.GetSha256Hash("");
                b.HasData(
                    new { Id = 1, PasswordHash = hash, Username = "root" }
                );
            });
#pragma warning restore 612, 618
        }
    }
}
