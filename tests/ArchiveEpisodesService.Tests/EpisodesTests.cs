using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace ArchiveEpisodesService.Tests;

[Collection(ServiceCollection.Name)]
public class EpisodesTests(ConfiguredServiceHost service) : IClassFixture<ConfiguredServiceHost>
{
    /// <summary>
    /// Every episode's start time is offset from this fixed UTC base, so time filters and sort
    /// order have predictable results.
    /// </summary>
    private static readonly DateTime Morning = new(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc);

    private static long Id(JsonElement episode) => episode.GetProperty("id").GetInt64();

    /// <summary>
    /// Asks the service which episode, if any, the given server should upload next.
    /// </summary>
    private async Task<JsonElement> QueueStatusAsync(Guid serverId) =>
        await service.Root.GetFromJsonAsync<JsonElement>($"api/v1/queue-status?serverId={serverId}");

    [Fact]
    public async Task CreatedEpisodesAreQueuedAndFoundByEachFilter()
    {
        // Fresh ids keep these episodes apart from those of other tests in the shared fixture, so
        // filtering by these cameras sees only these two.
        Guid camera1 = Guid.NewGuid(), camera2 = Guid.NewGuid(), user = Guid.NewGuid(), server = Guid.NewGuid();
        var first = await service.CreateEpisodeAsync(camera1, user, server, Morning, "Front door");
        var second = await service.CreateEpisodeAsync(camera2, user, server, Morning.AddHours(1), "Back yard");
        var both = new[] { camera1, camera2 };

        // Every new episode starts at status 0, the value GraphQL later names InQueue.
        Assert.All(await service.SearchAsync(new { cameraIds = both }), e => Assert.Equal(0, e.GetProperty("status").GetInt32()));
        // The comment filter ignores case, so "DOOR" finds "Front door" but not "Back yard".
        Assert.Equal([Id(first)], (await service.SearchAsync(new { cameraIds = both, comment = "DOOR" })).Select(Id));
        Assert.Equal([Id(second)], (await service.SearchAsync(new { cameraIds = new[] { camera2 } })).Select(Id));
        // With no sort order given, the later start time comes first, and second starts an hour
        // after first.
        Assert.Equal([Id(second), Id(first)], (await service.SearchAsync(new { userIds = new[] { user }, episodeStatuses = new[] { 0 } })).Select(Id));
        Assert.Empty(await service.SearchAsync(new { cameraIds = both, episodeStatuses = new[] { 2 } }));
        // Bounds at half past the base time split the two episodes, which start at the base time
        // and one hour later.
        Assert.Equal([Id(second)], (await service.SearchAsync(new { cameraIds = both, minStartTimeUtc = Morning.AddMinutes(30) })).Select(Id));
        Assert.Equal([Id(first)], (await service.SearchAsync(new { cameraIds = both, maxStartTimeUtc = Morning.AddMinutes(30) })).Select(Id));
        // The limit-1 results show that sort order 1 is ascending and 0 is descending. An offset
        // of 1 in ascending order skips first.
        Assert.Equal([Id(first)], (await service.SearchAsync(new { cameraIds = both, limit = 1, startTimeUtcSortOrder = 1 })).Select(Id));
        Assert.Equal([Id(second)], (await service.SearchAsync(new { cameraIds = both, limit = 1, startTimeUtcSortOrder = 0 })).Select(Id));
        Assert.Equal([Id(second)], (await service.SearchAsync(new { cameraIds = both, offset = 1, startTimeUtcSortOrder = 1 })).Select(Id));
    }

