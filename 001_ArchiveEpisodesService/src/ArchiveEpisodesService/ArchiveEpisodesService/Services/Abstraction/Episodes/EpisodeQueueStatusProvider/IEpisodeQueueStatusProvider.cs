/*
 * Declares a synchronous lookup of queue status for a server identified by Guid.
 */
using ArchiveEpisodesService.Dtos;
using System;

namespace ArchiveEpisodesService.Services
{
    public interface IEpisodeQueueStatusProvider
    {
        ServerQueueStatusResponseDto GetQueueStatusForServer(Guid serverId);
    }
}
