/*
 * Exposes the archive drives over HTTP. A GET reads every drive record from the drive repository
 * and maps each one to a response DTO. A PATCH hands the requested drive changes to the archive
 * storage configuration singleton, which both updates the drive configuration and restarts the
 * episodes database engine.
 */
using ArchiveEpisodesService.Archive.Configuration;
using ArchiveEpisodesService.Authorization;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using Autofac;
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using Swashbuckle.AspNetCore.Annotations;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Controllers
{
    [BasicAuthorization]
    [ApiController]
    public class DrivesController : Controller
    {
        /// <summary>
        /// Получение доступных для записи хранилищ, из которых формируется видеоархив
        /// </summary>
        [SwaggerResponse(200, "Drives is found.", typeof(List<DriveResponseDto>))]
        [HttpGet("api/v1/drives")]
        public async Task<IActionResult> GetDrives()
        {
            Log.Debug($"{nameof(DrivesController)} {nameof(GetDrives)}");

            var mapper = IoC.Instance.Resolve<IMapper>();
            var driveRepository = IoC.Instance.Resolve<IDriveRepository>();

            // The repository call is awaited before Select runs, so the mapping happens in memory.
            // ToList turns the result into a concrete list for the response body.
            var drives = (await driveRepository.GetAllDrivesAsync()).Select(mapper.Map<DriveResponseDto>).ToList();

            return Ok(drives);
        }

        /// <summary>
        /// Изменение конфигурации доступных для записи хранилищ, из которых формируется видеоархив
        /// </summary>
        [SwaggerResponse(200, "Drives is updated.")]
        [HttpPatch("api/v1/drives")]
        public async Task<IActionResult> PatchDrives([FromBody] List<DriveRequestDto> drivesToPatch)
        {
            Log.Debug($"{nameof(DrivesController)} {nameof(PatchDrives)}");

            // Ok is returned only after the update and the restart have finished; an exception
            // from this call propagates out of the action instead.
            await ArchiveStorageConfiguration.Instance.UpdateArchiveDrivesConfigurationAndRestartEpisodesDbEngineAsync(drivesToPatch);

            return Ok();
        }
    }
}
