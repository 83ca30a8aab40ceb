/*
 * Registers both directions between the raw frame DTO and RawFrameWrapper, each done wholly by
 * RawFrameWrapperConverter rather than by AutoMapper's member-by-member mapping.
 */
using ArchiveEpisodesService.AutoMapProfiles.Converters;
using LongTermArchiveService.Archive.RealTimeFrameProviding;

namespace ArchiveEpisodesService.AutoMapProfiles;

public class FramesMappingProfile : AutoMapper.Profile
{
	public FramesMappingProfile()
	{
		this.CreateMap<Dtos.RawFrameWrapperDto, RawFrameWrapper>()
			.ConvertUsing(new RawFrameWrapperConverter());

		this.CreateMap<RawFrameWrapper, Dtos.RawFrameWrapperDto>()
			.ConvertUsing(new RawFrameWrapperConverter());
	}
}
