/*
 * Answers config requests with nothing: the two change events are declared but this class never
 * raises them, and ConfigExists always reports false, so callers treat the configuration as
 * absent.
 */
using System;
using LongTermArchiveService.Archive.Config;

namespace ArchiveEpisodes.Service
{
    public class ServerConfigReader : LongTermArchiveService.Archive.Config.ICommonConfigReader
    {
        #pragma warning disable CS0067 // The event 'event' is never used
        public event Action? ConfigOnServerChangedCritical;
        #pragma warning restore CS0067 // The event 'event' is never used
        
        #pragma warning disable CS0067 // The event 'event' is never used
        public event Action? ConfigOnServerChanged;
        #pragma warning restore CS0067 // The event 'event' is never used
        
        public bool ConfigExists => false;
    }
}
