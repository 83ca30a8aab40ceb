/*
 * Declares an episode queue with single or batched adds and removals and status updates by id. A
 * property exposes the element currently ready for upload. Adds and updates are async; removals
 * are synchronous.
 */
using ArchiveEpisodesService.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Services
{
    public interface IEpisodeQueueManager
    {
        public EpisodeQueueElement CurrentReadyToUploadEpisode { get; }

        Task UpdateEpisodeStatusAsync(long episodeId, EpisodeStatus episodeStatus);
        Task AddEpisodeToQueueAsync(EpisodeData episode);
        Task AddEpisodesToQueueAsync(List<EpisodeData> episodes);
        void RemoveEpisodeFromQueue(long episodeId);
        void RemoveEpisodesFromQueue(List<long> episodeIds);
    }
}
