/*
 * Exception for a failed property write. The richer constructors fold the content name, property
 * name, type and language into the message and keep the cause as InnerException.
 */
using System;

namespace Garveno.Translate
{
    public class CannotSetPropertyException : Exception
    {
        public CannotSetPropertyException() : base("Cannot Set Property Value") { }
        public CannotSetPropertyException(Exception e) : base("Cannot Set Property Value", e) { }
        public CannotSetPropertyException(string propertyName, string contentName, Exception e) : base($"Cannot Set Property Value({contentName}: {propertyName})", e) { }
        public CannotSetPropertyException(string propertyName, string contentName, string propertyType, Exception e) : base($"Cannot Set Property Value({contentName}: {propertyName}-{propertyType})", e) { }
        /// <summary>
        /// Example: "sv", "Home", "Title" and "String" give "Cannot Set Property Value(sv Home:
        /// Title-String)".
        /// </summary>
        public CannotSetPropertyException(string propertyName, string contentName, string propertyType, string lang, Exception e) : base($"Cannot Set Property Value({lang} {contentName}: {propertyName}-{propertyType})", e) { }
    }
}
