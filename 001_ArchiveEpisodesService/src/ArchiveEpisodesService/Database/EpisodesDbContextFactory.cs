/*
 * Builds an episode context for a named database by filling a configured connection template, then
 * migrates that database before handing the context back.
 */
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace ArchiveEpisodesService.Database
{
    /// <summary>
    /// Фабрика контекстов для работы с БД эпизодов.
    /// </summary>
    public class EpisodesDbContextFactory : IEpisodesDbContextFactory
    {
        private readonly IConfiguration _configuration;

        public EpisodesDbContextFactory(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public EpisodeDbContext Create(string episodesDbName)
        {
            // The template needs a {0} placeholder; string.Format puts the database name there, so
            // "Database={0}" with "ep1" becomes "Database=ep1".
            var connectionTemplate = _configuration.GetConnectionString("DatabaseConnectionTemplateWithoutDbName");
            var options = new DbContextOptionsBuilder<EpisodeDbContext>()
                .UseNpgsql(string.Format(connectionTemplate, episodesDbName))
                .Options;
            var dbContext = new EpisodeDbContext(options);
            // Blocking on the migration ensures the returned context has a current schema; a
            // failure surfaces wrapped in an AggregateException.
            dbContext.Database.MigrateAsync().Wait();
            // Nothing here disposes the context, so the caller does.
            return dbContext;
        }
    }
}
