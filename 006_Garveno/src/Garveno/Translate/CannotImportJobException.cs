/*
 * Exception type whose only constructor sets a fixed message.
 */
using System;

namespace Garveno.Translate
{
    public class CannotImportJobException : Exception
    {
        public CannotImportJobException() : base("Import Some Assets Failed!!!") { }
    }
}
