/*
 * Provides the HTTP actions for episodes: get one by id, search, delete one or several, create,
 * and requeue for upload by status. Each action awaits a single call on the injected
 * IEpisodesService and wraps the result, or an empty body, in a 200 response. The controller does
 * no checks of its own, so any documented 404 must come from an exception raised by the service
 * and propagated out of the action.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using ArchiveEpisodesService.Services;
using Microsoft.AspNetCore.Mvc;
using ArchiveEpisodesService.Authorization;
using Swashbuckle.AspNetCore.Annotations;

namespace ArchiveEpisodesService.Controllers
{
    [ApiController]
    [BasicAuthorization]
    [SwaggerResponse(503, "Episodes database is initializing", typeof(ErrorResponse))]
    [SwaggerResponse(507, "Drive for episodes database is not configured", typeof(ErrorResponse))]
    public class EpisodesController : Controller
    {
        private readonly IEpisodesService _episodeService;

        public EpisodesController(IEpisodesService episodeService)
        {
            _episodeService = episodeService;
        }

        /// <summary>
        /// Получить эпизод по id
        /// </summary>
        [HttpGet("api/v1/episodes/{id:long}")]
        [SwaggerResponse(200, "Episode is found.", typeof(EpisodeResponseDto))]
        [SwaggerResponse(404, "Episode is not found.", typeof(ErrorResponse))]
        public async Task<IActionResult> GetEpisodeById(long id)
        {
            // The {id:long} route constraint keeps non-numeric ids from matching this route. The
            // service result is returned without a null check.
            var episode = await _episodeService.GetEpisodeAsync(id);

            return Ok(episode);
        }


        /// <summary>
        /// Выполнить поиск эпизодов, используя параметры в запросе
        /// </summary>
        [HttpPost("api/v1/episodes/search")]
        [SwaggerResponse(200, "Episodes is found.", typeof(List<EpisodeResponseDto>))]
        public async Task<IActionResult> GetAllEpisodes([FromBody] EpisodeSearchParams episodeSearchParam)

        {
            // Search criteria arrive in the POST body as EpisodeSearchParams, not in the query
            // string.
            var episodes = await _episodeService.GetEpisodesAsync(episodeSearchParam);

            return Ok(episodes);
        }

        /// <summary>
        /// Удалить эпизод по id
        /// </summary>
        [HttpDelete("api/v1/episodes/{id:long}")]
        [SwaggerResponse(200, "Episode is deleted.", typeof(OkResult))]
        [SwaggerResponse(404, "Episode is not found.", typeof(ErrorResponse))]
        public async Task<IActionResult> DeleteEpisodeById(long id)
        {
            // Returns an empty 200 once the service finishes. A missing episode surfaces only as
            // an exception from the service.
            await _episodeService.DeleteEpisodeAsync(id);

            return Ok();
        }

        /// <summary>
        /// Удалить эпизоды по id. Если какого-то эпизода нет, остальные будут удалены.
        /// </summary>
        [HttpDelete("api/v1/episodes")]
        [SwaggerResponse(200, "Episode is deleted.", typeof(OkResult))]
        [SwaggerResponse(404, "Episode is not found.", typeof(ErrorResponse))]
        public async Task<IActionResult> DeleteEpisodes([FromBody] EpisodeDeleteRequestDto episodeDeleteRequest)
        {
            // Only the Ids list from the body is passed on. Per the summary, absent ids do not
            // stop the remaining episodes from being deleted.
            await _episodeService.DeleteEpisodesAsync(episodeDeleteRequest.Ids);

            return Ok();
        }

        /// <summary>
        /// Создать новый эпизод
        /// </summary>
        [HttpPost("api/v1/episodes")]
        [SwaggerResponse(200, "Episode is created.", typeof(OkResult))]
        public async Task<IActionResult> CreateEpisode([FromBody] EpisodeRequestDto episodeRequest)
        {
            // The request DTO goes to the service without mapping, and no identifier of the new
            // episode is returned to the caller.
            await _episodeService.CreateEpisodeAsync(episodeRequest);

            return Ok();
        }

        /// <summary>
        /// Поставить все эпизоды с указанными статусами в очередь на выгрузку
        /// </summary>
        [HttpPatch("api/v1/episodes/retry-upload")]
        [SwaggerResponse(200, "Episodes is added to queue.", typeof(OkResult))]
        public async Task<IActionResult> RetryUploadEpisodes([FromBody] EpisodesRetryUploadRequestDto episodesRequest)
        {
            // The whole request, which carries the statuses to requeue, is handed to the service,
            // and the action answers once the queuing call completes.
            await _episodeService.RetryUploadEpisodesAsync(episodesRequest);

            return Ok();
        }
    }
}
