/*
 * Declares one async operation that sets the correct state for episodes.
 */
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Services
{
    public interface IEpisodeStateRepairer
    {
        Task SetCorrectStateForEpisodesAsync();
    }
}
