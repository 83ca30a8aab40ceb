/*
 * Decides whether an episodes database can run on a given drive and returns a status. The checks
 * work on a clone of the passed configuration. Drives without a storage folder, or with archiving
 * disabled, are skipped; a drive whose folder-id check yields no error message is reported as
 * running. Otherwise a drive test runs, and when it fails after the storage configuration is
 * initialized, the drive's stored record is marked as archiving-disabled. Any exception also
 * disables archiving on the stored record.
 */
using ArchiveEpisodesService.Archive;
using ArchiveEpisodesService.Archive.Configuration;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using Autofac;
using AutoMapper;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Database.Episodes;

internal class EpisodesDatabaseInitializer : IEpisodesDatabaseInitializer
{
    public async Task<EpisodesDbStatus> InitializeEpisodesDbOnDriveAsync(ArchiveStorageDriveConfiguration driveConfiguration)
    {
        using var scope = IoC.Instance.BeginLifetimeScope();

        // The rest of the method reads only from this clone and never modifies it or the argument.
        var drive = (ArchiveStorageDriveConfiguration)driveConfiguration.Clone();

        var driveRepository = scope.Resolve<IDriveRepository>();

        try
        {
            // The finally block still runs after this early return. For a drive already disabled,
            // it writes the disabled flag to the stored record again.
            if (string.IsNullOrEmpty(drive.StorageFolder) || drive.IsArchivingDisabled)
                return EpisodesDbStatus.NotInitializing;

            Log.Information("Проверка конфигурации для хранилища \"{drive}\"", drive);

            var folderIdCorrectnessTask = IoC.Instance.Resolve<IArchiveUtilities>()
                .IsDriveFolderHasCorrectIdAsync(drive);

            var r = await folderIdCorrectnessTask;
            string errorMessage = r.message;

            // A null or empty message counts as success.
            if (string.IsNullOrEmpty(errorMessage))
                return EpisodesDbStatus.Running;

            Log.Error($"При проверке хранилища возникла ошибка: {errorMessage}. В результате запуска теста хранилища.");
            var testResult = await IoC.Instance.Resolve<IArchiveUtilities>().TestDriveAsync(drive);

            // The stored drive is disabled only when the test fails and the configuration
            // singleton reports that it is initialized. Before initialization, a failing test just
            // yields ErrorInitialize.
            if (!testResult && ArchiveStorageConfiguration.Instance.IsInitialized)
            {
                var exceptionMessage = $"В результате теста занятости хранилища было выявлено, что хранилище {drive.BaseFolder} занято.";

                Log.Error(exceptionMessage);

                var driveData = await driveRepository.SingleAsync(_ => _.BaseFolder == drive.BaseFolder);
                driveData.IsArchivingDisabled = true;

                await driveRepository.UpdateAsync(driveData);
            }

            return EpisodesDbStatus.ErrorInitialize;
        }
        catch (Exception e)
        {
            // Any exception from the checks or the test disables archiving on the stored record,
            // matched by BaseFolder, before ErrorInitialize is returned. If this lookup throws,
            // the exception leaves the method.
            var driveData = await driveRepository.SingleAsync(_ => _.BaseFolder == drive.BaseFolder);
            driveData.IsArchivingDisabled = true;

            await driveRepository.UpdateAsync(driveData);

            Log.Error($"При инициализации хранилища \"{drive.BaseFolder}\" возникла ошибка: {e}");

            return EpisodesDbStatus.ErrorInitialize;
        }
        finally
        {
            // The clone's flag is never set in this method, so this branch runs only when the
            // drive was already disabled on entry.
            if (drive.IsArchivingDisabled)
            {
                var driveData = await driveRepository.SingleAsync(_ => _.BaseFolder == drive.BaseFolder);
                driveData.IsArchivingDisabled = true;

                await driveRepository.UpdateAsync(driveData);
            }
        }
    }
}
