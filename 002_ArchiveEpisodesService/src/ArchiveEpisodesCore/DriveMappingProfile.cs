/*
 * Registers AutoMapper maps from drive data to its response DTO and from the request DTO to drive
 * data, sending every reference-typed or nullable source member through SourceMemberResolver.
 */
using System;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using AutoMapper;

namespace ArchiveEpisodesCore {
    public class DriveMappingProfile: Profile {
        public DriveMappingProfile() {
            CreateMap<DriveData, DriveResponseDto>();
            CreateMap<DriveRequestDto, DriveData>();

            // allows AM to work with nullable DateTime
            ForAllPropertyMaps(pm => IsReferenceOrNullable(pm.SourceType),
                (pm, cfg) => cfg.MapFrom(new SourceMemberResolver(), pm.SourceMember.Name));
        }

        /// <summary>
        /// True for classes and for Nullable&lt;T&gt; such as DateTime?, false for plain structs
        /// such as int.
        /// </summary>
        private static bool IsReferenceOrNullable(Type type) {
            return type.IsValueType == false || Nullable.GetUnderlyingType(type) != null;
        }
    }
}
