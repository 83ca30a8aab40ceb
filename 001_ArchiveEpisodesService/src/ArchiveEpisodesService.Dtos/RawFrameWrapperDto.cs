/*
 * MessagePack envelope for one archived frame: timestamp, reference data bytes with offset and
 * length, extra data, encoding, frame type, dependency count, own and previous frame ids, and an
 * end-of-archive flag.
 */
using System;
using MessagePack;
using LongTermArchiveService.Archive;

namespace ArchiveEpisodesService.Dtos
{
    [MessagePackObject]
    public class RawFrameWrapperDto
    {
        /// <summary>
        /// Integer keys fix each field's position in the serialized array, so renumbering a key
        /// breaks reading of data encoded earlier.
        /// </summary>
        [Key(0)] public DateTime Timestamp { get; set; }
        [Key(1)] public int UndecodedRefDataOffset { get; set; }
        [Key(2)] public int UndecodedRefDataLength { get; set; }
        [Key(3)] public byte[] UndecodedRefDataBytes { get; set; }
        [Key(4)] public byte[] AdditionalData { get; set; }
        
        [Key(5)] public FrameEncodingFormats EncodingFormat { get; set; }
        [Key(6)] public FrameTypes FrameType { get; set; }
        [Key(7)] public int DependenciesCount { get; set; }

        [Key(8)] public byte[] FrameIdBytes { get; set; }
        [Key(9)] public byte[] PrevFrameIdBytes { get; set; }

        [Key(10)] public bool IsEndOfArchive { get; set; }
    }
}
