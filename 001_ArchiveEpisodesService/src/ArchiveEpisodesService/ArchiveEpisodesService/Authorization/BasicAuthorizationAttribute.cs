using Microsoft.AspNetCore.Authorization;

namespace ArchiveEpisodesService.Authorization
{
    public class BasicAuthorizationAttribute : AuthorizeAttribute
    {
        public const string PolicyName = "BasicAuthentication";
    }
}
