/*
 * Creates one IEpisodeSaver per episode by resolving it from the Autofac lifetime scope, with the
 * episode passed as a typed parameter to fill the saver's EpisodeQueueElement constructor argument
 * while other dependencies come from the container.
 */
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using Autofac;

namespace ArchiveEpisodesService.Services;

public class EpisodeSaverFactory : IEpisodeSaverFactory
{
    private readonly ILifetimeScope _scope;

    public EpisodeSaverFactory(ILifetimeScope scope)
    {
        _scope = scope;
    }

    public IEpisodeSaver CreateEpisodeSaver(EpisodeQueueElement episode)
    {
        var parameter = new TypedParameter(typeof(EpisodeQueueElement), episode);
        var episodeSaver = _scope.Resolve<IEpisodeSaver>(parameter);
        return episodeSaver;
    }
}
