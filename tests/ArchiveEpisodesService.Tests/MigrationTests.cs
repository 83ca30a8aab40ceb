/*
 * Tests the external-user migration endpoint, which rewrites the user of episodes per system. The
 * first call for a system maps old user ids to new ones and records version 1 in the migrations
 * database, and later calls for that system change nothing. Concurrent calls still end completed,
 * and both routes demand credentials. The status route returns a bare integer.
 */
using System.Net;
using System.Net.Http.Json;
using Xunit;

namespace ArchiveEpisodesService.Tests;

[Collection(ServiceCollection.Name)]
public class MigrationTests(ConfiguredServiceHost service) : IClassFixture<ConfiguredServiceHost>
{
    /// <summary>
    /// These are the raw status values: 3 before any migration of a system and 0 once it is done.
    /// </summary>
    private const int Completed = 0, NotStarted = 3;
    private static readonly DateTime Start = new(2026, 12, 3, 8, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The body maps each old user id to an object whose id is the new user id.
    /// </summary>
    private Task<HttpResponseMessage> MigrateAsync(HttpClient client, Guid systemId, Guid oldUser, Guid newUser) =>
        client.PostAsJsonAsync($"api/v1/migration/external-users/{systemId}",
            new Dictionary<Guid, object> { [oldUser] = new { id = newUser } });

    /// <summary>
    /// Returns users in ascending start-time order, so camera A's episode comes before camera B's.
    /// </summary>
    private async Task<List<Guid>> UsersOfAsync(params Guid[] cameraIds) =>
        (await service.SearchAsync(new { cameraIds, startTimeUtcSortOrder = 1 })).Select(e => e.GetProperty("userId").GetGuid()).ToList();

    [Fact]
    public async Task MigrationMovesTheOldUsersEpisodesOncePerSystem()
    {
        Guid systemId = Guid.NewGuid(), userA = Guid.NewGuid(), userB = Guid.NewGuid(), userA2 = Guid.NewGuid();
        Guid cameraA = Guid.NewGuid(), cameraB = Guid.NewGuid();
        await service.CreateEpisodeAsync(cameraA, userA, Guid.NewGuid(), Start, "A");
        await service.CreateEpisodeAsync(cameraB, userB, Guid.NewGuid(), Start.AddMinutes(1), "B");
        Assert.Equal(NotStarted, await service.Root.GetFromJsonAsync<int>($"api/v1/migration/status/{systemId}"));

        Assert.Equal(HttpStatusCode.OK, (await MigrateAsync(service.Root, systemId, userA, userA2)).StatusCode);

        // Only userA's episode moves to userA2. userB is not in the map and keeps its episode.
        Assert.Equal([userA2, userB], await UsersOfAsync(cameraA, cameraB));
        Assert.Equal(Completed, await service.Root.GetFromJsonAsync<int>($"api/v1/migration/status/{systemId}"));
        Assert.Equal(["1"], await ServiceHost.QueryAsync($"SELECT \"Version\" FROM \"Migrations\" WHERE \"SystemId\" = '{systemId}'", "migrations"));

        // A second migration for the same system still returns 200 but leaves every user as it
        // was.
        Assert.Equal(HttpStatusCode.OK, (await MigrateAsync(service.Root, systemId, userA2, Guid.NewGuid())).StatusCode);
        Assert.Equal([userA2, userB], await UsersOfAsync(cameraA, cameraB));
    }

    [Fact]
    public async Task ConcurrentMigrationsOfOneSystemEndCompleted()
    {
        Guid systemId = Guid.NewGuid(), user = Guid.NewGuid();

        // Eight simultaneous requests for one system race each other, and whichever wins, the
        // status must end at Completed.
        await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => MigrateAsync(service.Root, systemId, user, Guid.NewGuid())));

        Assert.Equal(Completed, await service.Root.GetFromJsonAsync<int>($"api/v1/migration/status/{systemId}"));
    }

    [Fact]
    public async Task MigrationRoutesNeedCredentials()
    {
        var anonymous = ServiceHost.Client(null, null);
        var systemId = Guid.NewGuid();

        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync($"api/v1/migration/status/{systemId}")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await MigrateAsync(anonymous, systemId, Guid.NewGuid(), Guid.NewGuid())).StatusCode);
    }
}
