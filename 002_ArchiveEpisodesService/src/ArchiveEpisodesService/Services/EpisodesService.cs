/*
 * Handles episode requests by combining the repository with the episode queue and the local
 * archive. Creation stores the episode with a new internal camera id and ActualEndTimeUtc equal to
 * StartTimeUtc, which EpisodeSaver reads as "nothing archived yet", then queues it. Deletion
 * removes the rows, removes the requested ids from the queue and hands the episodes' camera ids to
 * the local archive for file deletion. Concurrency failures from the database surface as
 * EpisodeNotFoundException.
 */
using ArchiveEpisodesService.Archive;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Exceptions;
using ArchiveEpisodesService.Models;
using AutoMapper;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodesService.Services;

internal class EpisodesService : IEpisodesService
{
    private readonly IEpisodeRepository _episodeRepository;
    private readonly IEpisodeQueueManager _episodeQueueManager;
    private readonly ILocalArchive _localArchive;
    private readonly IMapper _mapper;

    public EpisodesService(IEpisodeRepository episodeRepository, IEpisodeQueueManager episodeQueueManager,
        ILocalArchive localArchive, IMapper mapper)
    {
        _episodeRepository = episodeRepository;
        _mapper = mapper;
        _episodeQueueManager = episodeQueueManager;
        _localArchive = localArchive;
    }

    public async Task DeleteEpisodeAsync(long episodeId)
    {
        try
        {
            var episodesToDelete = new List<long>() { episodeId };
            await DeleteEpisodesAsync(episodesToDelete);
        }
        catch (DbUpdateConcurrencyException)
        {
            throw new EpisodeNotFoundException();
        }
    }

    public async Task DeleteEpisodesAsync(List<long> episodeIdsToDelete)
    {
        try
        {
            var episodesToDelete = await _episodeRepository.GetRangeAsync(episodeIdsToDelete);
            // Archive files are keyed by internal camera id, and each episode gets its own id on
            // creation.
            var internalCamerasIds = episodesToDelete.Select(x => x.InternalCameraId);
            await _episodeRepository.DeleteRangeAsync(episodesToDelete);
            // The requested ids are dequeued, including any that had no row in the repository.
            _episodeQueueManager.RemoveEpisodesFromQueue(episodeIdsToDelete);
            _localArchive.AddFilesForDeletion(internalCamerasIds);
        }
        catch (DbUpdateConcurrencyException)
        {
            throw new EpisodeNotFoundException();
        }
    }

    public async Task<List<EpisodeResponseDto>> GetEpisodesAsync(EpisodeSearchParams episodeSearchParams)
    {
        var episodesData = await _episodeRepository.GetAllAsync(episodeSearchParams);
        var episodesDataDto = _mapper.Map<List<EpisodeResponseDto>>(episodesData);
        return episodesDataDto;
    }

    public async Task<EpisodeResponseDto> GetEpisodeAsync(long episodeId)
    {
        var episodeData = await _episodeRepository.GetAsync(episodeId);
        // A missing row becomes EpisodeNotFoundException instead of a null result.
        if (episodeData is null)
        {
            throw new EpisodeNotFoundException();
        }

        var episodeDataDto = _mapper.Map<EpisodeResponseDto>(episodeData);
        return episodeDataDto;
    }

    public async Task CreateEpisodeAsync(EpisodeRequestDto episodeRequest)
    {
        var episodeData = _mapper.Map<EpisodeData>(episodeRequest);
        // A new id per episode keeps each episode's archive apart from all others.
        episodeData.InternalCameraId = Guid.NewGuid();
        // Equal start and actual end mark the episode as having no archived frames.
        episodeData.ActualEndTimeUtc = episodeData.StartTimeUtc;
        await _episodeRepository.AddAsync(episodeData);
        await _episodeQueueManager.AddEpisodeToQueueAsync(episodeData);
    }

    public async Task RetryUploadEpisodesAsync(EpisodesRetryUploadRequestDto episodesRequest)
    {
        var episodeIdsToPatch = episodesRequest.Ids;
        var episodes =
            await _episodeRepository.GetRangeAsync(episodeIdsToPatch);
        var validationFailures = new List<ValidationFailure>();
        var episodesToRetryUpload = new List<EpisodeData>();
        // Every requested id is checked so all missing ones are reported together. Example: ids 1,
        // 2, 3 with 2 missing give one failure naming 2, and none of the three is queued.
        foreach (var requestEpisodeId in episodeIdsToPatch)
        {
            var episodeToPatch =
                episodes.FirstOrDefault(d => d.Id == requestEpisodeId);
            if (episodeToPatch is null)
            {
                var e = new ValidationFailure(null, $"Episode with ID {requestEpisodeId} was not found");
                validationFailures.Add(e);
            }
            else
            {
                episodesToRetryUpload.Add(episodeToPatch);
            }
        }

        if (validationFailures.Any())
        {
            // Nothing is queued if any id is missing.
            throw new ValidationException(validationFailures);
        }
        await _episodeQueueManager.AddEpisodesToQueueAsync(episodesToRetryUpload);
    }
}
