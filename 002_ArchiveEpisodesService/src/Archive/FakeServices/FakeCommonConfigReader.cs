using System;
using LongTermArchiveService.Archive.Config;

namespace ArchiveEpisodesService.Archive.FakeServices;

/// <summary>
/// Заглушка ридера конфигурации архива
/// </summary>
public class FakeCommonConfigReader : ICommonConfigReader
{
	public event Action ConfigOnServerChangedCritical;
	public event Action ConfigOnServerChanged;
	
	public bool ConfigExists { get; }
}
