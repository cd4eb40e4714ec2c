/*
 * Holds the API endpoint URLs, auth provider, grant type and client credentials, with equality
 * based only on the credential pair.
 */
namespace FenbeRio.Optimizely.ContentApi.Models
{
    public class ApiSetting
    {
        public string RestUrl { get; set; }
        public string AuthProvider { get; set; }
        public string OAuthRestUrl { get; set; }
        public string Client_Id { get; set; }
        public string Client_Secret { get; set; }
        public string Grant_Type { get; set; }

        public override bool Equals(object obj)
        {
            ApiSetting item = obj as ApiSetting;
            if (item == null)
            {
                return false;
            }
            // Only client id and secret decide equality, compared ordinally, so settings differing
            // only in URLs still compare equal.
            return string.Equals(this.Client_Id, item.Client_Id)
                   && string.Equals(this.Client_Secret, item.Client_Secret);
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal settings hash alike; a null field
            // contributes zero.
            int hash = this.Client_Id == null ? 0 : this.Client_Id.GetHashCode();
            return (hash * 397) ^ (this.Client_Secret == null ? 0 : this.Client_Secret.GetHashCode());
        }
    }
}
