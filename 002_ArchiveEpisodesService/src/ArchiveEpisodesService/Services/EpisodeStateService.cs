/*
 * Reads and updates episode rows, each call opening its own DI scope to resolve an
 * IEpisodeRepository and disposing that scope afterwards. Every public method does nothing, or
 * returns an empty list, unless the episodes database reports Ready. For any status other than
 * Uploading, the episode's size and actual end time are refreshed from the archive reader for its
 * camera before the status is saved.
 */
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Database.Episodes;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.NewArchive;
using Microsoft.Extensions.DependencyInjection;

namespace ArchiveEpisodesService.Services;

public class EpisodeStateService : IEpisodeStateService
{
    private readonly IArchiveReader _archiveReader;
    private readonly IServiceProvider _serviceProvider;
    private readonly IEpisodesDbStatusProvider _episodesDbStatusProvider;

    public EpisodeStateService(IArchiveReader archiveReader, IServiceProvider serviceProvider,
        IEpisodesDbStatusProvider episodesDbStatusProvider)
    {
        _archiveReader = archiveReader;
        _serviceProvider = serviceProvider;
        _episodesDbStatusProvider = episodesDbStatusProvider;
    }

    public async Task UpdateEpisodeStateAsync(long episodeId, EpisodeStatus episodeStatus)
    {
        // When the database is not ready, the status change is dropped without any error.
        if (_episodesDbStatusProvider.CurrentStatus != EpisodesDbStatus.Ready)
            return;
        // A fresh scope per call ties the repository's lifetime to this call.
        var scope = _serviceProvider.CreateScope();
        try
        {
            var episodeRepo = GetEpisodesRepo(scope);
            var episode = await episodeRepo.GetAsync(episodeId);
            episode = UpdateEpisodeStateInternal(episode, episodeStatus);
            await episodeRepo.UpdateAsync(episode);
        }
        finally
        {
            scope.Dispose();
        }
    }

    public async Task UpdateEpisodeStateForRangeAsync(IEnumerable<long> episodeIds, EpisodeStatus episodeStatus)
    {
        if (_episodesDbStatusProvider.CurrentStatus != EpisodesDbStatus.Ready)
            return;
        var scope = _serviceProvider.CreateScope();
        try
        {
            var episodeRepo = GetEpisodesRepo(scope);
            // Only episodes the repository returns are updated; ids with no row are skipped
            // silently.
            var episodes = await episodeRepo.GetRangeAsync(episodeIds);

            var updatedEpisodes = new List<EpisodeData>();
            foreach (var episode in episodes)
            {
                var updatedEpisode = UpdateEpisodeStateInternal(episode, episodeStatus);
                updatedEpisodes.Add(updatedEpisode);
            }

            // All changed episodes are saved in one call.
            await episodeRepo.UpdateAsync(updatedEpisodes);
        }
        finally
        {
            scope.Dispose();
        }
    }
    public async Task<List<EpisodeData>> GetEpisodeWithStatusAsync(EpisodeStatus episodeStatus)
    {
        if (_episodesDbStatusProvider.CurrentStatus != EpisodesDbStatus.Ready)
            return new List<EpisodeData>();
        var episodeSearchParams = new EpisodeSearchParams()
        {
            EpisodeStatuses = new List<EpisodeStatus>() { episodeStatus }
        };
        var scope = _serviceProvider.CreateScope();
        try
        {
            var episodeRepo = GetEpisodesRepo(scope);
            var episodeData = await episodeRepo.GetAllAsync(episodeSearchParams);
            return episodeData;
        }
        finally
        {
            scope.Dispose();
        }
    }

    private EpisodeData UpdateEpisodeStateInternal(EpisodeData episode, EpisodeStatus episodeStatus)
    {
        // Uploading only changes the status, leaving size and end times as they were.
        if (episodeStatus == EpisodeStatus.Uploading)
        {
            episode.Status = episodeStatus;
        }
        else
        {
            var episodeSize = _archiveReader.GetArchiveSizeForChannelInMb(episode.InternalCameraId);
            var actualEndTimeUtc =
                _archiveReader.GetLastTimeStampForChannelArchive(episode.InternalCameraId, ArchiveTypes.Temporary,
                    MediaTypes.Video);
            // DateTime.MinValue is treated as "no video in the archive", keeping the stored
            // ActualEndTimeUtc.
            if (actualEndTimeUtc != DateTime.MinValue)
                episode.ActualEndTimeUtc = actualEndTimeUtc;
            // Only a finished upload moves EndTimeUtc to the time of the last archived video
            // frame.
            if (episodeStatus == EpisodeStatus.Uploaded && actualEndTimeUtc != DateTime.MinValue)
                episode.EndTimeUtc = actualEndTimeUtc;
            episode.Size = (int)episodeSize;
            episode.Status = episodeStatus;
        }

        return episode;
    }

    private static IEpisodeRepository GetEpisodesRepo(IServiceScope scope)
    {
        var episodeRepo = scope.ServiceProvider.GetService<IEpisodeRepository>();
        // GetService returns null when the repository is not registered in the scope.
        if (episodeRepo is null)
        {
            throw new InvalidOperationException($"Could not resolve service {typeof(IEpisodeRepository)}");
        }
        return episodeRepo;
    }
}
