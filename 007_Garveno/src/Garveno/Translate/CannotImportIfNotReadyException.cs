/*
 * Exception with a fixed message saying the item is not ready for import.
 */
using System;

namespace Garveno.Translate
{
    public class CannotImportIfNotReadyException : Exception
    {
        public CannotImportIfNotReadyException() : base("Cannot import this because it not ready to import.")
        {
        }
    }
}
