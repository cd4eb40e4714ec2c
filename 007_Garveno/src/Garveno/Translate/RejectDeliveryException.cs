/*
 * Exception for a failed delivery rejection, with a default or caller-given message.
 */
using System;

namespace Garveno.Translate
{
    public class RejectDeliveryException : Exception
    {
        public RejectDeliveryException() : base("Reject delivery failed!!!") {
        }


        public RejectDeliveryException(string msg) : base(msg)
        {
        }
    }
}
