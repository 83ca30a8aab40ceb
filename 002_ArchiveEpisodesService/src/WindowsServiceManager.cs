/*
 * Installs or removes this executable as an auto-start Windows service by running the SC
 * command-line tool. Start first turns the arguments into two flags, then installs, then
 * uninstalls. If both flags are given, the service is created, started, and then at once stopped
 * and deleted. Each step launches SC through the shell in a hidden window and waits up to five
 * minutes. A nonzero exit code is printed to the console, and exceptions are swallowed.
 */
using Microsoft.Extensions.Configuration.Json;
using System;
using System.Diagnostics;

namespace ArchiveEpisodesService
{
    public class WindowsServiceManager
    {
        private const string ServiceName = "ZentaTo";

        /// <summary>
        /// Built from the base directory and the friendly name taken at construction. For example,
        /// a base directory of C:\App\ and a name of Foo give the binary path C:\App\Foo.exe.
        /// </summary>
        private readonly string _currentAppLocation;
        private readonly string _currentProcessName;

        private bool _install;
        private bool _uninstall;

        public WindowsServiceManager()
        {
            _currentAppLocation = AppDomain.CurrentDomain.BaseDirectory;
            _currentProcessName = AppDomain.CurrentDomain.FriendlyName;
        }

        public void Start(string[] args)
        {
            ProcessLineCommandArgs(args);

            if (_install)
            {
                InstallService();
            }

            if (_uninstall)
            {
                DeleteService();
            }
        }

        /// <summary>
        /// Параметры установки\деинсталляции службы через командную строку
        /// -i или -install или /install - Установить и запустить службу
        /// -u или -uninstall или /uninstall - Удалить службу
        /// </summary>
        /// <param name="args"></param>
        public void ProcessLineCommandArgs(string[] args)
        {
            // Arguments are matched exactly and case-sensitively, and unknown ones are ignored.
            // Flags are only ever set, never cleared, so a second call keeps the flags from the
            // first.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-i":
                    case "-install":
                    case "/install":
                        _install = true;
                        break;
                    case "-u":
                    case "-uninstall":
                    case "/uninstall":
                        _uninstall = true;
                        break;
                    default:
                        break;
                }
            }
        }

        private void InstallService()
        {
            Console.WriteLine("Installation ...");
            try
            {
                using (Process serviceProcess = new Process())
                {
                    serviceProcess.StartInfo.CreateNoWindow = true;
                    serviceProcess.StartInfo.UseShellExecute = true;
                    serviceProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    serviceProcess.StartInfo.FileName = "SC";
                    // Produces, for example: create <name> binpath= "C:\App\Foo.exe" start= auto.
                    // SC expects a space after each "option=" token, and the quotes keep a path
                    // with spaces as one value.
                    serviceProcess.StartInfo.Arguments = "create " + ServiceName + " binpath= \"" + _currentAppLocation + _currentProcessName + ".exe\"" + " start= auto";
                    serviceProcess.Start();
                    // The wait is 300000 ms, or five minutes. If SC is still running after that,
                    // HasExited is false and the exit-code check is skipped, so the start step
                    // still runs.
                    serviceProcess.WaitForExit(300000);

                    // A failed create returns before the start step, so start is attempted only
                    // when create succeeded or did not finish in time.
                    if (serviceProcess.HasExited && serviceProcess.ExitCode != 0)
                    {
                        Console.WriteLine("Service create error " + serviceProcess.ExitCode);
                        return;
                    }
                }

                using (Process serviceProcess = new Process())
                {
                    serviceProcess.StartInfo.CreateNoWindow = true;
                    serviceProcess.StartInfo.UseShellExecute = true;
                    serviceProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    serviceProcess.StartInfo.FileName = "SC";
                    serviceProcess.StartInfo.Arguments = "start " + ServiceName;
                    serviceProcess.Start();
                    serviceProcess.WaitForExit(300000);

                    if (serviceProcess.HasExited && serviceProcess.ExitCode != 0)
                    {
                        Console.WriteLine("Service start error " + serviceProcess.ExitCode);
                    }
                }                
            }
            catch { }
        }

        private void DeleteService()
        {
            Console.WriteLine("Deballations ...");
            try
            {
                using (Process serviceProcess = new Process())
                {
                    serviceProcess.StartInfo.CreateNoWindow = true;
                    serviceProcess.StartInfo.UseShellExecute = true;
                    serviceProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    serviceProcess.StartInfo.FileName = "SC";
                    serviceProcess.StartInfo.Arguments = "stop " + ServiceName;
                    serviceProcess.Start();
                    serviceProcess.WaitForExit(300000);

                    // A failed stop is only reported, and deletion is still attempted, for example
                    // when the service was already stopped.
                    if (serviceProcess.HasExited && serviceProcess.ExitCode != 0)
                    {
                        Console.WriteLine("Service stop error " + serviceProcess.ExitCode);
                    }
                }

                using (Process serviceProcess = new Process())
                {
                    serviceProcess.StartInfo.CreateNoWindow = true;
                    serviceProcess.StartInfo.UseShellExecute = true;
                    serviceProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    serviceProcess.StartInfo.FileName = "SC";
                    serviceProcess.StartInfo.Arguments = "delete " + ServiceName;
                    serviceProcess.Start();
                    serviceProcess.WaitForExit(300000);

                    if (serviceProcess.HasExited && serviceProcess.ExitCode != 0)
                    {
                        Console.WriteLine("Service delete error " + serviceProcess.ExitCode);
                    }
                }               
            }
            catch { }
        }
    }
}
