/*
 * Records the EF Core model of EpisodeDbContext as it stands after the latest migration. EF
 * tooling compares it with the current model when generating the next migration. It maps
 * EpisodeData to the Episodes table with the same columns, key and indexes that
 * EpisodesInitialCreate creates, so both must change together.
 */
using System;
using ArchiveEpisodesService.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace ArchiveEpisodesService.Migrations
{
    [DbContext(typeof(EpisodeDbContext))]
    partial class EpisodeDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // The length 63 matches PostgreSQL's identifier length limit, and the model-wide
            // identity strategy makes generated keys identity columns by default.
            modelBuilder
                .HasAnnotation("Relational:MaxIdentifierLength", 63)
                .HasAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

            // The entity is named by string rather than by CLR type, so the snapshot keeps
            // compiling if EpisodeData changes.
            modelBuilder.Entity("ArchiveEpisodesService.Models.EpisodeData", b =>
            {
                // ValueGeneratedOnAdd together with the identity strategy means the database
                // supplies Id on insert.
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("bigint")
                    .HasAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

                b.Property<DateTime>("ActualEndTimeUtc").HasColumnType("timestamp with time zone");
                b.Property<Guid>("CameraId").HasColumnType("uuid");
                // Without IsRequired, Comment stays nullable, matching the migration; the
                // value-type properties are non-null by their types.
                b.Property<string>("Comment").HasColumnType("text");
                b.Property<DateTime>("CreationTimeUtc").HasColumnType("timestamp with time zone");
                b.Property<DateTime>("EndTimeUtc").HasColumnType("timestamp with time zone");
                b.Property<Guid>("InternalCameraId").HasColumnType("uuid");
                b.Property<Guid>("ServerId").HasColumnType("uuid");
                b.Property<int>("Size").HasColumnType("integer");
                b.Property<DateTime>("StartTimeUtc").HasColumnType("timestamp with time zone");
                b.Property<int>("Status").HasColumnType("integer");
                b.Property<Guid>("UserId").HasColumnType("uuid");

                b.HasKey("Id");

                // These three indexes mirror the ones Up creates by name in EpisodesInitialCreate.
                b.HasIndex("CameraId");
                b.HasIndex("Comment");
                b.HasIndex("Status");

                b.ToTable("Episodes");
            });
        }
    }
}
