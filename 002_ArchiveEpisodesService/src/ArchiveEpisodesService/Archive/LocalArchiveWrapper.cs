/*
 * Passes the local-archive and archive-reader operations on to a single LocalArchive created in
 * Init, and always gives false for the database flags. Every member except StopAndWaitThread uses
 * _localArchive directly, so calling them before Init throws a NullReferenceException.
 * StopAndWaitThread instead returns false when Init never ran. Status flags, write statistics,
 * sizes and media readers are returned from LocalArchive unchanged.
 */
using System;
using System.Collections.Generic;
using LongTermArchiveService.Archive;
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.Config;
using LongTermArchiveService.Archive.NewArchive;

namespace ArchiveEpisodesService.Archive;

/// <summary>
/// Обертка над локальным архивом (нужна потому что маки не позволили убрать из конструктора базу данных)
/// </summary>
internal class LocalArchiveWrapper : ILocalArchive, LongTermArchiveService.Archive.Archiving.IArchiveReader
{
	/// <summary>
	/// Null until Init runs; a second Init replaces it with a new instance.
	/// </summary>
	private LocalArchive _localArchive;
	
	public bool? IsErrorInFramesSaving => _localArchive.IsErrorInFramesSaving;
	
	public bool? IsErrorInAllDrivesCorrupted => _localArchive.IsErrorInAllDrivesCorrupted;
	
	public WriteStatisticProvider WriteStatisticProvider => _localArchive.WriteStatisticProvider;
	
	public void Init(ArchiveConfig archiveConfig, bool isUseDatabase, IArchiveDrivesService archiveDrivesService, 
		IFrameDecodingService frameDecodingService, ICommonConfigReader commonConfigReader)
	{
		// The isUseDatabase argument is ignored and false is passed, so the archive is built
		// without a database.
		_localArchive = new LocalArchive(archiveConfig, false, archiveDrivesService, frameDecodingService, commonConfigReader);
	}

	public bool AddChannelToSave(Guid srcId, string chName, ArchiveChannelType archiveChannelType, ThinningsPlan thinningsPlan)
	{
		return _localArchive.AddChannelToSave(srcId, chName, archiveChannelType, thinningsPlan);
	}

	public void AddRing(Guid ringId, bool isUseDatabase)
	{
		// isUseDatabase is ignored here as in Init, so every ring is added with false.
		_localArchive.AddRing(ringId, false);
	}

	public IArchiveFramesWriterStream CreateFramesWriterStream(ArchiveTypes archiveType, Guid srcId)
	{
		return _localArchive.CreateFramesWriterStream(archiveType, srcId);
	}

	public void AddFilesForDeletion(IEnumerable<Guid> camerasIds)
	{
		// The interface's AddFilesForDeletion maps onto LocalArchive.DeleteFilesForCameras with
		// the same camera ids.
		_localArchive.DeleteFilesForCameras(camerasIds);
	}

	public void InitializeNewArchive(ArchiveConfig archiveConfig, List<ArchiveDriveSettings> drivesSettings, 
		IArchiveDeepnessMaxHoleResolver archiveDeepnessMaxHoleResolver, long oneFileLengthInBytes, bool readonlyMode = false)
	{
		_localArchive.InitializeNewArchive(archiveConfig, drivesSettings, 
			archiveDeepnessMaxHoleResolver, oneFileLengthInBytes, readonlyMode);
	}

	public void LoadLogicDriveFromDisk(ArchiveLogicDriveConfig archiveLogicDriveConfig, long minFreeSize, long maxArchiveSize, 
		bool isFullUpgrade, bool enableDatabaseOnDrive, bool isDuplicateDrive)
	{
		_localArchive.LoadLogicDriveFromDisk(archiveLogicDriveConfig, minFreeSize, maxArchiveSize, 
			isFullUpgrade, enableDatabaseOnDrive, isDuplicateDrive);
	}

	public void Start()
	{
		_localArchive.Start();
	}

	public bool StopAndWaitThread(int millisecondsTimeout)
	{
		// With the null-conditional call and ?? false, stopping before Init reports false instead
		// of throwing.
		return _localArchive?.StopAndWaitThread(millisecondsTimeout)??false;
	}

	public void UpdateDescriptionsFiles()
	{
		_localArchive.UpdateDescriptionsFiles();
	}
	
	public ArchiveStateInfo GetArchiveInfo()
	{
		return _localArchive.GetArchiveInfo();
	}

	/// <summary>
	/// ArchiveFragmentsProvider calls this on its IArchiveReader to get the reader it searches for
	/// fragments.
	/// </summary>
	public IMediaReader<MediaDescription> TryCreateNewArchiveMediaReader(MediaDescription mediaDescription)
	{
		return _localArchive.TryCreateNewArchiveMediaReader(mediaDescription);
	}
	
	public IRawFramesStream CreateRawFramesStream(IMediaStream mediaStream, MediaDescription description)
	{
		return _localArchive.CreateRawFramesStream(mediaStream, description);
	}
	
	public long GetTotalArchiveSizeInMb()
	{
		return _localArchive.GetTotalArchiveSizeInMb();
	}
	
	/// <summary>
	/// Both size queries report megabytes as LocalArchive computes them, narrowed to one drive id
	/// or one channel id.
	/// </summary>
	public long GetArchiveSizeOnDriveInMb(Guid driveId)
	{
		return _localArchive.GetArchiveSizeOnDriveInMb(driveId);
	}
	
	public long GetArchiveSizeForChannelInMb(Guid channelId)
	{
		return _localArchive.GetArchiveSizeForChannelInMb(channelId);
	}
	
	/// <summary>
	/// The DeepArchive and Video defaults are restated here and always passed on explicitly.
	/// </summary>
	public DateTime GetLastTimeStampForChannelArchive(Guid channelId, ArchiveTypes archiveTypes = ArchiveTypes.DeepArchive, MediaTypes mediaTypes = MediaTypes.Video)
	{
		return _localArchive.GetLastTimeStampForChannelArchive(channelId, archiveTypes, mediaTypes);
	}

	/// <summary>
	/// The three write-rate counters pass straight through, giving bytes, video frames and sound
	/// frames per second.
	/// </summary>
	public long WriteBytesPerSecond()
	{
		return _localArchive.WriteBytesPerSecond();
	}

	public long WriteVideoFramesPerSecond()
	{
		return _localArchive.WriteVideoFramesPerSecond();
	}

	public long WriteSoundFramesPerSecond()
	{
		return _localArchive.WriteSoundFramesPerSecond();
	}

	public ArchiveTypes GetArchiveWritingDriveTypes()
	{
		return _localArchive.GetArchiveWritingDriveTypes();
	}
}
