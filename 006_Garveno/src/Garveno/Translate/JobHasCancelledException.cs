/*
 * Exception type whose only constructor sets a fixed message.
 */
using System;

namespace Garveno.Translate
{
    public class JobHasCancelledException : Exception
    {
        public JobHasCancelledException() : base("This job has cancelled.") { }
    }
}
