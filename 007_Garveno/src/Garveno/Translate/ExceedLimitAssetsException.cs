/*
 * Internal exception for a project that holds too many items. The two-number constructor builds a
 * message with an HTML break tag in front. For example, 120 and 100 give a message saying that 120
 * items exceed the allowed 100 and that the project was not sent.
 */
using System;
using EPiServer.DataAbstraction;

namespace Garveno.Translate
{
    internal class ExceedLimitAssetsException : Exception
    {
        public ExceedLimitAssetsException() : base("Create laguage branch failed")
        {
        }

        public ExceedLimitAssetsException(int totalAssets, int limitAssets): base($"<br/>The numbers of content included in project ({totalAssets}) is in excess of the allowed amount ({limitAssets}).\nThe project has not been sent.")
        {
        }
    }
}
