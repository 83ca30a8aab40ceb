/*
 * Describes the drive that backs the archive and compares two descriptions field by field. IsEmpty
 * builds a fresh default instance on each call and compares against it.
 */
using System;
using System.IO;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.Archive.Configuration;

/// <summary>
/// Конфигурация диска для архива
/// </summary>
[Serializable]
public class ArchiveStorageDriveConfiguration
{
    public Guid DriveId { get; set; } = Guid.Empty;

    public int MaxArchiveUsedSpaceMb { get; set; }
    
    public string MountPoint { get; set; } = null;
    
    public DriveType DriveType { get; set; }
    
    public DriveStatus DriveStatus { get; set; }

    public string EpisodesDbName { get; set; } = null;

    public static ArchiveStorageDriveConfiguration Empty => new ArchiveStorageDriveConfiguration();
    
    /// <summary>
    /// True while the id is empty, the space limit is zero, the mount point is null and the type
    /// and status hold their enums' zero values.
    /// </summary>
    public bool IsEmpty => Equals(Empty);

    public bool Equals(ArchiveStorageDriveConfiguration other)
    {
        if (other == null)
        {
            return false;
        }
        
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // EpisodesDbName is left out, so drives that differ only in it count as equal.
        return this.DriveId == other.DriveId &&
               this.MaxArchiveUsedSpaceMb == other.MaxArchiveUsedSpaceMb &&
               this.MountPoint == other.MountPoint && 
               this.DriveType == other.DriveType && 
               this.DriveStatus == other.DriveStatus;
    }
}
