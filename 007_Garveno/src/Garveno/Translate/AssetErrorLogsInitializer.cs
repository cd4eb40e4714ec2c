/*
 * Maintains an AssetErrorLogs container under the root page across the package lifecycle. At site
 * startup it finds the first one, then either creates and publishes it or renames it if it carries
 * one of two other specific names. Before the package is uninstalled it deletes every such
 * container together with its descendants. Both paths resolve the content repository from the
 * service locator and pass AccessLevel.NoAccess, so no user permission check applies.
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
    /// Ordered after EPiServer.Web.InitializationModule by the dependency attribute.
    /// </summary>
    [InitializableModule]
    [ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
    public class AssetErrorLogsInitializer : IInitializableModule, IPackageNotification
    {
        private AssetErrorLogs _assetErrorLogs;

        public void Initialize(InitializationEngine context)
        {
            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            BuildHelper build = new BuildHelper();

            // Only the first matching child is examined; any further AssetErrorLogs under the root
            // are left as they are here.
            _assetErrorLogs = contentRepository.GetChildren<AssetErrorLogs>(ContentReference.RootPage).FirstOrDefault();

            if (_assetErrorLogs == null)
            {
                // Created in the master language from BuildHelper and published straight away, so
                // the container exists after the first startup.
                _assetErrorLogs = contentRepository.GetDefault<AssetErrorLogs>(ContentReference.RootPage, build.GetMasterLanguage());
                _assetErrorLogs.Name = @"FenbeRio Asset Logs";
                contentRepository.Save(_assetErrorLogs, SaveAction.Publish, AccessLevel.NoAccess);
            }
            else if (_assetErrorLogs.Name == @"Garveno system asset error logs" || _assetErrorLogs.Name == @"FenbeRio Asset Error Logs")
            {
                // Loaded content is read-only, so the rename goes through a writable clone; a
                // failed cast skips the save.
                AssetErrorLogs writeable = _assetErrorLogs.CreateWritableClone() as AssetErrorLogs;

                if (writeable != null)
                {
                    writeable.Name = @"FenbeRio Asset Logs";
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

            var children = contentRepository.GetChildren<AssetErrorLogs>(ContentReference.RootPage);

            if (children != null)
            {
                foreach (var child in children)
                {
                    if (child != null)
                    {
                        contentRepository.DeleteChildren(child.ContentLink, true, AccessLevel.NoAccess);
                        contentRepository.Delete(child.ContentLink, true, AccessLevel.NoAccess);
                    }
                }
            }
        }
    }
}
