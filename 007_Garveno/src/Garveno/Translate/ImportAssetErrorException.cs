/*
 * Exception without a custom message, so the default Exception text applies.
 */
using System;

namespace Garveno.Translate
{
    public class ImportAssetErrorException : Exception
    {
        public ImportAssetErrorException() { }

    }
}
