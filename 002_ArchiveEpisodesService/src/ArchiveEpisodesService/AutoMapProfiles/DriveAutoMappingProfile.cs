// ReSharper disable once RedundantUsingDirective

using ArchiveEpisodesService.Models;
using AutoMapper.Internal;

namespace ArchiveEpisodesService.AutoMapProfiles;

public class DriveAutoMappingProfile : AutoMapper.Profile
{
	public DriveAutoMappingProfile()
	{
		this.CreateMap<DriveData, Dtos.DriveResponseDto>();

		this.CreateMap<Dtos.DriveRequestDto, DriveData>();

		// Property maps whose source type can hold null get IgnoreNullResolver, so a null source
		// member keeps the destination's current value when mapping onto an existing object.
		this.Internal().ForAllPropertyMaps(pm => DriveAutoMappingProfile.IsTypeNullable(pm.SourceType), (pm, cfg) =>
		{
			cfg.MapFrom(new IgnoreNullResolver(), pm.SourceMember.Name);
		});
	}

	/// <summary>
	/// True for reference types and Nullable&lt;T&gt; (for example string or int?), false for plain
	/// value types such as int.
	/// </summary>
	private static bool IsTypeNullable( System.Type type )
	{
		return !type.IsValueType || System.Nullable.GetUnderlyingType(type) != null;
	}
}
