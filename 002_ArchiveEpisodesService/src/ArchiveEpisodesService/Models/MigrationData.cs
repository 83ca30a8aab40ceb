/*
 * One migration record for a system, with its version and timestamp.
 */
using System;

namespace ArchiveEpisodesService.Models;

public class MigrationData
{
    public int Version { get; set; } = 0;
    public Guid SystemId { get; set; }
    public DateTime DateTime { get; set; }
    
}
