/*
 * Exception type whose only constructor sets a fixed message.
 */
using System;

namespace Garveno.Translate
{
    public class CannotSubmitCapiJobException : Exception
    {
        public CannotSubmitCapiJobException() : base("Cannot submit job to capi!") { }
    }
}
