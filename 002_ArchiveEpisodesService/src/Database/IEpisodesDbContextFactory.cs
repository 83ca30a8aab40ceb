using ArchiveEpisodesService.Database.Episodes;

namespace ArchiveEpisodesService.Database;

/// <summary>
/// Фабрика для создания контекста для эпизодов
/// </summary>
public interface IEpisodesDbContextFactory
{
	EpisodeDbContext Create(string episodesDbName);
}
