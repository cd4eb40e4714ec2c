/*
 * Exception with no custom message, so the default Exception text applies.
 */
using System;

namespace Garveno.Translate
{
    public class CannotSendJobException:Exception
    {
        public CannotSendJobException()
        {

        }
    }
}
