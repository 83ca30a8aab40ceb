/*
 * Carries an HTTP status code and a message for error replies.
 */
namespace ArchiveEpisodesService.Models
{
    public class ErrorResponse
    {
        public int StatusCode { get; init; }

        public string Message { get; init; }
    }
}
