/*
 * Declares two calls to hub clients: a download status for a download id, and a parameterless
 * upload status notice.
 */
using ArchiveEpisodesService.Models;
using System;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Hub
{
    public interface IArchiveEpisodesServiceClientHub
    {
        Task SendDownloadStatusAsync(Guid downloadId, EpisodeDownloadStatus downloadStatus);
        Task SendFramesPackageUploadStatus();
    }
}
