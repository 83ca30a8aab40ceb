/*
 * Answers a search for continuous video fragments of one episode. It loads the episode from
 * IEpisodeRepository to get its internal camera id, then asks a new ArchiveFragmentsProvider over
 * the injected IArchiveReader for basic-archive fragments in the requested UTC window. AutoMapper
 * maps the result into EpisodeFragmentDto items. The class-level Swagger attributes also document
 * 503 and 507 responses, for when the episodes database is initializing or has no configured
 * drive.
 */
using System.Threading.Tasks;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Exceptions;
using ArchiveEpisodesService.Models;
using LongTermArchiveService.Archive.NewArchive;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System.Collections.Generic;
using ArchiveEpisodesService.Archive.ClientServer;
using AutoMapper;
using LongTermArchiveService.Archive.Archiving;
using ArchiveEpisodesService.Authorization;

namespace ArchiveEpisodesService.Controllers
{
    [ApiController]
    [BasicAuthorization]
    [SwaggerResponse(503, "Episodes database is initializing", typeof(ErrorResponse))]
    [SwaggerResponse(507, "Drive for episodes database is not configured", typeof(ErrorResponse))]
    public class EpisodeFragmentsController : Controller
    {
        private readonly IArchiveReader _archiveReader;
        private readonly IEpisodeRepository _episodeRepository;
        private readonly IMapper _mapper;

        public EpisodeFragmentsController(IArchiveReader archiveReader, IEpisodeRepository episodeRepository, IMapper mapper)
        {
            _archiveReader = archiveReader;
            _episodeRepository = episodeRepository;
            _mapper = mapper;
        }

        /// <summary>
        /// Получить нарезку записей с непрерывностью видео по идентификатору эпизода
        /// </summary>
        [HttpPost("api/v1/episode-fragments/search")]
        [SwaggerResponse(200, "Episode fragments is found.", typeof(EpisodeFragmentsResponseDto))]
        [SwaggerResponse(404, "Episode not found.", typeof(ErrorResponse))]
        public async Task<IActionResult> GetEpisodeFragments([FromBody] EpisodeFragmentRequestDto request)
        {
            var episode = await _episodeRepository.GetAsync(request.EpisodeId);

            // A missing episode stops the request with EpisodeNotFoundException, which is
            // documented as the 404 response, and no archive read happens.
            if (episode is null) throw new EpisodeNotFoundException();
            var cameraId = episode.InternalCameraId;

            // The time window comes from the request rather than from the episode, so the caller
            // chooses which span of the camera's archive is searched.
            var fromTimeUtc = request.FromTimeUtc;
            var toTimeUtc = request.ToTimeUtc;

            // A new provider is built for each request around the controller's archive reader.
            var archiveFragmentsProvider = new ArchiveFragmentsProvider(_archiveReader);
            // Fragments are requested by camera id rather than by episode id, and only
            // ArchiveTypes.Basic is searched.
            var fragments = archiveFragmentsProvider.GetFragments(cameraId, fromTimeUtc, toTimeUtc, ArchiveTypes.Basic);

            var mappedFragments = _mapper.Map<List<EpisodeFragmentDto>>(fragments);
            var response = new EpisodeFragmentsResponseDto
            {
                EpisodeFragments = mappedFragments
            };

            return Ok(response);
        }
    }
}
