using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodesService.Database
{
    /// <summary>
    /// Фабрика контекстов для работы с БД эпизодов.
    /// </summary>
    public class EpisodesDbContextFactory : IEpisodesDbContextFactory
    {
        public EpisodeDbContext Create(string episodesDbName)
        {
            var dbContext = new EpisodeDbContext();
            dbContext.Database.MigrateAsync().Wait();
            return dbContext;
        }
    }
}
