/*
 * Carries log search filters: a From-To time window, a project name and a log type.
 */
using System;

namespace FenbeRio.Optimizely.Common.Models
{
    public class LogSearchCriteria
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string ProjectName { get; set; }
        public string LogType { get; set; }
    }
}
