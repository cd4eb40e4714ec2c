using com.garnonex.queue.model;
using System.Collections.Generic;

namespace com.garnonex.queue.service
{
	/// <summary>
	/// The Queue service interface provides all of the Publishing methods necessary
	/// to send messages to Queue.
	/// </summary>
	public interface QueuePublisherService : QueueGenericService
	{
		/// <summary>
		/// Sets the queue service endpoint.
		/// </summary>
		/// <param name="endpoint">The endpoint of the queue.</param>
		void setEndpoint(string endpoint);

		/// <summary>
		/// Sends the message.
		/// </summary>
		/// <param name="message">The message to be sent.</param>
		void sendMessage(Message message);
	}
}
