/*
 * Lists ready fixed and network drives. On Windows every drive the runtime reports goes straight
 * to that filter. Elsewhere, GetMounts runs findmnt -P, parses each line into a target, device
 * source and filesystem type, and keeps only drives whose Name matches a qualifying target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ArchiveEpisodesService.Storage;
using ArchiveEpisodesService.Utils;

namespace ArchiveEpisodes.Service;

internal class MountedDriveLister : IDrivesInfoProvider
{
    private readonly IProcessService _commandExecutor;
    /// <summary>
    /// These mount points are excluded even when findmnt lists them as valid disk mounts.
    /// </summary>
    private readonly List<string> _diskMountPoints = ["/", "/boot"];
    private readonly List<string> _diskMountPointsFilesystems = ["ext2", "ext3", "ext4", "btrfs", "reiserfs", "ntfs", "fuseblk"];

    /// <summary>
    /// Matches findmnt -P key="value" pairs in TARGET, SOURCE, FSTYPE order; sources outside /dev/
    /// do not match.
    /// </summary>
    private readonly Regex _mountDiskInfoRegex = new(
		@"TARGET=""(?<TARGET>.*?)"".*SOURCE=""(?<SOURCE>/dev/.*?)"".*FSTYPE=""(?<FSTYPE>.*?)""",
		RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public MountedDriveLister(IProcessService linuxCommandExecutor)
    {
        _commandExecutor = linuxCommandExecutor;
    }

	public IEnumerable<DriveInfo> GetAvailableDrives()
	{
		var drives = OperatingSystem.IsWindows() ? DriveInfo.GetDrives() : GetMounts();

		foreach (var drive in drives)
		{
			if (!drive.IsReady)
			{
				continue;
			}

			if (drive.DriveType != DriveType.Fixed && drive.DriveType != DriveType.Network)
			{
				continue;
			}

			yield return drive;
		}
	}

	private IEnumerable<DriveInfo> GetMounts()
    {
	    var mountedDrives = DriveInfo.GetDrives();
	    var mounts = GetDiskMountsOnLinux();
	    var validMounts = GetValidDiskMounts(mounts);
	    List<DriveInfo> disks = new();

	    foreach (var drive in mountedDrives)
	    {
		    var isDefaultMountPoint = _diskMountPoints.Contains(drive.Name);

		    // Name must equal a findmnt target exactly, and drives reporting zero size are
		    // dropped.
		    if (!isDefaultMountPoint && validMounts.Contains(drive.Name) && drive.TotalSize > 0)
		    {
			    disks.Add(drive);
		    }
	    }

	    return disks;
    }

    private string[] GetDiskMountsOnLinux()
    {
	    string output;

	    _commandExecutor.LaunchProcessSilently("findmnt", "-P", 120_000, out output);
	    // Each findmnt -P line describes one mount; blank lines are removed.
	    var mounts = output.Split([Environment.NewLine], StringSplitOptions.RemoveEmptyEntries);
	    return mounts;
    }

    private List<string> GetValidDiskMounts(IEnumerable<string> outputs)
    {
	    var validMounts = new List<string>();

	    foreach (var output in outputs)
	    {
		    var match = _mountDiskInfoRegex.Match(output);

		    if (match.Success)
		    {
			    var source = match.Groups["SOURCE"].Value;
			    // Skips loop devices.
			    if (source.Contains("loop"))
			    {
				    continue;
			    }

			    var fsType = match.Groups["FSTYPE"].Value;
			    // Exact, case-sensitive lookup: TARGET="/data" SOURCE="/dev/sdb1" FSTYPE="ext4"
			    // adds "/data", while an unlisted type such as vfat is skipped.
			    var isValidDriveType = _diskMountPointsFilesystems.Contains(fsType);
			    if (isValidDriveType)
			    {
				    var target = match.Groups["TARGET"].Value;
				    validMounts.Add(target);
			    }
		    }
	    }

	    return validMounts;
    }
}
