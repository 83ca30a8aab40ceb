/*
 * Creates the Drives table for DriveDbContext when applied and drops it when rolled back. Up adds
 * one row per drive, keyed by a uuid Id, with non-null integer columns for the space limit, roles,
 * type and status, and nullable text columns for the mount point and the episode database name.
 * Down removes the whole table, so reverting loses every stored drive row.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace LongTermArchiveService.Migrations
{
    /// <summary>
    /// EF Core stores this migration id in its history table, so changing the id makes the
    /// migration look unapplied.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ArchiveEpisodesService.Database.DriveDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20220120033133_InitialCreate")]
    public class InitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Drives",
                columns: table => new
                {
                    Id = table.Column<System.Guid>(type: "uuid", nullable: false),
                    MaxArchiveUsedSpaceMb = table.Column<int>(type: "integer", nullable: false),
                    DriveRoles = table.Column<int>(type: "integer", nullable: false),
                    MountPoint = table.Column<string>(type: "text", nullable: true),
                    DriveType = table.Column<int>(type: "integer", nullable: false),
                    DriveStatus = table.Column<int>(type: "integer", nullable: false),
                    EpisodesDbName = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Drives", x => x.Id);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Drives");
        }

        protected override void BuildTargetModel(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {

        }
    }
}
