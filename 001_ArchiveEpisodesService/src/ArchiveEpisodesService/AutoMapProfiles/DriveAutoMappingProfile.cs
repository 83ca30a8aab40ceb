/*
 * Sets AutoMapper options for this profile. Null source collections map to null rather than to
 * empty collections, and null destination values are allowed.
 */
using ArchiveEpisodesService.Archive.Configuration;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using AutoMapper;

namespace ArchiveEpisodesService.AutoMapProfiles
{
    public class DriveAutoMappingProfile: Profile
    {
        public DriveAutoMappingProfile()
        {
            AllowNullCollections = true;
            AllowNullDestinationValues = true;
        }
    }
}
