/*
 * Events exchanged with the platform as queue messages: an event is its fields as XML (see
 * XmlFields), and fromXml builds the event class that the root element names.
 */
using System;
using System.Xml.Linq;
using com.garnonex.util;

namespace com.garnonex.model.Event
{
    /// <summary>
    /// The string toXml returns is what ProducerSender puts on the queue as a message body.
    /// AbsEvent is the implementation shown here.
    /// </summary>
    public interface IEvent
    {
        string toXml();
    }

    public abstract class AbsEvent : IEvent
    {
        /// <summary>
        /// eventId and createDate are written like any other field, and nothing here fills them. A
        /// sender sets them before toXml. An unset createDate still goes out, as DateTime.MinValue
        /// in round-trip form: 0001-01-01T00:00:00.0000000.
        /// </summary>
        private string eventId;
        private DateTime createDate;

        public string getEventId() { return eventId; }
        public void setEventId(string eventId) { this.eventId = eventId; }
        public DateTime getCreateDate() { return createDate; }
        public void setCreateDate(DateTime createDate) { this.createDate = createDate; }

        /// <summary>
        /// XmlFields.write names the root after the full type name, for example
        /// com.garnonex.model.Event.platform.ReviewAssetTask, and writes one element per private
        /// field. Null strings are omitted. Renaming a field or moving a class to another namespace
        /// therefore changes the XML the receiving side has to parse.
        /// </summary>
        public string toXml()
        {
            return XmlFields.write(this).ToString();
        }

        /// <summary>
        /// Malformed text throws XmlException. A root that names no loaded type throws
        /// TypeLoadException, and a type that is not an AbsEvent throws InvalidCastException.
        /// Elements with no matching field are ignored, and fields with no element keep their
        /// defaults.
        /// </summary>
        public static AbsEvent fromXml(string xml)
        {
            return (AbsEvent)XmlFields.read(XElement.Parse(xml));
        }
    }

    /// <summary>
    /// Healthy is the only member and the zero value, so a heartbeat whose health state was never
    /// set is still written as Healthy.
    /// </summary>
    public enum HealthState { Healthy }

    public class HeartBeat : AbsEvent
    {
        /// <summary>
        /// Fields that have only a setter, such as signature, still appear in the XML, because
        /// XmlFields reads the fields themselves and not the accessors.
        /// </summary>
        private string signature;
        private DateTime sessionStartTime;
        private HealthState healthState;
        private string hostName;
        private string ip;
        private string sourceAccountId;
        private string targetAccountId;

        public void setSignature(string signature) { this.signature = signature; }
        public void setSessionStartTime(DateTime sessionStartTime) { this.sessionStartTime = sessionStartTime; }
        public void setHealthState(HealthState healthState) { this.healthState = healthState; }
        public void setHostName(string hostName) { this.hostName = hostName; }
        public void setIP(string ip) { this.ip = ip; }
        public string getSourceAccountId() { return sourceAccountId; }
        public void setSourceAccountId(string sourceAccountId) { this.sourceAccountId = sourceAccountId; }
        public void setTargetAccountId(string targetAccountId) { this.targetAccountId = targetAccountId; }
    }
}

namespace com.garnonex.model.Event.platform
{
    /// <summary>
    /// What the platform's asset task events carry. The event classes below derive from it side by
    /// side, so none of them is taken for another.
    /// </summary>
    public abstract class AbsAssetTaskEvent : AbsEvent
    {
        /// <summary>
        /// These are written after a subclass's own fields and before eventId and createDate, since
        /// XmlFields walks from the most derived type up to AbsEvent.
        /// </summary>
        private string projectId;
        private string assetId;
        private string assetNativeId;
        private string assetTaskId;
        private string targetLanguageCode;
        private string fileExt;

        public void setProjectId(string projectId) { this.projectId = projectId; }
        public void setAssetId(string assetId) { this.assetId = assetId; }
        public void setAssetNativeId(string assetNativeId) { this.assetNativeId = assetNativeId; }
        public string getAssetTaskId() { return assetTaskId; }
        public void setAssetTaskId(string assetTaskId) { this.assetTaskId = assetTaskId; }
        public string getTargetLanguageCode() { return targetLanguageCode; }
        public void setTargetLanguageCode(string targetLanguageCode) { this.targetLanguageCode = targetLanguageCode; }
        public string getFileExt() { return fileExt; }
        public void setFileExt(string fileExt) { this.fileExt = fileExt; }
    }

    /// <summary>
    /// These three classes add no fields. Only the root element's type name tells the receiver
    /// which of them an event is.
    /// </summary>
    public class ReviewAssetTask : AbsAssetTaskEvent { }

    public class ReviewUpdatedAssetTask : AbsAssetTaskEvent { }

    public class ReviewTranslationCorrectionAssetTask : AbsAssetTaskEvent { }

    public class UpdatedAssetTaskState : AbsAssetTaskEvent
    {
        /// <summary>
        /// An int is never null, so it is always written, as 0 when never set.
        /// </summary>
        private int translationPercentage;
        private string nativeState;
        private string notes;

        public int getTranslationPercentage() { return translationPercentage; }
        public void setTranslationPercentage(int translationPercentage) { this.translationPercentage = translationPercentage; }
        public string getNativeState() { return nativeState; }
        public void setNativeState(string nativeState) { this.nativeState = nativeState; }
        public void setNotes(string notes) { this.notes = notes; }
    }

    public class CompletedProject : AbsEvent
    {
        /// <summary>
        /// Together with eventId and createDate, projectId is all this event carries.
        /// </summary>
        private string projectId;

        public void setProjectId(string projectId) { this.projectId = projectId; }
    }

