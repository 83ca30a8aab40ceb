/*
 * Reports the drives with their current archive usage and applies batch edits to stored drive
 * records. Listing loads every drive, fills the used archive space from the archive reader for
 * drives whose role is ArchiveEpisodes, and maps the result to response DTOs. Patching loads the
 * requested drives by ID and copies each request onto its loaded record. If any ID is unknown, the
 * whole batch is rejected. Otherwise the changes are saved and the storage-configuration change
 * detector is run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArchiveEpisodesService.Archive;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Dtos;
using ArchiveEpisodesService.Models;
using AutoMapper;
using FluentValidation;
using FluentValidation.Results;
using LongTermArchiveService.Archive.Archiving;

namespace ArchiveEpisodesService.Services;

public class DrivesService : IDrivesService
{
    private readonly IDriveRepository _driveRepository;
    private readonly IArchiveReader _archiveReader;
    private readonly IArchiveStorageConfigurationChangeDetector _archiveStorageConfigurationChangeDetector;
    private readonly IMapper _mapper;

    public DrivesService(IDriveRepository driveRepository,
                         IArchiveReader archiveReader,
                         IArchiveStorageConfigurationChangeDetector archiveStorageConfigurationChangeDetector,
                         IMapper mapper)
    {
        _driveRepository = driveRepository;
        _archiveReader = archiveReader;
        _archiveStorageConfigurationChangeDetector = archiveStorageConfigurationChangeDetector;
        _mapper = mapper;
    }

    public async Task<List<DriveResponseDto>> GetDrivesAsync()
    {
        var drives = await _driveRepository.GetAllAsync();

        foreach (var drive in drives)
        {
            // This is an exact equality test, so only drives whose role value is exactly
            // ArchiveEpisodes get a size lookup; every other drive keeps its stored value.
            if (drive.DriveRoles == DriveRoles.ArchiveEpisodes)
            {
                var archiveSizeOnDriveInMb = _archiveReader.GetArchiveSizeOnDriveInMb(drive.Id);
                // The reader's result is cast to int and set on the loaded entity, which feeds
                // only the mapped response; this method saves nothing.
                drive.CurrentArchiveUsedSpaceMb = (int)archiveSizeOnDriveInMb;
            }
        }

        var driveResponses = _mapper.Map<List<DriveResponseDto>>(drives);
        return driveResponses;
    }

    public async Task PatchDrivesAsync(List<DriveRequestDto> requestDrives)
    {
        var driveIds = requestDrives.Select(drive => drive.Id)
                                    .ToList();
        // All requested drives are fetched in one query and matched to the requests in memory
        // below.
        var drivesToUpdate = await _driveRepository.GetByIdsAsync(driveIds);

        var validationFailures = new List<ValidationFailure>();
        var driveDatas = new List<DriveData>();

        foreach (var requestDrive in requestDrives)
        {
            // If the request repeats an ID, every copy maps onto the same loaded instance, so the
            // last copy's values win.
            var driveData = drivesToUpdate.FirstOrDefault(d => d.Id == requestDrive.Id);

            if (driveData == null)
            {
                // Unknown IDs are collected rather than thrown at once, so a single
                // ValidationException lists every missing drive.
                var validationFailure = new ValidationFailure(null, $"Drive with ID {requestDrive.Id} was not found");
                validationFailures.Add(validationFailure);
                continue;
            }

            // Map(source, destination) writes the request's fields onto the existing loaded entity
            // and returns that entity.
            var mappedDriveData = _mapper.Map(requestDrive, driveData);
            driveDatas.Add(mappedDriveData);
        }

        // The check is all-or-nothing: one unknown ID means no drive in the batch is updated.
        if (validationFailures.Any())
        {
            throw new ValidationException(validationFailures);
        }

        await _driveRepository.UpdateAsync(driveDatas);
        // This runs only after the update has been awaited, so it is skipped when validation fails
        // or the update throws.
        _archiveStorageConfigurationChangeDetector.CheckIfArchiveStorageConfigurationChanged();
    }
}
