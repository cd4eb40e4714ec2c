/*
 * Converts string ids into content references and builds absolute edit-mode links for content in a
 * chosen language. Ids that start with "c" go to the commerce helper as a numeric code, and all
 * other ids go to the standard ContentReference parser. The link is the workspace's AssetLink, or
 * the current site URL if AssetLink is blank, with the language-specific edit path added to the
 * end.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Editor;
using EPiServer.Globalization;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using FenbeRio.Workspace.Helpers;
using System;
using PageData = EPiServer.Core.PageData;

namespace Garveno.Translate.Helpers
{
    public static class ContentReferenceHelper
    {
        /// <summary>
        /// For "c42", Substring(1) gives "42", which is parsed to 42 and resolved by
        /// CommerceHelper. Text after the "c" that is not numeric makes int.Parse throw
        /// FormatException, and a null id throws on StartsWith.
        /// </summary>
        public static ContentReference GetContentReference(string id)
        {
            if (id.StartsWith("c"))
            {
                var nodeEntryCode = int.Parse(id.Substring(1));
                var _commerceHelper = new CommerceHelper();

                return _commerceHelper.GetContentReference(nodeEntryCode);
            }

            return new ContentReference(id);
        }
        /// <summary>
        /// The content is loaded by GUID first. A null or empty targetLanguage becomes the name of
        /// the current preferred culture before the edit URL is requested.
        /// </summary>
        public static string GetAbsoluteContentLink(IContentRepository contentRepository, Workspace workspace, Guid contentGuid, string targetLanguage)
        {
            var content = contentRepository.Get<IContent>(contentGuid);

            if (string.IsNullOrEmpty(targetLanguage))
            {
                targetLanguage = ContentLanguage.PreferredCulture.Name;
            }
                
            // Get url to CMS site this can be on special domain.
            string publicSiteUrl;
            // An AssetLink that is only whitespace counts as absent. A trailing '/' is trimmed so
            // the base ends without one before the edit path is appended.
            if (workspace.AssetLink != null && !string.IsNullOrEmpty(workspace.AssetLink.Trim()))
            {
                publicSiteUrl = workspace.AssetLink.TrimEnd('/');
            }
            else
            {
                var siteHost = SiteDefinition.Current.SiteUrl;
                // If the site has no SiteUrl, the base is empty and the method returns only the
                // edit path from PageEditing.
                publicSiteUrl = siteHost != null ? siteHost.ToString().TrimEnd('/') : string.Empty;
            }

            var port = PageEditing.GetEditUrlForLanguage(content.ContentLink, targetLanguage);

            // Get editmode link for requested targetlanguage.
            return publicSiteUrl + port;
        }
    }
}
