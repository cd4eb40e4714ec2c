using com.garnonex.queue.model;
using System.Collections.Generic;

namespace com.garnonex.queue.service
{
	/// <summary>
	/// The Queue service interface provides all of the administration methods necessary
	/// to provide administration to Queue.
	/// </summary>
	public interface QueueAdminService : QueueGenericService
	{
		/// <summary>
		/// Creates a new queue.
		/// </summary>
		/// <param name="queueId">The ID of the queue.</param>
		/// <returns>The endpoint of the queue.</returns>
		string createQueue(string queueId);

		/// <summary>
		/// Deletes a existing queue.  If the queue doesn't exist an exception
		/// will be thrown.  This method also deletes all of the enclosing queues.
		/// </summary>
		/// <param name="endpoint">The endpoint of the queue.</param>
		void deleteQueue(string endpoint);

		/// <summary>
		/// Deletes a existing queue.  If the queue doesn't exist an exception
		/// will be thrown.  This method also deletes all of the enclosing queues.
		/// </summary>
		/// <param name="endpoint">The endpoint of the queue.</param>
		void forceDeleteQueue(string endpoint);

		/// <summary>
		/// Lists the queues.
		/// </summary>
		/// <returns>The queues.</returns>
		List<string> listQueues();

		/// <summary>
		/// Lists the queues by prefix.
		/// </summary>
		/// <returns>The queues by prefix.</returns>
		/// <param name="prefix">Prefix used to search for queues.</param>
		List<string> listQueuesByPrefix(string prefix);
	}
}
