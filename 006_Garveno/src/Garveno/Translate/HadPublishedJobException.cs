/*
 * Fixed-message exception implementing both IBeforeSendErrorException and IDoThingTwiceException,
 * so code can test for either.
 */
using System;

namespace Garveno.Translate
{
    public class HadPublishedJobException : Exception, IBeforeSendErrorException, IDoThingTwiceException
    {
        public HadPublishedJobException() : base("This job has already been published or cancelled") { }
    }
}
