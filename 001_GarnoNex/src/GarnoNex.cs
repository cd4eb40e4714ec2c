/*
 * Turns incoming platform events into HandleResult values for the service layer.
 * GarnoNexReceiver.ReceiveEvent picks a handler by the event's runtime type. The three review
 * handlers fetch the latest asset-task file through the storage client, decode it into
 * HandleResult.XML and send a reply event through the shared ProducerSender. The status handlers
 * only copy fields. GarnoNexService.Connect hands in the context, storage client and sender, so a
 * receiver shares the service's connection.
 */
using System;
using System.Text;
using System.Linq;
using com.garnonex.model.Event;
using com.garnonex.model;
using com.garnonex.util;
using com.garnonex.queue.model;
using GarnoNex.Model;
using com.garnonex.service.Event;
using com.garnonex.provider;
using com.garnonex.queue.service.sqs;
using com.garnonex.storage.service.s3;

namespace GarnoNex
{
    #region Receiver
    /// <summary>
    /// Creates none of its own clients; when built by Connect, its downloads and replies go through
    /// the same storage client and sender the owning service uses.
    /// </summary>
    public class GarnoNexReceiver : IGarnoNexReceiver
    {
        private ConnectionContext _context;
        private com.garnonex.storage.service.StorageClientService _storageClientService;
        private ProducerSender _sender;
        private readonly IMyLogger _mylog;

        /// <summary>
        /// The logger is used before any field is set, so it must be non-null on entry.
        /// </summary>
        public GarnoNexReceiver(ConnectionContext context, com.garnonex.storage.service.StorageClientService storageClientService, ProducerSender sender, IMyLogger mylog)
        {
            _mylog = mylog;
            _mylog.LogInfo("Initialized.");
            _context = context;
            _storageClientService = storageClientService;
            _sender = sender;
        }

        /// <summary>
        /// Entry point for every event. An unrecognised type gets a failure result with
        /// CanDeleteMessage true, so a caller may discard an event that cannot be routed instead of
        /// retrying it.
        /// </summary>
        public HandleResult ReceiveEvent(IEvent cttEvent)
        {
            _mylog.LogInfo("Recieving event from Garveno.");
            // The checks run top to bottom, so an event that matches more than one listed type
            // goes to the first match.
            if (cttEvent is com.garnonex.model.Event.platform.CompletedProject)
                return HandleEvent((com.garnonex.model.Event.platform.CompletedProject)cttEvent);
            else if (cttEvent is com.garnonex.model.Event.platform.UpdatedAssetTaskState)
                return HandleEvent((com.garnonex.model.Event.platform.UpdatedAssetTaskState)cttEvent);
            else if (cttEvent is com.garnonex.model.Event.platform.ProcessingError)
                return HandleEvent((com.garnonex.model.Event.platform.ProcessingError)cttEvent);
            else if (cttEvent is com.garnonex.model.Event.platform.ReviewAssetTask)
                return HandleEvent((com.garnonex.model.Event.platform.ReviewAssetTask)cttEvent);
            else if (cttEvent is com.garnonex.model.Event.platform.ReviewUpdatedAssetTask)
                return HandleEvent((com.garnonex.model.Event.platform.ReviewUpdatedAssetTask)cttEvent);
            else if (cttEvent is com.garnonex.model.Event.platform.ReviewTranslationCorrectionAssetTask)
                return HandleEvent((com.garnonex.model.Event.platform.ReviewTranslationCorrectionAssetTask)cttEvent);
            else
                return new HandleResult() { Success = false, CanDeleteMessage = true, ErrorMessage = "Can't identify the Event Type." };
        }

        /// <summary>
        /// Records only the type name. Success and CanDeleteMessage keep their false defaults, and
        /// the caller classifies the event by that type string.
        /// </summary>
        private static HandleResult HandleEvent(com.garnonex.model.Event.platform.CompletedProject cttEvent)
        {
            HandleResult result = new HandleResult() { Type = cttEvent.GetType().ToString() };
            return result;
        }

        /// <summary>
        /// Copies the reported percentage and native state into the result; nothing is downloaded
        /// or sent back for this event.
        /// </summary>
        private static HandleResult HandleEvent(com.garnonex.model.Event.platform.UpdatedAssetTaskState cttEvent)
        {
            HandleResult result = new HandleResult()
            {
                Type = cttEvent.GetType().ToString(),
                TranslationPercentage = cttEvent.getTranslationPercentage(),
                TranslationStatus = cttEvent.getNativeState(),
                CanDeleteMessage = true,
                Success = true
            };

            return result;
        }

        private static HandleResult HandleEvent(com.garnonex.model.Event.platform.ProcessingError cttEvent)
        {
            HandleResult result = new HandleResult() { Type = cttEvent.GetType().ToString() };
            return result;
        }

