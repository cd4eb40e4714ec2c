/*
 * Contract for storing log records and fetching the ones that match given search criteria.
 */
using FenbeRio.Common.Domain;
using FenbeRio.Common.Models;
using System.Collections.Generic;

namespace FenbeRio.Common.Services
{
   public interface IGarvenoLogService
   {
      void SaveGarvenoLog(GarvenoLog garvenoLog);
      List<GarvenoLog> GetGarvenoLogs(LogSearchCriteria logSearchCriteria);
   }
}
