/*
 * Reads and writes episode records through an Entity Framework Core context, but only while the
 * episode database status passed at construction is Ready. Every method takes the context through
 * the guard property first, so a database that is initializing, failed to initialize or is not
 * configured shows up as a matching exception before any query runs. GetAllAsync builds one query
 * from optional filters, a sort order and paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArchiveEpisodesService.Database.Episodes;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Exceptions;
using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;

namespace ArchiveEpisodesService.Database
{
    internal class EpisodeRepository : IEpisodeRepository
    {
        private readonly EpisodesDbStatus _episodesDbStatus;
        private readonly EpisodeDbContext _episodesDbContext;

        public EpisodeRepository(EpisodesDbStatus episodesDbStatus, EpisodeDbContext episodesDbContext)
        {
            _episodesDbStatus = episodesDbStatus;
            _episodesDbContext = episodesDbContext;
        }

        /// <summary>
        /// Maps the status to the context or to an exception. Any status other than the three named
        /// ones is treated as not configured.
        /// </summary>
        private EpisodeDbContext EpisodesDbContext => _episodesDbStatus switch
        {
            EpisodesDbStatus.Ready => _episodesDbContext,
            EpisodesDbStatus.Initializing => throw new EpisodesDbInitializingException(),
            EpisodesDbStatus.ErrorDuringInitialization => throw new EpisodesDbFailedToInitializeException(),
            _ => throw new EpisodesDbNotConfiguredException()
        };

        public async Task<EpisodeData> GetAsync(long episodeId)
        {
            var dbContext = EpisodesDbContext;
            // Returns null when no episode has this id.
            var res = await dbContext.Episodes.FindAsync(episodeId);
            return res;
        }

        public async Task<List<EpisodeData>> GetRangeAsync(IEnumerable<long> episodeIds)
        {
            var dbContext = EpisodesDbContext;
            // Ids with no matching episode are skipped, and no order is applied, so the result
            // need not follow the input order.
            var items = await dbContext.Episodes
                .Where(eq => episodeIds.Contains(eq.Id))
                .ToListAsync();
            return items;
        }

        public async Task<List<EpisodeData>> GetAllAsync(EpisodeSearchParams episodeSearchParams)
        {
            var dbContext = EpisodesDbContext;
            // Filters are added to this query and only sent to the database at ToListAsync. A null
            // parameter means no filter on that field, and all given filters must hold together.
            IQueryable<EpisodeData> items = dbContext.Episodes;
            
            if (episodeSearchParams.EpisodeStatuses != null)
            {
                // A non-null but empty list matches no episode, while null matches all of them.
                items = items.Where(it =>
                    episodeSearchParams.EpisodeStatuses.Contains(it.Status));
            }
            
            if (episodeSearchParams.CameraIds != null)
            {
                items = items.Where(it => episodeSearchParams.CameraIds.Contains(it.CameraId));
            }
            
             if (episodeSearchParams.UserIds != null)
             {
                 items = items.Where(it => episodeSearchParams.UserIds.Contains(it.UserId));
             }

             if (episodeSearchParams.MinStartTimeUtc != null)
             {
                 // Both bounds are inclusive. For example, setting min and max to the same instant
                 // returns only episodes starting exactly then.
                 items = items.Where(it => it.StartTimeUtc >= episodeSearchParams.MinStartTimeUtc);
             }
             
             if (episodeSearchParams.MaxStartTimeUtc != null)
             {
                 items = items.Where(it => it.StartTimeUtc <= episodeSearchParams.MaxStartTimeUtc);
             }

             if (episodeSearchParams.Comment != null)
             {
                 // ILike is the PostgreSQL provider's case-insensitive LIKE. Wrapping the text in
                 // % matches it anywhere in the comment, so "door" finds "Front Door opened".
                 items = items.Where(it =>  EF.Functions.ILike(it.Comment, $"%{episodeSearchParams.Comment}%"));
             }

             switch (episodeSearchParams.StartTimeUtcSortOrder)
             {
                 case SortOrder.Ascending:
                     items = items.OrderBy(it => it.StartTimeUtc);
                     break;
                 case SortOrder.Descending:
                     items = items.OrderByDescending(it => it.StartTimeUtc);
                     break;
             }

             // Skip runs after sorting and before Take, so Offset 20 with Limit 10 returns the
             // 21st to 30th episodes in the chosen order.
             if (episodeSearchParams.Offset != null)
             {
                 items = items.Skip(episodeSearchParams.Offset.Value);
             }

             if (episodeSearchParams.Limit != null)
             {   
                 items = items.Take(episodeSearchParams.Limit.Value);
             }
             
             return await items.ToListAsync();
        }

        public async Task UpdateAsync(EpisodeData episode)
        {
            var dbContext = EpisodesDbContext;
            dbContext.Episodes.Update(episode);
            await dbContext.SaveChangesAsync();
        }

        public async Task UpdateAsync(List<EpisodeData> episodes)
        {
            var dbContext = EpisodesDbContext;
            // A List argument binds to this overload rather than the IEnumerable one. Both mark
            // each given episode as modified and write them all with one save.
            dbContext.Episodes.UpdateRange(episodes);
            await dbContext.SaveChangesAsync();
        }

        public async Task UpdateAsync(IEnumerable<EpisodeData> episodesToUpdate)
        {
            var dbContext = EpisodesDbContext;
            dbContext.Episodes.UpdateRange(episodesToUpdate);
            await dbContext.SaveChangesAsync();
        }

        public async Task AddAsync(EpisodeData episode)
        {
            var dbContext = EpisodesDbContext;
            dbContext.Episodes.Add(episode);
            await dbContext.SaveChangesAsync();
        }

        public async Task DeleteRangeAsync(IEnumerable<EpisodeData> episodes)
        {
            var dbContext = EpisodesDbContext;
            // The episodes are deleted from the database only by the save that follows.
            dbContext.Episodes.RemoveRange(episodes);
            await dbContext.SaveChangesAsync();
        }
    }
}
