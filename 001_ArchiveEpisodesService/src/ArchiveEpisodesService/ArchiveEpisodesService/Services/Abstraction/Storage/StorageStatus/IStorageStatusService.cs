/*
 * Declares an async query that returns the storage status as a response DTO.
 */
using ArchiveEpisodesService.Dtos;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace ArchiveEpisodesService.Services
{
    public interface IStorageStatusService
    {
        Task<StorageStatusResponseDto> GetStorageStatusAsync();
    }
}
