/*
 * Returns status information for the camera recordings archive, the episodes archive and the
 * database drives by awaiting IStorageStatusService once per request.
 */
using System.Threading.Tasks;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Services;
using Microsoft.AspNetCore.Mvc;
using ArchiveEpisodesService.Authorization;
using Swashbuckle.AspNetCore.Annotations;

namespace ArchiveEpisodesService.Controllers
{
    [ApiController]
    [BasicAuthorization]
    public class StorageStatusController : Controller
    {
        private readonly IStorageStatusService _storageStatusService;

        public StorageStatusController(IStorageStatusService storageStatusService)
        {
            _storageStatusService = storageStatusService;
        }

        /// <summary>
        /// Получить информацию о состоянии каталогов для:
        /// архива записей видеокамер,
        /// архива эпизодов,
        /// базы данных.
        /// </summary>
        [HttpGet("api/v1/storage-status")]
        [SwaggerResponse(200, "Storage status returned", typeof(StorageStatusResponseDto))]
        public async Task<IActionResult> GetStorageInfo()
        {
            // The service result is sent unchanged as the documented StorageStatusResponseDto, and
            // any failure propagates from the service.
            var statusResponse = await _storageStatusService.GetStorageStatusAsync();
            return Ok(statusResponse);
        }
    }
}
