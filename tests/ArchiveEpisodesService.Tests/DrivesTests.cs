using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ArchiveEpisodesService.Utils;
using Npgsql;
using Xunit;

namespace ArchiveEpisodesService.Tests;

[Collection(ServiceCollection.Name)]
public class DrivesTests(ServiceHost service) : IClassFixture<ServiceHost>
{
    [Fact]
    public async Task EpisodesRoleCreatesTheEpisodesDatabaseAndArchiveOnTheDrive()
    {
        await service.ConfigureEpisodesDriveAsync();

        var drive = await service.GetStandInDriveAsync();
        // Role 1 and the 500 MB limit are the values ConfigureEpisodesDriveAsync sends, and the
        // drive listing must echo both back.
        Assert.Equal(1, drive.GetProperty("driveRoles").GetInt32());
        Assert.Equal(500, drive.GetProperty("maxArchiveUsedSpaceMb").GetInt32());

        // The expected database name embeds the drive id in the "N" format, which is 32 hex digits
        // with no hyphens.
        var databaseName = $"episodes_db_drive_{Guid.Parse(drive.GetProperty("id").GetString()):N}";
        Assert.Equal([databaseName], await ServiceHost.QueryAsync($"SELECT datname FROM pg_database WHERE datname = '{databaseName}'"));
        var tablespaceFolder = Path.Combine(ServiceHost.DriveMountPoint, "ArchiveEpisodesDb");
        // A non-empty tablespace folder shows the service put something on the drive, not just
        // that the folder exists.
        Assert.NotEmpty(Directory.GetFileSystemEntries(tablespaceFolder));
        Assert.True(Directory.Exists(Path.Combine(ServiceHost.DriveMountPoint, "ArchiveEpisodes")));
        // ResetStateAsync sets the mount point to 755 before the service starts, and configuring
        // the drive must not leave it writable by others.
        Assert.False(File.GetUnixFileMode(ServiceHost.DriveMountPoint).HasFlag(UnixFileMode.OtherWrite));

        var status = await service.Root.GetFromJsonAsync<JsonElement>("api/v1/storage-status");
        Assert.Equal(500, status.GetProperty("totalSpaceForArchiveMb").GetInt64());
        // Free space for the archive is capped by the 500 MB limit. With 2000 MB free on the drive
        // it is 500, and with 300 MB free it is 300.
        Assert.Equal(Math.Min(500, drive.GetProperty("freeSpaceMb").GetInt32()), status.GetProperty("freeSpaceForArchiveMb").GetInt64());
        Assert.False(status.GetProperty("isLowFreeStorageSpace").GetBoolean());
    }

    [Fact]
    public async Task EpisodesDatabaseIsCreatedAgainWhenTheDriveNoLongerNamesIt()
    {
        await service.ConfigureEpisodesDriveAsync();
        await service.StopAsync();
        // The stored name is cleared while the host is stopped, so the next start finds a drive
        // with no database named. Pools are cleared so that no idle connection from the old host
        // is reused.
        await ServiceHost.QueryAsync("UPDATE \"Drives\" SET \"EpisodesDbName\" = NULL", "drives");
        NpgsqlConnection.ClearAllPools();

        await service.StartAsync();

        // A successful search after the restart shows that the service has a working episodes
        // database again.
        Assert.Equal(HttpStatusCode.OK, (await service.Root.PostAsJsonAsync("api/v1/episodes/search", new { })).StatusCode);
    }

    [Fact]
    public async Task DriveMarkedNotFoundIsOkAgainWhileItIsMounted()
    {
        // The first listing makes sure the drive row exists before its status is forced to 1
        // directly in the drives database.
        await service.GetStandInDriveAsync();
        await ServiceHost.QueryAsync("UPDATE \"Drives\" SET \"DriveStatus\" = 1", "drives");

        // The next listing sees the drive still mounted and reports 0. The query checks that 0 was
        // also written back to the row, not just returned.
        Assert.Equal(0, (await service.GetStandInDriveAsync()).GetProperty("driveStatus").GetInt32());
        Assert.Equal(["0"], await ServiceHost.QueryAsync("SELECT \"DriveStatus\" FROM \"Drives\"", "drives"));
    }

    [Fact]
    public void ProcessOutputLargerThanThePipeIsReadToTheEnd()
    {
        var processService = new ProcessService(null);

        // seq 100000 prints far more than a pipe buffer holds. The run must still finish within
        // the 5000 timeout argument, and the output must end with the last number, so reading is
        // not cut short.
        Assert.True(processService.LaunchProcessSilently("seq", "100000", 5000, out var output));
        Assert.EndsWith("\n100000\n", output);
        // Here the large output goes to stderr and only "done" goes to stdout. The captured output
        // must hold stdout alone, and the process must not stall on a full stderr pipe.
        Assert.True(processService.LaunchProcessSilently("sh", "-c \"seq 100000 >&2; echo done\"", 5000, out output));
        Assert.Equal("done\n", output);
    }

    [Fact]
    public async Task PatchOfAnUnknownDriveNamesIt()
    {
        var unknownId = Guid.NewGuid();

        // A random id matches no drive, so the PATCH fails with 400 and the first error message
        // must contain that id.
        var response = await service.Root.PatchAsJsonAsync("api/v1/drives",
            new[] { new { id = unknownId, maxArchiveUsedSpaceMb = 500, driveRoles = 1 } });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Contains(unknownId.ToString(), body.GetProperty("errors")[0].GetProperty("errorMessage").GetString());
    }

    [Theory]
    [InlineData(-1, 1)]
    [InlineData(500, 7)]
    public async Task PatchWithANegativeSizeOrUndefinedRoleIsRejected(int maxArchiveUsedSpaceMb, int driveRoles)
    {
        var before = await service.GetStandInDriveAsync();
        var id = before.GetProperty("id").GetString();

        var response = await service.Root.PatchAsJsonAsync("api/v1/drives", new[] { new { id, maxArchiveUsedSpaceMb, driveRoles } });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // Reading the drive again proves that the rejected PATCH changed neither field.
        var after = await service.GetStandInDriveAsync();
        Assert.Equal(before.GetProperty("maxArchiveUsedSpaceMb").GetInt32(), after.GetProperty("maxArchiveUsedSpaceMb").GetInt32());
        Assert.Equal(before.GetProperty("driveRoles").GetInt32(), after.GetProperty("driveRoles").GetInt32());
    }
}
