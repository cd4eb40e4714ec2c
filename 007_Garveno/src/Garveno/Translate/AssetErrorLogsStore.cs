/*
 * Gives the editor UI a link to the asset error-log page. Get finds the first AssetErrorLogs child
 * of the root page. It returns that page's ID and an absolute URL, which ContentReferenceHelper
 * builds from the first Workspace, the page's GUID and the preferred content language. Post, Put
 * and Delete only return their own method name.
 */
using FenbeRio.Common;
using FenbeRio.Common.Domain;
using FenbeRio.Common.Models.Access;
using FenbeRio.Common.Models.Constants;
using FenbeRio.Workspace.Helpers;
using EPiServer;
using EPiServer.Globalization;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using EPiServer.Shell.Services.Rest;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using FenbeRio.Workspace.Models.Access;
using Garveno.Translate.Helpers;
using System.Globalization;
using Garveno.Translate.Models;

namespace Garveno.Translate
{
    [RestStore("asseterrorlogsstore")]
    public class AssetErrorLogsStore : RestControllerBase
    {
        #region get method

        public RestResult Get()
        {
            var _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var workspace = _contentRepository.GetChildren<AssetErrorLogs>(ContentReference.RootPage).FirstOrDefault();
            var container = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            // When there is no error-log page, the response is the plain string "Get" rather than
            // a dictionary, so callers receive one of two shapes.
            if (workspace != null)
            {
                // The ID is formatted with the invariant culture so its text does not depend on
                // the server's culture.
                var data = new Dictionary<string, string>
                {
                    {
                        "pageRef", workspace.ContentLink.ID.ToString(CultureInfo.InvariantCulture) 
                    },
                    {
                        "pageUrl",
                        ContentReferenceHelper.GetAbsoluteContentLink(_contentRepository, container, workspace.ContentGuid, ContentLanguage.PreferredCulture.Name)
                    }
                };
                return Rest(data);
            }
            return Rest("Get");
        }

        #endregion get method

        #region post method

        public RestResult Post(string entity)
        {
            return Rest("Post");
        }

        #endregion post method

        #region put method

        public RestResult Put(string entity)
        {
            return Rest("Put");
        }

        #endregion put method

        #region delete mehod

        public RestResult Delete(ContentReference id)
        {
            return Rest("Delete");
        }

        #endregion delete mehod
    }
}
