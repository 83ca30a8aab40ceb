/*
 * Declares setting an episode status for one id or for a sequence of ids, plus a query that
 * returns episodes with a given status.
 */
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Services
{
    public interface IEpisodeStateService
    {
        Task UpdateEpisodeStateAsync(long episodeId, EpisodeStatus episodeStatus);
        Task UpdateEpisodeStateForRangeAsync(IEnumerable<long> episodeIds, EpisodeStatus episodeStatus);
        Task<List<EpisodeData>> GetEpisodeWithStatusAsync(EpisodeStatus episodeStatus);
    }
}
