/*
 * Registers AutoMapper maps that turn episode data into its response DTO and an episode request
 * DTO into episode data.
 */
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using AutoMapper;

namespace ArchiveEpisodesCore {
    public class EpisodeMappingProfile: Profile {
        public EpisodeMappingProfile() {
            CreateMap<EpisodeData, EpisodeResponseDto>();
            CreateMap<EpisodeRequestDto, EpisodeData>();
        }
    }
}
