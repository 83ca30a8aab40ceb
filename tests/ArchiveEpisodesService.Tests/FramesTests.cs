/*
 * Drives frame upload and download through the SignalR hub and uses REST calls for episode status
 * and fragment search. Each test opens its own hub connection with MessagePack and basic auth as
 * root in InitializeAsync and closes it in DisposeAsync. Frames builds a synthetic H264 sequence,
 * and Stream hands it to UploadArchiveEpisode as a client-to-server stream. DownloadAsync collects
 * what DownloadArchiveEpisode streams back. The tests check upload result codes, the status and
 * end time an upload writes, the folders in the archive, and the not-found paths for unknown
 * episodes.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using ArchiveEpisodesService.Dtos;
using LongTermArchiveService.Archive;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ArchiveEpisodesService.Tests;

[Collection(ServiceCollection.Name)]
public class FramesTests(ConfiguredServiceHost service) : IClassFixture<ConfiguredServiceHost>, IAsyncLifetime
{
    private static readonly DateTime Start = new(2026, 12, 2, 8, 0, 0, DateTimeKind.Utc);
    private static readonly string ArchiveFolder = Path.Combine(ServiceHost.DriveMountPoint, "ArchiveEpisodes");
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own connection.
    /// </summary>
    private HubConnection _hub;
    /// <summary>
    /// Counts package status callbacks from the server. Handlers run off the test thread, so the
    /// count is raised with Interlocked.
    /// </summary>
    private int _packageStatuses;

    public async Task InitializeAsync()
    {
        _hub = new HubConnectionBuilder()
            .WithUrl($"{ServiceHost.BaseAddress}/hub", options =>
                options.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("root:")))
            .AddMessagePackProtocol()
            .Build();
        // The handler ignores the message arguments and only counts calls.
        _hub.On("SendFramesPackageUploadStatus", () => Interlocked.Increment(ref _packageStatuses));
        await _hub.StartAsync();
    }

    public async Task DisposeAsync() => await _hub.DisposeAsync();

    /// <summary>H264: an I frame, then P frames, 40 ms apart; the last one only marks the end.</summary>
    private static List<RawFrameWrapperDto> Frames(int count) => Enumerable.Range(1, count).Select(i => new RawFrameWrapperDto
    {
        Timestamp = Start.AddMilliseconds(40 * i),
        UndecodedRefDataBytes = Encoding.ASCII.GetBytes($"frame {i}"),
        UndecodedRefDataLength = $"frame {i}".Length,
        FrameType = FrameTypes.Video,
        EncodingFormat = i == 1 ? FrameEncodingFormats.H264I : FrameEncodingFormats.H264P,
        DependenciesCount = i == 1 ? 0 : 1,
        FrameIdBytes = BitConverter.GetBytes((long)i),
        PrevFrameIdBytes = BitConverter.GetBytes((long)i - 1),
        IsEndOfArchive = i == count
    }).ToList();

#pragma warning disable CS1998
    private static async IAsyncEnumerable<RawFrameWrapperDto> Stream(IEnumerable<RawFrameWrapperDto> frames)
    {
        foreach (var frame in frames)
            yield return frame;
    }
#pragma warning restore CS1998

    /// <summary>
    /// The hub method answers with one EpisodeUploadStatus for the streamed frames.
    /// </summary>
    private Task<EpisodeUploadStatus> UploadAsync(long episodeId, IEnumerable<RawFrameWrapperDto> frames) =>
        _hub.InvokeAsync<EpisodeUploadStatus>("UploadArchiveEpisode", episodeId, Stream(frames));

    private async Task<List<RawFrameWrapperDto>> DownloadAsync(Guid downloadId, long episodeId)
    {
        // Asks for forward playback at speed 1 from the episode start.
        var parameters = new ArchiveFramesReceiverParamsDto { VideoStartTimeUtc = Start, IsForward = true, Speed = 1 };
        var frames = new List<RawFrameWrapperDto>();
        await foreach (var frame in _hub.StreamAsync<RawFrameWrapperDto>("DownloadArchiveEpisode", downloadId, episodeId, Start, parameters, 10))
            frames.Add(frame);
        return frames;
    }

    /// <summary>
    /// The ten-minute window from Start covers the one second of frames these tests send.
    /// </summary>
    private async Task<HttpResponseMessage> FragmentsAsync(long episodeId) =>
        await service.Root.PostAsJsonAsync("api/v1/episode-fragments/search",
            new { episodeId, fromTimeUtc = Start, toTimeUtc = Start.AddMinutes(10) });

    [Fact]
    public async Task UploadedFramesAreStoredDownloadedAsFragmentsAndDeletedWithTheEpisode()
    {
        await service.DeleteAllEpisodesAsync();
        var episode = await service.CreateEpisodeAsync(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Start, "Frames");
        var id = episode.GetProperty("id").GetInt64();
        // 25 frames at 40 ms steps span one second, and the 25th only marks the end of the
        // archive.
        var sent = Frames(25);

        // An id one past the new episode's is expected to name no queued episode, so the upload
        // reports a queue error before the real upload succeeds.
        Assert.Equal(EpisodeUploadStatus.QueueError, await UploadAsync(id + 1, sent));
        Assert.Equal(EpisodeUploadStatus.SuccessfullyUploaded, await UploadAsync(id, sent));

        // At least two package status messages must have reached the handler during the upload.
        Assert.True(_packageStatuses >= 2);
        var uploaded = await service.Root.GetFromJsonAsync<JsonElement>($"api/v1/episodes/{id}");
        Assert.Equal(2, uploaded.GetProperty("status").GetInt32()); // Uploaded
        // The end time is that of frame 24, the last frame with data, not that of the end marker.
        Assert.Equal(sent[23].Timestamp, uploaded.GetProperty("endTimeUtc").GetDateTime());
        // The upload leaves exactly one folder in the archive.
        Assert.Single(Directory.GetDirectories(ArchiveFolder));

        var received = await DownloadAsync(Guid.NewGuid(), id);
        // The download must return the first 24 frames in order, with the same time, payload,
        // format and dependency count. The end marker is not returned.
        Assert.Equal(sent.Take(24).Select(f => (f.Timestamp, Encoding.ASCII.GetString(f.UndecodedRefDataBytes), f.EncodingFormat, f.DependenciesCount)),
            received.Select(f => (f.Timestamp, Encoding.ASCII.GetString(f.UndecodedRefDataBytes), f.EncodingFormat, f.DependenciesCount)));

        var fragments = (await (await FragmentsAsync(id)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("episodeFragments");
        // One fragment is expected, spanning the first frame to the 24th.
        Assert.Equal(sent[0].Timestamp, fragments.EnumerateArray().Single().GetProperty("startTimeUtc").GetDateTime());
        Assert.Equal(sent[23].Timestamp, fragments[0].GetProperty("endTimeUtc").GetDateTime());

        Assert.Equal(HttpStatusCode.OK, (await service.Root.DeleteAsync($"api/v1/episodes/{id}")).StatusCode);
        // Deleting the episode also removes its folder from the drive.
        Assert.Empty(Directory.GetDirectories(ArchiveFolder));
    }

    [Fact]
    public async Task UploadWithoutFramesFindsNoArchiveAndRetryQueuesTheEpisodeAgain()
    {
        await service.DeleteAllEpisodesAsync();
        var server = Guid.NewGuid();
        var episode = await service.CreateEpisodeAsync(Guid.NewGuid(), Guid.NewGuid(), server, Start, "Empty");
        var id = episode.GetProperty("id").GetInt64();

        // A single frame is only the end marker, so the first upload reports ArchiveNotFound. A
        // second upload then reports EpisodeNotFound, and the episode is left at status 3.
        Assert.Equal(EpisodeUploadStatus.ArchiveNotFound, await UploadAsync(id, Frames(1)));
        Assert.Equal(EpisodeUploadStatus.EpisodeNotFound, await UploadAsync(id, Frames(1)));
        Assert.Equal(3, (await service.Root.GetFromJsonAsync<JsonElement>($"api/v1/episodes/{id}")).GetProperty("status").GetInt32());

        // Retry puts the episode back at the head of its server's queue with status 0.
        await service.Root.PatchAsJsonAsync("api/v1/episodes/retry-upload", new { ids = new[] { id } });

        var queue = await service.Root.GetFromJsonAsync<JsonElement>($"api/v1/queue-status?serverId={server}");
        Assert.Equal(id, queue.GetProperty("currentReadyToUploadEpisode").GetProperty("id").GetInt64());
        Assert.Equal(0, (await service.Root.GetFromJsonAsync<JsonElement>($"api/v1/episodes/{id}")).GetProperty("status").GetInt32());
    }

    [Fact]
    public async Task UnknownEpisodeIsNeitherDownloadedNorSearchedForFragments()
    {
        var downloadId = Guid.NewGuid();
        // The download status arrives as a separate hub message, so it is captured in a
        // TaskCompletionSource and awaited for up to ten seconds.
        var status = new TaskCompletionSource<(Guid, EpisodeDownloadStatus)>();
        // Disposing the subscription when the test ends removes this handler from the hub.
        using var subscription = _hub.On<Guid, EpisodeDownloadStatus>("SendDownloadStatusAsync", (d, s) => status.TrySetResult((d, s)));

        // An unknown episode yields an empty stream and a status message that carries this
        // download's id.
        Assert.Empty(await DownloadAsync(downloadId, 987654321));
        Assert.Equal((downloadId, EpisodeDownloadStatus.EpisodeNotFound), await status.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(HttpStatusCode.NotFound, (await FragmentsAsync(987654321)).StatusCode);
    }
}
