namespace Garveno.Translate
{
    using EPiServer.Core;
    using EPiServer.DataAnnotations;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Asset error logs page type
    /// </summary>
    [ContentType(GUID = "E7C479BC-EB38-4F19-BF84-1448E6719287", Description = "Asset logs for the Garveno translation addon")]
    [AdministrationSettings(GroupName = "Garveno", Visible = true, Order = 1000)]
    public class AssetErrorLogs : BasicContent
    {
        /// <summary>
        /// Gets or sets the view.
        /// </summary>
        /// <value>
        /// The view.
        /// </value>
        [UIHint("garvenoasseterrologs")]
        [Display(GroupName = "Asset logs", Name = "")]
        public virtual string View { get; set; }
    }
}
