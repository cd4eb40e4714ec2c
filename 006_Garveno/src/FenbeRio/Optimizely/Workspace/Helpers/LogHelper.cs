using Garveno.Translate;

namespace FenbeRio.Optimizely.Workspace.Helpers
{
    /// <summary>
    /// Hands out the connector's logger wrapper, named after the Garveno namespace so every helper
    /// logs under one category.
    /// </summary>
    internal static class LogHelper
    {
        public static FenbeRio.EPiServer.Workspace.Helpers.IMyLogger GetLogger() => new Log4NetLogger(nameof(Garveno));
    }
}
