/*
 * Exception type for storage service failures; each constructor passes its message, its cause or
 * both straight to the matching base Exception constructor.
 */
using System;

namespace com.garnonex.storage.service
{
    public class StorageServiceException : Exception
    {
        public StorageServiceException()
            : base()
        {
        }
        public StorageServiceException(String msg)
            : base(msg)
        {
        }
        /// <summary>
        /// Copies the cause's message so the wrapper reports the same text, and keeps the cause as
        /// its inner exception.
        /// </summary>
        public StorageServiceException(Exception e)
            : base(e.Message, e)
        {
        }
        public StorageServiceException(String msg, Exception e)
            : base(msg, e)
        {
        }
    }
}
