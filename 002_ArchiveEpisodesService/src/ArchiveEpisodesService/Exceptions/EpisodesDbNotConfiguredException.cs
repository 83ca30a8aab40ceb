/*
 * Raised when the episodes database is not configured; the shorter constructors chain to the full
 * one, passing an empty message and a null inner exception.
 */
namespace ArchiveEpisodesService.Exceptions
{
    public class EpisodesDbNotConfiguredException : Exception
    {
        public EpisodesDbNotConfiguredException()
            : this(string.Empty)
        {
        }

        public EpisodesDbNotConfiguredException(string message)
            : this(message, null!)
        {
        }

        public EpisodesDbNotConfiguredException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
