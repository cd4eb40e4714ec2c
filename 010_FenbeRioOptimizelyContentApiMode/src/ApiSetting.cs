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
            return this.Client_Id.Equals(item.Client_Id)
                   && this.Client_Secret.Equals(item.Client_Secret);
        }
    }
}
