/*
 * Exception tagged with both marker interfaces, for a job already sent or cancelled.
 */
using System;

namespace Garveno.Translate
{
    public class HadSendJobException : Exception , IBeforeSendErrorException, IDoThingTwiceException
    {
        public HadSendJobException() : base("This job has already been sent or cancelled")
        {
        }
    }
}
