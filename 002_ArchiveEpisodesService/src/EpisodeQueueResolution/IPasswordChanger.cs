/*
 * Declares an asynchronous password change driven by one request object.
 */
using ArchiveEpisodesService.Dtos;
using System.Threading.Tasks;


namespace EpisodeQueueResolution
{


    public interface IPasswordChanger
    {
        Task ChangePassword(ChangePasswordDto dto);
    }


}
