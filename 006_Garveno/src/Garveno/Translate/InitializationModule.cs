/*
 * Optimizely initialization module, ordered by ModuleDependency to run after framework, web and
 * shell initialization. During container setup it registers the assembly holding CommonHelper as a
 * protected shell module and adds the Garveno services. It then gives a Microsoft logger and
 * logger factory to MicrosoftLogger. Initialize only writes a log line, and Uninitialize does
 * nothing.
 */
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Modules;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Sinks.Graylog;
using System.Linq;
using FenbeRio.Optimizely.Workspace.Helpers;
using FenbeRio.Optimizely.Constants;

namespace Garveno.Translate
{
    [InitializableModule]
    [ModuleDependency(typeof(global::EPiServer.Framework.FrameworkInitialization), typeof(global::EPiServer.Web.InitializationModule), typeof(global::EPiServer.Shell.ShellInitialization))]

    public class InitializationModule : IConfigurableModule, IInitializableModule
    {
        private static global::EPiServer.Logging.ILogger _log;

        static InitializationModule()
        {
            // The logger is named after the ShellInitialization type, so its lines appear under
            // that logger name.
            _log = LogManager.GetLogger(typeof(global::EPiServer.Shell.ShellInitialization));
        }

        public void ConfigureContainer(ServiceConfigurationContext serviceConfigurationContext)
        {
            // The simple name of the helper assembly, used both to detect and to add the module
            // entry.
            var moduleName = typeof(CommonHelper).Assembly.GetName().Name;
            serviceConfigurationContext.Services.Configure<ProtectedModuleOptions>(options =>
            {
                // Returns early when a module of that name is already listed, so the entry is not
                // added twice. In that case AutoDiscovery is also left unchanged.
                if (options.Items.Any(x => x.Name.Equals(moduleName)))
                {
                    return;
                }

                options.Items.Add(new ModuleDetails() { Name = moduleName });

                // Minimal auto discovery is set only when this code adds the module entry.
                options.AutoDiscovery = global::EPiServer.Shell.Configuration.AutoDiscoveryLevel.Minimal;
            });
            // Must come before the providers below are built, or the services it adds would be
            // missing from them.
            serviceConfigurationContext.Services.AddGarvenoServices();
            // Each BuildServiceProvider call builds a new provider from the registrations made up
            // to this point.
            MicrosoftLogger.SetLogger(serviceConfigurationContext.Services.BuildServiceProvider().GetService<Microsoft.Extensions.Logging.ILogger<InitializationModule>>());
            MicrosoftLogger.LoggerFactory = serviceConfigurationContext.Services.BuildServiceProvider().GetService<Microsoft.Extensions.Logging.ILoggerFactory>();
            _log.Information($"{moduleName} Registered!");
        }

        public void Initialize(InitializationEngine context)
        {
            try
            {
                _log.Error("INFO Registering!");
            }
            catch (System.Exception ex)
            {
                _log.Critical($"Register fail!", ex);
            }
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}
