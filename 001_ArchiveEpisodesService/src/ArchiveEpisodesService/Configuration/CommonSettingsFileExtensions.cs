using Microsoft.Extensions.Configuration;

namespace ArchiveEpisodesService.Configuration
{
    public static class CommonSettingsFileExtensions
    {
        /// <summary>
        /// Adds a JSON settings file shared by the archive services (names.json), from the builder's base path.
        /// </summary>
        public static IConfigurationBuilder AddCommonSettingsFile(this IConfigurationBuilder builder, string path, bool optional)
        {
            // reloadOnChange is off, so edits to the file are seen only when a configuration is
            // built again.
            return builder.AddJsonFile(path, optional, reloadOnChange: false);
        }
    }
}
