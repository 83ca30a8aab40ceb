/*
 * Lifecycle states of an episodes database, including failed initialization.
 */
namespace ArchiveEpisodesService.Database.Episodes;

public enum EpisodesDbStatus
{
    Ready,
    Stopped,
    Initializing,
    ErrorDuringInitialization
}
