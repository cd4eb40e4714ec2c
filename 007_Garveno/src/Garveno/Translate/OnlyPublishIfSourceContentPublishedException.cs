/*
 * Exception with a fixed message saying content is published only if its source content is
 * published.
 */
using System;

namespace Garveno.Translate
{
    public class OnlyPublishIfSourceContentPublishedException : Exception
    {
        public OnlyPublishIfSourceContentPublishedException() : base("Only publish content if source content is published.")
        {
        }
    }
}
