// ReSharper disable once RedundantUsingDirective

using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.AutoMapProfiles;

/// <summary>
/// Maps queue elements to their DTO, and builds a queue element straight from EpisodeData, so an
/// episode becomes a queue entry.
/// </summary>
public class EpisodeQueueElementAutoMappingProfile : AutoMapper.Profile
{
	public EpisodeQueueElementAutoMappingProfile()
	{
		this.CreateMap<EpisodeQueueElement, Dtos.EpisodeQueueElementDto>();

		this.CreateMap<EpisodeData, EpisodeQueueElement>();
	}
}
