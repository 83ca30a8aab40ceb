using Microsoft.EntityFrameworkCore.Migrations;

namespace LongTermArchiveService.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ArchiveEpisodesService.Database.DriveDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20220120033133_InitialCreate")]
    public class InitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {

        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }

        protected override void BuildTargetModel(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {

        }
    }
}
