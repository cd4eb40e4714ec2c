/*
 * Registers a content type under the Garveno group in admin settings. Its one string property is
 * drawn by the editor UI named in its UI hint, shown in the Asset logs tab.
 */
using EPiServer.DataAnnotations;
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;

namespace Garveno.Translate
{ 
    [AdministrationSettings(GroupName = "Garveno", Order = 1000, Visible = true)]
    [ContentType(
    Description = "Asset logs for the Garveno translation addon",
    GUID = "E7C479BC-EB38-4F19-BF84-1448E6719287")]
    public class AssetErrorLogs : BasicContent
    {   
        [UIHint("garvenoasseterrologs")]
        [Display(GroupName = "Asset logs", Name = "")]
        public virtual string? View { get; set; }
    }
}
