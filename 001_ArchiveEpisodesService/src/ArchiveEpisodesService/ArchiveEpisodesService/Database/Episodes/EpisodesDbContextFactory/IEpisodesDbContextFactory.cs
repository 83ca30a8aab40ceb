/*
 * Declares creating an episode database context for a given database name.
 */
namespace ArchiveEpisodesService.Database
{
    public interface IEpisodesDbContextFactory
    {
        EpisodeDbContext Create(string episodesDbName);
    }
}
