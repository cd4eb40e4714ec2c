/*
 * Defines the message kinds and the model ReadProjectMessage returns for one queue message. The
 * model keeps the raw message in Source so DeleteMessage can remove it later.
 */
using System;

namespace GarnoNex.Model
{
    /// <summary>
    /// Message kinds set by ConvertGarnoNexMessageToModel. None covers every event it does not
    /// map.
    /// </summary>
    public enum ProjectMessageModelType
    {
        None = 0,
        Update = 1,
        Completion = 2,
        ReadyForReview = 3,
        /// <summary>
        /// Status and Download share their numeric values with Update and ReadyForReview, so each
        /// pair compares equal.
        /// </summary>
        Status = Update,
        Download = ReadyForReview
    }
    public class ProjectMessageModel
    {
		public ProjectMessageModel()
		{
			// -1 marks a message that had no translationPercentage element.
			TranslationPercentage = -1;
		}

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
        public string FreewayID { get; set; }
    }
}
