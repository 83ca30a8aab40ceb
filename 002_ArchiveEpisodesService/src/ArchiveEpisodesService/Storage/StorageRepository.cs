/*
 * Wraps another drive repository, passing most calls straight through, and reconciles stored drive
 * records with the drives the system reports whenever all drives are read. Stored records get an
 * Ok or NotFound status from whether their mount point exists, new drives get default records, and
 * the list is read again so that it includes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.Storage;

internal class StorageRepository : IDriveRepository
{
    /// <summary>
    /// 1024 * 1024 bytes per MB; for example, 5368709120 bytes divides to 5120 MB.
    /// </summary>
    private const int ByteToMbCoefficient = 1024 * 1024;
    private readonly IDriveRepository _internalDriveRepository;
    private readonly IDrivesInfoProvider _drivesInfoProvider;

    public StorageRepository(IDriveRepository internalDriveRepository,
                             IDrivesInfoProvider drivesInfoProvider)
    {
        _internalDriveRepository = internalDriveRepository;
        _drivesInfoProvider = drivesInfoProvider;
    }

    public Task AddAsync(DriveData drive)
    {
        return _internalDriveRepository.AddAsync(drive);
    }

    public async Task<List<DriveData>> GetAllAsync()
    {
        var driveDatas = await _internalDriveRepository.GetAllAsync();
        var driveInfos = _drivesInfoProvider.GetAvailableDrives();

        var driveDatasToUpdate = new List<DriveData>();

        foreach (var driveData in driveDatas)
        {
            // Status comes only from whether the mount point directory exists, and only records
            // whose status changed are written back in one batch.
            var driveStatus = Directory.Exists(driveData.MountPoint) ? DriveStatus.Ok : DriveStatus.NotFound;
            if (driveData.DriveStatus == driveStatus) continue;
            driveData.DriveStatus = driveStatus;
            driveDatasToUpdate.Add(driveData);
        }

        if (driveDatasToUpdate.Any())
        {
            await _internalDriveRepository.UpdateAsync(driveDatasToUpdate);
        }

        foreach (var driveInfo in driveInfos)
        {
            // Drives are matched to records by exact string equality of the mount point and the
            // root directory's full path.
            var driveData = driveDatas.FirstOrDefault(x => x.MountPoint == driveInfo.RootDirectory.FullName);

            if (driveData != null)
            {
                // Integer division truncates, and the result is cast to int, so sizes are whole
                // megabytes.
                driveData.FreeSpaceMb = (int)(driveInfo.AvailableFreeSpace / ByteToMbCoefficient);
                driveData.TotalSizeMb = (int)(driveInfo.TotalSize / ByteToMbCoefficient);
                continue;
            }
            
            // A drive with no matching record is stored with default settings: no roles, Ok
            // status, and zero archive space.
            var defaultDriveData = CreateDefaultDriveData(driveInfo);
            await _internalDriveRepository.AddAsync(defaultDriveData);
        }

        // Reads again so drives added in the loop above appear in the result.
        var updatedDriveDatas = await _internalDriveRepository.GetAllAsync();
        return updatedDriveDatas;
    }

    public Task<List<DriveData>> GetByIdsAsync(List<Guid> ids)
    {
        return _internalDriveRepository.GetByIdsAsync(ids);
    }

    public Task<DriveData> GetByIdAsync(Guid driveId)
    {
        return _internalDriveRepository.GetByIdAsync(driveId);
    }

    public async Task UpdateAsync(List<DriveData> drives)
    {
        await _internalDriveRepository.UpdateAsync(drives);
    }

    private static DriveData CreateDefaultDriveData(DriveInfo driveInfo)
    {
        var driveData = new DriveData
        {
            Id = Guid.Empty,
            DriveRoles = DriveRoles.None,
            MountPoint = driveInfo.RootDirectory.FullName,
            DriveStatus = DriveStatus.Ok,
            DriveType = driveInfo.DriveType,
            MaxArchiveUsedSpaceMb = 0,
        };
        
        return driveData;
    }
}
