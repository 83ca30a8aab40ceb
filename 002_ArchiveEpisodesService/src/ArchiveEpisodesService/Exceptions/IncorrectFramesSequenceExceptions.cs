/*
 * Raised for frames arriving in an unexpected order; the shorter constructors chain to the full
 * one with an empty message and null inner exception.
 */
namespace ArchiveEpisodesService.Exceptions;

public class IncorrectFramesSequenceExceptions : Exception
{
    public IncorrectFramesSequenceExceptions()
        : this(string.Empty)
    {
    }

    public IncorrectFramesSequenceExceptions(string message)
        : this(message, null!)
    {
    }

    public IncorrectFramesSequenceExceptions(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
