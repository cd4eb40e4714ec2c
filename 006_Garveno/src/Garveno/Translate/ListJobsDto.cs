/*
 * Holds one job as Id and Archive or several in Jobs, together with IsMulti and Action values.
 */
using System.Collections.Generic;

namespace Garveno.Translate
{
    public class ListJobsDto
    {
        public string Id { get; set; }
        public bool Archive { get; set; }

        public List<JobDto> Jobs { get; set; }
        /// <summary>
        /// Builds a new JobDto from Id and Archive on every read, so changes made to the returned
        /// object do not flow back.
        /// </summary>
        public JobDto Job
        {
            get
            {
                return new JobDto() { Id = Id, Archive = Archive };
            }
        }
        public bool IsMulti { get; set; }
        public string Action { get; set; }
    }
}
