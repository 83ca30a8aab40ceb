/*
 * Reads and updates user records through an injected user context. A lookup by exact username
 * returns null when no user matches and throws if several do; an update passes the entity to the
 * Users set's Update and saves at once.
 */
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Database
{
    public class UserRepository : IUserRepository
    {
        private readonly IUserDbContext _userDbContext;

        public UserRepository(IUserDbContext userDbContext)
        {
            _userDbContext = userDbContext;
        }

        public async Task<UserData> GetByUsernameAsync(string username)
        {
            return await _userDbContext.Users.SingleOrDefaultAsync(_ => _.Username == username);
        }

        public async Task UpdateAsync(UserData userData)
        {
            _userDbContext.Users.Update(userData);

            await _userDbContext.SaveChangesAsync();
        }
    }
}
