/*
 * Offers two liveness probes that only return an empty 200. One is open to any caller, and the
 * other sits behind BasicAuthorization, so a client can check its credentials as well.
 */
using Microsoft.AspNetCore.Mvc;
using ArchiveEpisodesService.Authorization;
using Swashbuckle.AspNetCore.Annotations;

namespace ArchiveEpisodesService.Controllers
{
    [ApiController]
    public class PingController : Controller
    {
        /// <summary>
        /// Проверить запущен ли сервис
        /// </summary>
        [HttpGet]
        [Route("api/ping")]
        [SwaggerResponse(200, "Service work")]
        public IActionResult PingService()
        {
            return Ok();
        }
        
        /// <summary>
        /// Проверить запущен ли сервис
        /// </summary>
        [HttpGet]
        [BasicAuthorization]
        [Route("api/v1/ping-with-auth")]
        [SwaggerResponse(200, "Service work")]
        public IActionResult AdditionalPingService()
        {
            // Reaching this line means the authorization attribute let the request through.
            return Ok();
        }
    }
}