        /// <summary>
        /// Downloads the reviewed file, logs its full text, then approves the task with an empty
        /// review note. Success is set only after the send, so an exception from the download or
        /// the send reaches the caller with no result.
        /// </summary>
        private HandleResult HandleEvent(com.garnonex.model.Event.platform.ReviewAssetTask cttEvent)
        {
            HandleResult result = new HandleResult() { Type = cttEvent.GetType().ToString() };

            string targetDir = _context.getTargetDirectory();
            string assetTaskId = cttEvent.getAssetTaskId();
            string targetLanguage = cttEvent.getTargetLanguageCode();

            // Fetches the newest stored version of the task's file as raw bytes, looked up by the
            // asset task ID.
            byte[] buffer = _storageClientService.downloadLatestAssetTaskVersion_Bytes(cttEvent.getAssetTaskId());

            // Decodes as UTF-8 first; the check below replaces this text only when the bytes begin
            // with the UTF-16 little-endian byte order mark.
            var utf8WithoutBom = new UTF8Encoding(false);
            result.XML = utf8WithoutBom.GetString(buffer);

            // If we have a Unicode file...
            if (buffer[0] == 0xFF && buffer[1] == 0xFE)
            {
                // FF FE is the UTF-16 little-endian byte order mark, the encoding Encoding.Unicode
                // reads, so the whole buffer is decoded again as two-byte units.
                result.XML = System.Text.Encoding.Unicode.GetString(buffer);
            }

            _mylog.LogInfo(string.Format("Contents of asset {0} with target language {1} = {2}", assetTaskId, targetLanguage, result.XML));

            // The approval carries the review event's task ID and file extension, plus a fresh
            // event ID and the local creation time.
            com.garnonex.model.Event.producer.ApproveAssetTask approveEvent = new com.garnonex.model.Event.producer.ApproveAssetTask();
            approveEvent.setAssetTaskId(cttEvent.getAssetTaskId());
            approveEvent.setFileExt(cttEvent.getFileExt());
            approveEvent.setReviewNote("");
            approveEvent.setEventId(IdGenerator.createId());
            approveEvent.setCreateDate(DateTime.Now);

            // Uses the two-argument sendEvent overload, unlike the other two handlers, which call
            // the one-argument form.
            _sender.sendEvent(approveEvent, "");
            result.Success = true;
            result.CanDeleteMessage = true;

            return result;
        }

        /// <summary>
        /// Decodes the downloaded file as UTF-8 only, with no byte order mark check. It then
        /// acknowledges receipt with an event that carries just the task ID, a new event ID and a
        /// timestamp.
        /// </summary>
        private HandleResult HandleEvent(com.garnonex.model.Event.platform.ReviewUpdatedAssetTask cttEvent)
        {
            HandleResult result = new HandleResult() { Type = cttEvent.GetType().ToString() };

            byte[] buffer = _storageClientService.downloadLatestAssetTaskVersion_Bytes(cttEvent.getAssetTaskId());
            var utf8WithoutBom = new UTF8Encoding(false);
            result.XML = utf8WithoutBom.GetString(buffer);

            com.garnonex.model.Event.producer.ReceivedUpdatedAssetTask approveEvent = new com.garnonex.model.Event.producer.ReceivedUpdatedAssetTask();
            approveEvent.setAssetTaskId(cttEvent.getAssetTaskId());
            approveEvent.setEventId(IdGenerator.createId());
            approveEvent.setCreateDate(DateTime.Now);

            _sender.sendEvent(approveEvent);
            result.Success = true;
            result.CanDeleteMessage = true;

            return result;
        }

        /// <summary>
        /// Same download and UTF-8 decode as above, then acknowledges the correction with the task
        /// ID, file extension and an empty review note.
        /// </summary>
        private HandleResult HandleEvent(com.garnonex.model.Event.platform.ReviewTranslationCorrectionAssetTask cttEvent)
        {
            HandleResult result = new HandleResult() { Type = cttEvent.GetType().ToString() };
            string targetDir = _context.getTargetDirectory();

            byte[] buffer = _storageClientService.downloadLatestAssetTaskVersion_Bytes(cttEvent.getAssetTaskId());
            var utf8WithoutBom = new UTF8Encoding(false);
            result.XML = utf8WithoutBom.GetString(buffer);

            com.garnonex.model.Event.producer.ReceivedTranslationCorrectionAssetTask approveEvent = new com.garnonex.model.Event.producer.ReceivedTranslationCorrectionAssetTask();
            approveEvent.setAssetTaskId(cttEvent.getAssetTaskId());
            approveEvent.setEventId(IdGenerator.createId());
            approveEvent.setFileExt(cttEvent.getFileExt());
            approveEvent.setReviewNote("");
            approveEvent.setCreateDate(DateTime.Now);

            _sender.sendEvent(approveEvent);
            result.Success = true;
            result.CanDeleteMessage = true;

            return result;
        }
    }

    /// <summary>
    /// Outcome of one handled event. Type holds the event's full class name from
    /// GetType().ToString(), which GarnoNexService compares against typeof(...).ToString() to
    /// classify messages.
    /// </summary>
    public class HandleResult
    {
        /// <summary>
        /// Both flags start false, so a handler that sets neither reports a failure and a message
        /// that should not be deleted.
        /// </summary>
        public HandleResult()
        {
            CanDeleteMessage = false;
            Success = false;
        }

        public bool Success { get; set; }
        public bool CanDeleteMessage { get; set; }
        public string ErrorMessage { get; set; }
        public string Message { get; set; }
        public string Type { get; set; }
        public int TranslationPercentage { get; set; }
        public string TranslationStatus { get; set; }
        public string XML { get; set; }
    }

    /// <summary>
    /// Throws NotImplementedException on any call.
    /// </summary>
    public class GarnoNexTestReceiver : IGarnoNexReceiver
    {
        public HandleResult ReceiveEvent(IEvent cttEvent)
        {
            throw new NotImplementedException();
        }
    }
    #endregion
}
