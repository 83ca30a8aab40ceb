/*
 * Moves the episodes of an external system's old user ids onto new user ids, once per system, and
 * reports how far that move has got. While a run is in progress, or after it has failed, its
 * status lives in an in-memory dictionary. Once a run succeeds, that entry is removed and the
 * stored migration record decides the status. Both methods first require the episodes database to
 * be Ready, and each database step resolves its repositories from a new DI scope created for that
 * call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Database.Episodes;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using EpisodeQueueResolution;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace ArchiveEpisodesService.Services.DatabaseMigration;

/// <summary>
/// Перенос эпизодов пользователей внешней системы на их новые идентификаторы, один раз для каждой системы
/// </summary>
internal class MigrationService : IMigrationService
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IEpisodesDbStatusProvider _episodesDbStatusProvider;
    private readonly ILogger _logger;
    /// <summary>
    /// Holds only InProgress or Error entries, keyed by system id; a successful run removes its
    /// entry. Because it lives in memory, it starts empty after a restart.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, MigrationStatus> _unfinishedMigrations = new();

    public MigrationService(IServiceProvider serviceProvider, IEpisodesDbStatusProvider episodesDbStatusProvider, ILogger logger)
    {
        _serviceProvider = serviceProvider;
        _episodesDbStatusProvider = episodesDbStatusProvider;
        _logger = logger;
    }

    public async Task<MigrationStatus> GetMigrationStatusAsync(Guid systemId)
    {
        if (_episodesDbStatusProvider.CurrentStatus != EpisodesDbStatus.Ready)
        {
            return MigrationStatus.DriveNotConfigured;
        }

        // The in-memory entry wins over the database, so a running or failed migration is reported
        // even though no record has been stored yet.
        if (_unfinishedMigrations.TryGetValue(systemId, out var status))
        {
            return status;
        }

        using var scope = _serviceProvider.CreateScope();
        var migrationRepository = scope.ServiceProvider.GetRequiredService<IMigrationRepository>();
        var latestMigration = await migrationRepository.GetLatestMigrationAsync(systemId);
        // Any stored record counts as Completed; the version inside it is not compared.
        return latestMigration is null ? MigrationStatus.NotStarted : MigrationStatus.Completed;
    }

    public async Task<bool> MigrateExternalEpisodeUsersAsync(Guid systemId,
        Dictionary<Guid, ExternalUserInfo> newExternalUserInfoByOldUserIds)
    {
        if (_episodesDbStatusProvider.CurrentStatus != EpisodesDbStatus.Ready)
        {
            return false;
        }

        // Claims the system atomically. A new entry is added as InProgress, or an existing Error
        // entry is swapped to InProgress so that a failed run can be retried. If the entry is
        // already InProgress, both calls fail and this call returns false.
        if (!_unfinishedMigrations.TryAdd(systemId, MigrationStatus.InProgress)
            && !_unfinishedMigrations.TryUpdate(systemId, MigrationStatus.InProgress, MigrationStatus.Error))
        {
            return false;
        }

        try
        {
            using var scope = _serviceProvider.CreateScope();
            var migrationRepository = scope.ServiceProvider.GetRequiredService<IMigrationRepository>();
            // A stored record means the episodes were already moved, so the call only clears the
            // in-memory entry and returns true.
            if (await migrationRepository.GetLatestMigrationAsync(systemId) is null)
            {
                var episodeRepository = scope.ServiceProvider.GetRequiredService<IEpisodeRepository>();
                // Only episodes of the old user ids are requested; for example, the map {A→X, B→Y}
                // asks for the episodes of A and B.
                var searchParams = new EpisodeSearchParams { UserIds = newExternalUserInfoByOldUserIds.Keys.ToList() };
                var episodes = await episodeRepository.GetAllAsync(searchParams);
                foreach (var episode in episodes)
                {
                    // If the repository returns an episode whose UserId is not a key of the map,
                    // the indexer throws and the run ends as Error.
                    episode.UserId = newExternalUserInfoByOldUserIds[episode.UserId].Id;
                }

                await episodeRepository.UpdateAsync(episodes);
                // The record is written only after the episode update, so when the update throws,
                // no record exists and a later call repeats the move.
                await migrationRepository.AddAsync(new MigrationData
                {
                    SystemId = systemId,
                    Version = 1,
                    DateTime = DateTime.UtcNow
                });
            }

            _unfinishedMigrations.TryRemove(systemId, out _);
            return true;
        }
        catch (Exception e)
        {
            _logger.Error(e, $"Error while migrating the users' episodes of system {systemId}");
            // Replaces InProgress with Error, so GetMigrationStatusAsync reports the failure and a
            // later call can claim the system again.
            _unfinishedMigrations[systemId] = MigrationStatus.Error;
            return false;
        }
    }
}
