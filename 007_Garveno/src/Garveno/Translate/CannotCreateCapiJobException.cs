/*
 * Exception carrying the fixed message that a job could not be created.
 */
using System;

namespace Garveno.Translate
{
    public class CannotCreateCapiJobException : Exception
    {
        public CannotCreateCapiJobException() : base("Cannot Create Job In Capi")
        {
        }
    }
}
