/*
 * Gives asynchronous access to user records: look one up by username and save its updates.
 */
using ArchiveEpisodesService.Models;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Database
{
    public interface IUserRepository
    {
        Task<UserData> GetByUsernameAsync(string username);
        Task UpdateAsync(UserData userData);
    }
}
