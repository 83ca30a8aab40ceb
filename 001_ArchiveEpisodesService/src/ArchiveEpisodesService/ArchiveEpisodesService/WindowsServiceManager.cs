/*
 * Interprets command-line arguments before the host starts. A date-derived code, a service name
 * and a start or stop verb drive the Windows service controller, and most mismatches end the
 * process.
 */
using System;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;

using ArchiveService.Common;

namespace ArchiveEpisodesService
{
    public class WindowsServiceManager
    {
        public void Start(string[] args)
        {
            ProcessLineCommandArgs(args);
        }

        /// <summary>
        /// Expects the arguments in the order code, service name, start or stop. With no arguments
        /// it returns at once. A wrong code, an empty name, an empty verb or any other verb exits
        /// with code 0. An InvalidOperationException from the controller, or any other exception,
        /// exits with code 1. A name other than the configured controller name, or a successful
        /// start or stop, returns normally, so the caller carries on.
        /// </summary>
        public void ProcessLineCommandArgs(string[] args)
        {
            try
            {
                if (args.Length != 0)
                {
                    string securityCode = args[0].ToString();

                    string etalonCode = string.Empty;

                    DateTime twoDaysAgo = DateTime.Now.AddDays(-2);
                    // The expected code is the local date two days back in the current culture's
                    // short format with dots removed. For a dd.MM.yyyy culture only digits remain,
                    // while separators other than dots stay in.
                    etalonCode = twoDaysAgo.ToShortDateString().Replace(".", "");

                    if (securityCode != etalonCode)
                    {
                        Environment.Exit(0);
                    }

                    if (securityCode == etalonCode)
                    {
                        string serviceNameCode = args.Length >= 2 ? args[1].Trim() : string.Empty;

                        if (string.IsNullOrWhiteSpace(serviceNameCode))
                        {
                            Environment.Exit(0);
                        }

                        if (serviceNameCode == ServiceConfigurationInfo.Settings.ArchiveEpisodesService.ServiceControllerName)
                        {
                            string serviceArgument = args.Length >= 3 ? args[2].Trim() : string.Empty;

                            if (string.IsNullOrWhiteSpace(serviceArgument))
                            {
                                Environment.Exit(0);
                            }

                            if (serviceArgument != "start" && serviceArgument != "stop")
                            {
                                Environment.Exit(0);
                            }
                            // The controller is looked up by the configured name, the same value
                            // the second argument was matched against.
                            ServiceController sc = new ServiceController(ServiceConfigurationInfo.Settings.ArchiveEpisodesService.ServiceControllerName);

                            if (serviceArgument == "start")
                            {
                                try
                                {
                                    sc.Start();
                                }
                                catch (InvalidOperationException exc1)
                                {
                                    Environment.Exit(1);
                                }
                            }
                            if (serviceArgument == "stop")
                            {
                                try
                                {
                                    sc.Stop();
                                }
                                catch (InvalidOperationException exc2)
                                {
                                    Environment.Exit(1);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Prints only the stack trace before exiting with code 1.
                Console.WriteLine(e.StackTrace);
                Environment.Exit(1);
            }
        }
    }
}
