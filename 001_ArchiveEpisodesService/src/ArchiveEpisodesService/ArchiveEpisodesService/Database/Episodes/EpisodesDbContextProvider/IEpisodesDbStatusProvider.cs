/*
 * Exposes the current episodes database status and an EpisodesDbEngineRestarted event that
 * subscribers can attach to.
 */
using System;

namespace ArchiveEpisodesService.Database.Episodes
{
    public interface IEpisodesDbStatusProvider
    {
        public event Action EpisodesDbEngineRestarted;

        EpisodesDbStatus CurrentStatus { get; }
    }
}
