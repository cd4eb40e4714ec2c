/*
 * Exception that carries whatever message the caller supplies.
 */
using System;

namespace Garveno.Translate
{
    public class ErrorDeliveryException : Exception
    {
        public ErrorDeliveryException(string msg) : base(msg) { }
    }
}
