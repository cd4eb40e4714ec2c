/*
 * Exception with a fixed message that can also carry the underlying exception as InnerException.
 */
using System;

namespace Garveno.Translate
{
    public class CannotCreateLanguageBranchException : Exception
    {
        public CannotCreateLanguageBranchException() : base("Create laguage branch failed") { }
        public CannotCreateLanguageBranchException(Exception e) : base("Create laguage branch failed", e) { }

    }
}
