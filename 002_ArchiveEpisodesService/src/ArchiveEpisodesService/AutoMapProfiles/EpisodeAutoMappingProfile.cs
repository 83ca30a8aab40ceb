// ReSharper disable once RedundantUsingDirective

using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.AutoMapProfiles;

/// <summary>
/// Maps stored episodes to response DTOs and request DTOs to EpisodeData, matching members by
/// AutoMapper's default name conventions.
/// </summary>
public class EpisodeAutoMappingProfile : AutoMapper.Profile
{
	public EpisodeAutoMappingProfile()
	{
		this.CreateMap<EpisodeData, Dtos.EpisodeResponseDto>();

		this.CreateMap<Dtos.EpisodeRequestDto, EpisodeData>();
	}
}
