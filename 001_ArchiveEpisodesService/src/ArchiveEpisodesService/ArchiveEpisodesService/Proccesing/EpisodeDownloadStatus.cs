/*
 * Download state values, with InProcess as the zero default, followed by end and failure cases.
 */
namespace ArchiveEpisodesService
{
    public enum EpisodeDownloadStatus
    {
        InProcess = 0,
        EndOfEpisode = 1,
        DownloadCancelled = 2,
        ConnectionLost = 3,
        UnknownError = 4,
        EpisodeNotFound = 5
    }
}
