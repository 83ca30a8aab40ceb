/*
 * Authorization attribute whose constructor sets Policy to PolicyName, so every endpoint it marks
 * requires that policy.
 */
using Microsoft.AspNetCore.Authorization;

namespace ArchiveEpisodesService.Authorization {
    public partial class BasicAuthorizationAttribute : AuthorizeAttribute {
        public BasicAuthorizationAttribute() {
            Policy = PolicyName;
        }
    }
}
