using System;
using System.ComponentModel.DataAnnotations.Schema;
using LongTermArchiveService.Archive.Archiving;
using Microsoft.EntityFrameworkCore;
using ArchiveEpisodesService.Database;

namespace ArchiveEpisodesService.Models
{
    public class DriveData
    {
        /// <summary>
        /// Primary key for the entity. At the same time an Identifier that is used in the MountPoint.
        /// </summary>
        public Guid Id { get; set; }

        public int MaxArchiveUsedSpaceMb { get; set; }

        public DriveRoles DriveRoles { get; set; }

        public string MountPoint { get; set; }

        /// <summary>
        /// All the episode data lengths for the current LTA storage directory + the directory size in MB
        /// Basically it's the metric that is responsible for the maximum usage
        /// </summary>
        [NotMapped] public int CurrentArchiveUsedSpaceMb { get; set; }

        /// <summary>
        /// Total Size of the defined storage drive partition in MB
        /// </summary>
        [NotMapped] public int TotalSizeMb { get; set; }

        /// <summary>
        /// Free space in MB left on the storage drive partition
        /// </summary>
        [NotMapped] public int FreeSpaceMb { get; set; }

        public System.IO.DriveType DriveType { get; set; }

        public DriveStatus DriveStatus { get; set; }

        public string EpisodesDbName { get; set; }
    }
}
