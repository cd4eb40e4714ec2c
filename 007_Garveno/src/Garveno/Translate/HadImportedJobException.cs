/*
 * Exception marked with IDoThingTwiceException, saying the job was already imported or cancelled.
 */
using System;

namespace Garveno.Translate
{
    public class HadImportedJobException : Exception, IDoThingTwiceException
    {
        public HadImportedJobException():base("This job has already been imported or cancelled")
        {

        }
    }
}
