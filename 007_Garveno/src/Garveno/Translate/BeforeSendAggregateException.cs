/*
 * Aggregate exception that carries one message plus a list of collected inner exceptions.
 */
using System;
using System.Collections.Generic;

namespace Garveno.Translate
{
    public class BeforeSendAggregateException:AggregateException
    {
        public BeforeSendAggregateException(string msg, List<Exception> es) : base(msg, es)
        {
        }
    }
}
