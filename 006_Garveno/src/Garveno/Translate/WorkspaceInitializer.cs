/*
 * Ensures a workspace node exists under the CMS root page at startup, registers the XML source
 * parser with the container, and ties two scheduled jobs to install and uninstall. Unlike the
 * dashboard and log initializers, Initialize has no early return and never renames an existing
 * node; after the node step it resolves the content loader. BeforeUninstall uninstalls both jobs
 * before deleting every workspace node together with its descendants.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace Garveno.Translate
{
    [InitializableModule]
    [ModuleDependency(typeof(InitializationModule))]
    public class WorkspaceInitializer : IInitializableModule, IConfigurableModule
    {
        private Workspace _workspace;
        private IContentLoader _contentloader;

        public void Initialize(InitializationEngine context)
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            var buildHelper = new BuildHelper();

            // Only the first workspace child of the root is used; when none exists, a default one
            // is created in the master language and published without a permission check.
            _workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (_workspace == null)
            {
                _workspace = contentRepository.GetDefault<Workspace>(ContentReference.RootPage, buildHelper.GetMasterLanguage());
                _workspace.Name = "System workspace";
                contentRepository.Save(_workspace, SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
            }

            // The loader is resolved after the node step and kept in a field for the module's
            // lifetime.
            _contentloader = ServiceLocator.Current.GetInstance<IContentLoader>();
        }

        public void Preload(string[] parameters)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
        }

        // This is called when the FenbeRio is installed
        public void AfterInstall()
        {
            GarnoNexTranslationProjectsJob.Install();
            LionSchedulePublishJob.Install();
        }

        // This is called when the FenbeRio is updated
        public void AfterUpdate()
        {
        }

        public void BeforeUninstall()
        {
            var iContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            GarnoNexTranslationProjectsJob.Uninstall();
            LionSchedulePublishJob.Uninstall();
            var items = iContentRepository.GetChildren<Workspace>(ContentReference.RootPage);
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item != null)
                    {
                        iContentRepository.DeleteChildren(item.ContentLink, true, EPiServer.Security.AccessLevel.NoAccess);
                        iContentRepository.Delete(item.ContentLink, true, EPiServer.Security.AccessLevel.NoAccess);
                    }
                }
            }
        }

        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            // Transient registration gives each resolution of ISourceXmlParser a new
            // SourceXmlParser instance.
            context.Services.AddTransient<Helpers.ISourceXmlParser, Helpers.SourceXmlParser>();
        }
    }
}
