// Stand-in for the maker's video archive engine: a plain file-backed archive. Each channel's frames are
// appended to one file under the folder the archive was initialised with, whatever archive type is asked
// for (the episodes archive is one store). Readers return the stored frames in time order.
using LongTermArchiveService.Archive.Archiving;
using LongTermArchiveService.Archive.Config;
using LongTermArchiveService.Archive.RealTimeFrameProviding;
using LongTermArchiveService.Archive.ReusableStorages;

namespace LongTermArchiveService.Archive.NewArchive
{
    public class LocalArchive
    {
        private const string FramesFileName = "frames.bin";
        private const long BytesInMb = 1024 * 1024;
        /// <summary>A longer hole between two frames ends a fragment.</summary>
        private static readonly TimeSpan MaxHole = TimeSpan.FromSeconds(2);

        private readonly IFrameDecodingService _frameDecodingService;
        private readonly object _writeLock = new();
        private string _archivePath;
        private bool _isStarted;
        private bool _isReadonly;
        private Guid? _logicDriveId;
        private long? _maxArchiveSize;
        private ArchiveTypes _writingTypes = ArchiveTypes.Basic;

        public LocalArchive(ArchiveConfig archiveConfig, bool isUseDatabase, IArchiveDrivesService archiveDrivesService,
            IFrameDecodingService frameDecodingService, ICommonConfigReader commonConfigReader)
        {
            _archivePath = archiveConfig.Path;
            _frameDecodingService = frameDecodingService;
        }

        public bool? IsErrorInFramesSaving { get; private set; }

        public bool? IsErrorInAllDrivesCorrupted => _isStarted ? !Directory.Exists(_archivePath) : null;

        public WriteStatisticProvider WriteStatisticProvider { get; private set; } = new();

        public void AddRing(Guid ringId, bool isUseDatabase) => Directory.CreateDirectory(_archivePath);

        public void LoadLogicDriveFromDisk(ArchiveLogicDriveConfig archiveLogicDriveConfig, long minFreeSize,
            long maxArchiveSize, bool isFullUpgrade, bool enableDatabaseOnDrive, bool isDuplicateDrive)
        {
            _logicDriveId = archiveLogicDriveConfig.DriveId;
            _maxArchiveSize = maxArchiveSize;
        }

        public void InitializeNewArchive(ArchiveConfig archiveConfig, List<ArchiveDriveSettings> drivesSettings,
            IArchiveDeepnessMaxHoleResolver archiveDeepnessMaxHoleResolver, long oneFileLengthInBytes, bool readonlyMode = false)
        {
            _archivePath = archiveConfig.Path;
            _isReadonly = readonlyMode;
        }

        public void Start()
        {
            Directory.CreateDirectory(_archivePath);
            WriteStatisticProvider = new WriteStatisticProvider();
            IsErrorInFramesSaving = false;
            _isStarted = true;
        }

        public bool StopAndWaitThread(int millisecondsTimeout)
        {
            lock (_writeLock)
            {
                _isStarted = false;
            }

            return true;
        }

        public bool AddChannelToSave(Guid srcId, string chName, ArchiveChannelType archiveChannelType, ThinningsPlan thinningsPlan)
        {
            Directory.CreateDirectory(ChannelFolder(srcId));
            return true;
        }

        /// <summary>Writes the list of the archive's channels beside them.</summary>
        public void UpdateDescriptionsFiles() =>
            File.WriteAllLines(Path.Combine(_archivePath, "channels.txt"),
                Directory.GetDirectories(_archivePath).Select(Path.GetFileName));

        public ArchiveStateInfo GetArchiveInfo() => new()
        {
            IsStarted = _isStarted,
            ArchivePath = _archivePath,
            TotalArchiveSizeMb = GetTotalArchiveSizeInMb()
        };

        public IArchiveFramesWriterStream CreateFramesWriterStream(ArchiveTypes archiveType, Guid srcId)
        {
            if (!_isStarted || _isReadonly)
                throw new InvalidOperationException($"The archive in {_archivePath} is not started for writing");

            _writingTypes = archiveType;
            Directory.CreateDirectory(ChannelFolder(srcId));
            return new FramesWriterStream(this, srcId);
        }

