/*
 * One login account row in the Users table, storing a hashed password.
 */
namespace ArchiveEpisodesService.Models
{
    public class UserData
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string PasswordHash { get; set; }
    }
}
