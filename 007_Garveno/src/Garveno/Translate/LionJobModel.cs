/*
 * Carries a job of a BasicContent-derived type together with its language pair, request metadata
 * and the list of assets to send. The job is set through the public constructor.
 */
using System.Collections.Generic;
using FenbeRio.EPiServer.Workspace.Models;
using EPiServer.Core;

namespace Garveno.Translate
{
    public class LionJobModel<T> where T:BasicContent
    {
        public string SourceLanguage;
        public string TargetLanguage;
        public string SEOTranslation;
        public string PoReference;
        public string SpecialInstruction;
        public string JobClient;
        public T CurrentJob { get; set; }
        public List<SendProjectAssetModel> Assets { get; set; }

        /// <summary>
        /// A private parameterless constructor, so outside code must supply the current job when
        /// creating the model.
        /// </summary>
        LionJobModel(){}
        
        public LionJobModel(T currentJob)
        {
            CurrentJob = currentJob;
        }
    }
}
