/*
 * Exception tagged as a before-send error, with a default or caller-given message about missing
 * job fields.
 */
using System;

namespace Garveno.Translate
{
    public class MissingFieldCmsJobException : Exception, IBeforeSendErrorException
    {
        public MissingFieldCmsJobException() : base("Is job missing some field?")
        {
        }

        public MissingFieldCmsJobException(string msg) : base(msg)
        {
        }
    }
}
