/*
 * Runs an external program without a window, captures its standard output and reports success as a
 * boolean.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ArchiveEpisodesService.Utils
{
    internal class ProcessService : IProcessService
    {

        /// <summary>
        /// Returns true only when the process exits within waitTimeoutMs with exit code 0. On
        /// timeout, outputString stays empty, the process is killed and any error from the kill is
        /// swallowed.
        /// </summary>
        public bool LaunchProcessSilently(string pname, string pargs, int waitTimeoutMs, out string outputString)
        {
            bool result = true;

            using Process proc = new Process();
            proc.StartInfo = new ProcessStartInfo(pname);
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.Verb = "runas";
            proc.StartInfo.CreateNoWindow = true;
            // Falls back to the calling assembly's location when pname yields no directory.
            proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(pname) ?? Assembly.GetCallingAssembly().Location;
            proc.StartInfo.Arguments = pargs;
            proc.Start();

            // Output is read asynchronously before waiting, so a child that fills the output pipe
            // cannot stall while this thread waits for it to exit.
            var outputReading = proc.StandardOutput.ReadToEndAsync();
            outputString = string.Empty;

            if (proc.WaitForExit(waitTimeoutMs))
            {
                outputString = outputReading.Result;
                int exitCode = proc.ExitCode;
                if (exitCode != 0)
                {
                    result = false;
                }
                proc.Close();
            }
            else
            {
                result = false;
                try
                {
                    proc.Kill();
                }
                catch (Exception ex)
                {
                    result = false;
                }
            }

            return result;
        }
    }
}
