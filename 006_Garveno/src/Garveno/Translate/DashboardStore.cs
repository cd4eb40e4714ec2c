/*
 * Serves the dashboard gadget. GET looks up the first GarveNoDashboard page under the site root
 * and returns its ID and absolute URL, while POST, PUT and DELETE only echo their verb name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Optimizely.Workspace.Helpers;

namespace Garveno.Translate
{
    /// <summary>
    /// The store to handle all the request that coming from the Dashboard gadget
    /// </summary>
    [RestStore("dashboardstore")]
    [CamelFilter]
    public class DashboardStore : RestControllerBase
    {
        public RestResult Get()
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // FirstOrDefault gives null when the root has no dashboard child, and the request then
            // falls through to the plain "Get" reply.
            var pageDashboard = repository.GetChildren<GarveNoDashboard>(ContentReference.RootPage).FirstOrDefault();
            var pageRoot = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            if (pageDashboard != null)
            {
                // The ID is formatted with the invariant culture so it is plain digits. The URL is
                // built from the Workspace root, the dashboard's Guid and the editor's preferred
                // culture name.
                var result = new Dictionary<string, string>
                {
                    {"pageRef", pageDashboard.ContentLink.ID.ToString(CultureInfo.InvariantCulture)},
                    {
                        "pageUrl",
                        ContentReferenceHelper.GetAbsoluteContentLink(repository, pageRoot,
                            pageDashboard.ContentGuid, EPiServer.Globalization.ContentLanguage.PreferredCulture.Name)
                    }
                };
                return Rest(result);
            }

            // Without a dashboard the body is the bare string "Get" instead of the two-key
            // dictionary, so the client has to tell the two shapes apart.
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
