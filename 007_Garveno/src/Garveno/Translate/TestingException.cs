/*
 * Exception with a fixed message used for testing error handling.
 */
using System;

namespace Garveno.Translate
{
    public class TestingException:Exception
    {
        public TestingException() : base("Throw testing error exception.")
        {
        }
    }
}
