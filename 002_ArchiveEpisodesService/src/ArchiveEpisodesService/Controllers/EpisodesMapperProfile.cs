/*
 * Registers an AutoMapper mapping from archive RecordFragment objects to EpisodeFragmentDto,
 * matching members by name.
 */
using AutoMapper;
using LongTermArchiveService.Archive.NewArchive;

namespace ArchiveEpisodes.Service
{
    public class EpisodesMapperProfile : Profile
    {
        public EpisodesMapperProfile()
        {
            CreateMap<RecordFragment, ArchiveEpisodesService.Dtos.EpisodeFragmentDto>();
        }
    }
}
