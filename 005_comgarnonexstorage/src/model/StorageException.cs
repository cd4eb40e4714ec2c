/*
 * Storage error type, constructed with or without a message passed to Exception.
 */
using System;

namespace com.garnonex.storage.model
{
    public class StorageException : Exception
    {
        public StorageException() { }

        public StorageException(String msg) : base(msg) { }
    }
}
