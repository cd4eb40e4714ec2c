/*
 * Carries the same file-request fields as CreateRequestFile, plus a source content id, in one
 * DataContract model. All members use camelCase keys except SourceContentId, whose key is
 * "sourcecontentId". With EmitDefaultValue = false, DataContract output leaves out null members.
 * ToString uses the same multi-line layout as CreateRequestFile, including the header text "class
 * CreateRequestFile", and does not print SourceContentId.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SyneRex.ContentApi.Models
{
    [DataContract]
    public class CreateRequestFileAndKeyValue
    {
        /// <summary>
        /// The JSON key is "sourcecontentId" with a lowercase c, which is not the camelCase form of
        /// the property name. A payload has to use exactly this spelling for the value to bind on
        /// deserialization.
        /// </summary>
        [DataMember(Name = "sourcecontentId", EmitDefaultValue = false)]
        [JsonProperty("sourcecontentId")]
        public string SourceContentId { get; set; }


        /// <summary>
        /// Gets or Sets RequestName
        /// </summary>
        [DataMember(Name = "requestName", EmitDefaultValue = false)]
        [JsonProperty("requestName")]
        public string RequestName { get; set; }

        /// <summary>
        /// Gets or Sets SourceNativeId
        /// </summary>
        [DataMember(Name = "sourceNativeId", EmitDefaultValue = false)]
        [JsonProperty("sourceNativeId")]
        public string SourceNativeId { get; set; }

        /// <summary>
        /// Gets or Sets SourceNativeLanguageCode
        /// </summary>
        [DataMember(Name = "sourceNativeLanguageCode", EmitDefaultValue = false)]
        [JsonProperty("sourceNativeLanguageCode")]
        public string SourceNativeLanguageCode { get; set; }

        /// <summary>
        /// Gets or Sets TargetNativeIds
        /// </summary>
        [DataMember(Name = "targetNativeIds", EmitDefaultValue = false)]
        [JsonProperty("targetNativeIds")]
        public List<string> TargetNativeIds { get; set; }

        /// <summary>
        /// Gets or Sets TargetNativeLanguageCodes
        /// </summary>
        [DataMember(Name = "targetNativeLanguageCodes", EmitDefaultValue = false)]
        [JsonProperty("targetNativeLanguageCodes")]
        public List<string> TargetNativeLanguageCodes { get; set; }

        /// <summary>
        /// Gets or Sets WordCount
        /// </summary>
        [DataMember(Name = "wordCount", EmitDefaultValue = false)]
        [JsonProperty("wordCount")]
        public int? WordCount { get; set; }

        /// <summary>
        /// Gets or Sets FmsFileId
        /// </summary>
        [DataMember(Name = "fmsFileId", EmitDefaultValue = false)]
        [JsonProperty("fmsFileId")]
        public string FmsFileId { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class CreateRequestFile {\n");
            sb.Append("  RequestName: ").Append(RequestName).Append("\n");
            sb.Append("  SourceNativeId: ").Append(SourceNativeId).Append("\n");
            sb.Append("  SourceNativeLanguageCode: ").Append(SourceNativeLanguageCode).Append("\n");
            // A null list appends nothing, leaving the label with an empty value. A list is joined
            // with ", ", so ["x","y"] prints "x, y".
            sb.Append("  TargetNativeIds: ").Append(TargetNativeIds != null ? string.Join(", ", TargetNativeIds) : null).Append("\n");
            // This line is left out entirely when TargetNativeLanguageCodes is null, unlike the
            // TargetNativeIds line above, which prints with an empty value.
            if (TargetNativeLanguageCodes != null)
            {
                sb.Append("  TargetNativeLanguageCodes: ").Append(string.Join(", ", TargetNativeLanguageCodes)).Append("\n");
            }
            sb.Append("  WordCount: ").Append(WordCount).Append("\n");
            sb.Append("  FmsFileId: ").Append(FmsFileId).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
    }
}
