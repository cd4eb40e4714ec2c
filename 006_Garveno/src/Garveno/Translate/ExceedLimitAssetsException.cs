/*
 * Internal exception whose two-number constructor builds an HTML message from the content count
 * and the limit, for example 120 and 100.
 */
using System;

namespace Garveno.Translate
{
    class ExceedLimitAssetsException : Exception
    {
        public ExceedLimitAssetsException() : base("Create laguage branch failed") { }

        public ExceedLimitAssetsException(int totalAssets, int limitAssets) : base($"<br/>The numbers of content included in project ({totalAssets}) is in excess of the allowed amount ({limitAssets}).\nThe project has not been sent.") { }
    }
}
