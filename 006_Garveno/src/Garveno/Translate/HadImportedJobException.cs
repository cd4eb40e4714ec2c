/*
 * Fixed-message exception that also implements IDoThingTwiceException, so code can test for that
 * interface.
 */
using System;

namespace Garveno.Translate
{
    public class HadImportedJobException : Exception, IDoThingTwiceException
    {
        public HadImportedJobException() : base("This job has already been imported or cancelled") { }
    }
}
