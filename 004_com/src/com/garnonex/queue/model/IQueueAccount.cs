using com.garnonex.queue.model.enm;
using System.Collections.Generic;

namespace com.garnonex.queue.model
{
    /// <summary>
    /// An Queue account contains all of the attributes required to access a Queue.
    /// </summary>
    public interface IQueueAccount
    {
        /// <summary>
        /// Gets the email.
        /// </summary>
        /// <returns></returns>
        string getEmail();

        /// <summary>
        /// Sets the email.
        /// </summary>
        /// <param name="email">Email.</param>
        void setEmail(string email);

        /// <summary>
        /// Gets the username.
        /// </summary>
        /// <returns>The username.</returns>
        string getUsername();

        /// <summary>
        /// Sets the username.
        /// </summary>
        /// <param name="username">Username.</param>
        void setUsername(string username);

        /// <summary>
        /// Sets the password.
        /// </summary>
        /// <param name="password">Password.</param>
        void setPassword(string password);

        /// <summary>
        /// Sets the endpoint.
        /// </summary>
        /// <param name="endpoint">Endpoint.</param>
        void setEndpoint(string endpoint);

        /// <summary>
        /// Gets the endpoint.
        /// </summary>
        /// <returns>The endpoint.</returns>
        string getEndpoint();

        /// <summary>
        /// To the xml.
        /// </summary>
        /// <returns>The xml.</returns>
        /// <param name="account">Account.</param>
        string toXml(IQueueAccount account);

        /// <summary>
        /// Froms the xml.
        /// </summary>
        /// <returns>The xml.</returns>
        /// <param name="xml">Xml.</param>
        IQueueAccount fromXml(string xml);

        /// <summary>
        /// Creates the queue.
        /// </summary>
        void createQueue();

        /// <summary>
        /// Deletes the queue.
        /// </summary>
        /// <param name="force">Force.</param>
        void deleteQueue(bool force);

        /// <summary>
        /// Lists the queues.
        /// </summary>
        /// <returns>The queues.</returns>
        /// <param name="prefix">Prefix.</param>
        string[] listQueues(string prefix);

        /// <summary>
        /// Gets the message count.
        /// </summary>
        /// <returns>The message count.</returns>
        long getMessageCount();

        /// <summary>
        /// Adds the grant.
        /// </summary>
        /// <param name="email">Email.</param>
        /// <param name="permission">Permission.</param>
        void addGrant(string email, QueuePermission permission);

        /// <summary>
        /// Changes the visibility timeout.
        /// </summary>
        /// <param name="visibilityTimeout">Visibility timeout.</param>
        void changeVisibilityTimeout(int visibilityTimeout);

        /// <summary>
        /// Sends the message.
        /// </summary>
        /// <param name="message">Message.</param>
        void sendMessage(Message message);

        /// <summary>
        /// Sends the messages.
        /// </summary>
        /// <param name="messages">Messages.</param>
        void sendMessages(List<Message> messages);

        /// <summary>
        /// Receives the message.
        /// </summary>
        /// <returns>The message.</returns>
        Message receiveMessage();

        /// <summary>
        /// Receives the messages.
        /// </summary>
        /// <returns>The messages.</returns>
        /// <param name="maxMessages">Max messages.</param>
        List<Message> receiveMessages(int maxMessages);

        /// <summary>
        /// Deletes the message.
        /// </summary>
        /// <param name="message">Message.</param>
        void deleteMessage(Message message);

        /// <summary>
        /// Deletes the messages.
        /// </summary>
        /// <param name="messages">Messages.</param>
        void deleteMessages(List<Message> messages);
    }
}
