using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Hosting;
using Npgsql;
using Xunit;

namespace ArchiveEpisodesService.Tests;

/// <summary>
/// The service as Program builds it, on its own port, over a clean PostgreSQL and stand-in drive
/// (stubs/prepare-host.sh prepares both).
/// </summary>
public class ServiceHost : IAsyncLifetime
{
    public const string BaseAddress = "http://localhost:54016";
    /// <summary>
    /// The drive folder can be moved with an environment variable; the default is used when it is
    /// unset.
    /// </summary>
    public static readonly string DriveMountPoint = Environment.GetEnvironmentVariable("ARCHIVE_DRIVE_MOUNT") ?? "/mnt/archive-drive";
    /// <summary>
    /// A template whose {0} is filled with the target database by QueryAsync.
    /// </summary>
    private const string AdminConnectionString = "Host=localhost;Port=5432;Database={0};Username=postgres;Password=postgres";

    /// <summary>
    /// Replaced on every StartAsync and disposed by StopAsync, so each Start must be followed by a
    /// Stop before the next Start.
    /// </summary>
    private IHost _host;

    /// <summary>
    /// A shared client that authenticates as root with an empty password.
    /// </summary>
    public HttpClient Root { get; } = Client("root", "");

    public static HttpClient Client(string user, string password)
    {
        var client = new HttpClient { BaseAddress = new Uri(BaseAddress) };
        // A null user leaves the Authorization header off, which tests use for anonymous requests.
        if (user != null)
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}")));
        }

        return client;
    }

    public virtual async Task InitializeAsync()
    {
        // State is reset before the host starts, so the host never sees data left by an earlier
        // fixture.
        await ResetStateAsync();
        await StartAsync();
    }

    public async Task DisposeAsync() => await StopAsync();

    public async Task StartAsync()
    {
        _host = Program.CreateHostBuilder([]).Build();
        await _host.StartAsync();
    }

    public async Task StopAsync()
    {
        await _host.StopAsync();
        _host.Dispose();
    }

    /// <summary>The stand-in drive as <c>GET api/v1/drives</c> lists it.</summary>
    public async Task<JsonElement> GetStandInDriveAsync() =>
        (await Root.GetFromJsonAsync<JsonElement>("api/v1/drives")).EnumerateArray()
            .Single(d => d.GetProperty("mountPoint").GetString() == DriveMountPoint);

    /// <summary>Gives the stand-in drive the ArchiveEpisodes role and waits for its episodes database.</summary>
    public async Task ConfigureEpisodesDriveAsync()
    {
        var driveId = (await GetStandInDriveAsync()).GetProperty("id").GetString();
        var patch = await Root.PatchAsJsonAsync("api/v1/drives",
            new[] { new { id = driveId, maxArchiveUsedSpaceMb = 500, driveRoles = 1 } });
        Assert.Equal(200, (int)patch.StatusCode);
        // The database and the archive folder may not be ready when the PATCH returns, so this
        // polls until a search succeeds and the folder exists.
        await WaitUntilAsync(async () =>
            (await Root.PostAsJsonAsync("api/v1/episodes/search", new { })).IsSuccessStatusCode
            && Directory.Exists(Path.Combine(DriveMountPoint, "ArchiveEpisodes")));
    }

    public static async Task WaitUntilAsync(Func<Task<bool>> condition)
    {
        // 100 tries 200 ms apart give the 20 s that the failure message states.
        for (var attempt = 0; attempt < 100; attempt++)
        {
            if (await condition())
                return;
            await Task.Delay(200);
        }

        Assert.Fail("The condition was not met in 20 s");
    }

    public static async Task<List<string>> QueryAsync(string sql, string database = "postgres")
    {
        // Each call opens its own connection to the named database, runs the SQL and returns the
        // first column of every row as text. A statement that returns no rows gives an empty list.
        await using var connection = new NpgsqlConnection(string.Format(AdminConnectionString, database));
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await using var reader = await command.ExecuteReaderAsync();
        var rows = new List<string>();
        while (await reader.ReadAsync())
            rows.Add(Convert.ToString(reader.GetValue(0)));
        return rows;
    }

    private static async Task ResetStateAsync()
    {
        // Pools are cleared so no idle connection holds a database open, and FORCE ends any other
        // sessions so that the drop can proceed.
        NpgsqlConnection.ClearAllPools();
        foreach (var database in await QueryAsync("SELECT datname FROM pg_database WHERE datname IN " +
                     "('drives', 'users', 'migrations') OR datname LIKE 'episodes_db_drive_%'"))
            await QueryAsync($"DROP DATABASE \"{database}\" WITH (FORCE)");
        // Tablespaces are dropped after the databases that used them, because PostgreSQL refuses
        // to drop a tablespace that still holds objects.
        foreach (var tablespace in await QueryAsync("SELECT spcname FROM pg_tablespace WHERE spcname LIKE 'tablespace_drive_%'"))
            await QueryAsync($"DROP TABLESPACE \"{tablespace}\"");
        // Empties the mount point but keeps the folder itself.
        foreach (var entry in new DirectoryInfo(DriveMountPoint).EnumerateFileSystemInfos())
        {
            if (entry is DirectoryInfo directory)
                directory.Delete(true);
            else
                entry.Delete();
        }

        // Octal 755 lets the owner read, write and enter, while group and others may only read and
        // enter.
        File.SetUnixFileMode(DriveMountPoint, (UnixFileMode)Convert.ToInt32("755", 8));
    }
}

/// <summary>The service with the stand-in drive configured for episodes.</summary>
public class ConfiguredServiceHost : ServiceHost
{
    public override async Task InitializeAsync()
    {
        // The base start must finish before the drive is configured, because configuring goes
        // through the running service.
        await base.InitializeAsync();
        await ConfigureEpisodesDriveAsync();
    }

    /// <summary>Creates an episode and returns it as the search finds it.</summary>
    public async Task<JsonElement> CreateEpisodeAsync(Guid cameraId, Guid userId, Guid serverId, DateTime startTimeUtc, string comment)
    {
        var response = await Root.PostAsJsonAsync("api/v1/episodes", new
        {
            creationTimeUtc = DateTime.UtcNow, startTimeUtc, endTimeUtc = startTimeUtc.AddMinutes(10),
            cameraId, userId, serverId, comment
        });
        Assert.Equal(200, (int)response.StatusCode);
        // The search by this camera must find exactly one episode, so each call needs a camera id
        // not used before.
        return (await SearchAsync(new { cameraIds = new[] { cameraId } })).Single();
    }

    public async Task<List<JsonElement>> SearchAsync(object searchParams)
    {
        var response = await Root.PostAsJsonAsync("api/v1/episodes/search", searchParams);
        Assert.Equal(200, (int)response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).EnumerateArray().ToList();
    }

    /// <summary>Deletes every episode, which empties the upload queue.</summary>
    public async Task DeleteAllEpisodesAsync()
    {
        // A search with no filters lists every episode, and all their ids go in one DELETE with a
        // body.
        var ids = (await SearchAsync(new { })).Select(e => e.GetProperty("id").GetInt64()).ToList();
        var request = new HttpRequestMessage(HttpMethod.Delete, "api/v1/episodes") { Content = JsonContent.Create(new { ids }) };
        Assert.Equal(200, (int)(await Root.SendAsync(request)).StatusCode);
    }
}

/// <summary>
/// Puts every test class in one collection with parallel runs off, because they all share one port,
/// one database server and one drive.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class ServiceCollection
{
    public const string Name = "Service on port 54016";
}
