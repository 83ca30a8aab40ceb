/*
 * Returns a new EpisodeSaver on each call, built directly rather than taken from the container.
 */
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.Services
{
    public class EpisodeSaverFactory : IEpisodeSaverFactory
    {
        public IEpisodeSaver CreateEpisodeSaver(EpisodeQueueElement episode)
        {
            return new EpisodeSaver();
        }
    }
}
