/*
 * Implements IIdentity as an immutable holder: the constructor stores all three values, and
 * get-only properties return them unchanged.
 */
using System.Security.Claims;
using System.Security.Principal;

namespace ArchiveEpisodesService.Authorization {
    public class AuthenticatedUser: IIdentity {
        public AuthenticatedUser(string authenticationType, bool isAuthenticated, string name) {
            AuthenticationType = authenticationType;
            // The flag is stored as given, not derived from the type or name.
            IsAuthenticated = isAuthenticated;
            Name = name;
        }

        public string AuthenticationType { get; }
        public bool IsAuthenticated { get; }
        public string Name { get; }
    }
}
