/*
 * Puts episodes left in Uploading or UploadingPaused back to InQueue. It gathers both status sets,
 * then updates all their IDs in a single batch call. When neither status has any episode, it
 * returns without calling the update.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.Services;

public class EpisodeStateRepairer : IEpisodeStateRepairer
{
    private readonly IEpisodeStateService _episodeStateService;

    public EpisodeStateRepairer(IEpisodeStateService episodeStateService)
    {
        _episodeStateService = episodeStateService;
    }

    public async Task SetCorrectStateForEpisodesAsync()
    {
        List<EpisodeData> episodesToRepair = new();
        var episodeWithStatusUploading 
            =  await _episodeStateService.GetEpisodeWithStatusAsync(EpisodeStatus.Uploading);
        var episodesUploadingPaused 
            = await _episodeStateService.GetEpisodeWithStatusAsync(EpisodeStatus.UploadingPaused);
        episodesToRepair.AddRange(episodeWithStatusUploading);
        episodesToRepair.AddRange(episodesUploadingPaused);

        if (!episodesToRepair.Any())
        {
            return;
        }

        // The IDs are a lazy query over the combined list; they are enumerated when the update
        // call consumes them.
        var episodeIds = episodesToRepair.Select(x => x.Id);
        await _episodeStateService.UpdateEpisodeStateForRangeAsync(episodeIds, EpisodeStatus.InQueue);
    }
}
