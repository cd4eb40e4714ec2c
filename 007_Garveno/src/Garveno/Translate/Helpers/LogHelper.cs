/*
 * Each call returns a new Log4NetLogger named "Garveno".
 */
using GarnoNex;

namespace Garveno.Translate.Helpers
{
    internal static class LogHelper
    {
        public static IMyLogger GetLogger()
        {
            return new Log4NetLogger("Garveno");
        }
    }
}
