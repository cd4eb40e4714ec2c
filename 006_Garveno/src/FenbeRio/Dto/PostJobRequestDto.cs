/*
 * Holds the fields of a job submission as settable properties with no logic; ExtendedMetadata
 * resolves through the imported FenbeRio.Optimizely.ContentApi.Models namespace.
 */
using FenbeRio.Optimizely.ContentApi.Models;
using System;


namespace FenbeRio.Dto
{
    public class PostJobRequestDto
    {
        public string JobName { get; set; }
        public string PoReference { get; set; }
        public string ProviderId { get; set; }
        public string ConnectorName { get; set; }
        public string ConnectorVersion { get; set; }
        /// <summary>
        /// DueDate is a non-nullable DateTime, so when it is never set it stays DateTime.MinValue.
        /// </summary>
        public DateTime DueDate { get; set; }
        public bool ShouldQuote { get; set; }
        public string ServiceType { get; set; }
        public ExtendedMetadata ExtendedMetadata { get; set; }
    }
}
