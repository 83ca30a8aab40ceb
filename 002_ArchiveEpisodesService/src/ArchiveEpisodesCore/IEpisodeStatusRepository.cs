/*
 * Declares asynchronous storage of episode statuses: it sets the status for one id or many ids,
 * and lists the episodes that hold a given status.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesCore {
    public interface IEpisodeStatusRepository {
        Task SetEpisodeStatus(long episodeId, EpisodeStatus episodeStatus);

        Task SetEpisodesStatus(IEnumerable<long> episodeIds, EpisodeStatus episodeStatus);

        Task<List<EpisodeData>> GetEpisodesByStatus(EpisodeStatus episodeStatus);
    }
}
