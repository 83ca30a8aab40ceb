// Stand-in for the maker's video archive engine (LongTermArchiveService.Archive): configuration and
// reader/writer types with only the members this service calls. LocalArchive.cs holds the archive itself.
using LongTermArchiveService.Archive.NewArchive;
using LongTermArchiveService.Archive.RealTimeFrameProviding;

namespace LongTermArchiveService.Archive
{
    /// <summary>The host's drives, as the archive sees them.</summary>
    public interface IArchiveDrivesService;
}

namespace LongTermArchiveService.Archive.Config
{
    public class ArchiveConfig(string path)
    {
        /// <summary>The folder the archive keeps its files in.</summary>
        public string Path { get; } = path;
        public DateTime NewArchiveStartTime { get; set; }
        public Guid ArchiveId { get; set; }
    }

    public interface ICommonConfigReader;

    public interface IArchiveDeepnessMaxHoleResolver;

    public enum ArchiveDriveStatus { Ok = 0, NotFound = 1 }

    public class ArchiveDriveSettings
    {
        public Guid DriveId { get; set; }
        public string DriveName { get; set; }
        public ArchiveDriveStatus DriveStatus { get; set; }
        public DriveType DriveType { get; set; }
        public bool DuplicateDrive { get; set; }
        public bool EmergencyDrive { get; set; }
        public bool EnableArchiveOnDrive { get; set; }
        public bool EnableDatabaseOnDrive { get; set; }
        public long MaxArchiveSize { get; set; }
        public long MinFreeSpace { get; set; }
        public string Path { get; set; }
    }

    public class ArchiveLogicDriveConfig(string path, Guid driveId, string indexStoragePath)
    {
        public string Path { get; } = path;
        public Guid DriveId { get; } = driveId;
        public string IndexStoragePath { get; } = indexStoragePath;
    }
}

namespace LongTermArchiveService.Archive.Archiving
{
    public enum ArchvieFrameWriteStatus { Ok = 0, FramesQueueBroken = 1, NotEnoughSpace = 2 }

    public enum ArchiveChannelType { Camera = 0 }

    public class ThinningsPlan;

    public record ArchiveFramesReceiverParams
    {
        public Guid GroupId { get; init; }
        public Guid ChannelId { get; init; }
        public DateTime VideoStartTimeUtc { get; init; }
        public DateTime SoundStartTimeUtc { get; init; }
        public Guid SessionId { get; init; }
        public bool IsForward { get; init; }
        public double Speed { get; init; }
        public bool CanSkipFrames { get; init; }
        public bool ForceOnlyI { get; init; }
        public bool OneVideoFrameOnly { get; init; }
        public SearchTypes SearchType { get; init; }
    }

    public interface IArchiveFramesWriterStream
    {
        ArchvieFrameWriteStatus TryWriteAsync(RawFrameWrapper frame);
        bool TryPrepareChainAsync(RawFrameWrapper frame);
        Task WaitWritingLastFrameAsync(CancellationToken token);
        void CloseStream();
    }

    public interface IArchiveReader
    {
        IMediaReader<MediaDescription> TryCreateNewArchiveMediaReader(MediaDescription mediaDescription);
        IRawFramesStream CreateRawFramesStream(IMediaStream mediaStream, MediaDescription description);
        long GetTotalArchiveSizeInMb();
        long GetArchiveSizeOnDriveInMb(Guid driveId);
        long GetArchiveSizeForChannelInMb(Guid channelId);
        DateTime GetLastTimeStampForChannelArchive(Guid channelId, ArchiveTypes archiveTypes = ArchiveTypes.DeepArchive,
            MediaTypes mediaTypes = MediaTypes.Video);
    }

    /// <summary>Counts what the archive wrote since it started.</summary>
    public class WriteStatisticProvider
    {
        private readonly DateTime _startTimeUtc = DateTime.UtcNow;
        private long _bytes, _videoFrames, _soundFrames;

        internal void Add(RawFrameWrapper frame, long bytes)
        {
            Interlocked.Add(ref _bytes, bytes);
            Interlocked.Increment(ref frame.FrameType == Archive.FrameTypes.Video ? ref _videoFrames : ref _soundFrames);
        }

        private long PerSecond(long count) =>
            (long)(count / Math.Max(1, (DateTime.UtcNow - _startTimeUtc).TotalSeconds));

        public long BytesPerSecond => PerSecond(Interlocked.Read(ref _bytes));
        public long VideoFramesPerSecond => PerSecond(Interlocked.Read(ref _videoFrames));
        public long SoundFramesPerSecond => PerSecond(Interlocked.Read(ref _soundFrames));
    }
}

namespace LongTermArchiveService.Archive.NewArchive
{
    public enum ArchiveTypes { Basic = 0, DeepArchive = 1, Temporary = 2, ArchivePreserved = 3, LongTerm = 4 }

    public enum MediaTypes { Video = 0, Sound = 1 }

    public enum SearchTypes { ExactFrame = 0, FramesWithDependenciesBehind = 1 }

    public record MediaDescription(ArchiveTypes ArchiveType, MediaTypes MediaType, Guid ChannelId);

    /// <summary>A run of recorded frames without a hole longer than the archive's maximum.</summary>
    public class RecordFragment
    {
        public DateTime StartTimeUtc { get; init; }
        public DateTime EndTimeUtc { get; init; }
    }

    public interface IMediaReader<out TDescription> : IDisposable
    {
        TDescription Description { get; }
        List<RecordFragment> FindFragments(DateTime fromTime, DateTime toTime);
        /// <summary>The stored frames from <paramref name="startTime"/> on, in time order.</summary>
        IMediaStream OpenStream(DateTime startTime);
    }

    public interface IMediaStream;

    public interface IRawFramesStream
    {
        bool TryReadNextFrame(out RawFrameWrapper frame);
    }

    public class ArchiveStateInfo
    {
        public bool IsStarted { get; init; }
        public string ArchivePath { get; init; }
        public long TotalArchiveSizeMb { get; init; }
    }
}
