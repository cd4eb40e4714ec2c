using System.Collections.Generic;
using FenbeRio.EPiServer.Workspace.Models;
using EPiServer.Core;

namespace Garveno.Translate
{
    public class LionJobModel<T> where T:BasicContent
    {
        public readonly string SourceLanguage;
        public readonly string TargetLanguage;
        public readonly string SEOTranslation;
        public readonly string PoReference;
        public readonly string SpecialInstruction;
        public readonly string JobClient;
        public T CurrentJob { get; set; }
        public List<SendProjectAssetModel> Assets { get; set; }

        LionJobModel(){}
        
        public LionJobModel(T currentJob)
        {
            CurrentJob = currentJob;
        }
    }
}
