namespace ArchiveEpisodesService;

/// <summary>
/// Статус отгрузки пакетного экспорта
/// </summary>
public enum EpisodeUploadStatus
{
    /// <summary>
    /// Values are implicit from zero, so inserting a member shifts every later number.
    /// </summary>
    SuccessfullyUploaded,
    UploadPaused,
    Unauthorized,
    EpisodeNotFound,
    NotEnoughSpace,
    ConnectionLost,
    UnknownError,
    QueueError,
    ArchiveNotFound,
}
