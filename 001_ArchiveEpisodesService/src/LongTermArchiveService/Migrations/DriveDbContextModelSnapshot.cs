using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace LongTermArchiveService.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ArchiveEpisodesService.Database.DriveDbContext))]
    class DriveDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {

        }
    }
}
