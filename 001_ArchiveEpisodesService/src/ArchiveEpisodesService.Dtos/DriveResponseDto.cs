/*
 * Carries one drive's description to callers as init-only values: its id, mount point, roles,
 * type, status, and its archive, total and free space figures.
 */
using System;
using System.IO;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.Dtos
{
    public class DriveResponseDto
    {
        public Guid Id { get; init; }
        public int MaxArchiveUsedSpaceMb { get; init; }
        public DriveRoles DriveRoles { get; init; }
        public string MountPoint { get; init; }
        public int CurrentArchiveUsedSpaceMb { get; init; }
        public int TotalSizeMb { get; init; }
        public int FreeSpaceMb { get; init; }
        public DriveType DriveType { get; init; }
        public DriveStatus DriveStatus { get; init; }
    }
}
