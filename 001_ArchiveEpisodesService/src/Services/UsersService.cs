/*
 * Changes a user's password. It resolves the user repository from a new service scope, loads the
 * user named in the DTO, and replaces PasswordChecksum with a hash of the new password. It then
 * saves the user, and the scope is disposed after the update finishes.
 */
using System.Threading.Tasks;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using AutoMapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace ArchiveEpisodesService.Services
{
    public class UsersService : IUsersService
    {
        public async Task ChangeRootUserPasswordAsync(ChangePasswordDto changePassword)
        {
            using var scope = ServiceActivator.GetScope();
            IUserRepository userRepository = scope.ServiceProvider.GetService<IUserRepository>();

            UserData dashboardUser =
                await userRepository!.GetUserByUsernameAsync(changePassword.Username);

            // Only the hash from PasswordHasherUtilities is stored on the user; the plain new
            // password is not kept on the entity.
            dashboardUser.PasswordChecksum = PasswordHasherUtilities.HashPassword(changePassword.NewPassword);

            await userRepository.UpdateUserAsync(dashboardUser);
        }
    }
}
