/*
 * REST store that tells the client where the asset error log node lives. Get returns the node's
 * numeric content id and an absolute URL built from the workspace node, the log node's GUID and
 * the preferred content language. The other verbs return only their own name as a string.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Globalization;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Optimizely.Workspace.Helpers;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Garveno.Translate
{
    [RestStore("asseterrorlogsstore")]
    [CamelFilter]
    public class AssetErrorLogsStore : RestControllerBase
    {
        public RestResult Get()
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            var assetErrorLogs = contentRepository.GetChildren<AssetErrorLogs>(ContentReference.RootPage).FirstOrDefault();
            var workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (assetErrorLogs != null)
            {
                // The id is formatted with the invariant culture so its digits never depend on the
                // server locale.
                var jsonResult = new Dictionary<string, string>
                {
                    { "pageRef", assetErrorLogs.ContentLink.ID.ToString(CultureInfo.InvariantCulture) },
                    { "pageUrl", ContentReferenceHelper.GetAbsoluteContentLink(contentRepository, workspace, assetErrorLogs.ContentGuid, ContentLanguage.PreferredCulture.Name) }
                };

                return Rest(jsonResult);
            }

            // With no log node, the result is this literal string instead of the dictionary, so
            // the client must handle both shapes.
            return Rest("Get");
        }

        public RestResult Post(string entity)
        {
            return Rest("Post");
        }

        public RestResult Put(string entity)
        {
            return Rest("Put");
        }

        public RestResult Delete(ContentReference id)
        {
            return Rest("Delete");
        }
    }
}
