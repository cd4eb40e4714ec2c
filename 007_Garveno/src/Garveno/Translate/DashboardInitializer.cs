/*
 * Ensures a GarveNoDashboard item sits under the root page. At site startup it looks up the first
 * one, then creates and publishes it if it is absent, or renames it if it still carries one other
 * specific name. Before package uninstall it deletes every such item with all its descendants.
 * Repository calls pass AccessLevel.NoAccess, so they run without checking user permissions.
 */
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Packaging;
using EPiServer.ServiceLocation;
using EPiServer.Security;

namespace Garveno.Translate
{
    /// <summary>
    /// The dependency attribute makes this module initialize after
    /// EPiServer.Web.InitializationModule.
    /// </summary>
    [InitializableModule]
    [ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
    public class DashboardInitializer : IInitializableModule, IPackageNotification
    {
        private GarveNoDashboard _garveNoDashboard;

        public void Initialize(InitializationEngine context)
        {
            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            BuildHelper build = new BuildHelper();

            // FirstOrDefault returns null when no dashboard exists yet, which selects the creation
            // branch below.
            _garveNoDashboard = contentRepository.GetChildren<GarveNoDashboard>(ContentReference.RootPage).FirstOrDefault();

            if (_garveNoDashboard == null)
            {
                _garveNoDashboard = contentRepository.GetDefault<GarveNoDashboard>(ContentReference.RootPage, build.GetMasterLanguage());
                _garveNoDashboard.Name = @"FenbeRio Dashboard";
                contentRepository.Save(_garveNoDashboard, SaveAction.Publish, AccessLevel.NoAccess);
            }
            else if (_garveNoDashboard.Name == @"Garveno system dashboard")
            {
                // CreateWritableClone is needed because items from GetChildren are read-only; the
                // cast yields null on a type mismatch and then nothing is saved.
                GarveNoDashboard writeable = _garveNoDashboard.CreateWritableClone() as GarveNoDashboard;

                if (writeable != null)
                {
                    writeable.Name = @"FenbeRio Dashboard";
                    contentRepository.Save(writeable, SaveAction.Publish, AccessLevel.NoAccess);
                }
            }
        }

        public void Preload(string[] parameters)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
        }

        public void AfterInstall()
        {
            return;
        }

        public void AfterUpdate()
        {
            return;
        }

        public void BeforeUninstall()
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            var children = contentRepository.GetChildren<GarveNoDashboard>(ContentReference.RootPage);

            if (children != null)
            {
                foreach (var child in children)
                {
                    if (child != null)
                    {
                        // Descendants are force-deleted first, then the item itself, so nothing
                        // under it is left behind.
                        contentRepository.DeleteChildren(child.ContentLink, true, AccessLevel.NoAccess);
                        contentRepository.Delete(child.ContentLink, true, AccessLevel.NoAccess);
                    }
                }
            }
        }
    }
}
