/*
 * Holds a special-instruction string and three numbered analysis-code name/value pairs as a
 * metadata group with a fixed group name. getAdditionalMetadataList turns the fields into Metadata
 * entries. addMetadataToGroup reads entries with the same names and attribute keys back into the
 * fields. The static helpers test an IMetadataGroup by its group name and, on a match, build a new
 * instance and pass the source to the inherited transferFrom.
 */
using System;
using System.Collections.Generic;
using com.garnonex.model.Event.metadata.impl;

namespace com.garnonex.model.Event.metadata.custom.Freeway
{
    public class FreewayMetadataGroup : BaseMetadataGroup
    {
        /// <summary>
        /// isFreewayMetadataGroup compares group names against this value with an exact,
        /// case-sensitive match, so the same name in different casing is not recognised.
        /// </summary>
        public static string FreewayGroupName = "GarveNo_Metadata";

        /// <summary>
        /// Every field starts as an empty string, so a fresh group emits entries with empty values
        /// rather than nulls; the setters and addMetadataToGroup still store whatever they are
        /// given, null included.
        /// </summary>
        private string m_SpecialInstruction = "";
        private string m_AnalysisCode1_Name = "";
        private string m_AnalysisCode1_Value = "";
        private string m_AnalysisCode2_Name = "";
        private string m_AnalysisCode2_Value = "";
        private string m_AnalysisCode3_Name = "";
        private string m_AnalysisCode3_Value = "";

        public FreewayMetadataGroup() { }

        // overriden interface functions
        public override string getGroupName()
        {
            // Returns the static name whatever was passed to setGroupName, so every instance
            // reports the same group.
            return FreewayGroupName;
        }

        /// <summary>
        /// Intentionally does nothing: callers get no error and see no change.
        /// </summary>
        public override void setGroupName(string groupName)
        {
            // FreewayGroupName shouldn't be reset
        }

        public String getSpecialInstruction() { return m_SpecialInstruction; }
        public void setSpecialInstruction(String specialInstruction) { m_SpecialInstruction = specialInstruction; }


        /// <summary>
        /// Slots are numbered 1 to 3; any other number, such as 0 or 4, returns an empty string
        /// instead of failing.
        /// </summary>
        public String getAnalysisCodeName(int num)
        {
            if (num == 1) return m_AnalysisCode1_Name;
            else if (num == 2) return m_AnalysisCode2_Name;
            else if (num == 3) return m_AnalysisCode3_Name;
            else return "";
        }

        /// <summary>
        /// A number outside 1 to 3 is ignored and no field changes.
        /// </summary>
        public void setAnalysisCodeName(String input, int num)
        {
            if (num == 1) m_AnalysisCode1_Name = input;
            else if (num == 2) m_AnalysisCode2_Name = input;
            else if (num == 3) m_AnalysisCode3_Name = input;
        }


        public String getAnalysisCodeValue(int num)
        {
            if (num == 1) return m_AnalysisCode1_Value;
            else if (num == 2) return m_AnalysisCode2_Value;
            else if (num == 3) return m_AnalysisCode3_Value;
            else return "";
        }

        public void setAnalysisCodeValue(String input, int num)
        {
            if (num == 1) m_AnalysisCode1_Value = input;
            else if (num == 2) m_AnalysisCode2_Value = input;
            else if (num == 3) m_AnalysisCode3_Value = input;
        }

        /// <summary>
        /// Sets both halves of one slot together, and an out-of-range num leaves every slot
        /// unchanged; unlike the two-argument setters, the slot number comes first here.
        /// </summary>
        public void setAnalysisCodeValue(int num, String name, String value)
        {
            if (num == 1)
            {
                m_AnalysisCode1_Name = name;
                m_AnalysisCode1_Value = value;
            }
            else if (num == 2)
            {
                m_AnalysisCode2_Name = name;
                m_AnalysisCode2_Value = value;
            }
            else if (num == 3)
            {
                m_AnalysisCode3_Name = name;
                m_AnalysisCode3_Value = value;
            }
        }

