using ArchiveEpisodesService.Models;
using Autofac;

namespace EpisodeQueueResolution
{
    /// <summary>
    /// Получение обработчиков элементов очереди эпизодов из контекста композиции.
    /// </summary>
    public class EpisodeQueueResolver : ResolverBase
    {
        private readonly ILifetimeScope _scope;

        /// <summary>
        /// Конструктор контейнера композиции.
        /// </summary>
        /// <param name="scope">Корневой контекст композиции.</param>
        public EpisodeQueueResolver(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Получение обработчика элемента очереди эпизодов.
        /// </summary>
        /// <param name="element">Элемент очереди для перемещения записи.</param>
        /// <returns>Обработчик элемента очереди.</returns>
        public EpisodeQueueHandler ResolveQueueHandler(EpisodeQueueElement element)
        {
            // The element is matched by type to the EpisodeQueueHandler constructor parameter, and
            // the container fills in the other dependencies.
            var elementParameter = new TypedParameter(typeof(EpisodeQueueElement), element);

            // Handlers come from the scope passed to the constructor, so scoped registrations are
            // shared within that scope.
            var queueHandler = _scope.Resolve<EpisodeQueueHandler>(elementParameter);

            return queueHandler;
        }
    }
}
