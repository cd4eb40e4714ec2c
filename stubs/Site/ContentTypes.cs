// The site's own content types, the content its editors make and the add-on translates.
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAnnotations;

namespace Site
{
    [ContentType(DisplayName = "Standard page", GUID = "0A89E464-56D4-449F-AEA8-2BF774AB8730")]
    public class StandardPage : PageData
    {
        [CultureSpecific]
        [Display(Name = "Heading")]
        public virtual string Heading { get; set; }

        [CultureSpecific]
        [Display(Name = "Main body")]
        public virtual string MainBody { get; set; }

        [Display(Name = "Main content area")]
        public virtual ContentArea MainContentArea { get; set; }
    }

    [ContentType(DisplayName = "Teaser block", GUID = "9E7F6DF5-A963-40C4-8683-211C4FA48AE1")]
    public class TeaserBlock : BlockData
    {
        [CultureSpecific]
        [Display(Name = "Heading")]
        public virtual string Heading { get; set; }

        [CultureSpecific]
        [Display(Name = "Text")]
        public virtual string Text { get; set; }
    }
}
