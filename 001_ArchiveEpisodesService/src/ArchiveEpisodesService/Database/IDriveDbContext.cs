/*
 * Exposes the parts of an EF Core context that drive storage needs: the Drives set and
 * asynchronous saving of pending changes.
 */
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;
using System.Threading;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Database
{
    public interface IDriveDbContext
    {
        DbSet<DriveData> Drives { get; set; }
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    }
}
