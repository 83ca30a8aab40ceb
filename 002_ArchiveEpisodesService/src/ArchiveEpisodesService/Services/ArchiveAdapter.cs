/*
 * Creates an archive record for a channel and registers that channel as a camera with the archive
 * device service. The change is applied before the record is returned, so the channel exists in
 * the device service when the caller receives the record.
 */
using System;
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.Config;
using LongTermArchiveService.Archive.NewArchive;

namespace ArchiveEpisodes.Service
{
    internal class ArchiveAdapter : IArchiveAdapter
    {
        private readonly IArchiveDeviceService _archiveDeviceService;

        public ArchiveAdapter(IArchiveDeviceService archiveDeviceService)
        {
            _archiveDeviceService = archiveDeviceService;
        }

        public ArchiveRecord CreateArchiveRecord(ArchiveTypes archiveType, Guid channelId)
        {
            var archiveRecord = _archiveDeviceService.CreateArchiveRecord(archiveType, channelId);
            var channelSecurity = ArchiveChannelSecurity.Create2(new SecChannel());
            // The channel is added under the fixed name "LTA Camera" with security built from a
            // new SecChannel. The result of AddChannel only goes to the console; the record is
            // returned whatever it is.
            var isAdded = _archiveDeviceService.AddChannel(channelId, "LTA Camera", ArchiveChannelType.Camera, channelSecurity);
            _archiveDeviceService.ApplyChanges();
            Console.WriteLine($"The camera is added {isAdded}");

            return archiveRecord;
        }
    }
}
