/*
 * Exception with a fixed message saying no content was found.
 */
using System;

namespace Garveno.Translate
{
    public class NotExistContentException : Exception
    {
        public NotExistContentException() : base("Not found any content!!!")
        {

        }

    }
}
