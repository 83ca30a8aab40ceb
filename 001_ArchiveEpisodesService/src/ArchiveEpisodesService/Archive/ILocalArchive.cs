/*
 * Groups a local archive's lifecycle and data operations: setup from archive configuration with
 * injected drive, frame decoding and config reader services, then loading drives from disk or
 * creating new archive storage on given drive settings, a start and a stop bounded by a timeout,
 * and saving through registered channels and per-source frame writer streams. It also refreshes
 * description files and queues the files of given cameras for deletion.
 */
using LongTermArchiveService.Archive;
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.Config;
using LongTermArchiveService.Archive.NewArchive;
using System;
using System.Collections.Generic;

namespace ArchiveEpisodesService.Archive
{
    public interface ILocalArchive
    {
        void Init(ArchiveConfig archiveConfig, bool isUseDatabase, IArchiveDrivesService archiveDrivesService, IFrameDecodingService frameDecodingService, ICommonConfigReader commonConfigReader);
        void AddRing(Guid ringId, bool isUseDatabase);
        void LoadLogicDriveFromDisk(ArchiveLogicDriveConfig archiveLogicDriveConfig,
            long minFreeSize, long maxArchiveSize, bool isFullUpgrade, bool enableDatabaseOnDrive, bool isDuplicateDrive);
        void InitializeNewArchive(ArchiveConfig archiveConfig, List<ArchiveDriveSettings> drivesSettings, IArchiveDeepnessMaxHoleResolver archiveDeepnessMaxHoleResolver, long oneFileLengthInBytes, bool readonlyMode = false);
        void Start();
        bool StopAndWaitThread(int millisecondsTimeout);
        bool AddChannelToSave(Guid srcId, string chName, ArchiveChannelType archiveChannelType,
            ThinningsPlan thinningsPlan);
        void UpdateDescriptionsFiles();
        IArchiveFramesWriterStream CreateFramesWriterStream(ArchiveTypes archiveType, Guid srcId);
        void AddFilesForDeletion(IEnumerable<Guid> camerasIds);
    }
}
