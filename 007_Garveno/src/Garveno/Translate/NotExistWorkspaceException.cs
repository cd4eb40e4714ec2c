/*
 * Exception with a fixed message saying the workspace does not exist.
 */
using System;

namespace Garveno.Translate
{
    public class NotExistWorkspaceException : Exception
    {
        public NotExistWorkspaceException() : base("Workspace not exist!!!")
        {

        }
    }
}
