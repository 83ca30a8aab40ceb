/*
 * Serves episode records over HTTP, and each action resolves its dependencies from the IoC
 * container on every call. Lookup by id and search map stored episodes to response DTOs. Deleting
 * by id loads the episode first, so a missing id gives 404, while bulk delete passes the request
 * straight to the repository. Creation maps the request to an episode entity and skips it if its
 * id already exists. It then swaps in the stored drive record, saves the episode and enqueues the
 * saved instance to the primary queue. Retry-upload delegates entirely to the episode pusher.
 */
using ArchiveEpisodesService.Archive;
using ArchiveEpisodesService.Archive.Queue;
using ArchiveEpisodesService.Authorization;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using Autofac;
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using Swashbuckle.AspNetCore.Annotations;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Controllers;

[ApiController]
[BasicAuthorization]
[SwaggerResponse(503, "Episodes database is initializing", typeof(ErrorResponse))]
[SwaggerResponse(507, "Drive for episodes database is not configured", typeof(ErrorResponse))]
public class EpisodesController : Controller
{
    /// <summary>
    /// Получить информацию об эпизоде по его ID
    /// </summary>
    [SwaggerResponse(200, "Episode is found.", typeof(EpisodeResponseDto))]
    [SwaggerResponse(404, "Episode is not found.", typeof(ErrorResponse))]
    [HttpGet("api/v1/episodes/{id:long}")]
    public async Task<IActionResult> GetEpisodeById(long id)
    {
        var episodeRepository = IoC.Instance.Resolve<EpisodeRepository>();

        var episode = await episodeRepository.GetEpisodeAsync(id);

        // A null result becomes a 404 with an ErrorResponse body instead of mapping a null
        // episode.
        if (episode == null)
        {
            Log.Error("Запрошенная запись эпизода по id {episodeId} не найдена", id);
            Log.Error("Возвращение кода {statusCode} клиенту", 404);

            var errorResponse = new ErrorResponse("Episode is not found.");

            return new JsonResult(errorResponse) { StatusCode = 404 };
        }

        var episodeResponse = MapperInstance.Instance.Map<EpisodeResponseDto>(episode);

        return Ok(episodeResponse);
    }

    /// <summary>
    /// Получить всю информацию об эпизодах по параметрам поиска
    /// </summary>
    [SwaggerResponse(200, "Episodes is found.", typeof(List<EpisodeResponseDto>))]
    [HttpPost("api/v1/episodes/search")]
    public async Task<IActionResult> GetAllEpisodes([FromBody] EpisodeSearchParams episodeSearchParam)
    {
        var episodes = await IoC.Instance.Resolve<EpisodeRepository>()
            .GetAllEpisodesAsync(episodeSearchParam);

        // The whole result is mapped in one call, so a search with no matches returns 200 with an
        // empty JSON array.
        var items = MapperInstance.Instance.Map<List<EpisodeResponseDto>>(episodes);

        return Ok(items);
    }

    /// <summary>
    /// Удаление эпизода по ID
    /// </summary>
    [SwaggerResponse(200, "Episode is deleted.", typeof(OkResult))]
    [SwaggerResponse(404, "Episode is not found.", typeof(ErrorResponse))]
    [HttpDelete("api/v1/episodes/{id:long}")]
    public async Task<IActionResult> DeleteEpisodeById(long id)
    {
        var episodeRepository = IoC.Instance.Resolve<EpisodeRepository>();

        // Loading the episode first lets a missing id produce 404. The loaded entity is then
        // passed to DeleteEpisodeAsync.
        var episodeData = await episodeRepository.GetEpisodeAsync(id);

        if (episodeData == null)
        {
            Log.Error("Эпизод с id {episodeId} не найден", id);
            Log.Error("Возвращение кода {statusCode} клиенту", 404);

            var errorResponse = new ErrorResponse("Episode is not found.");

            return new JsonResult(errorResponse) { StatusCode = 404 };
        }

        await episodeRepository.DeleteEpisodeAsync(episodeData);

        Log.Debug("Из БД Аврора удалён эпизод {episodeId}", id);

        return Ok();
    }

    /// <summary>
    /// Удаление эпизодов по параметрам поиска
    /// </summary>
    [SwaggerResponse(200, "Episode is deleted.", typeof(OkResult))]
    [SwaggerResponse(404, "Episode is not found.", typeof(ErrorResponse))]
    [HttpDelete("api/v1/episodes")]
    public async Task<IActionResult> DeleteEpisodes([FromBody] EpisodeDeleteRequestDto episodeDeleteRequest)
    {
        // No existence check happens here. The action returns 200 whenever the repository call
        // completes without throwing, and it produces no 404 itself.
        await IoC.Instance.Resolve<EpisodeRepository>().BulkDeleteEpisodesAsync(episodeDeleteRequest);

        return Ok();
    }

    /// <summary>
    /// Создание нового эпизода
    /// </summary>
    [SwaggerResponse(200, "Episode is created.", typeof(OkResult))]
    [HttpPost("api/v1/episodes")]
    public async Task<IActionResult> CreateEpisode([FromBody] EpisodeRequestDto episodeRequest)
    {
        var episode = MapperInstance.Instance.Map<EpisodeData>(episodeRequest);

        Log.Information("Запись в БД информации о новом эпизоде № {archiveIndex}", episode.ArchiveIndex);

        var episodeRepository = IoC.Instance.Resolve<EpisodeRepository>();
        // A duplicate id returns 200 without saving or enqueuing anything. Posting the same
        // episode again therefore looks successful to the client but changes nothing.
        var doesEpisodeExist = await episodeRepository.DoesExistAsync(_ => _.Id == episode.Id);

        if (doesEpisodeExist)
        {
            Log.Warning($"Эпизод с Id {episode.Id} уже существует");

            return Ok();
        }

        var driveRepository = IoC.Instance.Resolve<IDriveRepository>();
        // The mapped drive object is replaced with the stored drive record found by its id, so the
        // saved episode carries the stored drive configuration rather than the one built from the
        // request.
        var driveConfiguration = await driveRepository.SingleAsync(_ => _.Id == episode.ServerAndDriveDatas.DriveData.Id);

        episode.ServerAndDriveDatas.DriveData = driveConfiguration;

        // The result of AddAsync replaces the local variable, so the instance enqueued below is
        // the one the repository returned.
        episode = await episodeRepository.AddAsync(episode);

        Log.Information("Запись в БД завершена");

        var episodeQueueManager = IoC.Instance.Resolve<IEpisodeQueueManager>();
        // Enqueuing happens only after the save has completed. If AddAsync throws, nothing is
        // enqueued.
        episodeQueueManager.EnqueueToPrimaryQueue(episode);

        return Ok();
    }

    /// <summary>
    /// Добавление эпизодов в очередь на выгрузку в Аврору
    /// </summary>
    [SwaggerResponse(200, "Episodes is added to queue.", typeof(OkResult))]
    [HttpPatch("api/v1/episodes/retry-upload")]
    public async Task<IActionResult> RetryUploadEpisodes([FromBody] EpisodesRetryUploadRequestDto episodesRequest)
    {
        var episodePusher = IoC.Instance.Resolve<IEpisodePusher>();

        await episodePusher.RetryUploadEpisodesAsync(episodesRequest);

        return Ok();
    }

}
