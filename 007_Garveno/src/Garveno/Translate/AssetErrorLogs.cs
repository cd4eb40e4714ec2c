namespace Garveno.Translate
{
    using System.ComponentModel.DataAnnotations;

    using EPiServer.Core;
    using EPiServer.DataAnnotations;

    /// <summary>
    /// The localized view.
    /// </summary>
    [ContentType(GUID = "E7C479BC-EB38-4F19-BF84-1448E6719287", Description = "Asset logs for the Garveno translation addon")]
    [AdministrationSettings(GroupName = "Garveno", Order = 1000, Visible = true)]
    public class AssetErrorLogs : BasicContent
    {
        /// <summary>
        /// The view.
        /// </summary>
        [Display(GroupName = "Asset logs", Name = "")]
        [UIHint("garvenoasseterrologs")]
        public virtual string View { get; set; }
    }
}
