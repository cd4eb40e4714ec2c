/*
 * Exception with a fixed message reporting that publishing a job failed.
 */
using System;

namespace Garveno.Translate
{
    public class CannotPublishJobException : Exception
    {
        public CannotPublishJobException() : base("Publish Job Failed!!!")
        {

        }
    }
}
