/*
 * Episode status values. The PascalCase attribute from GraphQL.Types sets how the member names are
 * exposed as GraphQL enum values.
 */
using GraphQL.Types;

namespace ArchiveEpisodesService.Models
{
    [PascalCase]
    public enum EpisodeStatus
    {
        InQueue = 0,
        Uploading = 1,
        Uploaded = 2,
        ArchiveNotFound = 3,
        NotEnoughSpace = 4,
        UploadingPaused = 5,
        ConnectionError = 6,
        UnknownError = 7
    }
}