    [Theory]
    [InlineData("{\"limit\":-1}")]
    [InlineData("{\"offset\":-1}")]
    [InlineData("{\"minStartTimeUtc\":\"2026-12-02T00:00:00Z\",\"maxStartTimeUtc\":\"2026-12-01T00:00:00Z\"}")]
    public async Task InvalidSearchParamsAreRejected(string searchParams)
    {
        // The raw JSON is sent as a string, so the values reach the service exactly as written.
        var response = await service.Root.PostAsync("api/v1/episodes/search",
            new StringContent(searchParams, System.Text.Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Fact]
    public async Task EpisodeIsFoundByIdAndAnUnknownIdIsNotFound()
    {
        var episode = await service.CreateEpisodeAsync(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Morning, "By id");

        var found = await service.Root.GetFromJsonAsync<JsonElement>($"api/v1/episodes/{Id(episode)}");
        // This id is assumed not to exist and checks the 404 path. The error body also carries the
        // status code as a field.
        var unknown = await service.Root.GetAsync("api/v1/episodes/987654321");

        Assert.Equal("By id", found.GetProperty("comment").GetString());
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Equal(404, (await unknown.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("statusCode").GetInt32());
    }

    [Fact]
    public async Task QueueOffersItsFirstEpisodeToItsServerOnly()
    {
        // Clearing earlier episodes makes First the head of this server's queue.
        await service.DeleteAllEpisodesAsync();
        Guid server = Guid.NewGuid();
        var first = await service.CreateEpisodeAsync(Guid.NewGuid(), Guid.NewGuid(), server, Morning, "First");
        await service.CreateEpisodeAsync(Guid.NewGuid(), Guid.NewGuid(), server, Morning, "Second");

        // Each server sees only its own queue. The creating server gets status 1 with First, a new
        // server gets 0, and a request with no serverId is a bad request.
        var ready = await QueueStatusAsync(server);
        var other = await QueueStatusAsync(Guid.NewGuid());

        Assert.Equal(1, ready.GetProperty("status").GetInt32()); // EpisodeReadyForUpload
        Assert.Equal(Id(first), ready.GetProperty("currentReadyToUploadEpisode").GetProperty("id").GetInt64());
        Assert.Equal(0, other.GetProperty("status").GetInt32()); // RetryLater
        Assert.Equal(HttpStatusCode.BadRequest, (await service.Root.GetAsync("api/v1/queue-status")).StatusCode);
    }

    [Fact]
    public async Task RetryUploadTakesKnownEpisodesAndNamesUnknownOnes()
    {
        var episode = await service.CreateEpisodeAsync(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Morning, "Retry");

        var known = await service.Root.PatchAsJsonAsync("api/v1/episodes/retry-upload", new { ids = new[] { Id(episode) } });
        // The second request mixes a known id with an unknown one. It gets 400, and the unknown id
        // appears in the body.
        var unknown = await service.Root.PatchAsJsonAsync("api/v1/episodes/retry-upload", new { ids = new[] { Id(episode), 987654321L } });

        Assert.Equal(HttpStatusCode.OK, known.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        Assert.Contains("987654321", await unknown.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task DeletedEpisodesLeaveTheSearchAndTheQueue()
    {
        await service.DeleteAllEpisodesAsync();
        Guid camera = Guid.NewGuid(), server = Guid.NewGuid();
        var one = await service.CreateEpisodeAsync(Guid.NewGuid(), Guid.NewGuid(), server, Morning, "One");
        var two = await service.CreateEpisodeAsync(camera, Guid.NewGuid(), server, Morning, "Two");
        var three = await service.CreateEpisodeAsync(Guid.NewGuid(), Guid.NewGuid(), server, Morning, "Three");

        // Deleting the head of the queue makes Two the next episode offered.
        Assert.Equal(HttpStatusCode.OK, (await service.Root.DeleteAsync($"api/v1/episodes/{Id(one)}")).StatusCode);
        Assert.Equal(Id(two), (await QueueStatusAsync(server)).GetProperty("currentReadyToUploadEpisode").GetProperty("id").GetInt64());

        // HttpClient.DeleteAsync cannot carry a body, so the message is built by hand to send the
        // id list.
        var request = new HttpRequestMessage(HttpMethod.Delete, "api/v1/episodes")
            { Content = JsonContent.Create(new { ids = new[] { Id(two), Id(three) } }) };
        Assert.Equal(HttpStatusCode.OK, (await service.Root.SendAsync(request)).StatusCode);

        Assert.Empty(await service.SearchAsync(new { }));
        // With every episode gone, the server's queue status falls back to 0.
        Assert.Equal(0, (await QueueStatusAsync(server)).GetProperty("status").GetInt32());
    }

    [Fact]
    public async Task RestartRepairsInterruptedUploadsAndReloadsTheQueue()
    {
        await service.DeleteAllEpisodesAsync();
        Guid server = Guid.NewGuid();
        var uploading = await service.CreateEpisodeAsync(Guid.NewGuid(), Guid.NewGuid(), server, Morning, "Uploading");
        var paused = await service.CreateEpisodeAsync(Guid.NewGuid(), Guid.NewGuid(), server, Morning.AddMinutes(1), "Paused");
        // Single fails unless exactly one episodes database exists.
        var database = (await ServiceHost.QueryAsync("SELECT datname FROM pg_database WHERE datname LIKE 'episodes_db_drive_%'")).Single();
        // The statuses are written straight into the episodes database, 1 for Uploading and 5 for
        // Paused, with no service call involved.
        await ServiceHost.QueryAsync($"UPDATE \"Episodes\" SET \"Status\" = CASE WHEN \"Id\" = {Id(uploading)} THEN 1 ELSE 5 END", database);

        await service.StopAsync();
        await service.StartAsync();

        // After the restart both episodes are back at 0. The queue leads with Uploading and offers
        // Paused once Uploading is deleted.
        Assert.All(await service.SearchAsync(new { }), e => Assert.Equal(0, e.GetProperty("status").GetInt32()));
        Assert.Equal(Id(uploading), (await QueueStatusAsync(server)).GetProperty("currentReadyToUploadEpisode").GetProperty("id").GetInt64());
        await service.Root.DeleteAsync($"api/v1/episodes/{Id(uploading)}");
        Assert.Equal(Id(paused), (await QueueStatusAsync(server)).GetProperty("currentReadyToUploadEpisode").GetProperty("id").GetInt64());
    }

    [Fact]
    public async Task GraphqlSearchAnswersAsTheRestSearchAndGraphiqlLoads()
    {
        var camera = Guid.NewGuid();
        var episode = await service.CreateEpisodeAsync(camera, Guid.NewGuid(), Guid.NewGuid(), Morning, "Graph lobby");

        // The query uses the same searchParams shape as the REST search. Its comment filter also
        // ignores case, and status comes back as the enum name instead of a number.
        var response = await service.Root.PostAsJsonAsync("graphql",
            new { query = "{ episodes(searchParams:{comment:\"graph lobby\"}) { id comment status } }" });
        var episodes = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data").GetProperty("episodes");

        Assert.Equal(Id(episode), episodes.EnumerateArray().Single().GetProperty("id").GetInt64());
        Assert.Equal("InQueue", episodes[0].GetProperty("status").GetString());
        // The GraphiQL page loads without credentials, while a GraphQL query without credentials
        // gets 401.
        Assert.Contains("graphiql", await ServiceHost.Client(null, null).GetStringAsync("ui/graphiql"), StringComparison.OrdinalIgnoreCase);
        var anonymous = await ServiceHost.Client(null, null).PostAsJsonAsync("graphql", new { query = "{ episodes { id } }" });
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
    }
}
