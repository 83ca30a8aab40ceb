/*
 * Exposes two HTTP endpoints keyed by a system id that pass the work to the injected migration
 * service. The POST remaps episode users from old ids to new external-user info, and the GET
 * reports the migration status. The controller keeps no state beyond the service reference.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArchiveEpisodesService.Models;
using ArchiveEpisodesService.Services.DatabaseMigration;
using Microsoft.AspNetCore.Mvc;
using ArchiveEpisodes.Service;
using ArchiveEpisodesService.Authorization;
using EpisodeQueueResolution;

namespace ArchiveEpisodesService.Controllers;

/// <summary>
/// These class-level attributes apply to both actions, so the 503 and 507 responses are documented
/// for every route, although neither action returns them itself.
/// </summary>
[ApiController]
[BasicAuthorization]
[Swashbuckle.AspNetCore.Annotations.SwaggerResponse(statusCode: 503, "Episodes database is initializing", type: typeof(ErrorResponse))]
[Swashbuckle.AspNetCore.Annotations.SwaggerResponse(statusCode: 507, "Drive for episodes database is not configured", type: typeof(ErrorResponse))]
public class MigrationController: Controller
{
    private readonly IMigrationService _migrationService;

    public MigrationController(IMigrationService migrationService)
    {
        _migrationService = migrationService;
    }
    
    [Swashbuckle.AspNetCore.Annotations.SwaggerResponse(statusCode: 200, "Migration completed.", type: typeof(OkResult))]
    [HttpPost("api/v1/migration/external-users/{systemId:guid}")]
    public async Task<IActionResult> MigrateExternalUsersEpisodesAsync(Guid systemId, [FromBody] Dictionary<Guid, ExternalUserInfo> newExternalUserInfoByOldUserIds)
    {
        // The body maps each old user id to its new info. The service reports success only as a
        // boolean, so a failure carries no detail.
        var result = await _migrationService.MigrateExternalEpisodeUsersAsync(systemId, newExternalUserInfoByOldUserIds);

        if (result)
        {
            return Ok(); // HTTP 200 OK
        }
        else
        {
            // A false result becomes a bare 500 response with no body.
            return StatusCode(500); // Internal server error
        }
    }
    
    [Swashbuckle.AspNetCore.Annotations.SwaggerResponse(statusCode: 200, "Got status successfully.", type: typeof(MigrationStatus))]
    [HttpGet("api/v1/migration/status/{systemId:guid}")]
    public async Task<IActionResult> GetCurrentMigrationStatusAsync(Guid systemId)
    {
        // The status comes back with 200 whatever its value, including Error and NotStarted.
        var migrationStatus = await _migrationService.GetMigrationStatusAsync(systemId);

        return Ok(migrationStatus);
    }
}
