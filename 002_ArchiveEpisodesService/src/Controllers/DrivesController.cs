/*
 * Exposes drive listing and bulk drive updates over HTTP, guarded by the BasicAuthorization
 * attribute. All work is passed to the injected IDrivesService, and the controller keeps no state
 * beyond that service.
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
    public class DrivesController : Controller
    {
        private readonly IDrivesService _drivesService;

        public DrivesController(IDrivesService drivesService)
        {
            _drivesService = drivesService;
        }

        /// <summary>
        /// Получить каталоги
        /// </summary>
        [HttpGet("api/v1/drives")]
        [SwaggerResponse(200, "Drives is found.", typeof(List<DriveResponseDto>))]
        public async Task<IActionResult> GetDrives()
        {
            // The service result is returned unchanged, which the Swagger attribute documents as a
            // list of DriveResponseDto.
            var drives = await _drivesService.GetDrivesAsync();

            return Ok(drives);
        }

        /// <summary>
        /// Обновить состояние каталогов
        /// </summary>
        [HttpPatch("api/v1/drives")]
        [SwaggerResponse(200, "Drives is updated.")]
        public async Task<IActionResult> PatchDrives([FromBody] List<DriveRequestDto> drivesToPatch)
        {
            // The whole list goes to the service in one call. The response is an empty 200 once
            // that call completes, and any exception from the service propagates out of the
            // action.
            await _drivesService.PatchDrivesAsync(drivesToPatch);

            return Ok();
        }
    }
}
