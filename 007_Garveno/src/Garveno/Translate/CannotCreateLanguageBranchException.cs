/*
 * Exception with a fixed language-branch failure message that can wrap the underlying exception as
 * its inner exception.
 */
using System;

namespace Garveno.Translate
{
    public class CannotCreateLanguageBranchException : Exception
    {
        public CannotCreateLanguageBranchException() : base("Create laguage branch failed")
        {
        }

        public CannotCreateLanguageBranchException(Exception e): base("Create laguage branch failed", e)
        {
        }
    }
}
