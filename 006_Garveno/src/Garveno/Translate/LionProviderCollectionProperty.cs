/*
 * Models one provider row in an editable list and registers that list as a CMS property type. The
 * editor picks a combined "id name" string from a dropdown and can add an alias. Two hidden
 * read-only properties then split the combined string into its id part and its name part, so other
 * code can read each part on its own.
 */
using EPiServer.Core;
using EPiServer.PlugIn;
using EPiServer.Shell.ObjectEditing;
using FenbeRio.Workspace.Helpers;
using System.ComponentModel.DataAnnotations;

namespace Garveno.Translate
{
    public class LionProvider
    {
        [Display(Name = "ProviderName", Order = 400)]
        [SelectOne(SelectionFactoryType = typeof(CustomNameClientProviderSelectionFactory))]
        public virtual string ProviderIdAndName { get; set; }

        /// <summary>
        /// This free-text alias sits beside the chosen provider and has no effect on ProviderId or
        /// Fullname.
        /// </summary>
        [Display(Name = "Alias", Order = 400)]
        public virtual string OtherName { get; set; }

        /// <summary>
        /// Hidden from the generated editor because the value is derived from ProviderIdAndName and
        /// has no setter.
        /// </summary>
        [ScaffoldColumn(false)]
        public virtual string ProviderId
        {
            get
            {
                if (string.IsNullOrEmpty(ProviderIdAndName))
                {
                    return string.Empty;
                }
                else
                {
                    // Takes the text before the first space, so "12 Acme Ltd" gives "12" and a
                    // value with no space is returned whole.
                    var splitted = ProviderIdAndName.Split(' ');
                    return splitted.Length == 0 ? string.Empty : splitted[0];
                }
            }
        }

        [ScaffoldColumn(false)]
        public virtual string Fullname
        {
            get
            {
                if (string.IsNullOrEmpty(ProviderIdAndName))
                {
                    return string.Empty;
                }
                else
                {
                    // Everything after the first space is returned, so "12 Acme Ltd" gives
                    // "Acme Ltd" and "12" gives an empty string.
                    var splitted = ProviderIdAndName.Split(new[] { ' ' }, 2);
                    return splitted.Length < 2 ? string.Empty : splitted[1];
                }
            }
        }
    }

    /// <summary>
    /// The type is registered without a display name, unlike the restriction list types.
    /// </summary>
    [PropertyDefinitionTypePlugIn]
    public class LionProviderCollectionProperty : PropertyList<LionProvider>
    {
    }
}
