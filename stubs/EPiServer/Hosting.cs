// Stand-in for the CMS host's start: registers the host's services, the add-on's
// [ServiceConfiguration] classes and initialization modules, serves the REST stores and starts
// scheduled jobs by name (the real CMS is not served by any registry).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Initialization;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Hosting
{
    public static class CmsHost
    {
        /// <summary>Registers the host's services and the add-on's, and configures its modules.</summary>
        public static InitializationEngine AddCms(this IServiceCollection services, params Assembly[] addOnAssemblies)
        {
            // Unlike the CMS's own AddCms, which takes no assemblies and returns the service
            // collection, this one is given the add-on assemblies to scan and returns the
            // initialization engine that UseCms later runs.
            var assemblies = addOnAssemblies.Append(typeof(CmsHost).Assembly).Distinct().ToList();
            services.AddSingleton<IContentTypeRepository, InMemoryContentTypeRepository>();
            services.AddSingleton<ILanguageBranchRepository, LanguageBranchRepository>();
            services.AddSingleton<InMemoryContentRepository>();
            services.AddSingleton<IContentRepository>(p => p.GetRequiredService<InMemoryContentRepository>());
            services.AddSingleton<IContentLoader>(p => p.GetRequiredService<InMemoryContentRepository>());
            services.AddSingleton<IContentVersionRepository>(p => p.GetRequiredService<InMemoryContentRepository>());
            services.AddSingleton<ContentTypeModelRepository>();
            services.AddSingleton<IContentModelUsage, ContentModelUsage>();
            services.AddSingleton<PropertyDefinitionRepository>();
            services.AddSingleton<IPropertyDefinitionRepository>(p => p.GetRequiredService<PropertyDefinitionRepository>());
            services.AddSingleton<IPropertyDefinitionTypeRepository>(p => p.GetRequiredService<PropertyDefinitionRepository>());
            services.AddSingleton<IScheduledJobRepository, ScheduledJobRepository>();
            services.AddSingleton<ProjectRepository>();
            services.AddSingleton<LanguageSelectorFactory>();
            services.AddSingleton<IPublishedStateAssessor, PublishedStateAssessor>();
            services.AddSingleton<EPiServer.Web.ISiteDefinitionRepository, EPiServer.Web.SiteDefinitionRepository>();
            services.AddSingleton<EPiServer.Web.Routing.IUrlResolver, EPiServer.Web.Routing.UrlResolver>();
            services.AddSingleton<EPiServer.Security.IContentSecurityRepository, EPiServer.Security.ContentSecurityRepository>();
            services.AddSingleton<EPiServer.Framework.Blobs.IBlobFactory, EPiServer.Framework.Blobs.InMemoryBlobFactory>();
            services.AddSingleton<EPiServer.Framework.Serialization.JsonObjectSerializer>();
            services.AddSingleton<EPiServer.Framework.Serialization.IObjectSerializer>(p => p.GetRequiredService<EPiServer.Framework.Serialization.JsonObjectSerializer>());
            services.AddSingleton<EPiServer.Framework.Serialization.IObjectSerializerFactory>(p => p.GetRequiredService<EPiServer.Framework.Serialization.JsonObjectSerializer>());
            services.AddSingleton<EPiServer.Framework.Serialization.Internal.ObjectSerializerFactory>();
            services.AddSingleton<EPiServer.Shell.Search.SearchProvidersManager>();
            services.AddServiceConfigurations(assemblies);
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.GetCustomAttribute<ScheduledPlugInAttribute>() != null && !t.IsAbstract))
                services.AddTransient(type);
            var engine = new InitializationEngine(assemblies);
            engine.ConfigureContainer(services);
            services.AddControllers().AddNewtonsoftJson().ConfigureApplicationPartManager(m =>
            {
                foreach (var assembly in addOnAssemblies) m.ApplicationParts.Add(new Microsoft.AspNetCore.Mvc.ApplicationParts.AssemblyPart(assembly));
            });
            services.AddSingleton(engine);
            return engine;
        }

        /// <summary>
        /// Runs the initialization modules, registers the content types and the scheduled jobs,
        /// serves the stores at "stores/{name}", the edit calls at "cms/content" and starts a job by
        /// its name with a POST to "jobs/{name}".
        /// </summary>
        public static WebApplication UseCms(this WebApplication app)
        {
            var engine = app.Services.GetRequiredService<InitializationEngine>();
            engine.Initialize(app.Services);
            var jobs = app.Services.GetRequiredService<IScheduledJobRepository>();
            var contentTypes = app.Services.GetRequiredService<IContentTypeRepository>();
            foreach (var type in engine.Assemblies.SelectMany(a => a.GetTypes()))
            {
                // The content types are registered from their model classes at start, as the CMS does.
                if (type.GetCustomAttributes().Any(a => a.GetType().Name == "ContentTypeAttribute")) contentTypes.Load(type);
                var plugIn = type.GetCustomAttribute<ScheduledPlugInAttribute>();
                if (plugIn == null || type.IsAbstract) continue;
                var execute = type.GetMethod("Execute", BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance, Type.EmptyTypes);
                jobs.Save(new ScheduledJob { Name = plugIn.DisplayName ?? type.Name, MethodName = "Execute", TypeName = type.FullName, AssemblyName = type.Assembly.GetName().Name, IsStaticMethod = execute?.IsStatic == true, IsEnabled = true });
            }
            // The edit UI's user is signed in: every request runs as the site's principal.
            app.Use((context, next) => { context.User = (System.Security.Claims.ClaimsPrincipal)EPiServer.Security.PrincipalInfo.CurrentPrincipal; return next(); });
            app.MapControllers();
            app.MapEditing();
            app.MapPost("/jobs/{name}", (string name) =>
            {
                var job = jobs.List().FirstOrDefault(j => string.Equals(j.Name, name, StringComparison.OrdinalIgnoreCase) || j.TypeName.EndsWith("." + name, StringComparison.Ordinal));
                return job == null ? Results.NotFound("No scheduled job " + name) : Results.Text(RunJob(app.Services, job));
            });
            return app;
        }

        /// <summary>Runs the job's Execute, static or on an instance from the container, and keeps its message.</summary>
        public static string RunJob(IServiceProvider services, ScheduledJob job)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == job.AssemblyName).Select(a => a.GetType(job.TypeName.Replace('/', '.'))).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("The job's type is not loaded: " + job.TypeName);
            var method = type.GetMethod(job.MethodName, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance, Type.EmptyTypes);
            using var scope = services.CreateScope();
            var target = method.IsStatic ? null : ActivatorUtilities.GetServiceOrCreateInstance(scope.ServiceProvider, type);
            try
            {
                job.LastExecutionMessage = method.Invoke(target, null)?.ToString();
                job.HasLastExecutionFailed = false;
            }
            catch (TargetInvocationException e)
            {
                job.LastExecutionMessage = e.InnerException?.Message;
                job.HasLastExecutionFailed = true;
            }
            return job.LastExecutionMessage;
        }
    }
}
