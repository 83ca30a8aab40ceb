namespace ArchiveEpisodesService;

/// <summary>
/// Статус загрузки пакетного экспорта
/// </summary>
public enum EpisodeDownloadStatus
{
    /// <summary>
    /// Values are implicit from zero. EpisodeNotFound is 5 here but 3 in EpisodeUploadStatus.
    /// </summary>
    InProcess,
    EndOfEpisode,
    DownloadCancelled,
    ConnectionLost,
    UnknownError,
    EpisodeNotFound
}
