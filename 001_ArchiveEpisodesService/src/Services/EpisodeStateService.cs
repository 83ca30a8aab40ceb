/*
 * Changes and queries episode states through the episode repository, which each call resolves from
 * its own new DI scope, so no state is shared between calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using Microsoft.Extensions.DependencyInjection;

namespace ArchiveEpisodesService.Services
{
    public class EpisodeStateService : IEpisodeStateService
    {
        public async Task UpdateEpisodeStateAsync(long episodeId, EpisodeStatus episodeStatus)
        {
            using var scope = ServiceActivator.GetScope();
            IEpisodeRepository episodeRepository = scope.ServiceProvider.GetService<IEpisodeRepository>();

            // Reads the stored episode and writes back the result of WithState, so the new state
            // takes effect only through UpdateAsync.
            EpisodeData episode = await episodeRepository!.GetAsync(episodeId);

            await episodeRepository.UpdateAsync(episode.WithState(episodeStatus));
        }

        public async Task UpdateEpisodeStateForRangeAsync(IEnumerable<long> episodeIds, EpisodeStatus episodeStatus)
        {
            using var scope = ServiceActivator.GetScope();
            IEpisodeRepository episodeRepository = scope.ServiceProvider.GetService<IEpisodeRepository>();

            // All requested episodes are read in one call and written back in a single UpdateAsync
            // call with the state applied to each.
            List<EpisodeData> episodes = await episodeRepository!.GetRangeAsync(episodeIds);

            await episodeRepository.UpdateAsync(
                episodes
                    .Select(episode => episode.WithState(episodeStatus))
                    .ToList()
            );
        }

        public async Task<List<EpisodeData>> GetEpisodeWithStatusAsync(EpisodeStatus episodeStatus)
        {
            using var scope = ServiceActivator.GetScope();
            IEpisodeRepository episodeRepository = scope.ServiceProvider.GetService<IEpisodeRepository>();

            // The search matches only the one status given.
            return await episodeRepository!.GetAllAsync(new EpisodeSearchParams
            {
                EpisodeStatuses = new List<EpisodeStatus> { episodeStatus }
            });
        }
    }
}
