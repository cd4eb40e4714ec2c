/*
 * One asset that SendProject turns into a CreateAsset event: its IDs, name, file bytes and target
 * languages.
 */
using Garveno.Translate.Xml;
using System.Xml.Serialization;

namespace GarnoNex.Model
{
    public class SendProjectAssetModel
    {
        private string _targetLanguage;
        private string[] _targetLanguages;
        public string EPiServerPageID { get; set; }
        public string Name { get; set; }
        public byte[] FileBytes { get; set; }

        public IAssetDtoType Asset { get; set; }
        public string AssetID { get; set; }
        public string[] TargetLanguages
        {
            get
            {
                return _targetLanguages;
            }
            set
            {
                _targetLanguages = value;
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
                // Setting one language replaces TargetLanguages with a one-element array. Setting
                // TargetLanguages afterwards leaves TargetLanguage as it was, so the two can
                // disagree.
                _targetLanguage = value;
                _targetLanguages = new string[] { _targetLanguage };
            }
        }
    }
}