        public void DeleteFilesForCameras(IEnumerable<Guid> camerasIds)
        {
            foreach (var folder in camerasIds.Select(ChannelFolder).Where(Directory.Exists))
                Directory.Delete(folder, true);
        }

        public IMediaReader<MediaDescription> TryCreateNewArchiveMediaReader(MediaDescription mediaDescription) =>
            new MediaReader(this, mediaDescription);

        public IRawFramesStream CreateRawFramesStream(IMediaStream mediaStream, MediaDescription description) =>
            new RawFramesStream(((MediaStream)mediaStream).Frames, _frameDecodingService);

        public long GetTotalArchiveSizeInMb() => FolderSize(_archivePath) / BytesInMb;

        public long GetArchiveSizeOnDriveInMb(Guid driveId) => driveId == _logicDriveId ? GetTotalArchiveSizeInMb() : 0;

        public long GetArchiveSizeForChannelInMb(Guid channelId) => FolderSize(ChannelFolder(channelId)) / BytesInMb;

        public DateTime GetLastTimeStampForChannelArchive(Guid channelId, ArchiveTypes archiveTypes, MediaTypes mediaTypes) =>
            ReadFrames(channelId).Where(f => MediaOf(f.FrameType) == mediaTypes)
                .Select(f => f.Timestamp).DefaultIfEmpty(DateTime.MinValue).Max();

        public long WriteBytesPerSecond() => WriteStatisticProvider.BytesPerSecond;

        public long WriteVideoFramesPerSecond() => WriteStatisticProvider.VideoFramesPerSecond;

        public long WriteSoundFramesPerSecond() => WriteStatisticProvider.SoundFramesPerSecond;

        public ArchiveTypes GetArchiveWritingDriveTypes() => _writingTypes;

        private string ChannelFolder(Guid channelId) => Path.Combine(_archivePath, channelId.ToString("N"));

        private static MediaTypes MediaOf(FrameTypes frameType) =>
            frameType == FrameTypes.Video ? MediaTypes.Video : MediaTypes.Sound;

        private static long FolderSize(string folder) =>
            Directory.Exists(folder)
                ? new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length)
                : 0;

        private ArchvieFrameWriteStatus Append(Guid channelId, StoredFrame frame)
        {
            using var buffer = new MemoryStream();
            frame.WriteTo(new BinaryWriter(buffer));

            lock (_writeLock)
            {
                if (!_isStarted)
                    return ArchvieFrameWriteStatus.FramesQueueBroken;

                if (_maxArchiveSize is { } max && FolderSize(_archivePath) + buffer.Length > max)
                    return ArchvieFrameWriteStatus.NotEnoughSpace;

                try
                {
                    using var file = new FileStream(Path.Combine(ChannelFolder(channelId), FramesFileName), FileMode.Append);
                    buffer.WriteTo(file);
                }
                catch (IOException)
                {
                    IsErrorInFramesSaving = true;
                    throw;
                }
            }

            return ArchvieFrameWriteStatus.Ok;
        }

        private List<StoredFrame> ReadFrames(Guid channelId)
        {
            var frames = new List<StoredFrame>();
            var path = Path.Combine(ChannelFolder(channelId), FramesFileName);
            if (!File.Exists(path))
                return frames;

            using var reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            while (reader.BaseStream.Position < reader.BaseStream.Length)
                frames.Add(StoredFrame.ReadFrom(reader));

            return frames.OrderBy(f => f.Timestamp).ToList();
        }

