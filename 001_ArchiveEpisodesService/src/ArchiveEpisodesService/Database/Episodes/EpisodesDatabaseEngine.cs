/*
 * Prepares the episodes database on each configured archive drive, tracks one overall status and
 * lazily hands out a single shared episodes context. StartAsync reconciles stored drive records
 * with the configuration and initializes each drive's database. It then starts a background loop
 * that drains a queue of deferred tasks every 100 ms. RestartEpisodesDbAsync disposes the current
 * context, copies the database to a new drive folder when needed, reinitializes the drives and
 * queues a refresh of the drive records for that loop. TryGetEpisodesDbContext gives out a context
 * only while the status is Running, and builds it under a lock on first use.
 */
using ArchiveEpisodesService.Archive.Configuration;
using ArchiveEpisodesService.Models;
using Autofac;
using Microsoft.Extensions.Hosting;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Database.Episodes;

internal class EpisodesDatabaseEngine : IEpisodesDbContextProvider, IEpisodesDbStatusProvider, IHostedService
{
    public event Action EpisodesDbEngineRestarted = delegate { };

    /// <summary>
    /// Volatile so readers see the latest reference; null means the next TryGetEpisodesDbContext
    /// call while Running rebuilds the context.
    /// </summary>
    private volatile EpisodeDbContext? _episodesDbContext;

    private readonly object _episodesDbContextLock = new();

    /// <summary>
    /// Deferred work is drained in order by the loop started in StartAsync; a task that throws is
    /// logged and the loop moves on to the next.
    /// </summary>
    private readonly ConcurrentQueue<Func<Task>> _tasksToRunAfterEpisodesDbEngineRestarted = new();

    private CancellationTokenSource _tasksLoopCancellation;

    /// <summary>
    /// Startup and restart overwrite this with each non-Running status a drive initializer returns,
    /// so the last such status wins. For example, Running, X, Running leaves X.
    /// </summary>
    public EpisodesDbStatus CurrentStatus { get; private set; } = EpisodesDbStatus.Initializing;

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        Log.Information($"Запуск {nameof(EpisodesDatabaseEngine)}");

        var initializer = IoC.Instance.Resolve<IEpisodesDatabaseInitializer>();
        var driveRepository = IoC.Instance.Resolve<IDriveRepository>();

        // At startup, drives of all servers are flattened into one list, and only drives with a
        // storage folder take part.
        var driveConfigurations = ArchiveStorageConfiguration.ServersToArchiveDrivesDictionary
            .SelectMany(_ => _.Value)
            .Where(_ => !string.IsNullOrEmpty(_.StorageFolder))
            .ToList();

        var driveDatas = await driveRepository.GetAllDrivesAsync();

        foreach (var drive in driveConfigurations)
        {
            // Records are matched by BaseFolder, and SingleOrDefault throws if two stored records
            // share a folder. A match with a different id gets the configured id and index and is
            // made writable with archiving enabled.
            var driveInDb = driveDatas.SingleOrDefault(driveData => driveData.BaseFolder == drive.BaseFolder);

            if (driveInDb is not null && driveInDb.Id != drive.Id)
            {
                driveInDb.Id = drive.Id;
                driveInDb.ArchiveIndex = drive.ArchiveIndex;
                driveInDb.IsReadOnly = false;
                driveInDb.IsArchivingDisabled = false;

                await driveRepository.UpdateAsync(driveInDb);
            }

            var status = await initializer.InitializeEpisodesDbOnDriveAsync(drive);

            if (status != EpisodesDbStatus.Running)
                CurrentStatus = status;
        }

        // Still Initializing means no drive reported anything but Running; for example, three
        // drives that all return Running end here as Running.
        if (CurrentStatus == EpisodesDbStatus.Initializing)
            CurrentStatus = EpisodesDbStatus.Running;

        _tasksLoopCancellation = new CancellationTokenSource();
        var tasksLoopToken = _tasksLoopCancellation.Token;
        // Not awaited, so StartAsync returns while the loop keeps running. Cancellation is checked
        // only between passes, and the delay itself takes no token.
        Task.Run(async () =>
        {
            while (!tasksLoopToken.IsCancellationRequested)
            {
                if (!_tasksToRunAfterEpisodesDbEngineRestarted.IsEmpty)
                {
                    while (_tasksToRunAfterEpisodesDbEngineRestarted.TryDequeue(out var task))
                    {
                        try
                        {
                            await task();
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Ошибка задачи после перезапуска EpisodesDatabaseEngine");
                        }
                    }
                }

                await Task.Delay(100);
            }
        });
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        Log.Information("Остановка EpisodesDatabaseEngine");
        // The null check covers a stop that comes before StartAsync has created the source.
        _tasksLoopCancellation?.Cancel();

