/*
 * Checks the password change for the root user. A password with a space is refused, a valid one
 * replaces the initial empty password at once, and the change persists across a host restart.
 */
using System.Net;
using System.Net.Http.Json;
using Xunit;

namespace ArchiveEpisodesService.Tests;

[Collection(ServiceCollection.Name)]
public class PasswordTests(ServiceHost service) : IClassFixture<ServiceHost>
{
    private static Task<HttpResponseMessage> ChangePasswordAsync(HttpClient client, string newPassword) =>
        client.PatchAsJsonAsync("api/v1/change-password", new { newPassword });

    private static async Task<HttpStatusCode> PingAsAsync(string password) =>
        (await ServiceHost.Client("root", password).GetAsync("api/v1/ping-with-auth")).StatusCode;

    [Fact]
    public async Task ChangedPasswordReplacesTheOldOneAndSurvivesARestart()
    {
        // The refused request must leave the old empty password working.
        Assert.Equal(HttpStatusCode.BadRequest, (await ChangePasswordAsync(service.Root, "a b")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, await PingAsAsync(""));

        Assert.Equal(HttpStatusCode.OK, (await ChangePasswordAsync(service.Root, "Secret_1")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, await PingAsAsync("Secret_1"));
        Assert.Equal(HttpStatusCode.Unauthorized, await PingAsAsync(""));

        // The restart builds a new host, so the new password must come from stored state.
        await service.StopAsync();
        await service.StartAsync();
        Assert.Equal(HttpStatusCode.OK, await PingAsAsync("Secret_1"));
        Assert.Equal(HttpStatusCode.Unauthorized, await PingAsAsync(""));
    }
}
