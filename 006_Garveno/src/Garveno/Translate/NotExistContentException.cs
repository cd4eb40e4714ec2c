/*
 * Exception type whose only constructor sets a fixed message.
 */
using System;

namespace Garveno.Translate
{
    public class NotExistContentException : Exception
    {
        public NotExistContentException() : base("Not found any content!!!") { }
    }
}
