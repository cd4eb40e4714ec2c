/*
 * Prepares the translation workspace and its services. Initialize finds the first Workspace under
 * the root page. If there is none, it creates one named "System workspace" in the master language
 * and publishes it. ConfigureContainer registers the content API, job, storage and editor
 * services, then runs an embedded SQL script against the EPiServer database. As a package
 * notification, it installs scheduled jobs after install, and before uninstall it removes jobs and
 * deletes every root-level workspace with its descendants.
 */
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Enterprise;
using EPiServer.Framework;
using EPiServer.Framework.Cache;
using EPiServer.Framework.Initialization;
using EPiServer.Framework.Web;
using EPiServer.Globalization;
using EPiServer.Packaging;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using EPiServer.Web;
using SyneRex.ContentApi.Helper;
using SyneRex.ContentApi.Models;
using SyneRex.ContentApi.Repositories;
using SyneRex.ContentApi.Services;
using FenbeRio.Common;
using FenbeRio.Workspace.Helpers;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using FenbeRio.EPiServer;

namespace Garveno.Translate
{
#pragma warning disable 1591
    [InitializableModule]
    [ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
    public class WorkspaceInitializer : IInitializableModule, EPiServer.Packaging.IPackageNotification, IConfigurableModule
#pragma warning restore 1591
    {

        /// <summary>
        /// Holds the root workspace that Initialize found or created.
        /// </summary>
        Workspace _workspace;
        EPiServer.IContentLoader _contentloader;
        public void Initialize(InitializationEngine context)
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var helper = new BuildHelper();


            _workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            // Creation happens only when no workspace exists, so later startups reuse the existing
            // one. The publish uses AccessLevel.NoAccess, which skips access checks.
            if (_workspace == null)
            {
                _workspace = contentRepository.GetDefault<Workspace>(ContentReference.RootPage,helper.GetMasterLanguage());
                _workspace.Name = "System workspace";
                contentRepository.Save(_workspace, SaveAction.Publish, AccessLevel.NoAccess);
            }
            _contentloader = ServiceLocator.Current.GetInstance<IContentLoader>();
        }

        public void Preload(string[] parameters)
        {

        }

        public void Uninitialize(InitializationEngine context)
        {
        }

        /// <summary>
        /// Installs three scheduled jobs after the package is installed; AfterUpdate installs none.
        /// </summary>
        public void AfterInstall()
        {
            TranslationProjectsJob.Install();
            TranslationBackgroundWorkJob.Install();
            LionSchedulePublishJob.Install();
        }

        public void AfterUpdate()
        {
        }

        public void BeforeUninstall()
        {
            
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            TranslationProjectsJob.Uninstall();
            LionSchedulePublishJob.Uninstall();
            foreach ( var workspace in contentRepository.GetChildren<Workspace>(ContentReference.RootPage))
            {
                if (workspace != null)
                {
                    // A workspace's children are deleted before the workspace itself. Both
                    // deletions are forced and use AccessLevel.NoAccess.
                    contentRepository.DeleteChildren(workspace.ContentLink, true, AccessLevel.NoAccess);
                    contentRepository.Delete(workspace.ContentLink, true, AccessLevel.NoAccess);
                }
            }
        }
        
        /// <summary>
        /// Every service here is transient, so each resolution gets a new instance, except the
        /// application context service, which is a singleton.
        /// </summary>
        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            var services = context.Services;

            services.AddSingleton<IDxpApplicationContextService, VeltatiaApplicationContextService>();

            services.AddTransient<IContentApiRepository, ContentApiRepository>();

            services.AddTransient<IHttpClientHelper, HttpClientHelper>();

            services.AddTransient<ICapiUrlService, CapiUrlService>();

            services.AddTransient<IApiService, ApiService>();

            services.AddTransient<ICapiService, CapiService>();

            services.AddTransient<ISourceXmlParser, SourceXmlParser>();

            services.AddTransient<IContentApiService, ContentApiService>();

            services.AddTransient<IBuildHelpers, BuildHelper>();
            services.AddTransient<ApiSetting, ApiSetting>();

            services.AddTransient<ILionJobService, LionJobService>();

            services.AddTransient<ILionJobValidatorService, LionJobValidatorService>();

            services.AddTransient<ILionHandleErrorService, LionHandleErrorService>();

            services.AddTransient<ILionSerializerService, LionSerializerService>();

            services.AddTransient<ILionStorageService, LionStorageService>();

            services.AddTransient<ILionEditorService, LionEditorService>();

            // The script runs during container configuration, using the EPiServerDB connection
            // string. If that connection string is missing, this line throws.
            using (var conn = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["EPiServerDB"].ConnectionString))
            {
                conn.Open();
                // The script text comes from the embedded resource whose name ends with
                // "lionsplitstring1.sql".
                var sqlString = ReadResource("lionsplitstring1.sql");

                // Any exception while executing the script is swallowed, so configuration goes on
                // even when the script fails.
                try
                {
                    using (var command = new SqlCommand(sqlString, conn))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                catch(System.Exception)
                {

                }

                conn.Close();
            }
        }

        /// <summary>
        /// Returns the text of the single manifest resource whose name ends with name. No match, or
        /// more than one, makes Single throw.
        /// </summary>
        static string ReadResource(string name)
        {
            // Determine path
            var assembly = Assembly.GetExecutingAssembly();
            string resourcePath = assembly.GetManifestResourceNames()
                .Single(s => s.EndsWith(name));

            // Format: "{Namespace}.{Folder}.{filename}.{Extension}"
            using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
