/*
 * Extends the host builder to route logging through Serilog, writing at Debug level and up.
 * Microsoft sources log only from Information upward. Log context properties are attached to
 * events, which go to the console and a rolling file under app_data in the current directory.
 */
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Events;
using System;
using System.IO;

namespace FenbeRio.Optimizely.Workspace.Logger
{
    public static class GarvenoSerilogDi
    {
        public static IHostBuilder InjectGarvenoSerilog(this IHostBuilder hostBuilder)
        {
            return hostBuilder.UseSerilog((hostingContext, loggerConfiguration) =>
                {

                    // The file rolls daily or at 1 GiB (1 × 1024³ bytes), keeping the newest 20
                    // files.
                    loggerConfiguration

                        .MinimumLevel.Debug()
                        .MinimumLevel.Override("Microsoft", LogEventLevel.Information)
                        .Enrich.FromLogContext()
                        .WriteTo.File(Path.Combine(Environment.CurrentDirectory, "app_data", "garveno.log"), LogEventLevel.Verbose, fileSizeLimitBytes: 1L * 1024 * 1024 * 1024, rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, retainedFileCountLimit: 20)
                        .WriteTo.Console();
                });
        }


    }
}
