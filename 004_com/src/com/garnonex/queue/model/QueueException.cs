/*
 * Exception type thrown for every queue failure, carrying at most a message string.
 */
using System;

namespace com.garnonex.queue.model
{
	/**
	 *  A very basic class that extends the built in exception.
	 */
	public class QueueException : Exception
	{
        public QueueException()
        {
        }

        public QueueException(String msg)
        : base(msg)
        {
        }
	}
}
