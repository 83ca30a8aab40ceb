/*
 * Maps an archive record fragment to the fragment DTO using AutoMapper's default name matching.
 */
namespace ArchiveEpisodesService.AutoMapProfiles;

public class EpisodeFragmentAutoMappingProfile : AutoMapper.Profile
{
	public EpisodeFragmentAutoMappingProfile()
	{
		this.CreateMap<LongTermArchiveService.Archive.NewArchive.RecordFragment, Dtos.EpisodeFragmentDto>();
	}
}
