/*
 * Exception with a fixed message that can also carry the underlying exception as InnerException.
 */
using System;

namespace Garveno.Translate
{
    public class CannotDeserializeContentException : Exception
    {
        public CannotDeserializeContentException() : base("Cannot deserialize content from xml") { }
        public CannotDeserializeContentException(Exception e) : base("Cannot deserialize content from xml", e) { }

    }
}
