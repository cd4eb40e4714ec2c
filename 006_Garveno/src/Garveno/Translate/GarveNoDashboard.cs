namespace Garveno.Translate
{
    using EPiServer.Core;
    using EPiServer.DataAnnotations;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Dashboard page type
    /// </summary>
    [ContentType(GUID = "459B943B-8F1B-4BD2-BC8A-8EA961B923A0", Description = "Dashboard for the Garveno translation addon")]
    [AdministrationSettings(GroupName = "Garveno", Visible = true, Order = 1000)]
    public class GarveNoDashboard : BasicContent
    {
        /// <summary>
        /// Gets or sets the view.
        /// </summary>
        /// <value>
        /// The view.
        /// </value>
        [UIHint("garvenodashboard")]
        [Display(GroupName = "Dashboard", Name = "")]
        public virtual string View { get; set; }
    }
}
