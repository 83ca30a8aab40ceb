/*
 * MessagePack payload of frame-read settings that a client sends with a download request. Integer
 * keys fix each value's position in the serialized array, so renumbering a key breaks
 * compatibility with peers already using this layout.
 */
using LongTermArchiveService.Archive.NewArchive;
using MessagePack;

namespace ArchiveEpisodesService.Dtos;

[MessagePackObject(false)]
public class ArchiveFramesReceiverParamsDto
{
    [Key(0)]
    public Guid GroupId { get; init; }
    
    /// <summary>
    /// The hub replaces this value with the episode's internal camera id, so the value sent by the
    /// client is not used for reading.
    /// </summary>
    [Key(1)]
    public Guid ChannelId { get; init; }

    [Key(2)]
    public DateTime VideoStartTimeUtc { get; init; }

    [Key(3)]
    public DateTime SoundStartTimeUtc { get; init; }

    [Key(4)]
    public Guid SessionId { get; init; }

    [Key(5)]
    public bool IsForward { get; init; }

    [Key(6)]
    public double Speed { get; init; }

    [Key(7)]
    public bool CanSkipFrames { get; init; }

    [Key(8)]
    public bool ForceOnlyI { get; init; }

    [Key(9)]
    public bool OneVideoFrameOnly { get; init; }
        
    [Key(10)]
    public SearchTypes SearchType { get; init; }
}
