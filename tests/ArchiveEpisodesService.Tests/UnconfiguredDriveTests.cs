/*
 * Tests check what the service reports while no drive has a role. Drive listing shows the mounted
 * drive with zero roles, storage status counts no archive space, and episode search fails with 507
 * and a JSON error body. Migration status returns a bare number, and starting a migration fails
 * with 500. Each test uses the shared ServiceHost fixture and its authenticated Root client.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace ArchiveEpisodesService.Tests;

/// <summary>Before any drive has the ArchiveEpisodes role.</summary>
[Collection(ServiceCollection.Name)]
public class UnconfiguredDriveTests(ServiceHost service) : IClassFixture<ServiceHost>
{
    [Fact]
    public async Task DrivesListTheMountedStandInDrive()
    {
        var drive = await service.GetStandInDriveAsync();

        Assert.Equal(0, drive.GetProperty("driveStatus").GetInt32());
        Assert.Equal((int)DriveType.Fixed, drive.GetProperty("driveType").GetInt32());
        Assert.Equal(0, drive.GetProperty("driveRoles").GetInt32());
        // These bounds hold for any mounted drive, so the test does not depend on the host's disk
        // size.
        Assert.True(drive.GetProperty("totalSizeMb").GetInt32() >= drive.GetProperty("freeSpaceMb").GetInt32());
        Assert.True(drive.GetProperty("freeSpaceMb").GetInt32() > 0);
    }

    [Fact]
    public async Task StorageStatusIsEmpty()
    {
        var status = await service.Root.GetFromJsonAsync<JsonElement>("api/v1/storage-status");

        // With no drive given a role, both archive totals are zero.
        Assert.Equal(0, status.GetProperty("totalSpaceForArchiveMb").GetInt64());
        Assert.Equal(0, status.GetProperty("freeSpaceForArchiveMb").GetInt64());
    }

    [Fact]
    public async Task EpisodesAnswerNotConfigured()
    {
        // An empty search body is sent; the test expects the configuration error whatever the
        // request contains.
        var response = await service.Root.PostAsJsonAsync("api/v1/episodes/search", new { });

        Assert.Equal(HttpStatusCode.InsufficientStorage, response.StatusCode);
        var error = await response.Content.ReadFromJsonAsync<JsonElement>();
        // The error body repeats the HTTP status as statusCode next to a fixed message string.
        Assert.Equal(507, error.GetProperty("statusCode").GetInt32());
        Assert.Equal("Drive for episodes database is not configured", error.GetProperty("message").GetString());
    }

    [Fact]
    public async Task MigrationAnswersDriveNotConfigured()
    {
        var systemId = Guid.NewGuid();

        // The status endpoint returns a bare JSON number, so it is read directly as an int.
        var status = await service.Root.GetFromJsonAsync<int>($"api/v1/migration/status/{systemId}");
        // Fresh Guids are used for the system, the key and the id, so no earlier run's data can
        // match.
        var migrate = await service.Root.PostAsJsonAsync($"api/v1/migration/external-users/{systemId}",
            new Dictionary<Guid, object> { [Guid.NewGuid()] = new { id = Guid.NewGuid() } });

        Assert.Equal(4, status); // MigrationStatus.DriveNotConfigured
        Assert.Equal(HttpStatusCode.InternalServerError, migrate.StatusCode);
    }
}
