/*
 * Defines exceptions for failed creation and failed updates; each wraps the underlying exception
 * and records a caller-supplied origin string.
 */
using System;

namespace FenbeRio.Optimizely.Common.Domain
{
    public class CreationFailException : Exception
    {
        public CreationFailException(string message, Exception innerException, string from) : base(message, innerException)
        {
            ErrorFrom = from;
        }

        /// <summary>
        /// Set from the constructor's from argument, and it can still be changed afterward.
        /// </summary>
        public string ErrorFrom { get; set; }
    }

    public class UpdateFailException : Exception
    {
        public UpdateFailException(string message, Exception innerException, string from) : base(message, innerException)
        {
            ErrorFrom = from;
        }

        public string ErrorFrom { get; set; }
    }
}
