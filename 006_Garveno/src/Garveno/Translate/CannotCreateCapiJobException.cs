/*
 * Exception type whose only constructor sets a fixed message.
 */
using System;

namespace Garveno.Translate
{
    public class CannotCreateCapiJobException : Exception
    {
        public CannotCreateCapiJobException() : base("Create Job In Capi Failed!!!") { }
    }
}
