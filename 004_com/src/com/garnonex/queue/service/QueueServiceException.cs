/*
 * The queue services throw this exception, either with their own text or with a library error
 * wrapped as the inner exception.
 */
using System;
using com.garnonex.queue.model;

namespace com.garnonex.queue.service {
	
	/// <summary>
	/// Description of QueueServiceException.
	/// </summary>
	public class QueueServiceException :Exception
	{
		public QueueServiceException():base()
		{
		
		}
		
		public QueueServiceException( String msg):base(msg)
		{
		
		}
		
		/// <summary>
		/// Takes its text from the wrapped exception; a null argument throws while reading
		/// e.Message.
		/// </summary>
		public QueueServiceException(Exception e):base(e.Message, e)
		{
		
		}
		
		public QueueServiceException( String msg, Exception e):base(msg, e)
		{
		
		}	
		
	}
}
