/*
 * Gives asynchronous access to episode records: fetch one by its numeric id, several by ids, or
 * all that match search parameters; add one, update one or many, and delete a range.
 */
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Database
{
    public interface IEpisodeRepository
    {
        Task<EpisodeData> GetAsync(long episodeId);
        Task<List<EpisodeData>> GetRangeAsync(IEnumerable<long> episodeIds);
        Task<List<EpisodeData>> GetAllAsync(EpisodeSearchParams episodeSearchParams);
        Task UpdateAsync(EpisodeData episode);
        Task UpdateAsync(IEnumerable<EpisodeData> episodesToUpdate);
        Task AddAsync(EpisodeData episode);
        Task DeleteRangeAsync(IEnumerable<EpisodeData> episodes);
    }
}
