/*
 * Converts frames both ways between the transfer DTO and the archive's RawFrameWrapper, as an
 * AutoMapper type converter. From a DTO the frame is rebuilt by the decoding service from the byte
 * slice the DTO names, and the remaining fields are copied onto it. Towards a DTO the frame's
 * undecoded bytes are copied into a new array, so the DTO slice always starts at offset 0 and
 * covers the whole array.
 */
using ArchiveEpisodesService.Archive.FakeServices;
using ArchiveEpisodesService.Dtos;
using AutoMapper;
using LongTermArchiveService.Archive.RealTimeFrameProviding;
using LongTermArchiveService.Archive.ReusableStorages;

namespace ArchiveEpisodesService.AutoMapProfiles.Converters;

/// <summary>
/// Преобразование кадров между форматом передачи (MessagePack) и форматом архива
/// </summary>
public class RawFrameWrapperConverter : ITypeConverter<RawFrameWrapperDto, RawFrameWrapper>,
	ITypeConverter<RawFrameWrapper, RawFrameWrapperDto>
{
	/// <summary>
	/// Each converter instance creates its own decoding service, and frames are built only through
	/// its CreateRawFrame.
	/// </summary>
	private readonly FakeFrameDecodingService _frameDecodingService = new();

	public RawFrameWrapper Convert(RawFrameWrapperDto source, RawFrameWrapper destination, ResolutionContext context)
	{
		// A missing byte array is treated as empty, so the slice always wraps an array; offset and
		// length are passed on exactly as the DTO gives them.
		var undecodedBytes = source.UndecodedRefDataBytes ?? [];
		var frame = _frameDecodingService.CreateRawFrame(source.FrameType, source.EncodingFormat,
			new ReusableArray<byte>(undecodedBytes, source.UndecodedRefDataOffset, source.UndecodedRefDataLength));
		// These fields are set after creation because the decoding service receives only the type,
		// the format and the bytes.
		frame.Timestamp = source.Timestamp;
		frame.AdditionalData = source.AdditionalData;
		frame.DependenciesCount = source.DependenciesCount;
		// Frame ids travel as byte arrays, and FromBytes turns them back into FrameId values.
		frame.Id = FrameId.FromBytes(source.FrameIdBytes);
		frame.PrevId = FrameId.FromBytes(source.PrevFrameIdBytes);
		return frame;
	}

	public RawFrameWrapperDto Convert(RawFrameWrapper source, RawFrameWrapperDto destination, ResolutionContext context)
	{
		// A frame without undecoded data gives an empty array, so the DTO reports length 0 instead
		// of null bytes.
		var undecodedBytes = source.UndecodedRefData?.ToArray() ?? [];
		// A frame converted here never marks the end of the archive stream.
		return new RawFrameWrapperDto
		{
			Timestamp = source.Timestamp,
			UndecodedRefDataOffset = 0,
			UndecodedRefDataLength = undecodedBytes.Length,
			UndecodedRefDataBytes = undecodedBytes,
			AdditionalData = source.AdditionalData,
			EncodingFormat = source.EncodingFormat,
			FrameType = source.FrameType,
			DependenciesCount = source.DependenciesCount,
			FrameIdBytes = source.Id.ToBytes(),
			PrevFrameIdBytes = source.PrevId.ToBytes(),
			IsEndOfArchive = false
		};
	}
}
