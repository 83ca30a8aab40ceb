/*
 * Manages archive episodes: creating, deleting, searching, fetching and re-queuing them for
 * upload. Each operation goes through the episode repository and, where needed, the episode queue
 * and the archive device service. Entities are mapped to and from DTOs with AutoMapper. EF Core
 * concurrency conflicts during deletion are rethrown as EpisodeConflictException.
 */
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Exceptions;
using ArchiveEpisodesService.Models;
using AutoMapper;
using FluentValidation;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodes.Service;

internal class EpisodeService(
    IEpisodeRepository episodeRepository,
    IEpisodeQueue episodeQueue,
    IArchiveDeviceService archiveDeviceService,
    IMapper mapper) : EpisodeServiceBase
{
    private readonly IEpisodeRepository _episodeRepository = episodeRepository;
    private readonly IEpisodeQueue _episodeQueue = episodeQueue;
    private readonly IArchiveDeviceService _archiveDeviceService = archiveDeviceService;
    private readonly IMapper _mapper = mapper;

    /// <summary>
    /// The episode is saved before it is queued, so if AddAsync throws, nothing is queued.
    /// ActualEndTimeUtc starts equal to StartTimeUtc.
    /// </summary>
    public async Task AddEpisode(EpisodeRequestDto episodeRequestDto)
    {
        var episode = _mapper.Map<EpisodeData>(episodeRequestDto);
        episode.InternalCameraId = Guid.NewGuid();
        episode.ActualEndTimeUtc = episode.StartTimeUtc;
        await _episodeRepository.AddAsync(episode);
        await _episodeQueue.AddEpisodeToQueueAsync(episode);
    }

    /// <summary>
    /// Wraps the single id in a one-item list and reuses the bulk delete path.
    /// </summary>
    public async Task DeleteEpisode(long id)
    {
        List<long> ids = new()
        {
            id
        };

        try
        {
            await DeleteEpisodes(ids);
        }
        catch (DbUpdateConcurrencyException)
        {
            throw new EpisodeConflictException();
        }
    }

    /// <summary>
    /// Loads the episodes, deletes them, then removes the requested ids from the queue and releases
    /// the devices for the loaded episodes' internal camera ids.
    /// </summary>
    public async Task DeleteEpisodes(List<long> ids)
    {
        try
        {
            var episodes = await _episodeRepository.GetRangeAsync(ids);
            var internalCameraIds = episodes.Select(x => x.InternalCameraId);
            await _episodeRepository.DeleteRangeAsync(episodes);
            _episodeQueue.RemoveEpisodesFromQueue(ids);
            _archiveDeviceService.RemoveDevices(internalCameraIds);
        }
        catch (DbUpdateConcurrencyException)
        {
            throw new EpisodeConflictException();
        }
    }

    /// <summary>
    /// searchParams may be null and is passed to the repository unchanged.
    /// </summary>
    public async Task<List<EpisodeResponseDto>> SearchEpisodes(EpisodeSearchParams? searchParams)
    {
        var episodes = await _episodeRepository.GetAllAsync(searchParams);
        return _mapper.Map<List<EpisodeResponseDto>>(episodes);
    }

    /// <summary>
    /// A missing id becomes EpisodeNotFoundException rather than a null result.
    /// </summary>
    public async Task<EpisodeResponseDto> GetEpisode(long id)
    {
        var episode = await _episodeRepository.GetAsync(id);
        if (episode is null)
        {
            throw new EpisodeNotFoundException();
        }

        return _mapper.Map<EpisodeResponseDto>(episode);
    }

    /// <summary>
    /// Every missing id is reported together, and nothing is queued unless all ids are found. For
    /// example, ids [1, 2] with only 1 stored give one failure for 2, and episode 1 is not queued.
    /// </summary>
    public async Task RetryUploadEpisodes(EpisodesRetryUploadRequestDto request)
    {
        var ids = request.Ids;
        var episodes = await _episodeRepository.GetRangeAsync(ids);
        var failures = new List<FluentValidation.Results.ValidationFailure>();
        var foundEpisodes = new List<EpisodeData>();
        foreach (var requestEpisodeId in ids)
        {
            var episode = episodes.FirstOrDefault(d => d.Id == requestEpisodeId);
            if (episode is null)
            {
                // The failure has no property name, so it applies to the request as a whole.
                var failure = new FluentValidation.Results.ValidationFailure(null,
                    $"Episode with ID {requestEpisodeId} was not found");
                failures.Add(failure);
                continue;
            }

            foundEpisodes.Add(episode);
        }

        if (failures.Any())
        {
            throw new ValidationException(failures);
        }

        await _episodeQueue.AddEpisodesToQueueAsync(foundEpisodes);
    }
}
