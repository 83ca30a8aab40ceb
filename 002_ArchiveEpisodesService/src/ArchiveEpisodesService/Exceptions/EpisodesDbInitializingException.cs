/*
 * Raised while the episodes database is still initializing; the shorter constructors chain to the
 * full one, passing an empty message and a null inner exception.
 */
namespace ArchiveEpisodesService.Exceptions
{
    public class EpisodesDbInitializingException : Exception
    {
        public EpisodesDbInitializingException()
            : this(string.Empty)
        {
        }

        public EpisodesDbInitializingException(string message)
            : this(message, null!)
        {
        }

        public EpisodesDbInitializingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
