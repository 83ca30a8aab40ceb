/*
 * Authenticates requests that carry an HTTP Basic Authorization header. It parses the header,
 * base64-decodes the parameter as UTF-8, and splits user and password at the first colon. It then
 * passes both, with the scheme name, to the injected IAuthorizationService and returns that result
 * unchanged. Requests with no parseable header or another scheme get NoResult, which leaves the
 * decision to other handlers. Malformed credentials fail.
 */
using System.Text.Encodings.Web;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Authorization
{
    public class BasicAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        private readonly IAuthorizationService _authorizationService;

        public BasicAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger,
            UrlEncoder encoder, IAuthorizationService authorizationService)
            : base(options, logger, encoder)
        {
            _authorizationService = authorizationService;
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // TryParse fails on a missing or unparseable header, and the scheme check ignores
            // case, so "basic" also passes.
            if (!AuthenticationHeaderValue.TryParse(Request.Headers.Authorization, out var header)
                || !"Basic".Equals(header.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return AuthenticateResult.NoResult();
            }

            string credentials;
            try
            {
                // A null parameter becomes empty, which decodes to an empty string and then fails
                // the colon check below.
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter ?? string.Empty));
            }
            catch (FormatException)
            {
                return AuthenticateResult.Fail("The Basic authentication header is not valid.");
            }

            // Only the first colon splits, so the password may contain colons: "bob:a:b" yields
            // user "bob" and password "a:b".
            var separatorIndex = credentials.IndexOf(':');
            if (separatorIndex < 0)
            {
                return AuthenticateResult.Fail("The Basic authentication header is not valid.");
            }

            return await _authorizationService.AuthenticateAsync(
                credentials[..separatorIndex], credentials[(separatorIndex + 1)..], Scheme.Name);
        }
    }
}
