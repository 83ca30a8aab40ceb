/*
 * The entry point first hands the arguments to WindowsServiceManager, which may end the process.
 * It then builds and runs a Windows-service host with Autofac, Kestrel and Serilog, and Startup
 * supplies the services and the request pipeline.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Hosting;
using ArchiveEpisodesService.Configuration;
using ArchiveEpisodesService.Utils;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.SystemConsole.Themes;

namespace ArchiveEpisodesService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            WindowsServiceManager windowsServiceManager = new WindowsServiceManager();
            windowsServiceManager.Start(args);

            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseServiceProviderFactory(new Autofac.Extensions.DependencyInjection.AutofacServiceProviderFactory())
                .UseWindowsService()
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // Kestrel settings come from the Kestrel section of names.json under the
                    // common configuration path.
                    var kestrelSection = new ConfigurationBuilder()
                        .SetBasePath(ArchiveService.Common.ServiceConfigurationInfo.ConfigurationFilePath)
                        .AddCommonSettingsFile("names.json", false)
                        .Build()
                        .GetSection("Kestrel");

                    webBuilder.UseStartup<Startup>();

                    webBuilder.UseKestrel((opt) =>
                    {
                        opt.Configure(kestrelSection);
                        // Besides the configured endpoints, listens on every IPv4 address on port
                        // 54010 with default protocols, and on port 54016 with HTTP/1.1 and
                        // HTTP/2.
                        opt.Listen(new System.Net.IPEndPoint(System.Net.IPAddress.Any, 54010));
                        opt.Listen(new System.Net.IPEndPoint(System.Net.IPAddress.Any, 54016), options =>
                        {
                            options.Protocols = HttpProtocols.Http1AndHttp2;
                        });
                    });
                })
            .UseSerilog((hostingContext, loggerConfig) =>
            {
                // Logs Debug and above, and Information and above for Microsoft sources. The file
                // name carries the start time, so each run begins a new file. Files are capped at
                // 1,000,000 bytes with 30 kept, and shared lets other processes write to the same
                // file.
                loggerConfig
                    .MinimumLevel.Debug()
                    .MinimumLevel.Override("Microsoft", LogEventLevel.Information)
                    .Enrich.FromLogContext()
                    .WriteTo.File(
                        $@"{ArchiveService.Common.ServiceConfigurationInfo.ConfigurationFilePath}/logs/ArchiveEpisodesService/{DateTime.Now.ToString("yyyyMMddHHmmss")}.log", fileSizeLimitBytes: 1000000, retainedFileCountLimit: 30, shared: true)
                    .WriteTo.Console();
            });
    }
}
