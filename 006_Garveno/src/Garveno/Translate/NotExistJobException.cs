/*
 * Exception type whose only constructor sets a fixed message.
 */
using System;

namespace Garveno.Translate
{
    public class NotExistJobException : Exception
    {
        public NotExistJobException() : base("This job does not exist.") { }
    }
}
