// Stand-in for the frame types of the maker's video archive engine (LongTermArchiveService.Archive):
// frames as this service's callers build and read them, no decoding of their bytes.
using LongTermArchiveService.Archive.Frames;
using LongTermArchiveService.Archive.RealTimeFrameProviding;
using LongTermArchiveService.Archive.ReusableStorages;

namespace LongTermArchiveService.Archive
{
    public enum FrameTypes { Video = 0, Sound = 1 }

    public enum FrameEncodingFormats
    {
        MJPEG, MP4I, MP4P, H264I, H264P, H264B, HEVC_I, HEVC_P, HEVC_FRAME, MXPEG_I, MXPEG_P,
        PCM, IMA, MPEGA, MSADPCM, G711A, G711U, G722_1, G726, G729A, GSM_AMR, AAC, RTP_AAC
    }

    /// <summary>Builds a frame of the given type and format around its undecoded bytes.</summary>
    public interface IFrameDecodingService
    {
        RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData);
    }

    public static class AlrLogMgr
    {
        public static void LogException(Exception exception, string message) =>
            Console.Error.WriteLine($"{message}: {exception}");
    }
}

namespace LongTermArchiveService.Archive.ReusableStorages
{
    /// <summary>A slice of an array.</summary>
    public class ReusableArray<T>
    {
        public ReusableArray(T[] array, int offset, int length)
        {
            Array = array;
            Offset = offset;
            Length = length;
        }

        public T[] Array { get; }
        public int Offset { get; }
        public int Length { get; }
    }

    public class ReferencedBytes
    {
        public ReferencedBytes(ReusableArray<byte> data) => Data = data;

        public ReusableArray<byte> Data { get; }

        public byte[] ToArray() => Data.Array.AsSpan(Data.Offset, Data.Length).ToArray();
    }
}

namespace LongTermArchiveService.Archive.RealTimeFrameProviding
{
    /// <summary>A frame's place in its sequence; its bytes are the number, little-endian.</summary>
    public readonly record struct FrameId(long NumInSeq)
    {
        public byte[] ToBytes() => BitConverter.GetBytes(NumInSeq);

        public static FrameId FromBytes(byte[] bytes) =>
            new(bytes is { Length: >= 8 } ? BitConverter.ToInt64(bytes, 0) : 0);
    }

    public class RawFrameWrapper
    {
        private RawFrameWrapper(RawFrame frame) => Frame = frame;

        public static RawFrameWrapper CreateFromRawFrame(RawFrame frame) => new(frame);

        public RawFrame Frame { get; }
        public FrameTypes FrameType => Frame.FrameType;
        public FrameEncodingFormats EncodingFormat => Frame.EncodingFormat;
        public ReferencedBytes UndecodedRefData { get; set; }
        public DateTime Timestamp { get; set; }
        public byte[] AdditionalData { get; set; }
        public int DependenciesCount { get; set; }
        public FrameId Id { get; set; }
        public FrameId PrevId { get; set; }
    }
}

namespace LongTermArchiveService.Archive.Frames
{
    public abstract class RawFrame(FrameTypes frameType, FrameEncodingFormats encodingFormat)
    {
        public FrameTypes FrameType { get; } = frameType;
        public FrameEncodingFormats EncodingFormat { get; } = encodingFormat;
    }
}

namespace LongTermArchiveService.Archive.Frames.Video
{
    public class RawMJPEGFrame() : RawFrame(FrameTypes.Video, FrameEncodingFormats.MJPEG);
    public class RawMPEG4IFrame() : RawFrame(FrameTypes.Video, FrameEncodingFormats.MP4I);
    public class RawMPEG4PFrame() : RawFrame(FrameTypes.Video, FrameEncodingFormats.MP4P);
    public class RawH264IFrame() : RawFrame(FrameTypes.Video, FrameEncodingFormats.H264I);
    public class RawH264PFrame() : RawFrame(FrameTypes.Video, FrameEncodingFormats.H264P);
    public class RawH264BFrame() : RawFrame(FrameTypes.Video, FrameEncodingFormats.H264B);
    public class RawHevcIFrame() : RawFrame(FrameTypes.Video, FrameEncodingFormats.HEVC_I);
    public class RawHevcPFrame() : RawFrame(FrameTypes.Video, FrameEncodingFormats.HEVC_P);
    public class RawHevcBFrame() : RawFrame(FrameTypes.Video, FrameEncodingFormats.HEVC_FRAME);
    public class RawMxPegIFrame() : RawFrame(FrameTypes.Video, FrameEncodingFormats.MXPEG_I);
    public class RawMxPegPFrame() : RawFrame(FrameTypes.Video, FrameEncodingFormats.MXPEG_P);
}

namespace LongTermArchiveService.Archive.Frames.Sound
{
    public class RawPCMFrame() : RawFrame(FrameTypes.Sound, FrameEncodingFormats.PCM);
    public class RawIMAFrame() : RawFrame(FrameTypes.Sound, FrameEncodingFormats.IMA);
    public class RawMPEGAudioFrame() : RawFrame(FrameTypes.Sound, FrameEncodingFormats.MPEGA);
    public class RawMSADPCMFrame() : RawFrame(FrameTypes.Sound, FrameEncodingFormats.MSADPCM);
    public class RawG711AFrame() : RawFrame(FrameTypes.Sound, FrameEncodingFormats.G711A);
    public class RawG711UFrame() : RawFrame(FrameTypes.Sound, FrameEncodingFormats.G711U);
    public class RawG7221Frame() : RawFrame(FrameTypes.Sound, FrameEncodingFormats.G722_1);
    public class RawG726Frame() : RawFrame(FrameTypes.Sound, FrameEncodingFormats.G726);
    public class RawG729AFrame() : RawFrame(FrameTypes.Sound, FrameEncodingFormats.G729A);
    public class RawGSMAMRFrame() : RawFrame(FrameTypes.Sound, FrameEncodingFormats.GSM_AMR);
    public class RawAACFrame() : RawFrame(FrameTypes.Sound, FrameEncodingFormats.AAC);
    public class RawRTPAACFrame() : RawFrame(FrameTypes.Sound, FrameEncodingFormats.RTP_AAC);
}
