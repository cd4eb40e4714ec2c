/*
 * AggregateException type that bundles a list of exceptions under one message.
 */
using System;
using System.Collections.Generic;

namespace Garveno.Translate
{
    public class BeforeSendAggregateException : AggregateException
    {
        public BeforeSendAggregateException(string msg, List<Exception> es) : base(msg, es) { }
    }
}
