/*
 * Exception with a default or caller-supplied message that also implements
 * IBeforeSendErrorException.
 */
using System;

namespace Garveno.Translate
{
    public class MissingFieldCmsJobException : Exception, IBeforeSendErrorException
    {
        public MissingFieldCmsJobException() : base("Is job missing some field?") { }
        public MissingFieldCmsJobException(string msg) : base(msg) { }
    }
}
