/*
 * Registers a content type under the Garveno group in admin settings. Its one string property is
 * drawn by the editor UI named in its UI hint, on the Dashboard tab.
 */
using EPiServer.DataAnnotations;
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;

namespace Garveno.Translate
{
    [AdministrationSettings(GroupName = "Garveno", Order = 1000, Visible = true)]
    [ContentType(
    Description = "Dashboard for the Garveno translation addon",
    GUID = "459B943B-8F1B-4BD2-BC8A-8EA961B923A0")]
    public class GarveNoDashboard : BasicContent
    {
        [UIHint("garvenodashboard")]
        [Display(GroupName = "Dashboard", Name = "")]
        public virtual string? View { get; set; }
    }
}
