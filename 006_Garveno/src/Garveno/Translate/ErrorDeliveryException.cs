/*
 * Exception type whose message comes entirely from the caller.
 */
using System;

namespace Garveno.Translate
{
    public class ErrorDeliveryException : Exception
    {
        public ErrorDeliveryException(string msg) : base(msg) { }
    }
}
