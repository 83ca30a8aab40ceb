/*
 * Authorization attribute type that carries a policy name constant other code can reference.
 */
using Microsoft.AspNetCore.Authorization;

namespace ArchiveEpisodesService.Authorization
{
    public partial class BasicAuthorizationAttribute : AuthorizeAttribute
    {
        public const string PolicyName = "BasicAuthentication";
    }
}
