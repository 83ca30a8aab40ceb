/*
 * Declares an async change of the root user password from a DTO.
 */
using ArchiveEpisodesService.Dtos;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Services
{
    public interface IUsersService
    {
        Task ChangeRootUserPasswordAsync(ChangePasswordDto changePassword);
    }
}
