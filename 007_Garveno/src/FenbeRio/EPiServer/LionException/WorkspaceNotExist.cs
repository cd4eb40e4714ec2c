/*
 * Exception type whose instances always carry the fixed "Workspace not exist" message.
 */
using System;

namespace FenbeRio.EPiServer.LionException
{
    public class WorkspaceNotExist : Exception
    {
        public WorkspaceNotExist() : base("Workspace not exist") { }
    }
}