        public override List<IMetadata> getAdditionalMetadataList()
        {
            // Always returns four entries in fixed order, SpecialInstruction and then
            // AnalysisCode1 to 3, even when their fields are empty.
            List<IMetadata> additionalMetaMetadataList = new List<IMetadata>();

            Metadata volumeMetadata = new Metadata();
            volumeMetadata.setMetadataName("SpecialInstruction");
            // The instruction is stored as the entry's plain value, while each analysis code below
            // carries its pair as "name" and "value" attributes.
            volumeMetadata.setMetadataValue(m_SpecialInstruction);

            additionalMetaMetadataList.Add(volumeMetadata);

            Metadata analysisCode1Metadata = new Metadata();
            analysisCode1Metadata.setMetadataName("AnalysisCode1");
            analysisCode1Metadata.addAttribute("name", m_AnalysisCode1_Name);
            analysisCode1Metadata.addAttribute("value", m_AnalysisCode1_Value);
            additionalMetaMetadataList.Add(analysisCode1Metadata);

            Metadata analysisCode2Metadata = new Metadata();
            analysisCode2Metadata.setMetadataName("AnalysisCode2");
            analysisCode2Metadata.addAttribute("name", m_AnalysisCode2_Name);
            analysisCode2Metadata.addAttribute("value", m_AnalysisCode2_Value);
            additionalMetaMetadataList.Add(analysisCode2Metadata);

            Metadata analysisCode3Metadata = new Metadata();
            analysisCode3Metadata.setMetadataName("AnalysisCode3");
            analysisCode3Metadata.addAttribute("name", m_AnalysisCode3_Name);
            analysisCode3Metadata.addAttribute("value", m_AnalysisCode3_Value);
            additionalMetaMetadataList.Add(analysisCode3Metadata);

            return additionalMetaMetadataList;
        }

        public static bool isFreewayMetadataGroup(IMetadataGroup metadataGroup)
        {
            // Matching is by group name only, so any group reporting that name qualifies, whatever
            // its concrete type; a null name counts as no match.
            if (metadataGroup.getGroupName() != null && metadataGroup.getGroupName().Equals(FreewayGroupName))
            {
                return true;
            }
            return false;
        }

        public static FreewayMetadataGroup convert2FreewayMetadataGroup(IMetadataGroup metadataGroup)
        {
            // Returns null when the name does not match, so callers must check the result before
            // using it.
            if (isFreewayMetadataGroup(metadataGroup))
            {
                FreewayMetadataGroup freewayMetadataGroup = new FreewayMetadataGroup();
                // The result is a new object, and the input group is handed to the inherited
                // transferFrom to fill it.
                freewayMetadataGroup.transferFrom(metadataGroup);

                return freewayMetadataGroup;
            }

            return null;
        }

        public override void addMetadataToGroup(IMetadata metadata)
        {
            // Entries are dispatched on their exact name; a null name or any name other than the
            // four produced by getAdditionalMetadataList is ignored.
            if (metadata.getMetadataName() != null && metadata.getMetadataName().Equals("SpecialInstruction"))
            {
                m_SpecialInstruction = metadata.getMetadataValue();
            }

            else if (metadata.getMetadataName() != null && metadata.getMetadataName().Equals("AnalysisCode1"))
            {
                // Only attributes keyed "name" or "value" are read and any others are skipped; if
                // a key appears twice, the later attribute wins. For example, attributes name=A
                // then value=B set slot 1 to A and B.
                foreach (IAttribute attr in metadata.getAttributes())
                {
                    if (attr.getName() != null && attr.getName().Equals("name")) m_AnalysisCode1_Name = attr.getValue();
                    else if (attr.getName() != null && attr.getName().Equals("value")) m_AnalysisCode1_Value = attr.getValue();
                }
            }

            else if (metadata.getMetadataName() != null && metadata.getMetadataName().Equals("AnalysisCode2"))
            {
                foreach (IAttribute attr in metadata.getAttributes())
                {
                    if (attr.getName() != null && attr.getName().Equals("name")) m_AnalysisCode2_Name = attr.getValue();
                    else if (attr.getName() != null && attr.getName().Equals("value")) m_AnalysisCode2_Value = attr.getValue();
                }
            }

            else if (metadata.getMetadataName() != null && metadata.getMetadataName().Equals("AnalysisCode3"))
            {
                foreach (IAttribute attr in metadata.getAttributes())
                {
                    if (attr.getName() != null && attr.getName().Equals("name")) m_AnalysisCode3_Name = attr.getValue();
                    else if (attr.getName() != null && attr.getName().Equals("value")) m_AnalysisCode3_Value = attr.getValue();
                }
            }

        }
    }
}
