/*
 * Exception with a fixed message saying the job does not exist.
 */
using System;

namespace Garveno.Translate
{
    public class NotExistJobException : Exception
    {
        public NotExistJobException() : base("This job does not exist.")
        {
        }
    }
}
