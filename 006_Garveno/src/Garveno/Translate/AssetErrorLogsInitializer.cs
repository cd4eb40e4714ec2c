/*
 * Ensures an asset error log node exists directly under the CMS root page at startup, and removes
 * such nodes during uninstall. Initialize takes the first such child of the root, creates and
 * publishes one in the master language when none is found, and otherwise renames a node that still
 * has one of two older names. BeforeUninstall deletes every such node with its descendants. A
 * private routine can also purge content types whose model type string has the dashboard prefix
 * but no registered model, deleting their content first.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using System.Linq;

namespace Garveno.Translate
{
    [InitializableModule]
    [ModuleDependency(typeof(InitializationModule))]
    public class AssetErrorLogsInitializer : IInitializableModule
    {
        private AssetErrorLogs _assetErrorLogs;

        public void Initialize(InitializationEngine context)
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            var buildHelper = new BuildHelper();

            // Only the first matching child is used; any further log nodes under the root are left
            // as they are.
            _assetErrorLogs = contentRepository.GetChildren<AssetErrorLogs>(ContentReference.RootPage).FirstOrDefault();
            if (_assetErrorLogs == null)
            {
                // GetDefault builds an unsaved instance with default property values, so it is
                // named before the save publishes it.
                _assetErrorLogs = contentRepository.GetDefault<AssetErrorLogs>(ContentReference.RootPage, buildHelper.GetMasterLanguage());
                _assetErrorLogs.Name = "FenbeRio Asset Logs";
                // NoAccess as the required level means the save is not checked against the rights
                // of the principal running startup.
                contentRepository.Save(_assetErrorLogs, SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);

                // Returning here keeps the rename step below from running on the node just
                // created.
                return;
            }

            // A node with either legacy name is renamed; a node with any other name is left
            // untouched.
            if (_assetErrorLogs.Name == "Garveno system asset error logs" || _assetErrorLogs.Name == "FenbeRio Asset Error Logs")
            {
                // Loaded content is read-only, so the rename goes through a writable clone, and
                // the type pattern skips the save if the clone is not the expected type.
                if (_assetErrorLogs.CreateWritableClone() is AssetErrorLogs assetErrorLogs)
                {
                    assetErrorLogs.Name = "FenbeRio Asset Logs";
                    contentRepository.Save(assetErrorLogs, SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
                }
            }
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
        }

        // This is called when the FenbeRio is updated
        public void AfterUpdate()
        {
        }

        /// <summary>
        /// For each log node under the root, its descendants are deleted first and then the node
        /// itself, forced and without a permission check.
        /// </summary>
        public void BeforeUninstall()
        {
            var iContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            var items = iContentRepository.GetChildren<AssetErrorLogs>(ContentReference.RootPage);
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

        /// <summary>
        /// A content type is removed only when its model type string starts with the dashboard
        /// prefix and no model is registered for it.
        /// </summary>
        private void RemoveGarveNoDashboardContentypeThatDoNotExistInCode(IContentRepository contentRepository)
        {
            var contentTypeRepository = ServiceLocator.Current.GetInstance<IContentTypeRepository>();
            var contentTypeModelRepository = ServiceLocator.Current.GetInstance<ContentTypeModelRepository>();
            var contentModelUsage = ServiceLocator.Current.GetInstance<IContentModelUsage>();

            // Find all content types created by the FenbeRio
            var contentTypes = contentTypeRepository.List().Where(ct => !string.IsNullOrEmpty(ct.ModelTypeString)
                                                                  && ct.ModelTypeString.StartsWith("Garveno.Translate.GarveNoDashboard"));

            foreach (var contentType in contentTypes)
            {
                // Check whether the model class for the content type still exists
                if (IsMissingModelProperty(contentType, contentTypeModelRepository))
                {
                    // Remove all content of this type
                    var contentUsages = contentModelUsage.ListContentOfContentType(contentType);
                    // Instances are deleted before the type, so no content of the type remains
                    // when the type itself is removed.
                    if (contentUsages != null)
                    {
                        foreach (var contentUsage in contentUsages)
                        {
                            var content = contentRepository.Get<IContent>(contentUsage.ContentLink);
                            if (content != null)
                                contentRepository.Delete(content.ContentLink, true, EPiServer.Security.AccessLevel.NoAccess);
                        }
                    }

                    // Remove the content type
                    if (contentTypeRepository.Load(contentType.GUID) != null)
                        contentTypeRepository.Delete(contentType);
                }
            }
        }

        /// <summary>
        /// Returns true when no content type model is registered for the type's model class; a null
        /// type yields false and is never purged.
        /// </summary>
        private static bool IsMissingModelProperty(ContentType contentType, ContentTypeModelRepository contentTypeModelRepository)
        {
            if (contentType == null)
                return false;

            return contentTypeModelRepository.GetContentTypeModel(contentType.ModelType) == null;
        }
    }
}
