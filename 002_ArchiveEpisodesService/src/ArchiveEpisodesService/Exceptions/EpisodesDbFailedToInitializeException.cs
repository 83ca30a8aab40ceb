/*
 * Raised when the episodes database fails to initialize; the shorter constructors chain to the
 * full one, passing an empty message and a null inner exception.
 */
namespace ArchiveEpisodesService.Exceptions
{
    public class EpisodesDbFailedToInitializeException : Exception
    {
        public EpisodesDbFailedToInitializeException()
            : this(string.Empty)
        {
        }

        public EpisodesDbFailedToInitializeException(string message)
            : this(message, null!)
        {
        }

        public EpisodesDbFailedToInitializeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