        if (_episodesDbContext != null)
            await _episodesDbContext.DisposeAsync();
    }

    private async Task RestartEpisodesDbAsync(string oldDriveEpisodesDbName)
    {
        Log.Information($"Перезапуск {nameof(EpisodesDatabaseEngine)} из-за обновления конфигурационного файла");

        // Moving makes TryGetEpisodesDbContext return no context while the old one is disposed and
        // drives are reinitialized.
        CurrentStatus = EpisodesDbStatus.Moving;

        if (_episodesDbContext != null)
            await _episodesDbContext.DisposeAsync();
        // Cleared so that the first Running call afterwards builds a fresh context for the current
        // drive.
        _episodesDbContext = null;

        var episodesDbInitializer = IoC.Instance.Resolve<IEpisodesDatabaseInitializer>();
        var episodesArchiveCopier = IoC.Instance.Resolve<IEpisodesDatabaseCopier>();

        // Unlike startup, drives without a storage folder are included here.
        var driveConfigurations = ArchiveStorageConfiguration.ServersToArchiveDrivesDictionary
            .SelectMany(_ => _.Value)
            .ToList();

        foreach (var drive in driveConfigurations)
        {
            // Adds a trailing backslash, so D:\Archive becomes D:\Archive\ and a null folder
            // becomes a lone backslash. The result is compared with the old value passed in.
            var newBaseFolder = (drive.BaseFolder ?? "").EndsWith('\\')
                ? (drive.BaseFolder ?? "")
                : (drive.BaseFolder ?? "") + '\\';

            // Writable drives are processed if archiving is enabled or a storage folder is set. A
            // read-only drive with archiving enabled is only switched to writable in its
            // configuration object.
            if (!drive.IsReadOnly && (!drive.IsArchivingDisabled || !string.IsNullOrEmpty(drive.StorageFolder)))
            {
                var episodesDbName = IoC.Instance.Resolve<EpisodeRepository>().GetEpisodesDbName(drive.BaseFolder!);

                // Copies only when the folder changed and the copier reports a database under this
                // name. A failed copy skips initialization of this drive entirely.
                if (newBaseFolder != oldDriveEpisodesDbName && await episodesArchiveCopier.DoesDatabaseExistOnDriveAsync(episodesDbName))
                {
                    var result = await episodesArchiveCopier.CopyEpisodeDBAsync
                    (
                        oldDriveEpisodesDbName,
                        newBaseFolder,
                        episodesDbName
                    );

                    if (!result)
                    {
                        Log.Error("при переносе episodes.db возникли ошибки!");

                        continue;
                    }
                }

                var status = await episodesDbInitializer.InitializeEpisodesDbOnDriveAsync(drive);

                // While any configured drive still has an empty id, the record refresh is queued
                // for the background loop instead of running inline. It is queued once per drive
                // that reaches Running, so it may run several times.
                if (status == EpisodesDbStatus.Running && driveConfigurations.Any(_ => _.Id == Guid.Empty))
                {
                    var drivesUpdatingTask = async () =>
                    {
                        var driveRepository = IoC.Instance.Resolve<IDriveRepository>();

                        // Re-reads the configuration when the task runs, so it uses drive ids set
                        // after it was queued.
                        var drives = ArchiveStorageConfiguration.ServersToArchiveDrivesDictionary.SelectMany(_ => _.Value).ToList();
                        var driveDatas = await driveRepository.GetAllDrivesAsync();

                        foreach (var drive in drives)
                        {
                            var driveInDb = driveDatas.SingleOrDefault(driveData => driveData.BaseFolder == drive.BaseFolder);

                            if (driveInDb is not null && driveInDb.Id != drive.Id)
                            {
                                driveInDb.Id = drive.Id;
                                driveInDb.ArchiveIndex = drive.ArchiveIndex;
                                driveInDb.IsReadOnly = false;
                                driveInDb.IsArchivingDisabled = false;

                                await driveRepository.UpdateAsync(driveInDb);
                            }
                        }
                    };

                    _tasksToRunAfterEpisodesDbEngineRestarted.Enqueue(drivesUpdatingTask);
                }

                if (status != EpisodesDbStatus.Running)
                    CurrentStatus = status;
            }
            else if (drive.IsReadOnly && !drive.IsArchivingDisabled)
                drive.IsReadOnly = false;
        }

        // Stays Moving only if every processed drive returned Running; otherwise it keeps the last
        // failing status.
        if (CurrentStatus == EpisodesDbStatus.Moving)
            CurrentStatus = EpisodesDbStatus.Running;
    }

    /// <summary>
    /// Returns the current status and, only when it is Running, the shared context; otherwise the
    /// out value is null, so callers should check the status first. The lock makes concurrent first
    /// callers share one context, which is named from the current archive drive's base folder.
    /// </summary>
    public EpisodesDbStatus TryGetEpisodesDbContext(out EpisodeDbContext episodesDbContext)
    {
        if (CurrentStatus == EpisodesDbStatus.Running)
        {
            lock (_episodesDbContextLock)
            {
                if (_episodesDbContext == null)
                {
                    var driveConfiguration = ArchiveStorageConfiguration.Instance.GetCurrentArchiveDrive()!;

                    var episodeRepository = IoC.Instance.Resolve<EpisodeRepository>();

                    var episodesDbName = episodeRepository.GetEpisodesDbName(driveConfiguration.BaseFolder!);

                    _episodesDbContext = IoC.Instance.Resolve<IEpisodesDbContextFactory>().Create(episodesDbName);
                }

                episodesDbContext = _episodesDbContext;
            }

            return CurrentStatus;
        }
        else
        {
            episodesDbContext = null;

            return CurrentStatus;
        }
    }
}
