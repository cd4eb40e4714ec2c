/*
 * Exception type carrying one fixed message, set by its only constructor.
 */
using System;

namespace Garveno.Translate
{
    public class CannotImportIfNotReadyException : Exception
    {
        public CannotImportIfNotReadyException() : base("Cannot import this because it not ready to import.") { }
    }
}
