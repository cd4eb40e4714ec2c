/*
 * Exception with a fixed message that an unauthorized user cannot translate the pages.
 */
using System;

namespace Garveno.Translate
{
    public class UnauthorizedContentException : Exception
    {
        public UnauthorizedContentException():base("The page(s) unauthorized user can not translate.")
        {
        }
    }
}
