using Microsoft.AspNetCore.Authorization;

namespace ArchiveEpisodesService.Authorization {
    public class BasicAuthorizationAttribute : AuthorizeAttribute {
        public BasicAuthorizationAttribute() {
            Policy = "BasicAuthentication";
        }
    }
}
