/*
 * String helpers: one returns the part of a log text before the first separator line from
 * Constants.Common, and the other trims text and turns null into empty.
 */
using FenbeRio.Optimizely.Constants;
using System;

namespace FenbeRio.Optimizely.Workspace.Helpers
{
    public static class CommonHelper
    {
        public static string GetLatestAssetLog(this string assetLogString)
        {
            if (string.IsNullOrEmpty(assetLogString)) return string.Empty;
            var assetLogParts = assetLogString.Split(new string[] { Constants.Common.SeparateChars }, StringSplitOptions.None);
            if (assetLogParts.Length == 0) return string.Empty;
            // Example: "A" + separator + "B" yields "A", and a text without the separator comes
            // back whole.
            return assetLogParts[0];
        }
        /// <summary>
        /// Null gives an empty string, and " x " becomes "x".
        /// </summary>
        public static readonly Func<string, string> GetTrimmedOrEmptyString = s => s?.Trim() ?? string.Empty;
    }
}
