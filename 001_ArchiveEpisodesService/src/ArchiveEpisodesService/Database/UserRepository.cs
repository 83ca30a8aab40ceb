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
            var context = _userDbContext;
            {
                var userData = await context.Users.SingleOrDefaultAsync(_ => _.Username == username);

                return userData;
            }
        }

        public async Task UpdateAsync(UserData userData)
        {
            var context = _userDbContext;
            {
                context.Users.Update(userData);

                await context.SaveChangesAsync();
            }
        }
    }
}
