/*
 * Handles episode requests by resolving the episode repository, and where needed the mapper or the
 * background upload queue, from a new DI scope in each call. Creating an episode stores a
 * NotUploaded record and then hands it, with its content, to the upload queue; retrying re-queues
 * only episodes that are still Pending. Deleting by IDs widens the deletion to every episode in
 * the affected episode sets, and the read methods map stored records to response DTOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;

namespace ArchiveEpisodesService.Services
{
    internal class EpisodesService : IEpisodesService
    {
        public async Task DeleteEpisodeAsync(long episodeId)
        {
            using var scope = ServiceActivator.GetScope();
            IEpisodeRepository episodeRepository = scope.ServiceProvider.GetService<IEpisodeRepository>();

            await episodeRepository!.DeleteEpisodeAsync(episodeId);
        }

        public async Task DeleteEpisodesAsync(List<long> episodeIdsToDelete)
        {
            using var scope = ServiceActivator.GetScope();
            IEpisodeRepository episodeRepository = scope.ServiceProvider.GetService<IEpisodeRepository>();

            List<EpisodeData> list =
                await episodeRepository!.GetEpisodesAsync(episodeIdsToDelete);

            // Deletion works per episode set. Example: asking to delete episode 5, in a set
            // holding episodes 5, 6 and 7, loads episode 5, takes its set ID and deletes all
            // three.
            IEnumerable<Guid> episodeSetIds = list
                .Select(_ => _.EpisodeSetId);

            List<EpisodeData> episodesToDelete =
                await episodeRepository.GetEpisodesFromSetsAsync(episodeSetIds);

            // IDs not found by the first lookup contribute no set, so they delete nothing.
            List<long> episodeIdsToDeleteWithChilds = episodesToDelete.Select(_ => _.Id).ToList();

            await episodeRepository.DeleteEpisodesAsync(episodeIdsToDeleteWithChilds);
        }

        public async Task<List<EpisodeResponseDto>> GetEpisodesAsync(EpisodeSearchParams episodeSearchParams)
        {
            using var scope = ServiceActivator.GetScope();
            IEpisodeRepository episodeRepository = scope.ServiceProvider.GetService<IEpisodeRepository>();

            List<EpisodeData> episodeDataList =
                await episodeRepository!.GetPagedEpisodesAsync(episodeSearchParams);

            IMapper mapper = scope.ServiceProvider.GetService<IMapper>();

            var response = mapper!.Map<List<EpisodeResponseDto>>(episodeDataList);

            return response;
        }

        public async Task<EpisodeResponseDto> GetEpisodeAsync(long episodeId)
        {
            using var scope = ServiceActivator.GetScope();
            IEpisodeRepository episodeRepository = scope.ServiceProvider.GetService<IEpisodeRepository>();

            EpisodeData episodeData =
                await episodeRepository!.GetEpisodeAsync(episodeId, true);

            IMapper mapper = scope.ServiceProvider.GetService<IMapper>();

            // A missing episode yields null rather than a mapped empty DTO.
            var response = episodeData == null ? null : mapper!.Map<EpisodeResponseDto>(episodeData);

            return response;
        }

        public async Task CreateEpisodeAsync(EpisodeRequestDto episodeRequest)
        {
            using var scope = ServiceActivator.GetScope();

            var episodeRepository = scope.ServiceProvider.GetService<IEpisodeRepository>();

            EpisodeData episodeDataToCreate = new EpisodeData()
            {
                EpisodeSetFirstEpisodeTimestamp = episodeRequest.EpisodeSetFirstEpisodeTimestamp,
                EpisodeSetLastEpisodeTimestamp = episodeRequest.EpisodeSetLastEpisodeTimestamp,
                State = EpisodeStatus.NotUploaded
            };

            // The record is stored before queueing, so the queue element carries the saved episode
            // data.
            await episodeRepository!.AddEpisodeAsync(episodeDataToCreate);

            var episodeQueueElement = new EpisodeQueueElement(
                episodeDataToCreate,
                episodeRequest.EpisodeContent,
                episodeRequest.MoveEpisodeContentInsteadOfCopy);

            var backgroundQueue = scope.ServiceProvider.GetService<IBackgroundQueue>();

            // Not awaited, so the method returns after enqueueing without waiting for any upload
            // result.
            backgroundQueue!.AddEpisodeInUploadProcess(episodeQueueElement);
        }

        public async Task RetryUploadEpisodesAsync(EpisodesRetryUploadRequestDto episodesRequest)
        {
            using var scope = ServiceActivator.GetScope();

            IEpisodeRepository episodeRepository =
                scope.ServiceProvider.GetService<IEpisodeRepository>();

            List<long> episodeIds = episodesRequest.EpisodesCreatedRequests
                .Select(e => e.EpisodeId)
                .ToList();

            // Episodes in any state other than Pending are left out and are not retried.
            var pendingEpisodeForEpisodeStorage = (await episodeRepository!.GetEpisodesAsync(episodeIds))
                .Where(d => d.State == EpisodeStatus.Pending)
                .ToList();

            // Each request is paired with its Pending episode by ID, and requests with no match
            // are dropped silently. Two requests with the same ID both produce queue elements. The
            // request's DatabaseChunkPath serves as the episode content.
            var episodeQueueElements = episodesRequest.EpisodesCreatedRequests
                .Select(request => new
                {
                    request,
                    episodeData = pendingEpisodeForEpisodeStorage
                        .FirstOrDefault(_ => _.Id == request.EpisodeId)
                })
                .Where(requestWithEpisode => requestWithEpisode.episodeData != null)
                .Select(requestWithEpisode => new EpisodeQueueElement(
                    requestWithEpisode.episodeData!,
                    requestWithEpisode.request.DatabaseChunkPath,
                    requestWithEpisode.request.MoveEpisodeContentInsteadOfCopy))
                .ToList();

            var backgroundQueue = scope.ServiceProvider.GetService<IBackgroundQueue>();

            foreach (EpisodeQueueElement episode in episodeQueueElements)
            {
                backgroundQueue!.AddEpisodeInUploadProcess(episode);
            }
        }
    }
}
