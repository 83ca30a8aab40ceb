using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Database
{
    public class UserRepository : IUserRepository
    {
        public async Task<UserData> GetByUsernameAsync(string username)
        {
            using (var context = new UserDbContext())
            {
                var userData = await context.Users.SingleOrDefaultAsync(_ => _.Username == username);

                return userData ?? throw new NullReferenceException($"Пользователь {username} не создан");
            }
        }

        public async Task UpdateAsync(UserData userData)
        {
            using (var context = new UserDbContext())
            {
                context.Users.Update(userData);

                await context.SaveChangesAsync();
            }
        }
    }
}
