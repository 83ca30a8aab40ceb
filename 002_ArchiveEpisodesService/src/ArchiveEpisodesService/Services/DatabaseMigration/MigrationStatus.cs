/*
 * States that a system's migration can be in, as returned by the status endpoint.
 */
namespace ArchiveEpisodesService.Services.DatabaseMigration;

public enum MigrationStatus
{
    Completed,
    Error,
    InProgress,
    NotStarted,
    DriveNotConfigured
}
