/*
 * Reports total and free archive space in megabytes, plus a low-space flag.
 */
namespace ArchiveEpisodesService.Dtos
{
    public class StorageStatusResponseDto
    {
        public long TotalSpaceForArchiveMb { get; init; }
        public long FreeSpaceForArchiveMb { get; init; }
        public bool IsLowFreeStorageSpace { get; init; }
    }
}
