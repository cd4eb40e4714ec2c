/*
 * Stores Garveno translation-project log records through the injected repository and reads them
 * back newest first. Reads can be narrowed by date range and event type. A save adds the record
 * and commits it in the same call. A failure in either step is written to the log and goes no
 * further.
 */
namespace FenbeRio.Common.Services
{
    using Integrated.Core;

    using FenbeRio.Common.Domain;
    using FenbeRio.Common.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EPiServer.Logging;
    using EPiServer.ServiceLocation;


    /// <summary>
    /// Registers the class with the service locator, so code asking for IGarvenoLogService receives
    /// this implementation.
    /// </summary>
    [ServiceConfiguration(ServiceType = typeof(IGarvenoLogService))]
    public class GarvenoLogService : BaseService, IGarvenoLogService
    {
        private readonly IServiceRepository _sqlRepository;

        public GarvenoLogService(IServiceRepository sqlRepository)
        {
            _sqlRepository = sqlRepository;
        }

        /// <summary>
        /// Failures are logged and swallowed, so callers never learn a save failed; garvenoLog
        /// must not be null or the catch block itself throws.
        /// </summary>
        public void SaveGarvenoLog(GarvenoLog garvenoLog)
        {
            try
            {
                // Create only stages the record; it is persisted when SaveChanges runs on the next
                // line.
                _sqlRepository.Create(garvenoLog);
                _sqlRepository.SaveChanges();
            }
            catch (Exception ex)
            {
                _log.Error(
                         "SaveGarvenoLog::Cannot save log for Garveno's translation project: [" + garvenoLog.ProjectId + "]",
                         ex);
            }
        }

        /// <summary>
        /// Null criteria return every log. Otherwise a record must fall between From and To
        /// inclusive and have an EventType exactly equal to LogType. For example, a record created
        /// exactly at To is kept, but one a moment later is not.
        /// </summary>
        public List<GarvenoLog> GetGarvenoLogs(LogSearchCriteria logSearchCriteria)
        {
            // This predicate reads From and To only when criteria are given.
            Func<GarvenoLog, bool> predicate = r => logSearchCriteria == null
                                                        || (r.Created >= logSearchCriteria.From
                                                        && r.Created <= logSearchCriteria.To);

            // When criteria are present, this predicate replaces the first one and adds the
            // event-type match.
            if (logSearchCriteria != null)
            {
                predicate = r => r.Created >= logSearchCriteria.From
                                 && r.Created <= logSearchCriteria.To
                                 && r.EventType == logSearchCriteria.LogType;
            }

            // The predicate is a Func, so Where runs in memory over every record the repository
            // returns, and the sort happens after filtering.
            return _sqlRepository.List<GarvenoLog>(r => true)
                    .Where(predicate)
                    .OrderByDescending(r => r.Created).ToList();
        }
    }
}
