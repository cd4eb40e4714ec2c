/*
 * Maps IGarvenoLogService to GarvenoLogService in the service container; Initialize and
 * Uninitialize do nothing.
 */
using EPiServer.Configuration;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using FenbeRio.Common.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Garveno.Translate
{
    /// <summary>
    /// Runs after ShellInitialization has initialized.
    /// </summary>
    [ModuleDependency(typeof(ShellInitialization))]
    [InitializableModule]
    public class GarvenoLogServiceInitializer : IConfigurableModule, IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            
        }

        public void Uninitialize(InitializationEngine context)
        {
        }

        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            // The same mapping is registered three times, with transient, singleton and
            // HTTP-context-or-thread scoped lifetimes, in that order.
            context.Services.AddTransient<IGarvenoLogService, GarvenoLogService>();
            context.Services.AddSingleton<IGarvenoLogService, GarvenoLogService>();
            context.Services.AddHttpContextOrThreadScoped<IGarvenoLogService, GarvenoLogService>();            
        }
    }
}
