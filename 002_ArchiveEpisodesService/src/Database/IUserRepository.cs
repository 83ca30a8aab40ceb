using System.Threading.Tasks;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.Database;

/// <summary>
/// Репозиторий для работы с базой данных с пользователями
/// </summary>
public interface IUserRepository
{
	Task<UserData> GetByUsernameAsync(string username);
	Task UpdateAsync(UserData userData);
}
