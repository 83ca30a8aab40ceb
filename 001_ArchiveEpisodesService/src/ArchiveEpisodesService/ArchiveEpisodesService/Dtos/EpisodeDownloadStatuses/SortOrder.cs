/*
 * Sort direction values; Descending is zero, so it is the default.
 */
namespace ArchiveEpisodesService.Dtos
{
    public enum SortOrder
    {
        Descending = 0,
        Ascending = 1
    }
}
