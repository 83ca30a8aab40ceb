/*
 * Declares creating an episode saver bound to one queued episode element.
 */
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.Services
{
    public interface IEpisodeSaverFactory
    {
        IEpisodeSaver CreateEpisodeSaver(EpisodeQueueElement episode);
    }
}
