/*
 * Keeps a dashboard node directly under the CMS root page. Initialize takes the first dashboard
 * child of the root, creates and publishes a default one in the master language if none exists,
 * and otherwise renames a node that still has the legacy dashboard name. BeforeUninstall removes
 * every dashboard node under the root along with its descendants. A private cleanup routine
 * targets content types whose model type string has the dashboard prefix but no registered model,
 * deleting their content and then the type.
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
    public class DashboardInitializer : IInitializableModule
    {
        private GarveNoDashboard _garveNoDashboard;

        public void Initialize(InitializationEngine context)
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            var buildHelper = new BuildHelper();

            // Dashboard children beyond the first are ignored.
            _garveNoDashboard = contentRepository.GetChildren<GarveNoDashboard>(ContentReference.RootPage).FirstOrDefault();
            if (_garveNoDashboard == null)
            {
                // The new instance exists only in memory until the Save call below publishes it
                // under the root.
                _garveNoDashboard = contentRepository.GetDefault<GarveNoDashboard>(ContentReference.RootPage, buildHelper.GetMasterLanguage());
                _garveNoDashboard.Name = "FenbeRio Dashboard";
                // NoAccess as the required access level means the save is not checked against the
                // running principal's rights.
                contentRepository.Save(_garveNoDashboard, SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);

                // Skips the rename check, since a freshly created node already has the current
                // name.
                return;
            }

            // Only the exact legacy name triggers a rename; any other name is kept.
            if (_garveNoDashboard.Name == "Garveno system dashboard")
            {
                // Published content is read-only, so the clone is edited and saved, and the
                // pattern match drops the save if the clone is a different type.
                if (_garveNoDashboard.CreateWritableClone() is GarveNoDashboard garveNoDashboard)
                {
                    garveNoDashboard.Name = "FenbeRio Dashboard";
                    contentRepository.Save(garveNoDashboard, SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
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
        /// For each dashboard under the root, its children are deleted before the node itself, both
        /// forced and without permission checks.
        /// </summary>
        public void BeforeUninstall()
        {
            var iContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            var items = iContentRepository.GetChildren<GarveNoDashboard>(ContentReference.RootPage);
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
        /// Content types outside the prefix, or whose model still resolves, are kept; only the rest
        /// are purged.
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
                    // Instances are deleted before the type so none remain when it is removed; the
                    // type is reloaded by GUID first to confirm it still exists.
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
        /// A null content type counts as not missing and is never purged; otherwise returns true
        /// when GetContentTypeModel finds no model for the type's model class.
        /// </summary>
        private static bool IsMissingModelProperty(ContentType contentType, ContentTypeModelRepository contentTypeModelRepository)
        {
            if (contentType == null)
                return false;

            return contentTypeModelRepository.GetContentTypeModel(contentType.ModelType) == null;
        }
    }
}
