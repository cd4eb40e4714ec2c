/*
 * Request shape for actions on jobs, holding a single job id and name or an array of jobs when
 * IsMulti is set.
 */
using System;

namespace Garveno.Translate
{
    public class ListJobsDto
    {
        public int Id { get; set; }
        public string JobName { get; set; }
        public bool Archive { get; set; }
        public JobDto[] Jobs { get; set; }
        public bool IsMulti { get; set; }
        public string Action { get; set; }
    }
}
