/*
 * Reports the loaded part of the episode queue for one server. It reads
 * IEpisodeQueueStatusProvider synchronously and returns its ServerQueueStatusResponseDto.
 */
using System;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using ArchiveEpisodesService.Authorization;
using Swashbuckle.AspNetCore.Annotations;

namespace ArchiveEpisodesService.Controllers
{
    [ApiController]
    [BasicAuthorization]
    public class EpisodesQueueController : Controller
    {
        private readonly IEpisodeQueueStatusProvider _episodeQueueStatusProvider;

        public EpisodesQueueController(IEpisodeQueueStatusProvider episodeQueueStatusProvider)
        {
            _episodeQueueStatusProvider = episodeQueueStatusProvider;
        }

        /// <summary>
        /// Получить статус очереди (загруженная часть очереди) эпизодов для сервера с указанным идентификатором
        /// </summary>
        [HttpGet("api/v1/queue-status")]
        [SwaggerResponse(200, "Episode queue status returned", typeof(ServerQueueStatusResponseDto))]
        public IActionResult GetQueueStatusForServer([FromQuery, BindRequired] Guid serverId)
        {
            // BindRequired makes serverId mandatory in the query string. With ApiController, a
            // missing or unparsable value fails model validation with a 400 before this line runs.
            var queueStatusResponse = _episodeQueueStatusProvider.GetQueueStatusForServer(serverId);
            return Ok(queueStatusResponse);
        }
    }
}
