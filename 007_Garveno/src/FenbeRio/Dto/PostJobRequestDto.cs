namespace FenbeRio.Dto
{
    using System;

    using SyneRex.ContentApi.Models;

    /// <summary>
    /// Post job request
    /// </summary>
    public class PostJobRequestDto
    {
        /// <summary>
        /// Job name
        /// </summary>
        public string JobName { get; set; }

        /// <summary>
        /// Translation order reference
        /// </summary>
        public string PoReference { get; set; }

        /// <summary>
        /// Provider Id
        /// </summary>
        public string ProviderId { get; set; }

        /// <summary>
        /// Name of connector
        /// </summary>
        public string ConnectorName { get; set; }

        /// <summary>
        /// Version of connector
        /// </summary>
        public string ConnectorVersion { get; set; }

        /// <summary>
        /// Due date
        /// </summary>
        public DateTime DueDate { get; set; }

        /// <summary>
        /// Should it be quoted before translation
        /// </summary>
        public bool ShouldQuote { get; set; }

        /// <summary>
        /// Type of the service
        /// </summary>
        public string ServiceType { get; set; }

        /// <summary>
        /// Additional properties
        /// </summary>
        public ExtendedMetadata ExtendedMetadata { get; set; }
    }
}
