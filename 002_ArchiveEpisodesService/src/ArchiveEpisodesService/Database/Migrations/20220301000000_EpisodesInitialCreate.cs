/*
 * Creates the PostgreSQL Episodes table when this EF Core migration is applied and drops it when
 * rolled back. Up makes every column non-null except Comment, and it indexes CameraId, Comment and
 * Status for lookups. The migration id in the attribute orders it among the EpisodeDbContext
 * migrations. Its schema must stay in step with EpisodeDbContextModelSnapshot.
 */
using System;
using ArchiveEpisodesService.Database;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ArchiveEpisodesService.Migrations
{
    [DbContext(typeof(EpisodeDbContext))]
    [Migration("20220301000000_EpisodesInitialCreate")]
    public class EpisodesInitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id uses an identity column filled by default, so inserts may omit it and the
            // database assigns the next value.
            migrationBuilder.CreateTable(
                name: "Episodes",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    CreationTimeUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    StartTimeUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    EndTimeUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    CameraId = table.Column<Guid>(type: "uuid", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    ServerId = table.Column<Guid>(type: "uuid", nullable: false),
                    Comment = table.Column<string>(type: "text", nullable: true),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    Size = table.Column<int>(type: "integer", nullable: false),
                    ActualEndTimeUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    InternalCameraId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // Id alone is the primary key, so rows may share any other values, including
                    // camera and times.
                    table.PrimaryKey("PK_Episodes", x => x.Id);
                });

            migrationBuilder.CreateIndex(name: "IX_Episodes_CameraId", table: "Episodes", column: "CameraId");
            // Comment is nullable text, so rows without a comment are also stored in this index.
            migrationBuilder.CreateIndex(name: "IX_Episodes_Comment", table: "Episodes", column: "Comment");
            migrationBuilder.CreateIndex(name: "IX_Episodes_Status", table: "Episodes", column: "Status");
        }

        /// <summary>
        /// Drops the whole table with its indexes and data, undoing everything Up created.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Episodes");
        }
    }
}
