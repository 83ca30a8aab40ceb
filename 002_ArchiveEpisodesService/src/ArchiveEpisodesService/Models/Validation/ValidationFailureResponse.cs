/*
 * Describes one validation failure for JSON output.
 */
using System.Text.Json.Serialization;

namespace ArchiveEpisodesService.Models.Validation
{
    public class ValidationFailureResponse
    {
        /// <summary>
        /// ErrorMessage is always written, even when null.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public string ErrorMessage { get; set; }
        /// <summary>
        /// PropertyName and AttemptedValue are left out of the JSON when null.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string PropertyName { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public object AttemptedValue { get; set; }
    }
}
