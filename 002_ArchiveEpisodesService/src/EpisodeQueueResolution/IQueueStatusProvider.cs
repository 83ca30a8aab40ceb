/*
 * Declares a synchronous lookup of queue status for one server id.
 */
using ArchiveEpisodesService.Dtos;
using System;


namespace EpisodeQueueResolution
{


    public interface IQueueStatusProvider
    {
        ServerQueueStatusResponseDto GetQueueStatusForServer(Guid serverId);
    }


}
