/*
 * Carries a single service string as a metadata group under a fixed group name.
 * getAdditionalMetadataList emits it as one Service entry, and addMetadataToGroup reads it back.
 * The static helpers recognise a group by its name and copy a matching one into a new instance
 * through the inherited transferFrom, returning null otherwise.
 */
using System;
using System.Collections.Generic;
using com.garnonex.model.Event.metadata.impl;

namespace com.garnonex.model.Event.metadata.custom.ondemand
{
    public class OnDemandMetadataGroup : BaseMetadataGroup
    {
        public static string OnDemandGroupName = "GarveNo_OnDemand_Metadata";

        /// <summary>
        /// Starts empty, so an unset service is emitted as an empty value rather than null.
        /// </summary>
        private string m_Service = "";

        public OnDemandMetadataGroup() { }

        // overriden interface functions
        public override string getGroupName()
        {
            // Always returns the static name; setGroupName below cannot change it.
            return OnDemandGroupName;
        }

        public override void setGroupName(string groupName)
        {
            // OnDemandGroupName shouldn't be reset
        }

        public String getService() { return m_Service; }
        public void setService(String service) { m_Service = service; }


        public override List<IMetadata> getAdditionalMetadataList()
        {
            // Always yields exactly one entry, even when the service is empty.
            List<IMetadata> additionalMetadataList = new List<IMetadata>();
            
            Metadata serviceMetadata = new Metadata();
            serviceMetadata.setMetadataName("Service");
            serviceMetadata.setMetadataValue(m_Service);
            additionalMetadataList.Add(serviceMetadata);

            return additionalMetadataList;
        }

        public static bool isOnDemandMetadataGroup(IMetadataGroup metadataGroup)
        {
            // Uses an exact, case-sensitive comparison, and a null name counts as no match.
            if (metadataGroup.getGroupName() != null && metadataGroup.getGroupName().Equals(OnDemandGroupName))
            {    
                return true;
            }
            return false;
        }

        public static OnDemandMetadataGroup convert2OnDemandMetadataGroup(IMetadataGroup metadataGroup)
        {
            // Returns null for a group with any other name, so callers must check the result.
            if (isOnDemandMetadataGroup(metadataGroup))
            {
                OnDemandMetadataGroup onDemandMetadataGroup = new OnDemandMetadataGroup();
                onDemandMetadataGroup.transferFrom(metadataGroup);

                return onDemandMetadataGroup;
            }

            return null;
        }

        public override void addMetadataToGroup(IMetadata metadata)
        {
            // Any entry not named exactly Service is ignored, which leaves the stored value
            // unchanged.
            if (metadata.getMetadataName() != null && metadata.getMetadataName().Equals("Service"))
            {
                m_Service = metadata.getMetadataValue();
            }
        }
    }
}
