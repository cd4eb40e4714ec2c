/*
 * Carries one queue message about a translation project or asset: identifiers, progress, XML
 * payload, ordering and a delete flag, with the raw queue message kept in Source.
 */
using System;

namespace FenbeRio.EPiServer.Workspace.Models
{
    public class ProjectMessageModel
    {
        public string GarnoNexId { get; set; }
        public string AssetId { get; set; }
        public int TranslationPercentage { get; set; }
        public ProjectMessageModelType Type { get; set; }
        public com.garnonex.queue.model.Message Source { get; set; }
        public bool Delete { get; set; }
        public int Order { get; set; }
        public string XML { get; set; }
        public string AssetNativeId { get; set; }
        public string AssetTaskId { get; set; }
        public string TargetLanguageCode { get; set; }
        /// <summary>
        /// Freeway ID 
        /// </summary>
        public string FreewayID { get; set; }
        public ProjectMessageModel()
        {
            // -1 lies outside 0–100, so an unset percentage stays distinguishable from 0.
            TranslationPercentage = -1;
        }
    }
}
