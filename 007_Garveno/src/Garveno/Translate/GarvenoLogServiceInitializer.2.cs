/*
 * Registers GarvenoLogService as the IGarvenoLogService implementation during container
 * configuration, after shell initialization. Initialize and Uninitialize do nothing.
 */
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Framework.Web;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using EPiServer.Web;
using FenbeRio.Common.Services;

namespace Garveno.Translate
{
    [InitializableModule]
    [ModuleDependency(typeof(EPiServer.Shell.ShellInitialization))]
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
            // The same interface is registered three times, in this order: transient, singleton,
            // then HTTP-context-or-thread scoped.
            context.Services.AddTransient<IGarvenoLogService, GarvenoLogService>();
            context.Services.AddSingleton<IGarvenoLogService, GarvenoLogService>();
            context.Services.AddHttpContextOrThreadScoped<IGarvenoLogService, GarvenoLogService>();
        }
    }
}
