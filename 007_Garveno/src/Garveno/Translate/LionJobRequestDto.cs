/*
 * Request body for the Lion REST stores. Id is read as the job id for the property-type tree, and
 * Action selects the branch in LionWorkspaceSettingStore.Post.
 */
using System;
using System.Collections.Generic;
using EPiServer.Core;

namespace Garveno.Translate
{
    public class LionJobRequestDto
    {
        public int Id { get; set; }
        public string Action { get; set; }
        public string Option { get; set; }
        public string Language { get; set; }
        public int ContentId { get; set; }
        public List<int> NotTranslateIds { get; set; }
        public List<int> NotCopyIds { get; set; }
    }
}
