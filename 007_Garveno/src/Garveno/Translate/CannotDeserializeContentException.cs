/*
 * Exception with a fixed message about failing to deserialize content from XML; the second
 * constructor keeps the cause as the inner exception.
 */
using System;
using EPiServer.DataAbstraction;

namespace Garveno.Translate
{
    public class CannotDeserializeContentException : Exception
    {
        public CannotDeserializeContentException() : base("Cannot deserialize content from xml")
        {
        }

        public CannotDeserializeContentException(Exception e) : base("Cannot deserialize content from xml", e)
        {
        }
    }
}
