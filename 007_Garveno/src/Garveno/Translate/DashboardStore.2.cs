/*
 * Serves a REST store that finds the first GarveNoDashboard page under the root page. Get returns
 * that page's numeric ID and an absolute URL, built from the first Workspace under the root, the
 * page GUID and the preferred content language. Without a dashboard, Get returns the literal
 * string "Get". Post, Put and Delete only echo their verb names.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.Globalization;
using EPiServer.Shell.Services.Rest;
using EPiServer.ServiceLocation;
using Garveno.Translate.Helpers;

namespace Garveno.Translate
{
    [RestStore("dashboardstore")]
    public class DashboardStore : RestControllerBase
    {
        public RestResult Get()
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var dashboard = repository.GetChildren<GarveNoDashboard>(ContentReference.RootPage).FirstOrDefault();
            var environment = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            if (dashboard != null)
            {
                // The ID uses the invariant culture, so the client receives plain digits under any
                // server locale.
                var plannercongreference = new Dictionary<string, string>
                {
                    { "pageRef", dashboard.ContentLink.ID.ToString(CultureInfo.InvariantCulture) },
                    { "pageUrl", ContentReferenceHelper.GetAbsoluteContentLink(repository, environment,
                        dashboard.ContentGuid, ContentLanguage.PreferredCulture.Name) }
                };
                return Rest(plannercongreference);
            }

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
