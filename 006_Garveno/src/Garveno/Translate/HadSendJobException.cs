/*
 * Fixed-message exception implementing IBeforeSendErrorException and IDoThingTwiceException as
 * well.
 */
using System;

namespace Garveno.Translate
{
    public class HadSendJobException : Exception, IBeforeSendErrorException, IDoThingTwiceException
    {
        public HadSendJobException() : base("This job has already been sent or cancelled") { }
    }
}
