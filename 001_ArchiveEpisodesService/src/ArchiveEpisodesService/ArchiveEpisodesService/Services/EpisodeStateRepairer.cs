/*
 * Implements the repair step by returning an already completed task, leaving all episode state
 * unchanged.
 */
using ArchiveService.Common.Utils;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Services
{
    public class EpisodeStateRepairer : IEpisodeStateRepairer
    {
        public Task SetCorrectStateForEpisodesAsync()
        {
            return Task.CompletedTask;
        }
    }
}
