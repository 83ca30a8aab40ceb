/*
 * Exposes EpisodeResponseDto to GraphQL as an object type with nine fields. Only Comment is
 * declared nullable; every other field is non-null in the schema.
 */
using ArchiveEpisodesService.Dtos;
using GraphQL.Types;

namespace ArchiveEpisodesService.GraphQL;

public class ArchiveEpisodeGraphType : ObjectGraphType<EpisodeResponseDto>
{
    public ArchiveEpisodeGraphType()
    {
        Field(x => x.Id);
        Field(x => x.Comment, true);
        Field(x => x.CameraId);
        Field(x => x.StartTimeUtc);
        Field(x => x.EndTimeUtc);
        Field(x => x.Size);
        Field(x => x.Status);
        Field(x => x.UserId);
        Field(x => x.CreationTimeUtc);
    }
}
