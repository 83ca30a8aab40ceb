/*
 * Builds the archive storage configuration from the drive records in the database and keeps the
 * latest one in memory. When a recheck finds a different configuration, it announces it through an
 * event. As a hosted service it builds the first configuration on start and clears it on stop, so
 * GetArchiveStorageConfiguration returns null before start and after stop. Rechecks run in the
 * background and are serialized by a one-slot semaphore, and the change event is raised after that
 * semaphore is released.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArchiveEpisodesService.Archive.Configuration;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Models;
using AutoMapper;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace ArchiveEpisodesService.Archive;

/// <summary>
/// Контроллер отвечающий за построение конфигурации для локального архива
/// </summary>
public class ArchiveStorageConfigurationController : IArchiveStorageConfigurationChangeDetector, IArchiveStorageConfigurationProvider, IHostedService
{
	private readonly IServiceProvider _serviceProvider;
	private readonly IMapper _mapper;
	private readonly ILogger _logger;
	private ArchiveStorageConfiguration _currentConfiguration;
	/// <summary>
	/// With one slot, only one recheck builds, compares and stores a configuration at a time, so
	/// two overlapping rechecks cannot both report the same change.
	/// </summary>
	private readonly SemaphoreSlim _archiveRestartSemaphore = new SemaphoreSlim(1, 1);
	
	public event Action<ArchiveStorageConfiguration> ArchiveStorageConfigurationChanged;
   
	public ArchiveStorageConfigurationController(IServiceProvider serviceProvider, IMapper mapper, ILogger logger)
	{
		_serviceProvider = serviceProvider;
		_mapper = mapper;
		_logger = logger;
	}
	
	public async Task StartAsync(CancellationToken cancellationToken)
	{
		_currentConfiguration = await ConstructCurrentArchiveStorageConfigurationAsync();
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		_currentConfiguration = null;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Returns at once: the recheck runs on the thread pool and its exceptions are only logged, so
	/// callers learn of a change only through ArchiveStorageConfigurationChanged.
	/// </summary>
	public void CheckIfArchiveStorageConfigurationChanged()
	{
		Task.Run(async () =>
		{
			try
			{
				await CheckIfArchiveStorageConfigurationChangedAsync();
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Error while checking the archive storage configuration for changes");
			}
		});
	}

	public ArchiveStorageConfiguration GetArchiveStorageConfiguration()
	{
		return _currentConfiguration;
	}
	
	private async Task CheckIfArchiveStorageConfigurationChangedAsync()
	{
		ArchiveStorageConfiguration currentConfiguration;
		try
		{
			await _archiveRestartSemaphore.WaitAsync();

			currentConfiguration = await ConstructCurrentArchiveStorageConfigurationAsync();

			// Uses the configuration's own Equals; an unchanged result returns early, and the
			// finally block still releases the semaphore.
			if (currentConfiguration.Equals(_currentConfiguration))
			{
				return;
			}

			_currentConfiguration = currentConfiguration;
		}
		finally
		{
			_archiveRestartSemaphore.Release();
		}

		// Raised outside the semaphore, so handlers do not hold it and a handler that asks for
		// another recheck does not block on it.
		ArchiveStorageConfigurationChanged?.Invoke(currentConfiguration);
	}

	private async Task<ArchiveStorageConfiguration> ConstructCurrentArchiveStorageConfigurationAsync()
	{
		var archiveEpisodesDrive = await GetArchiveEpisodesDriveOrEmptyAsync();
		
		return new ArchiveStorageConfiguration
		{
			ArchiveEpisodesDrive = archiveEpisodesDrive
		};
	}

	private async Task<ArchiveStorageDriveConfiguration> GetArchiveEpisodesDriveOrEmptyAsync()
	{
		// A new scope for each lookup lets a scoped repository be resolved here and disposed when
		// the method returns.
		using var scope = _serviceProvider.CreateScope();
		
		var driveRepository = scope.ServiceProvider.GetService<IDriveRepository>();
		if (driveRepository == null)
		{
			throw new InvalidOperationException($"Could not resolve service {typeof( IDriveRepository)}");
		}
			
		var driveDataList = await driveRepository.GetAllAsync();
		// Only the first drive whose roles include ArchiveEpisodes is used; further drives with
		// that role are ignored, and with none the Empty configuration is returned.
		var driveData = driveDataList.FirstOrDefault(x => x.DriveRoles.HasFlag(DriveRoles.ArchiveEpisodes));
		if (driveData is null)
		{
			return ArchiveStorageDriveConfiguration.Empty;
		}

		return _mapper.Map<ArchiveStorageDriveConfiguration>(driveData);
	}
}
