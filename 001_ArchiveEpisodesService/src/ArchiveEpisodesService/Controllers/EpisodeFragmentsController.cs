/*
 * Looks up the stored episode that covers a requested time span for one camera on one VMS address.
 * When one is found, its fragment information is mapped to a response DTO and returned with 200.
 * Otherwise the request is logged and a 404 JSON error body is returned.
 */
using ArchiveEpisodesService.Authorization;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using Autofac;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using Swashbuckle.AspNetCore.Annotations;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Controllers
{
    [BasicAuthorization]
    [ApiController]
    [SwaggerResponse(503, "Episodes database is initializing", typeof(ErrorResponse))]
    [SwaggerResponse(507, "Drive for episodes database is not configured", typeof(ErrorResponse))]
    public class EpisodeFragmentsController : Controller
    {
        /// <summary>
        /// Получение массива URL у фрагментов видео архива за период и информации о видеопотоке и об архиваторе по серверу и камере
        /// </summary>
        [SwaggerResponse(200, "Episode fragments is found.", typeof(EpisodeFragmentsResponseDto))]
        [SwaggerResponse(404, "Episode not found.", typeof(ErrorResponse))]
        [HttpPost("api/v1/episode-fragments/search")]
        public async Task<IActionResult> GetEpisodeFragments([FromBody] EpisodeFragmentRequestDto request)
        {
            var episodeRepository = IoC.Instance.Resolve<EpisodeRepository>();

            // An episode matches when it belongs to the camera with the requested GUID on the VMS
            // at the requested address, and its span contains the requested span. That means it
            // starts at or before the request start, and its start plus duration reaches at least
            // the request end. For example, an episode starting 10:00 and lasting 30 minutes
            // matches a 10:05–10:20 request but not a 10:05–10:40 one.
            var episode = await episodeRepository.SingleOrDefaultEpisodeAsync(
                episodeData =>
                    episodeData.Camera.Vms.Address == request.VmsAddress
                    && episodeData.Camera.Guid == request.CameraGuid
                    && episodeData.StartDateTime <= request.StartDataTime
                    && episodeData.StartDateTime + episodeData.Duration >= request.EndDateTime);

            if (episode is not null)
            {
                var episodeResponse = MapperInstance.Instance.Map<EpisodeFragmentsResponseDto>(episode);

                return Ok(episodeResponse);
            }
            else
            {
                Log.Error($"GetEpisodeFragments: Эпизод не найден по заданным параметрам запроса: {request}");
                Log.Error("GetEpisodeFragments: Возвращение кода {statusCode} клиенту", 404);

                var errorResponse = new ErrorResponse("Episode not found.");

                // A JsonResult with an explicit status code lets the client receive the
                // ErrorResponse body together with the 404.
                return new JsonResult(errorResponse) { StatusCode = 404 };
            }
        }
    }
}
