/*
 * Exception tagged with both IBeforeSendErrorException and IDoThingTwiceException, for a job
 * already published or cancelled.
 */
using System;

namespace Garveno.Translate
{
    public class HadPublishedJobException : Exception, IBeforeSendErrorException, IDoThingTwiceException
    {
        public HadPublishedJobException() : base("This job has already been published or cancelled")
        {
        }
    }
}
