/*
 * Exception type with no message of its own, so Exception's default message applies.
 */
using System;

namespace Garveno.Translate
{
    public class CannotSendJobException : Exception
    {
        public CannotSendJobException() { }
    }
}
