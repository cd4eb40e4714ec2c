/*
 * Two string helpers: one returns the first entry of a separator-joined asset log, or empty for
 * null or empty input, and one trims a string and maps null to empty.
 */
using System;
using FenbeRio.EPiServer;

namespace Garveno.Translate.Helpers
{
    public static class CommonHelper
    {
        public static string GetLatestAssetLog(string assetLogString)
        {
            if (string.IsNullOrEmpty(assetLogString))
                return string.Empty;

            var log = assetLogString.Split(new []{Constants.Common.SeparateChars}, StringSplitOptions.None);
            return log.Length == 0 ? string.Empty : log[0];
        }

        public static readonly Func<string, string> GetTrimmedOrEmptyString = s => s?.Trim() ?? string.Empty;
    }
}
