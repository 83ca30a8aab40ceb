/*
 * Declares episode operations: create from a request DTO, query by search parameters or by id,
 * delete one or many by id, and retry uploads from a request DTO. Every member returns a Task.
 */
using ArchiveEpisodesService.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Services
{
    public interface IEpisodesService
    {
        Task DeleteEpisodeAsync(long episodeId);
        Task DeleteEpisodesAsync(List<long> episodeIdsToDelete);
        Task<List<EpisodeResponseDto>> GetEpisodesAsync(EpisodeSearchParams episodeSearchParams);
        Task<EpisodeResponseDto> GetEpisodeAsync(long episodeId);
        Task CreateEpisodeAsync(EpisodeRequestDto episodeRequest);
        Task RetryUploadEpisodesAsync(EpisodesRetryUploadRequestDto episodesRequest);
    }
}
