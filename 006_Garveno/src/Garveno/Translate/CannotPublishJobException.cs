/*
 * Exception type whose only constructor sets a fixed message.
 */
using System;

namespace Garveno.Translate
{
    public class CannotPublishJobException : Exception
    {
        public CannotPublishJobException() : base("Publish Some Assets Failed!!!") { }
    }
}
