/*
 * Lists the machine's volumes through the WMI Win32_Volume class and turns each one that has a
 * drive letter into a DriveInfo.
 */
using System.Collections.Generic;
using System.Management;
using System.IO;

namespace ArchiveEpisodesService.Storage
{
    internal class DrivesInfoProvider : IDrivesInfoProvider
    {
        public IEnumerable<DriveInfo> GetAvailableDrives()
        {
            SelectQuery sq = new SelectQuery($"Win32_Volume");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(sq))
            using (ManagementObjectCollection volumes = searcher.Get())
            {
                // Each volume object is disposed right after its letter is read, and volumes
                // without a letter are skipped. Because this is an iterator, the searcher stays
                // open until enumeration ends.
                foreach (var di in volumes)
                {
                    string driveLetter = di.Properties["DriveLetter"].Value as string;
                    di.Dispose();
                    if (!string.IsNullOrWhiteSpace(driveLetter))
                    {
                        yield return new DriveInfo(driveLetter);
                    }
                }
            }
        }
    }
}
