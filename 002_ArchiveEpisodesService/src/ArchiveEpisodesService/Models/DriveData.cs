using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;

namespace ArchiveEpisodesService.Models
{
    /// <summary>
    /// NotMapped properties are not stored in the database, so they stay at zero after loading
    /// unless something sets them. DriveRoles is tested with HasFlag, so one drive can carry
    /// several roles. MB values are ints, so the limit is 2,147,483,647 MB.
    /// </summary>
    public class DriveData
    {
        /// <summary>
        /// Id of the drive (Guid)
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The total size is a user specified maximum data container size (MB) created in the MountPoint directory.
        /// </summary>
        public int MaxArchiveUsedSpaceMb { get; set; }

        /// <summary>
        /// Drive roles
        /// </summary>
        public DriveRoles DriveRoles { get; set; }

        /// <summary>
        /// Mount point of the drive. All archive contents are stored in the Mounting location.
        /// </summary>
        public string MountPoint { get; set; }

        /// <summary>
        /// The current archive used space in megabytes (calculated value). 
        /// It takes into account the free space of the disk and the maximum specified space of the data container.
        /// </summary>
        [NotMapped]
        public int CurrentArchiveUsedSpaceMb { get; set; }

        /// <summary>
        /// File system drive total size, MB
        /// </summary>
        [NotMapped]
        public int TotalSizeMb { get; set; }

        /// <summary>
        /// File system drive free space, MB
        /// </summary>
        [NotMapped]
        public int FreeSpaceMb { get; set; }

        /// <summary>
        /// Type of the Drive
        /// </summary>
        public DriveType DriveType { get; set; }

        /// <summary>
        /// Status of the Drive
        /// </summary>
        public DriveStatus DriveStatus { get; set; }

        /// <summary>
        /// Name of the episodes database, file name without path.
        /// </summary>
        public string EpisodesDbName { get; set; }
    }
}
