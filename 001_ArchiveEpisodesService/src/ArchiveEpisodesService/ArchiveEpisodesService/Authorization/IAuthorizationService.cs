/*
 * Declares checking a username and password for a scheme, returning an ASP.NET Core authentication
 * result.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;

namespace ArchiveEpisodesService.Authorization
{
    public interface IAuthorizationService
    {
        Task<AuthenticateResult> AuthenticateAsync(string authUsername, string authPassword, string schemeName);
    }
}
