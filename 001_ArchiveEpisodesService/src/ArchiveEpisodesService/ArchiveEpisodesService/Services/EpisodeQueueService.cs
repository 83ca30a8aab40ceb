/*
 * Keeps an in-memory queue of episodes next to the stored episode records, and acts as queue
 * manager, status provider and hosted service. Adding episodes, host start and host stop all run
 * CheckAllEpisodesInQueueAsync first and then work on _queue. Status changes go to the database
 * through DbContext rather than to the queue. GetQueueStatusForServer reads the same _queue to
 * build a per-server report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ArchiveService.Common;
using ArchiveService.Common.Utils;

using ArchiveEpisodesService.Communication.Http;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Hosting;

using ArchiveService.Common.Http.Dto;
using ArchiveEpisodesService.Database;

namespace ArchiveEpisodesService.Services
{
    public partial class EpisodeQueueService : IEpisodeQueueStatusProvider,
                                       IEpisodeQueueManager,
                                       Microsoft.Extensions.Hosting.IHostedService, IDisposable
                                       
    {
        public EpisodeQueueElement CurrentReadyToUploadEpisode { get; } = null;

        public void Dispose()
        {
        }

        /// <summary>
        /// Loads every episode and searches it by id. An unknown id returns without writing
        /// anything, and only the database record changes, not any queued element.
        /// </summary>
        public async Task UpdateEpisodeStatusAsync(long episodeId, EpisodeStatus episodeStatus)
        {
            var allEpisodes = await DbContext.GetEpisodesAsync();
            var episode = allEpisodes
                .FirstOrDefault(e => e.Id == episodeId);
            if (episode == null)
                return;

            episode.Status = episodeStatus;
            await DbContext.UpdateEpisodeAsync(episode);
        }

        public async Task AddEpisodeToQueueAsync(EpisodeData episode)
        {
            await AddEpisodesToQueueAsync(new List<EpisodeData>() { episode });
        }

        /// <summary>
        /// Input is taken oldest CreationTime first, and an id already in _queue is skipped.
        /// Repeated ids within one call or across calls therefore keep only the first element. Each
        /// element copies the episode's fields as they were when it was queued.
        /// </summary>
        public async Task AddEpisodesToQueueAsync(List<EpisodeData> episodes)
        {
            await CheckAllEpisodesInQueueAsync();

            foreach (var episode in episodes.OrderBy(episode => episode.CreationTime))
            {
                if (_queue.Any(queueEpisode => queueEpisode.Id == episode.Id))
                    continue;

                var episodeQueueElement = new EpisodeQueueElement()
                {
                    Id = episode.Id,
                    Priority = episode.Priority,
                    Series = episode.Series,
                    Title = episode.Title,
                    ServerId = episode.ServerId,
                    ChannelId = episode.ChannelId,
                    ScheduleId = episode.ScheduleId,
                    CreationTime = episode.CreationTime,
                    Status = episode.Status
                };

                _queue.Add(episodeQueueElement);
            }
        }

        public void RemoveEpisodeFromQueue(long episodeId)
        {
            RemoveEpisodesFromQueue(new List<long>(1) { episodeId });
        }

        /// <summary>
        /// The ids go into a hash set so each queue element costs a single lookup; ids not in the
        /// queue are ignored.
        /// </summary>
        public void RemoveEpisodesFromQueue(List<long> episodeIds)
        {
            var episodeIdsHashSet = episodeIds.ToHashSet();
            _queue.RemoveWhere(element => episodeIdsHashSet.Contains(element.Id));
        }

        public ServerQueueStatusResponseDto GetQueueStatusForServer(Guid serverId)
        {
            // GroupBy keeps keys in the order they first appear, so groups follow their newest
            // episode and each group lists newest first. For example, episodes A (series X, time
            // 3), B (Y, 2) and C (X, 1) give X[A, C], then Y[B].
            var serverEpisodes = _queue.Where(x => x.ServerId == serverId)
                                       .OrderByDescending(x => x.CreationTime)
                                       .GroupBy(x => (x.Series, x.Title))
                                       .ToEpisodeGroupDtos();
            return new ServerQueueStatusResponseDto(serverId, serverEpisodes);
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            await CheckAllEpisodesInQueueAsync();
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            await CheckAllEpisodesInQueueAsync();
        }
    }
}
