/*
 * Describes one asset to send for translation: its job and CMS ids, name, file bytes, serialized
 * form and target languages. The setters keep the single-language and array-language properties in
 * step.
 */
using Garveno.Translate.Xml;

namespace FenbeRio.EPiServer.Workspace.Models
{
    public class SendProjectAssetModel
    {
        private string _targetLanguage;

        private string[] _targetLanguages;

        public string CmsJobId { get; set; }

        public int CmsAssetId { get; set; }

        public string Name { get; set; }

        public byte[] FileBytes { get; set; }

        public IAssetDtoType Asset { get; set; }

        public string TargetNativeAssetID { get; set; }

        public string[] TargetLanguages
        {
            get
            {
                return _targetLanguages;
            }

            set
            {
                _targetLanguages = value;

                // A null or empty array leaves the previous single language in place.
                if (value != null && value.Length > 0)
                {
                    _targetLanguage = value[0];
                }
            }
        }

        public string TargetLanguage
        {
            get
            {
                return _targetLanguage;
            }

            set
            {
                _targetLanguage = value;
                // Setting null yields a one-element array that holds null.
                _targetLanguages = new[] { _targetLanguage };
            }
        }
    }
}
