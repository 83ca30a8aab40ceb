/*
 * Raised when a requested episode does not exist; it carries no message.
 */
namespace ArchiveEpisodesService.Exceptions;

public class EpisodeNotFoundException : Exception
{
    public EpisodeNotFoundException()
    {
    }
}
