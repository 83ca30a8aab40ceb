using System.Collections.Generic;
using System.IO;

namespace ArchiveEpisodesService.Storage
{
    /// <summary>
    /// For retrieving information about drives, which are available on environment we are running in.
    /// </summary>
    public interface IDrivesInfoProvider
    {
        /// <summary>
        /// Provides information about environment drives.
        /// </summary>
        /// <returns>
        /// Returns Ready to use <see cref="DriveInfo"/> information
        /// or <see langword="null"/> if there are no drives available
        /// </returns>
        IEnumerable<DriveInfo> GetAvailableDrives();
    }
}
