/*
 * Stands in for the archive drive service. It builds DriveInfo straight from any given path, fixes
 * the default archive drive to the C:\ root, and gets the available drives from the injected
 * drives-info provider.
 */
using System.Collections.Generic;
using ArchiveEpisodesService.Storage;
using LongTermArchiveService.Archive;
using System.IO;

namespace ArchiveEpisodesService.Archive.FakeServices;

/// <summary>
/// Заглушка сервиса дисков
/// </summary>
public class FakeArchiveDrivesService : IArchiveDrivesService
{
    private readonly IDrivesInfoProvider _drivesInfoProvider;

    public FakeArchiveDrivesService(IDrivesInfoProvider drivesInfoProvider)
    {
        _drivesInfoProvider = drivesInfoProvider;
    }

    public DriveInfo GetDriveInfoFromPath(string path)
    {
        return new DriveInfo(path);
    }

    public DriveInfo GetDefaultArchiveDrive()
    {
        // The default drive is this hard-coded root whatever the caller or environment.
        return new DriveInfo(@"C:\");
    }

    public IEnumerable<DriveInfo> GetAvailableDrives()
    {
        return _drivesInfoProvider.GetAvailableDrives();
    }
}
