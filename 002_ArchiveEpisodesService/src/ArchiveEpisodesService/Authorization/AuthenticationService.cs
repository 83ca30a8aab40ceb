/*
 * Checks a username and password against the user repository and turns a match into an
 * authentication ticket that carries a claims principal for the caller's scheme.
 */
using ArchiveEpisodesService.Database;
using Microsoft.AspNetCore.Authentication;
using Services.Common;
using ArchiveEpisodesService.Authorization;
using System.Security.Claims;

namespace ArchiveEpisodesService.Authorization;

public class AuthenticationService : IAuthorizationService
{
    private readonly IUserRepository _userRepository;

    public AuthenticationService(IUserRepository userRepository)
    {
        this._userRepository = userRepository;
    }

    public async Task<AuthenticateResult> AuthenticateAsync(string authUsername, string authPassword, string schemeName)
    {
        var userData = await this._userRepository.GetByUsernameAsync(authUsername);

        var authUserPasswordHash = StringHasher.GetSha256Hash(authPassword);
        // An unknown username and a wrong password return the same failure message, and the
        // computed hash must equal the stored string exactly.
        if (userData == null || authUserPasswordHash != userData.PasswordHash)
        {
            return AuthenticateResult.Fail("The username or password is not correct.");
        }

        // The identity type is always this fixed string, while the ticket uses the caller's
        // schemeName.
        var authenticatedUser = new AuthenticatedUser(
            "BasicAuthentication",
            isAuthenticated: true,
            name: userData.Username);

        var claimsPrincipal = new ClaimsPrincipal(new ClaimsIdentity(authenticatedUser));
        
        return AuthenticateResult.Success(new AuthenticationTicket(claimsPrincipal, schemeName));
    }
}
