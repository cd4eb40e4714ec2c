namespace Garveno.Translate
{
    using System.ComponentModel.DataAnnotations;
    using EPiServer.Core;
    using EPiServer.DataAnnotations;

    /// <summary>
    /// The localized view.
    /// </summary>
    [ContentType(GUID = "459B943B-8F1B-4BD2-BC8A-8EA961B923A0", Description = "Dashboard for the Garveno translation addon")]
    [AdministrationSettings(GroupName = "Garveno", Order = 1000, Visible = true)]
    public class GarveNoDashboard : BasicContent
    {
        /// <summary>
        /// The view.
        /// </summary>
        [Display(GroupName = "Dashboard", Name = "")]
        [UIHint("garvenodashboard")]
        public virtual string View { get; set; }
    }
}
