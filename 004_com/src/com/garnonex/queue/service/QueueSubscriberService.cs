using com.garnonex.queue.model;

namespace com.garnonex.queue.service
{
	/// <summary>
	/// The Queue service interface provides all of the Subscription methods necessary
	/// to receive messages from Queue.
	/// </summary>
	public interface QueueSubscriberService : QueueGenericService
	{
		/// <summary>
		/// Sets the queue service endpoint.
		/// </summary>
		/// <param name="endpoint">The endpoint of the queue.</param>
		void setEndpoint(string endpoint);

		/// <summary>
		/// Count the number of Messages in the queue.
		/// </summary>
		/// <returns>The message count.</returns>
		long getMessageCount();

		/// <summary>
		/// Receives a single message from the queue name specified.
		/// </summary>
		/// <returns>The message.</returns>
		Message receiveMessage();

		/// <summary>
		/// Deletes the message from the queue.
		/// </summary>
		/// <param name="message">Message.</param>
		void deleteMessage(Message message);

		/// <summary>
		/// Receives a maxMessages message from the queue name specified.
		/// </summary>
		/// <returns>The messages.</returns>
		Message[] receiveMessages(int maxMessages);
	}
}
