/*
 * Creates the Migrations table for MigrationDbContext when applied and drops it on rollback. Each
 * row pairs a system id with a version number and a timestamp.
 */
using System;
using ArchiveEpisodesService.Database;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ArchiveEpisodesService.Migrations
{
    [DbContext(typeof(MigrationDbContext))]
    [Migration("20220401000000_MigrationsInitialCreate")]
    public class MigrationsInitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Migrations",
                columns: table => new
                {
                    SystemId = table.Column<Guid>(type: "uuid", nullable: false),
                    Version = table.Column<int>(type: "integer", nullable: false),
                    DateTime = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows many versions for one system id but rejects a
                    // second row with the same system id and version.
                    table.PrimaryKey("PK_Migrations", x => new { x.SystemId, x.Version });
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removes the table and every recorded version row with it.
            migrationBuilder.DropTable(
                name: "Migrations");
        }
    }
}
