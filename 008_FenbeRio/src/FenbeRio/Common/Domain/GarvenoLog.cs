/*
 * Stored log record that ties an event type and message to a project, asset, procedure and user,
 * on top of the inherited key and timestamps.
 */
namespace FenbeRio.Common.Domain
{
   public class GarvenoLog : BaseModel
   {
      public string ProjectId { get; set; }

      public string ProjectName { get; set; }

      public string AssetId { get; set; }

      public string Procedure { get; set; }

      public string EventType { get; set; }

      public string LogMessage { get; set; }

      public string UserName { get; set; }
   }
}
