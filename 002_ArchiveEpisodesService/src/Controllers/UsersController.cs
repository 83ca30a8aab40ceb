/*
 * Lets an authorized caller change the root user's password by handing the request body to
 * IUsersService.
 */
using System.Threading.Tasks;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Services;
using Microsoft.AspNetCore.Mvc;
using ArchiveEpisodesService.Authorization;

namespace ArchiveEpisodesService.Controllers
{
    [BasicAuthorization]
    [ApiController]
    public class UsersController : Controller
    {
        private readonly IUsersService _usersService;

        public UsersController(IUsersService usersService)
        {
            _usersService = usersService;
        }

        /// <summary>
        /// Сменить пароль пользователя
        /// </summary>
        [HttpPatch("api/v1/change-password")]
        public async Task<IActionResult> ChangePassword([FromBody] ChangePasswordDto changePasswordDto)
        {
            // The whole DTO goes to the service. The controller adds no checks and answers with an
            // empty 200.
            await _usersService.ChangeRootUserPasswordAsync(changePasswordDto);
            return Ok();
        }
    }
}
