/*
 * Exception type whose only constructor sets a fixed message.
 */
using System;

namespace Garveno.Translate
{
    public class NotExistWorkspaceException : Exception
    {
        public NotExistWorkspaceException() : base("Workspace not exist!!!") { }
    }
}
