/*
 * Maps a DriveData record into two target shapes with AutoMapper: an
 * ArchiveStorageDriveConfiguration and an ArchiveDriveSettings. The first is copied member by
 * member, with only DriveId needing an explicit source (Id). The second is built by hand in
 * ConvertFromDriveData, which fills the fields still backed by DriveData and pins the rest to
 * fixed values. The drive status passes through ConvertDriveStatus, which rejects any status it
 * has no counterpart for.
 */
using ArchiveEpisodesService.Archive.Configuration;
using ArchiveEpisodesService.Models;
using AutoMapper;
using LongTermArchiveService.Archive.Config;
using System;

namespace ArchiveEpisodesService.AutoMapProfiles
{
    public class ArchiveDriveSettingsMappingProfile : Profile
    {
        public ArchiveDriveSettingsMappingProfile()
        {
            // Other members are matched by name under AutoMapper's conventions, so only the
            // Id-to-DriveId pair is spelled out.
            CreateMap<DriveData, ArchiveStorageDriveConfiguration>()
                .ForMember(dest => dest.DriveId, opt => opt.MapFrom(src => src.Id));

            // ConstructUsing hands the whole object to ConvertFromDriveData.
            CreateMap<DriveData, ArchiveDriveSettings>()
                .ConstructUsing(x => ConvertFromDriveData(x));
        }
        
        private ArchiveDriveSettings ConvertFromDriveData(DriveData driveData)
        {
            var archiveDriveSettings = new ArchiveDriveSettings
            {
                DriveId = driveData.Id,
                DriveName = driveData.MountPoint,
                DriveStatus = ConvertDriveStatus(driveData.DriveStatus),
                DriveType = driveData.DriveType,
                DuplicateDrive = false, // deprecated parameter
                EmergencyDrive = false, // deprecated parameter
                EnableArchiveOnDrive = driveData.DriveRoles.HasFlag(DriveRoles.ArchiveEpisodes),
                EnableDatabaseOnDrive = false, // deprecated parameter
                MaxArchiveSize = driveData.MaxArchiveUsedSpaceMb,
                MinFreeSpace = 0, // deprecated parameter
                Path = "ArchiveServiceData" // deprecated parameter
            };

            return archiveDriveSettings;
        }
        
        private ArchiveDriveStatus ConvertDriveStatus(DriveStatus driveStatus)
        {
            switch (driveStatus)
            {
                case DriveStatus.Ok:
                    return ArchiveDriveStatus.Ok;
                case DriveStatus.NotFound:
                    return ArchiveDriveStatus.NotFound;
                default:
                    // Any status other than Ok or NotFound makes the whole mapping fail instead of
                    // producing a guessed ArchiveDriveStatus.
                    throw new ArgumentOutOfRangeException(nameof(driveStatus),
                        $"For {driveStatus} Not specified appropriate status {nameof(ArchiveDriveStatus)}");
            }
        }
    }
}