    public class ProcessingError : AbsEvent
    {
        private string projectId;
        private string assetId;
        private string errorMessage;

        public void setProjectId(string projectId) { this.projectId = projectId; }
        public void setAssetId(string assetId) { this.assetId = assetId; }
        public string getErrorMessage() { return errorMessage; }
        public void setErrorMessage(string errorMessage) { this.errorMessage = errorMessage; }
    }

    /// <summary>
    /// Its XML holds assetTaskId, then ProcessingError's fields, then AbsEvent's. fromXml rebuilds
    /// it as an AssetTaskProcessingError, which is also a ProcessingError.
    /// </summary>
    public class AssetTaskProcessingError : ProcessingError
    {
        private string assetTaskId;

        public void setAssetTaskId(string assetTaskId) { this.assetTaskId = assetTaskId; }
    }
}

namespace com.garnonex.model.Event.producer
{
    using com.garnonex.model.Event.metadata;
    using com.garnonex.model.enm;

    /// <summary>
    /// Events from this namespace are ones the producer sends. CreateAsset's file is uploaded
    /// before its message, through ProducerSender.sendEvent with data.
    /// </summary>
    public class ApproveAssetTask : AbsEvent
    {
        private string assetTaskId;
        private string fileExt;
        private string reviewNote;

        public string getAssetTaskId() { return assetTaskId; }
        public void setAssetTaskId(string assetTaskId) { this.assetTaskId = assetTaskId; }
        public void setFileExt(string fileExt) { this.fileExt = fileExt; }
        public void setReviewNote(string reviewNote) { this.reviewNote = reviewNote; }
    }

    public class ReceivedUpdatedAssetTask : AbsEvent
    {
        private string assetTaskId;

        public void setAssetTaskId(string assetTaskId) { this.assetTaskId = assetTaskId; }
    }

    public class ReceivedTranslationCorrectionAssetTask : AbsEvent
    {
        private string assetTaskId;
        private string fileExt;
        private string reviewNote;

        public void setAssetTaskId(string assetTaskId) { this.assetTaskId = assetTaskId; }
        public void setFileExt(string fileExt) { this.fileExt = fileExt; }
        public void setReviewNote(string reviewNote) { this.reviewNote = reviewNote; }
    }

    public class CancelProject : AbsEvent
    {
        private string projectId;

        public string getProjectId() { return projectId; }
        public void setProjectId(string projectId) { this.projectId = projectId; }

        /// <summary>
        /// Static form of toXml that returns the same string. The same holds for RanderToXML on
        /// CreateAsset and SubmitProject.
        /// </summary>
        public static string RanderToXML(CancelProject cancelProject) { return cancelProject.toXml(); }
    }

    public class CreateAsset : AbsEvent
    {
        private string assetId;
        private string projectId;
        private string assetNativeId;
        private string name;
        private string tags;
        /// <summary>
        /// Enums are written by member name. An unset contentType or fileType is the zero member,
        /// written as text or x_ASCII.
        /// </summary>
        private ContentType contentType;
        private FileType fileType;
        private string fileExt;
        private string sourceLanguageCode;
        /// <summary>
        /// Each code is written as a child value element, for example de-de. A null array is left
        /// out. Every entry must be non-null, since XmlFields calls GetType on each item.
        /// </summary>
        private string[] targetLanguageCodes;
        /// <summary>
        /// Written nested: a jobMetadata element that contains an element named
        /// com.garnonex.model.Event.metadata.JobMetadata, which holds the job's own fields.
        /// </summary>
        private JobMetadata jobMetadata;

        public string getAssetId() { return assetId; }
        public void setAssetId(string assetId) { this.assetId = assetId; }
        public string getProjectId() { return projectId; }
        public void setProjectId(string projectId) { this.projectId = projectId; }
        public string getAssetNativeId() { return assetNativeId; }
        public void setAssetNativeId(string assetNativeId) { this.assetNativeId = assetNativeId; }
        public void setName(string name) { this.name = name; }
        public void setTags(string tags) { this.tags = tags; }
        public void setContentType(ContentType contentType) { this.contentType = contentType; }
        public void setFileType(FileType fileType) { this.fileType = fileType; }
        public string getFileExt() { return fileExt; }
        public void setFileExt(string fileExt) { this.fileExt = fileExt; }
        public void setSourceLanguageCode(string sourceLanguageCode) { this.sourceLanguageCode = sourceLanguageCode; }
        public string[] getTargetLanguageCodes() { return targetLanguageCodes; }
        public void setTargetLanguageCodes(string[] targetLanguageCodes) { this.targetLanguageCodes = targetLanguageCodes; }
        public void setJobMetadata(JobMetadata jobMetadata) { this.jobMetadata = jobMetadata; }

        public static string RanderToXML(CreateAsset createAsset) { return createAsset.toXml(); }
    }

    public class SubmitProject : AbsEvent
    {
        private string projectId;
        private string projectNativeId;
        private string name;
        private string tags;
        private string description;
        /// <summary>
        /// Written in round-trip form, and parsed back with its DateTimeKind kept.
        /// </summary>
        private DateTime deadline;

        public string getProjectId() { return projectId; }
        public void setProjectId(string projectId) { this.projectId = projectId; }
        public void setProjectNativeId(string projectNativeId) { this.projectNativeId = projectNativeId; }
        public void setName(string name) { this.name = name; }
        public void setTags(string tags) { this.tags = tags; }
        public void setDescription(string description) { this.description = description; }
        public void setDeadline(DateTime deadline) { this.deadline = deadline; }

        public static string RanderToXML(SubmitProject submitProject) { return submitProject.toXml(); }
    }
}
