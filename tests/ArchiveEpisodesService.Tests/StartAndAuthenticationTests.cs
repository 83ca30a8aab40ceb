/*
 * Integration tests check the service's public surface: ping answers anonymously on two ports, the
 * authenticated ping accepts or rejects Basic credentials, a malformed Authorization header is
 * refused, and Swagger and metrics are served. Every test runs against the shared ServiceHost
 * fixture in a named xUnit collection, so the classes in that collection share one host and do not
 * run in parallel with each other.
 */
using System.Net;
using System.Text.Json;
using Xunit;

namespace ArchiveEpisodesService.Tests;

[Collection(ServiceCollection.Name)]
public class StartAndAuthenticationTests(ServiceHost service) : IClassFixture<ServiceHost>
{
    [Fact]
    public async Task PingAnswersWithoutCredentialsOnBothPorts()
    {
        var response = await ServiceHost.Client(null, null).GetAsync("api/ping");
        // A fresh HttpClient with an absolute URL carries no credentials, so this checks that the
        // second listening port also serves ping anonymously.
        var secondPortResponse = await new HttpClient().GetAsync("http://localhost:54010/api/ping");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(HttpStatusCode.OK, secondPortResponse.StatusCode);
    }

    [Theory]
    [InlineData("root", "", HttpStatusCode.OK)]
    [InlineData(null, null, HttpStatusCode.Unauthorized)]
    [InlineData("root", "wrong", HttpStatusCode.Unauthorized)]
    [InlineData("nobody", "x", HttpStatusCode.Unauthorized)]
    public async Task PingWithAuthChecksTheCredentials(string user, string password, HttpStatusCode expected)
    {
        var response = await ServiceHost.Client(user, password).GetAsync("api/v1/ping-with-auth");

        Assert.Equal(expected, response.StatusCode);
    }

    [Fact]
    public async Task MalformedBasicHeaderIsUnauthorized()
    {
        var client = ServiceHost.Client(null, null);
        // The header is added raw so its value is not valid base64, and the server must still
        // answer 401.
        client.DefaultRequestHeaders.Add("Authorization", "Basic not-base64!");

        var response = await client.GetAsync("api/v1/ping-with-auth");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task SwaggerListsTheRoutesOfAllControllersAndMetricsAnswer()
    {
        var swagger = JsonDocument.Parse(await service.Root.GetStringAsync("swagger/v1/swagger.json"));
        // The keys of the Swagger "paths" object are route templates, so parameterised routes are
        // matched with their placeholder, as in "{systemId}".
        var paths = swagger.RootElement.GetProperty("paths").EnumerateObject().Select(p => p.Name).ToList();

        Assert.Contains("/api/ping", paths);
        Assert.Contains("/api/v1/change-password", paths);
        Assert.Contains("/api/v1/drives", paths);
        Assert.Contains("/api/v1/storage-status", paths);
        Assert.Contains("/api/v1/episodes/search", paths);
        Assert.Contains("/api/v1/queue-status", paths);
        Assert.Contains("/api/v1/episode-fragments/search", paths);
        Assert.Contains("/api/v1/migration/status/{systemId}", paths);
        Assert.Equal(HttpStatusCode.OK, (await service.Root.GetAsync("metrics")).StatusCode);
    }
}
