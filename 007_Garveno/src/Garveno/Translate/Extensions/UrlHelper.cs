namespace Garveno.Translate.Extensions
{
    using EPiServer;
    using EPiServer.Cms.Shell;
    using EPiServer.Core;
    using EPiServer.ServiceLocation;
    using EPiServer.Web;

    using System.Linq;

    /// <summary>
    /// Extension for urls
    /// </summary>
    public static class UrlHelper
    {
        /// <summary>
        /// Get site url through IContent object data where all content located
        /// </summary>
        /// <param name="content">Content</param>
        /// <returns>Url</returns>
        public static string GetSiteThroughIContent(this IContent content)
        {
            if (SiteDefinition.Current.SiteUrl != null)
            {
                return SiteDefinition.Current.SiteUrl.AbsoluteUri;
            }

            if (content == null)
            {
                return string.Empty;
            }
            
            string previewedUrl = content.EditablePreviewUrl();
            if (string.IsNullOrEmpty(previewedUrl))
            {
                return string.Empty;
            }

            Url urlObj = new Url(previewedUrl);
            if (!urlObj.IsAbsoluteUri)
            {
                return ServiceLocator.Current.GetInstance<ISiteDefinitionRepository>().List().ToList().FirstOrDefault()?.SiteUrl?.AbsoluteUri;
            }

            return $"{urlObj.Scheme}://{urlObj.Authority}";
        }

        /// <summary>
        /// Checks whether IContent has absolute url
        /// </summary>
        /// <param name="content">Content</param>
        /// <returns>Whether IContent has absolute url</returns>
        public static bool IsHasAbsoluteIContentUrl(this IContent content)
        {
            if (content == null)
            {
                return false;
            }

            string previewedUrl = content.EditablePreviewUrl();
            if (string.IsNullOrEmpty(previewedUrl))
            {
                return false;
            }

            Url urlObj = new Url(previewedUrl);
            return urlObj.IsAbsoluteUri;
        }

        /// <summary>
        /// Checks whether string has absolute url
        /// </summary>
        /// <param name="url">Url string</param>
        /// <returns>Whether IContent has absolute url</returns>
        public static bool IsAbsoluteUrl(this string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            
            Url urlObj = new Url(url);
            return urlObj.IsAbsoluteUri;
        }
    }
}
