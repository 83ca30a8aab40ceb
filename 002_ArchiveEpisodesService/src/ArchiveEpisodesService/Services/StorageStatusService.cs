/*
 * Reports how much space the archive has and how much is free, and whether free space is low. It
 * counts only drives that hold the ArchiveEpisodes role and have status Ok. Drive data comes from
 * IDriveRepository and archive usage from IArchiveReader.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ArchiveEpisodesService.Archive;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using LongTermArchiveService.Archive.Archiving;

namespace ArchiveEpisodesService.Services;

public class StorageStatusService : IStorageStatusService
{
    /// <summary>
    /// Free space below this percentage of the total archive capacity is reported as low.
    /// </summary>
    private const int LowFreeSpacePercentThresholdValue = 15;
    private readonly IDriveRepository _driveRepository;
    private readonly IArchiveReader _archiveReader;

    public StorageStatusService(IDriveRepository driveRepository, IArchiveReader archiveReader)
    {
        _driveRepository = driveRepository;
        _archiveReader = archiveReader;
    }

    public async Task<StorageStatusResponseDto> GetStorageStatusAsync()
    {
        var drivesData = await _driveRepository.GetAllAsync();
        var archiveDrives =
            drivesData.Where(x => x.DriveRoles.HasFlag(DriveRoles.ArchiveEpisodes) && x.DriveStatus == DriveStatus.Ok);
        // With no qualifying drives, a default response is returned and no percentage is computed.
        if (!archiveDrives.Any())
            return new StorageStatusResponseDto();

        // Used space is the size of the whole archive as IArchiveReader reports it, not a total
        // over the filtered drives.
        var usedSpace = _archiveReader.GetTotalArchiveSizeInMb();
        var totalSpaceForArchiveMb = archiveDrives.Sum(data => data.MaxArchiveUsedSpaceMb);
        var maxArchiveFreeSpace = totalSpaceForArchiveMb - usedSpace;
        var rawFreeSpace = archiveDrives.Sum(data => data.FreeSpaceMb);

        // Free space is whichever is smaller: the capacity left under the configured limits, or
        // the free space on disk. For example, limits of 1000 and 500 MB with 1200 MB used leave
        // 300 MB. Disk free space of 5000 MB does not raise that, so free is 300. 300 / 1500 × 100
        // = 20, which is not below 15, so the space is not low.
        var freeSpaceForArchive = Math.Min(rawFreeSpace, maxArchiveFreeSpace);

        // A total of zero counts as low and also avoids dividing by zero. If used space is above
        // the total, free goes negative and is reported as low.
        var isLowFreeStorageSpace =
            totalSpaceForArchiveMb == 0 ||
            freeSpaceForArchive / (double)totalSpaceForArchiveMb * 100 < LowFreeSpacePercentThresholdValue;

        var response = new StorageStatusResponseDto
        {
            TotalSpaceForArchiveMb = totalSpaceForArchiveMb,
            FreeSpaceForArchiveMb = freeSpaceForArchive,
            IsLowFreeStorageSpace = isLowFreeStorageSpace
        };
        return response;
    }
}
