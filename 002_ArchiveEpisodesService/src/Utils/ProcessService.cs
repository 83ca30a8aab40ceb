/*
 * Runs an external executable in a hidden window with its streams redirected and waits up to a
 * timeout the caller gives. Its standard output is returned as UTF-8 text only when the process
 * finishes in time. Reading of both output streams starts before the wait, so the child cannot
 * stall on a full pipe. Success is reported as a bool, and any exception is logged and turned into
 * false.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Text;

namespace ArchiveEpisodesService.Utils
{
    internal class ProcessService : IProcessService
    {
        private readonly ILogger<ProcessService> _logger;

        public ProcessService(ILogger<ProcessService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns true only when the process exits within waitTimeoutMs. On timeout the process is
        /// killed, waited on for up to 60 seconds, and false is returned with outputString left
        /// empty.
        /// </summary>
        public bool LaunchProcessSilently(string pname, string pargs, int waitTimeoutMs, out string outputString)
        {
            // The out parameter must be set on every path, including the exception path, so it
            // starts as an empty string.
            outputString = "";

            try
            {
                using (var oProcess = new Process())
                {
                    oProcess.StartInfo.FileName = pname;
                    oProcess.StartInfo.Arguments = pargs;
                    // укажем что нам нужны потоки вывода
                    oProcess.StartInfo.UseShellExecute = false;
                    oProcess.StartInfo.RedirectStandardOutput = true;
                    oProcess.StartInfo.RedirectStandardInput = true;
                    oProcess.StartInfo.RedirectStandardError = true;
                    oProcess.EnableRaisingEvents = false;
                    oProcess.StartInfo.StandardOutputEncoding = Encoding.UTF8;
                    // не создаем окно 
                    oProcess.StartInfo.CreateNoWindow = true;

                    oProcess.Start();
                    // читаем потоки вывода, пока процесс работает, чтобы он не встал на заполненном канале
                    var outputReading = oProcess.StandardOutput.ReadToEndAsync();
                    // Standard error is drained in the background with no handler attached, so its
                    // lines are read and discarded.
                    oProcess.BeginErrorReadLine();

                    // Ожидаем завершения процесса
                    if (!oProcess.WaitForExit(waitTimeoutMs))
                    {
                        oProcess.Kill();
                        oProcess.WaitForExit(60000);
                    }
                    else
                    {
                        // Result blocks until the output task reaches end of stream, which comes
                        // once the process has exited.
                        outputString = outputReading.Result;
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error starting the process");
                return false;
            }
        }
    }
}
