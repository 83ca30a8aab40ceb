/*
 * Registers a camera in a long-term archive. The registrar opens the archive through the injected
 * client, adds one video channel, and saves the client's configuration before it returns the
 * handle. A small config reader next to it exposes a read-only existence flag and two change
 * events.
 */
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.Config;
using LongTermArchiveService.Archive.NewArchive;
using System;


namespace EpisodeQueueResolution
{


    internal class LtaCameraRegistrar : ArchiveClientBase
    {
        private readonly IArchiveClient archiveClient;


        public LtaCameraRegistrar(IArchiveClient client)
        {
            archiveClient = client;
        }


        /// <summary>
        /// The archive is opened as long-term, and the channel is added before the configuration is
        /// saved, so the saved configuration includes the new channel.
        /// </summary>
        public ArchiveContracts.ArchiveHandle OpenArchive(ArchiveTypes archiveType, Guid archiveId)
        {
            var archiveHandle = archiveClient.OpenArchive(ArchiveTypes.LongTerm, archiveId);
            var channelConfigurator = ArchiveContracts.ChannelConfigurator.FromChannel(new SecChannel());
            var isAdded = archiveClient.AddChannel(archiveId, "LTA Camera", ArchiveChannelType.Video, channelConfigurator);
            archiveClient.SaveConfiguration();
            Console.WriteLine("The camera is added " + isAdded);
            return archiveHandle;
        }
    }


    public class ConfigReader : ICommonConfigReader
    {
        public bool ConfigExists
        {
            get
            {
                return configExists;
            }
        }


        public event System.Action ConfigOnServerChangedCritical;

        private readonly bool configExists;

        public event System.Action ConfigOnServerChanged;
    }


}
