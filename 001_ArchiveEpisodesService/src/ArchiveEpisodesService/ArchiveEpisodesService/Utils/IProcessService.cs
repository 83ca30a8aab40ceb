/*
 * Declares launching a process with arguments and a timeout, returning success and output text.
 */
namespace ArchiveEpisodesService.Utils
{
    public interface IProcessService
    {
        bool LaunchProcessSilently(string processName, string processArgs, int waitTimeoutMs, out string outputString);
    }
}
