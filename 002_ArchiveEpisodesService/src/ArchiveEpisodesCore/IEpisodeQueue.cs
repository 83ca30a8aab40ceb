/*
 * Declares a queue of episodes: episodes are added one at a time or in batches and removed by id,
 * statuses are updated asynchronously, and the current ready-to-upload element is exposed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesCore {
    public interface IEpisodeQueue {
        EpisodeQueueElement CurrentReadyToUploadEpisode { get; }

        Task UpdateEpisodeStatusAsync(long episodeId, EpisodeStatus status);

        Task AddEpisodeToQueueAsync(EpisodeData episode);

        Task AddEpisodesToQueueAsync(List<EpisodeData> episodes);
        
        void RemoveEpisodeFromQueue(long episodeId);

        void RemoveEpisodesFromQueue(List<long> episodeIds);
    }
}
