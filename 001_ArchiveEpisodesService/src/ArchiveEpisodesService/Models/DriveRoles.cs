/*
 * Bit flags for the roles a drive holds, which can be combined; None is zero.
 */
using System;

namespace ArchiveEpisodesService.Models
{
    [Flags]
    public enum DriveRoles
    {
        None = 0,
        ArchiveEpisodes = 1
    }
}
