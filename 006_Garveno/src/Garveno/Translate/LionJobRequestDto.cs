using System;
using System.Collections.Generic;

namespace Garveno.Translate
{
    public class LionJobRequestDto
    {
        public int Id { get; set; }
        public string Action { get; set; }
        public string Option { get; set; }
        public string Language { get; set; }
        public int ContentId { get; set; }
        public string JobName { get; set; }
        /// <summary>
        /// These lists stay null unless they are set.
        /// </summary>
        public List<int> NotTranslateIds { set; get; }
        public List<int> NotCopyIds { set; get; }
    }
}
