/*
 * Serves an authorized GET endpoint that reports the episode export queue status for one server.
 * On each call it resolves the queue manager from the container, asks it for that server's status
 * and returns the status wrapped in a response DTO as JSON.
 */
using ArchiveEpisodesService.Archive.Queue;
using ArchiveEpisodesService.Authorization;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using Autofac;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Swashbuckle.AspNetCore.Annotations;
using System;

namespace ArchiveEpisodesService.Controllers
{
    [ApiController]
    [BasicAuthorization]
    public class EpisodesQueueController : Controller
    {
        /// <summary>
        /// Проверка количества эпизодов в очереди выгрузки видеоархива в Аврору
        /// </summary>
        [HttpGet("api/v1/queue-status")]
        [SwaggerResponse(200, "Episode queue status returned", typeof(ServerQueueStatusResponseDto))]
        public IActionResult GetQueueStatusForServer([FromQuery, BindRequired] Guid serverId)
        {
            var episodeQueue = IoC.Instance.Resolve<IEpisodeQueueManager>();

            var queueStatus = episodeQueue.GetQueueStatus(serverId);

            var statusResponse = new ServerQueueStatusResponseDto(queueStatus);

            return Json(statusResponse);
        }
    }
}
