using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArchiveEpisodesService.Models;

namespace ArchiveEpisodesService.Database;

/// <summary>
/// Репозиторий для работы с базой данных с дисками
/// </summary>
public interface IDriveRepository
{
	Task<List<DriveData>> GetAllAsync();
	Task<List<DriveData>> GetByIdsAsync(List<Guid> ids);
	Task<DriveData> GetByIdAsync(Guid driveId);
	Task UpdateAsync(List<DriveData> drives);
	Task AddAsync(DriveData drive);
}
