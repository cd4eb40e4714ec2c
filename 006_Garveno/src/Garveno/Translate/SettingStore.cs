/*
 * Returns settings for the first Workspace under the root page as a dictionary: its content ID as
 * "pageRef" and its FreewayLink as "freewayLink", with the Workspace.FreewayURL constant used when
 * the link is null or empty. Without a workspace, and for Post, Put and Delete, the response is
 * just the method name as a string.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Optimizely.Constants;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
namespace Garveno.Translate
{
    [RestStore("settingstore")]
    [CamelFilter]
    public class SettingStore : RestControllerBase
    {
        public RestResult Get()
        {
            var iContentRepository = EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<IContentRepository>();
            Workspace workspace = iContentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace != null)
            {
                var dict = new Dictionary<string, string> { { "pageRef", workspace.ContentLink.ID.ToString() },
                { "freewayLink", string.IsNullOrEmpty(workspace.FreewayLink) ? FenbeRio.Optimizely.Constants.Workspace.FreewayURL : workspace.FreewayLink }};
                return Rest(dict);
            }
            // Clients get the string "Get" instead of a dictionary here, so they must handle both
            // shapes.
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
