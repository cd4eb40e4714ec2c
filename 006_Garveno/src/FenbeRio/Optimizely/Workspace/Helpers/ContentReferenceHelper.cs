/*
 * Turns string ids into content references, sending ids prefixed with "c" to the commerce helper.
 * It also builds an absolute edit-mode link for a content item in a target language by joining a
 * server base URL to the CMS edit path.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Editor;
using EPiServer.Globalization;
using EPiServer.Web;
using FenbeRio.Workspace.Helpers;
using System;

namespace FenbeRio.Optimizely.Workspace.Helpers
{
    public static class ContentReferenceHelper
    {
        public static ContentReference GetContentReference(string id)
        {
            // An id such as "c42" is parsed as 42 after the prefix, and a non-numeric rest makes
            // Int32.Parse throw.
            if (id.StartsWith("c"))
            {
                var commercePageId = Int32.Parse(id.Substring(1));
                return new CommerceHelper().GetContentReference(commercePageId);
            }

            return new ContentReference(id);
        }


        public static string GetAbsoluteContentLink(this IContentRepository contentRepository, Garveno.Translate.Workspace workspace, Guid contentGuid, string targetLanguage)
        {
            IContent content = contentRepository.Get<IContent>(contentGuid);
            if (String.IsNullOrEmpty(targetLanguage))
                targetLanguage = ContentLanguage.PreferredCulture.Name;
            string serverUrl;
            // A non-blank workspace AssetLink takes precedence over the current site URL, and
            // trailing slashes are trimmed before the edit path is appended. With neither set, the
            // result is the bare edit path.
            if (workspace.AssetLink != null && !String.IsNullOrEmpty(workspace.AssetLink.Trim()))
                serverUrl = workspace.AssetLink.TrimEnd('/');
            else
            {
                var uri = SiteDefinition.Current.SiteUrl;
                serverUrl = (uri != null ? uri.ToString().TrimEnd('/') : String.Empty);
            }

            var url = PageEditing.GetEditUrlForLanguage(content.ContentLink, targetLanguage);
            return serverUrl + url;
        }
    }
}
