/*
 * Declares uploading an episode from an async stream of frame DTOs, given a client hub, and
 * returning an upload status.
 */
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Hub;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Services
{
    public interface IEpisodeSaver
    {
        Task<EpisodeUploadStatus> UploadArchiveEpisodeAsync(IAsyncEnumerable<RawFrameWrapperDto> framesStream, IArchiveEpisodesServiceClientHub archiveEpisodesServiceClientHub);
    }
}
