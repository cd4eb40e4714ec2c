/*
 * Exception with a fixed message reporting that a job could not be submitted.
 */
using System;

namespace Garveno.Translate
{
    public class CannotSubmitCapiJobException : Exception
    {
        public CannotSubmitCapiJobException() : base("Cannot submit job to capi!")
        {
        }
    }
}
