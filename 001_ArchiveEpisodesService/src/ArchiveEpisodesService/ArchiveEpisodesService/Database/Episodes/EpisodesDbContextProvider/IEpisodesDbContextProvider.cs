/*
 * Returns the episodes database status and, through the out parameter, a context.
 */
using ArchiveEpisodesService.Database.Episodes;

namespace ArchiveEpisodesService.Database.Episodes
{
    public interface IEpisodesDbContextProvider
    {
        EpisodesDbStatus TryGetEpisodesDbContext(out EpisodeDbContext episodesDbContext);
    }
}
