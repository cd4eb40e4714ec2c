/*
 * Holds the inclusive date range and event type used to filter Garveno log records.
 */
namespace FenbeRio.Common.Models
{
    using System;

    public class LogSearchCriteria
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string ProjectName { get; set; }
        public string LogType { get; set; }
    }
}
