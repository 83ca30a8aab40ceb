/*
 * Member resolver that returns the source member, or the destination's existing value when the
 * source member is null.
 */
namespace ArchiveEpisodesService.AutoMapProfiles;

class IgnoreNullResolver : AutoMapper.IMemberValueResolver< object, object, object, object >
{
	public object Resolve( object source, object destination, object sourceMember, object destinationMember, AutoMapper.ResolutionContext context )
	{
		return sourceMember ?? destinationMember;
	}
}
