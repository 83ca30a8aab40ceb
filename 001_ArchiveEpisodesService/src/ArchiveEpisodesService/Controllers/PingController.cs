/*
 * Provides two liveness endpoints that return 200 with no body. One is open and the other sits
 * behind basic authorization, so a client can check both that the service answers and that its
 * credentials are accepted.
 */
using ArchiveEpisodesService.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace ArchiveEpisodesService.Controllers
{
    [ApiController]
    public class PingController : Controller
    {
        /// <summary>
        /// Проверка работоспособности сервиса
        /// </summary>
        [SwaggerResponse(200, "Service work")]
        [HttpGet, Route("api/ping")]
        public IActionResult PingService()
        {
            return Ok();
        }
        
        
        /// <summary>
        /// Дополнительная проверка работоспособности сервиса
        /// </summary>
        [BasicAuthorization]
        [SwaggerResponse(200, "Service work")]
        [HttpGet, Route("api/v1/ping-with-auth")]
        public IActionResult AdditionalPingService()
        {
            return Ok();
        }
    }
}
