// Stand-in for the maker's common service library (Services.Common, ArchiveService.Common):
// only the members this service calls.
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Configuration;

namespace Services.Common
{
    public static class StringHasher
    {
        /// <summary>Lower-case hex of the SHA-256 of the UTF-8 bytes of <paramref name="value"/>.</summary>
        public static string GetSha256Hash(string value) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty))).ToLowerInvariant();
    }
}

namespace ArchiveService.Common
{
    /// <summary>
    /// Where the common settings file (names.json) lives: the folder named by the environment variable
    /// ARCHIVE_SERVICE_CONFIGURATION_PATH, else the program's folder; and the settings read from it.
    /// </summary>
    public static class ServiceConfigurationInfo
    {
        public static string ConfigurationFilePath =>
            Environment.GetEnvironmentVariable("ARCHIVE_SERVICE_CONFIGURATION_PATH") is { Length: > 0 } path
                ? path
                : AppContext.BaseDirectory;

        public static CommonSettings Settings => new ConfigurationBuilder()
            .SetBasePath(ConfigurationFilePath)
            .AddJsonFile("names.json", optional: false)
            .Build()
            .Get<CommonSettings>();
    }

    public class CommonSettings
    {
        public ServiceSettings ArchiveEpisodesService { get; set; } = new();
    }

    public class ServiceSettings
    {
        public string ServiceControllerName { get; set; }
    }
}
