/*
 * Wraps the list of field-level failures returned when validation fails.
 */
using System.Collections.Generic;

namespace ArchiveEpisodesService.Models.Validation
{
    public class ValidationExceptionResponse
    {
        public IEnumerable<ValidationFailureResponse> Errors { get; set; }
    }
}
