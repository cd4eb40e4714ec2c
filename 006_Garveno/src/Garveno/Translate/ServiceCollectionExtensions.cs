/*
 * Registers the Garveno service interfaces with their implementations in the Microsoft DI
 * container and returns the same collection for chaining. InitializationModule calls it during
 * container setup. When another registration for one of these interfaces is added later, resolving
 * a single service returns that later one.
 */
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.ContentApi.Repositories;
using FenbeRio.Optimizely.ContentApi.Services;
using Microsoft.Extensions.DependencyInjection;
using FenbeRio.Common;

namespace Garveno.Translate
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddGarvenoServices(this IServiceCollection serviceConfigurationContext)
        {
            // Every registration here except the last is transient, so each resolve creates a new
            // instance and no state is shared between resolves.
            serviceConfigurationContext.AddTransient<IContentApiService, ContentApiService>();
            serviceConfigurationContext.AddTransient<IContentApiRepository, ContentApiRepository>();
            serviceConfigurationContext.AddTransient<IBuildHelpers, BuildHelper>();
            // ApiSetting is registered as its own concrete type, and a fresh instance is built on
            // each resolve.
            serviceConfigurationContext.AddTransient<ApiSetting, ApiSetting>();
            serviceConfigurationContext.AddTransient<IApiService, ApiService>();
            serviceConfigurationContext.AddTransient<ICapiService, CapiService>();
            serviceConfigurationContext.AddTransient<ICapiUrlService, CapiUrlService>();
            serviceConfigurationContext.AddTransient<ILionJobService, LionJobService>();
            serviceConfigurationContext.AddTransient<ILionJobValidatorService, LionJobValidatorService>();
            serviceConfigurationContext.AddTransient<ILionSerializerService, LionSerializerService>();
            serviceConfigurationContext.AddTransient<ILionStorageService, LionStorageService>();
            serviceConfigurationContext.AddTransient<ILionEditorService, LionEditorService>();
            serviceConfigurationContext.AddTransient<ILionHandleErrorService, LionHandleErrorService>();
            // The only singleton: one VeltatiaApplicationContextService instance serves
            // IDxpApplicationContextService for the whole container.
            serviceConfigurationContext.AddSingleton<IDxpApplicationContextService, VeltatiaApplicationContextService>();
            return serviceConfigurationContext;
        }
    }
}
