/*
 * Exposes the parts of an EF Core context that user storage needs: the Users set and asynchronous
 * saving of pending changes.
 */
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;
using System.Threading;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Database
{
    public interface IUserDbContext
    {
        DbSet<UserData> Users { get; set; }
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    }
}
