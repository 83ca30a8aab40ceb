using System;

namespace ArchiveEpisodesService.Models;

/// <summary>
/// Пользователь внешней системы, которому переходят эпизоды старого пользователя
/// </summary>
public class ExternalUserInfo
{
    public Guid Id { get; init; }
}
