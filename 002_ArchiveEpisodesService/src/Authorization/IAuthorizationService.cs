using Microsoft.AspNetCore.Authentication;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Authorization
{
    public interface IAuthorizationService
    {
        /// <summary>
        /// Метод проверки учётных данных
        /// </summary>
        /// <param name="authUsername">УЗ</param>
        /// <param name="authPassword">Пароль</param>
        /// <param name="schemeName">Название схемы для авторизации</param>
        /// <returns></returns>
        Task<AuthenticateResult> AuthenticateAsync(string authUsername, string authPassword, string schemeName);
    }
}
