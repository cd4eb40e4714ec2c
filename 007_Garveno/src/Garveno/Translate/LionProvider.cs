/*
 * Holds one provider row edited in the CMS. The editor stores a single selection string in
 * ProviderIdAndName. The hidden ProviderId and Fullname properties split that string on spaces to
 * recover its first and second parts.
 */
using System;
using EPiServer.Shell.ObjectEditing;
using System.ComponentModel.DataAnnotations;

namespace Garveno.Translate
{
    public class LionProvider
    {
        /// <summary>
        /// The selection factory supplies the choices. The getters below expect each value to have
        /// the form "id name" separated by a single space.
        /// </summary>
        [Display(
    Name = "ProviderName",
    Order = 400)]
        [SelectOne(SelectionFactoryType = typeof(CustomNameClientProviderSelectionFactory))]
        public virtual string ProviderIdAndName { get; set; }

        [Display(
    Name = "Alias",
    Order = 400)]
        public virtual string OtherName { get; set; }

        [ScaffoldColumn(false)]
        public virtual string ProviderId
        {
            // This returns the text before the first space. For "12 Acme" it gives "12". A value
            // with no space is returned whole.
            get
            {
                if (string.IsNullOrEmpty(ProviderIdAndName))
                {
                    return string.Empty;
                }

                var stringArr = ProviderIdAndName.Split(' ');
                if (stringArr.Length == 0)
                {
                    return string.Empty;
                }

                return stringArr[0];
            }
        }

        [ScaffoldColumn(false)]
        public virtual string Fullname
        {
            // This returns only the second space-separated part. "12 Acme" gives "Acme", but "12
            // Acme Ltd" also gives "Acme". A value without a space gives an empty string.
            get
            {
                if (string.IsNullOrEmpty(ProviderIdAndName))
                {
                    return string.Empty;
                }
                var stringArr = ProviderIdAndName.Split(' ');

                if (stringArr.Length < 2)
                {
                    return string.Empty;
                }

                return stringArr[1];
            }
        }
    }
}
