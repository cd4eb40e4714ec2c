/*
 * Job metadata sent with each asset: the job's fields and its metadata groups. A group is a named
 * list of metadata, each a name, a value and attributes; custom groups (part 003) keep their own
 * fields and list them through getAdditionalMetadataList.
 */
using System.Collections.Generic;
using com.garnonex.model.Event.metadata.impl;

namespace com.garnonex.model.Event.metadata
{
    public interface IAttribute
    {
        string getName();
        string getValue();
    }

    public interface IMetadata
    {
        string getMetadataName();
        string getMetadataValue();
        List<IAttribute> getAttributes();
    }

    public interface IMetadataGroup
    {
        string getGroupName();
        void setGroupName(string groupName);
        List<IMetadata> getAdditionalMetadataList();
    }

    public class JobMetadata
    {
        private string jobId;
        private string jobName;
        private string producerId;
        private string description;
        private string client;
        private string creator;
        private string creatorContact;
        /// <summary>
        /// startDate and dueDate are strings, so they are written exactly as set, not in the
        /// round-trip date form DateTime fields get.
        /// </summary>
        private string startDate;
        private string dueDate;
        private string poReference;
        /// <summary>
        /// Always written, as 0 when never set.
        /// </summary>
        private int assetTaskCount;
        /// <summary>
        /// Starts empty, so addMetadataGroup works on a new instance, and an empty list is still
        /// written as an empty element. Each group is written as an element named by its concrete
        /// type, which lets XmlFields.read rebuild the right group class.
        /// </summary>
        private List<IMetadataGroup> metadataGroups = new List<IMetadataGroup>();

        public void setJobId(string jobId) { this.jobId = jobId; }
        public void setJobName(string jobName) { this.jobName = jobName; }
        public void setProducerId(string producerId) { this.producerId = producerId; }
        public void setDescription(string description) { this.description = description; }
        public void setClient(string client) { this.client = client; }
        public void setCreator(string creator) { this.creator = creator; }
        public void setCreatorContact(string creatorContact) { this.creatorContact = creatorContact; }
        public void setStartDate(string startDate) { this.startDate = startDate; }
        public void setDueDate(string dueDate) { this.dueDate = dueDate; }
        public void setPoReference(string poReference) { this.poReference = poReference; }
        public void setAssetTaskCount(int assetTaskCount) { this.assetTaskCount = assetTaskCount; }
        /// <summary>
        /// Appends in call order. Adding the same group twice lists it twice.
        /// </summary>
        public void addMetadataGroup(IMetadataGroup metadataGroup) { metadataGroups.Add(metadataGroup); }
    }

    public static class MetadataFactory
    {
        /// <summary>
        /// Returns a new, empty JobMetadata on each call.
        /// </summary>
        public static JobMetadata newJobMetadata()
        {
            return new JobMetadata();
        }
    }
}

namespace com.garnonex.model.Event.metadata.impl
{
    public class Attribute : IAttribute
    {
        private string name;
        private string value;

        /// <summary>
        /// Needed for reading. The two-argument constructor removes the implicit parameterless one,
        /// and XmlFields.read builds each attribute with Activator.CreateInstance before filling
        /// its fields.
        /// </summary>
        public Attribute() { }
        public Attribute(string name, string value) { this.name = name; this.value = value; }
        public string getName() { return name; }
        public string getValue() { return value; }
    }

    public class Metadata : IMetadata
    {
        private string metadataName;
        private string metadataValue;
        /// <summary>
        /// addAttribute appends a new Attribute each time, so repeated names are all kept, in
        /// order.
        /// </summary>
        private List<IAttribute> attributes = new List<IAttribute>();

        public string getMetadataName() { return metadataName; }
        public void setMetadataName(string metadataName) { this.metadataName = metadataName; }
        public string getMetadataValue() { return metadataValue; }
        public void setMetadataValue(string metadataValue) { this.metadataValue = metadataValue; }
        /// <summary>
        /// Returns the instance's own list, so changes made through it change this metadata's
        /// attributes.
        /// </summary>
        public List<IAttribute> getAttributes() { return attributes; }
        public void addAttribute(string name, string value) { attributes.Add(new Attribute(name, value)); }
    }

    /// <summary>
    /// Concrete groups supply their own storage through these abstract members. transferFrom below
    /// works only through them.
    /// </summary>
    public abstract class BaseMetadataGroup : IMetadataGroup
    {
        public abstract string getGroupName();
        public abstract void setGroupName(string groupName);
        public abstract List<IMetadata> getAdditionalMetadataList();
        public abstract void addMetadataToGroup(IMetadata metadata);

        /// <summary>
        /// Takes over the metadata another group lists.
        /// </summary>
        public void transferFrom(IMetadataGroup metadataGroup)
        {
            // Passes each metadata of the other group, in its list order, to this group's
            // addMetadataToGroup. The objects are shared, not copied, and nothing is removed from
            // the other group here.
            foreach (IMetadata metadata in metadataGroup.getAdditionalMetadataList())
            {
                addMetadataToGroup(metadata);
            }
        }
    }
}
