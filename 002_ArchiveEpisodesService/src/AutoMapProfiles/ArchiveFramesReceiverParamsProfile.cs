/*
 * Registers an AutoMapper map from ArchiveFramesReceiverParamsDto to ArchiveFramesReceiverParams,
 * which pairs members by AutoMapper's default name matching.
 */
using ArchiveEpisodesService.Dtos;
using AutoMapper;
using LongTermArchiveService.Archive.Archiving;

namespace ArchiveEpisodesService.AutoMapProfiles
{
    public class ArchiveFramesReceiverParamsProfile : Profile
    {
        public ArchiveFramesReceiverParamsProfile()
        {
            CreateMap<ArchiveFramesReceiverParamsDto, ArchiveFramesReceiverParams>();
        }
    }
}
