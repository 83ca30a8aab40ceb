/*
 * Changes the stored password of the "root" user. The new password is hashed with StringHasher
 * SHA-256, the same hasher the seed migration uses.
 */
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using Services.Common;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Services
{
    public class UsersService : IUsersService
    {
        private readonly IUserRepository _userRepository;

        public UsersService(IUserRepository userRepository)
        {
            _userRepository = userRepository;
        }

        public async Task ChangeRootUserPasswordAsync(ChangePasswordDto changePassword)
        {
            var user = await _userRepository.GetByUsernameAsync("root");
            if (user == null)
            {
                // A missing root row raises AuthenticationException, and no update is made.
                throw new AuthenticationException();
            }

            var hashedPassword = StringHasher.GetSha256Hash(changePassword.NewPassword);
            user.PasswordHash = hashedPassword;
            await _userRepository.UpdateAsync(user);
        }
    }
}
