/*
 * Exception with a fixed message saying the job was cancelled.
 */
using System;

namespace Garveno.Translate
{
    public class JobHasCancelledException:Exception
    {
        public JobHasCancelledException() : base("This job has cancelled.")
        {
        }
    }
}
