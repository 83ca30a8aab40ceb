/*
 * Declares an AutoMapper profile; a Profile declares its maps in its constructor, and this
 * constructor holds none.
 */
using ArchiveEpisodesService.Archive.Configuration;
using AutoMapper;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.AutoMapProfiles
{
    public class ArchiveDriveSettingsMappingProfile : Profile
    {
        public ArchiveDriveSettingsMappingProfile()
        {
            
        }
    }
}