        private sealed record StoredFrame(DateTime Timestamp, FrameTypes FrameType, FrameEncodingFormats EncodingFormat,
            int DependenciesCount, long Id, long PrevId, byte[] AdditionalData, byte[] Data)
        {
            public static StoredFrame From(RawFrameWrapper frame) => new(frame.Timestamp, frame.FrameType,
                frame.EncodingFormat, frame.DependenciesCount, frame.Id.NumInSeq, frame.PrevId.NumInSeq,
                frame.AdditionalData ?? [], frame.UndecodedRefData?.ToArray() ?? []);

            public void WriteTo(BinaryWriter writer)
            {
                writer.Write(Timestamp.ToBinary());
                writer.Write((int)FrameType);
                writer.Write((int)EncodingFormat);
                writer.Write(DependenciesCount);
                writer.Write(Id);
                writer.Write(PrevId);
                writer.Write(AdditionalData.Length);
                writer.Write(AdditionalData);
                writer.Write(Data.Length);
                writer.Write(Data);
                writer.Flush();
            }

            public static StoredFrame ReadFrom(BinaryReader reader) => new(DateTime.FromBinary(reader.ReadInt64()),
                (FrameTypes)reader.ReadInt32(), (FrameEncodingFormats)reader.ReadInt32(), reader.ReadInt32(),
                reader.ReadInt64(), reader.ReadInt64(), reader.ReadBytes(reader.ReadInt32()), reader.ReadBytes(reader.ReadInt32()));
        }

        private sealed class FramesWriterStream(LocalArchive archive, Guid channelId) : IArchiveFramesWriterStream
        {
            private long? _lastFrameId;
            private bool _isClosed;

            public ArchvieFrameWriteStatus TryWriteAsync(RawFrameWrapper frame)
            {
                // A frame that depends on others can't start a chain.
                if (_isClosed || frame.DependenciesCount > 0 && _lastFrameId is null)
                    return ArchvieFrameWriteStatus.FramesQueueBroken;

                var status = archive.Append(channelId, StoredFrame.From(frame));
                if (status == ArchvieFrameWriteStatus.Ok)
                {
                    _lastFrameId = frame.Id.NumInSeq;
                    archive.WriteStatisticProvider.Add(frame, frame.UndecodedRefData?.Data.Length ?? 0);
                }

                return status;
            }

            public bool TryPrepareChainAsync(RawFrameWrapper frame)
            {
                if (_lastFrameId is { } last && frame.Id.NumInSeq != last + 1 && frame.DependenciesCount > 0)
                    return false;

                _lastFrameId = frame.Id.NumInSeq;
                return true;
            }

            public Task WaitWritingLastFrameAsync(CancellationToken token) => Task.CompletedTask;

            public void CloseStream() => _isClosed = true;
        }

        private sealed class MediaReader(LocalArchive archive, MediaDescription description) : IMediaReader<MediaDescription>
        {
            public MediaDescription Description => description;

            private IEnumerable<StoredFrame> Frames =>
                archive.ReadFrames(description.ChannelId).Where(f => MediaOf(f.FrameType) == description.MediaType);

            public List<RecordFragment> FindFragments(DateTime fromTime, DateTime toTime)
            {
                var fragments = new List<RecordFragment>();
                DateTime? start = null, end = null;
                foreach (var time in Frames.Select(f => f.Timestamp).Where(t => t >= fromTime && t <= toTime))
                {
                    if (end is { } last && time - last > MaxHole)
                    {
                        fragments.Add(new RecordFragment { StartTimeUtc = start!.Value, EndTimeUtc = last });
                        start = null;
                    }

                    start ??= time;
                    end = time;
                }

                if (start is { } first)
                    fragments.Add(new RecordFragment { StartTimeUtc = first, EndTimeUtc = end!.Value });

                return fragments;
            }

            public IMediaStream OpenStream(DateTime startTime) =>
                new MediaStream(Frames.Where(f => f.Timestamp >= startTime).ToList());

            public void Dispose()
            {
            }
        }

        private sealed record MediaStream(List<StoredFrame> Frames) : IMediaStream;

        private sealed class RawFramesStream(List<StoredFrame> frames, IFrameDecodingService decodingService) : IRawFramesStream
        {
            private int _next;

            public bool TryReadNextFrame(out RawFrameWrapper frame)
            {
                frame = null;
                if (_next >= frames.Count)
                    return false;

                var stored = frames[_next++];
                frame = decodingService.CreateRawFrame(stored.FrameType, stored.EncodingFormat,
                    new ReusableArray<byte>(stored.Data, 0, stored.Data.Length));
                frame.Timestamp = stored.Timestamp;
                frame.DependenciesCount = stored.DependenciesCount;
                frame.Id = new FrameId(stored.Id);
                frame.PrevId = new FrameId(stored.PrevId);
                frame.AdditionalData = stored.AdditionalData;
                return true;
            }
        }
    }
}
