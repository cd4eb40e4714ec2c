/*
 * Gives the client the workspace settings it needs. Get looks up the first Workspace under the
 * root page and returns its page ID and its Freeway link, falling back to the constant URL when
 * the link is empty. With no workspace, Get returns the plain string "Get". Post, Put and Delete
 * only echo their verb names.
 */
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;

namespace Garveno.Translate
{
    [RestStore("settingstore")]
    public class SettingStore : RestControllerBase
    {
        public RestResult Get()
        {
            var workspace = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if(workspace != null) {
                // The ID is formatted with the invariant culture, so the number never picks up
                // culture-specific formatting.
                var data = new Dictionary<string, string> {
                    { "pageRef", workspace.ContentLink.ID.ToString(CultureInfo.InvariantCulture) },
                    { "freewayLink", string.IsNullOrEmpty(workspace.FreewayLink) ? FenbeRio.EPiServer.Constants.Workspace.FreewayURL : workspace.FreewayLink },
                };
                return Rest(data);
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
