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


        public ArchiveContracts.ArchiveHandle OpenArchive(ArchiveTypes archiveType, Guid archiveId)
        {
            Guid id = archiveId;
            var cls = archiveClient.OpenArchive(ArchiveTypes.LongTerm, id);
            var camConfg = ArchiveContracts.ChannelConfigurator.FromChannel(new SecChannel());
            var sd = archiveClient.AddChannel(id, "LTA Camera", ArchiveChannelType.Video, camConfg);
            archiveClient.SaveConfiguration();
            Console.WriteLine("The camera is added " + sd);
            return cls;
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
