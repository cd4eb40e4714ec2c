/*
 * Wraps an Amazon SQS client behind the account's queue operations: creating, listing and deleting
 * queues, and sending, receiving and deleting messages on the queue held in endpoint. connect
 * checks the username, password and endpoint. It then builds one AmazonSQSClient from the service
 * URL parsed out of the endpoint and keeps it in a field that every other method reuses.
 * createQueue and listQueues call connect themselves, and the other operations use the client as
 * already set. Sending, batch receiving and deleting retry up to RETRY_COUNT times, while single
 * receive, listing and counting swallow failures and return a fallback value.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using Amazon.SQS;
using Amazon.SQS.Model;
using Amazon;
using com.garnonex.queue.model.enm;

namespace com.garnonex.queue.model
{
	public class QueueAccountSQS : AbsQueueAccount, IQueueAccount
	{
        /// <summary>
        /// Number of attempts each retrying operation makes before it throws a QueueException; with
        /// 10, a send that fails ten times in a row is reported as failed.
        /// </summary>
        private int RETRY_COUNT = 10;
        /// <summary>
        /// Created once by connect and shared by every operation; while it is non-null, connect
        /// returns at once without checking the settings again.
        /// </summary>
        AmazonSQSClient awsSQSClient = null;

        /// <summary>
        /// Throws a QueueException for the first of username, password or endpoint that is null or
        /// only whitespace, so a blank endpoint never reaches the URL parsing in connect.
        /// </summary>
        private void validate()
        {
            if (username == null || username.Trim().Length == 0)
            {
                throw new QueueException("Username has not been set.");
            }

            if (password == null || password.Trim().Length == 0)
            {
                throw new QueueException("Password has not been set.");
            }

            if (endpoint == null || endpoint.Trim().Length == 0)
            {
                throw new QueueException("The account's endpoint has not been set.");
            }
        }

        private void connect()
        {
            // already connected.
            if (awsSQSClient != null)
            {
                return;
            }

            // check the settings.
            validate();

            // if the endpoint hasn't been set, assume US region and log into through current account.
            if (string.IsNullOrEmpty(endpoint))
            {
                awsSQSClient = new AmazonSQSClient(username, password, RegionEndpoint.USEast1);
                return;
            }

            // otherwise set the URL based on the endpoint (which includes the queue name).
            var config = new AmazonSQSConfig();
            config.ServiceURL = getQueueServiceUrl(endpoint);
            awsSQSClient = new AmazonSQSClient(username, password, config);
        }

        /// <summary>
        /// Creates a queue named by the current endpoint and, when the service answers with HTTP
        /// 200, replaces endpoint with the returned queue URL so later sends, receives and deletes
        /// address that queue; any other status leaves endpoint unchanged. Any failure is rethrown
        /// as a QueueException carrying only the original message text.
        /// </summary>
        public override void createQueue()
        {
            // log in to service.
            connect();

            // create the queue (otherwise throw exception).
            try
            {
                // create the queue request.
                var response = awsSQSClient.CreateQueueAsync(endpoint).GetAwaiter().GetResult();
                if (response != null)
                {
                    if (response.HttpStatusCode.Equals(System.Net.HttpStatusCode.OK))
                    {
                        // save the queue form of this name
                        endpoint = response.QueueUrl;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new QueueException(ex.Message);
            }
        }

        /// <summary>
        /// With force true the queue is deleted straight away. With force false one receive is made
        /// first, and the queue is deleted only when that receive returns no messages; if a message
        /// comes back, the method returns without deleting anything and without reporting it.
        /// </summary>
        public override void deleteQueue(bool force)
        {
            if (force)
            {
                try
                {
                    awsSQSClient.DeleteQueueAsync(endpoint).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    throw new QueueException(ex.Message);
                }

                return;
            }

            // otherwise force is false and the queue should be cleared out first, by 
            // receiving one message (if it exists).
            var response2 = awsSQSClient.ReceiveMessageAsync(endpoint).GetAwaiter().GetResult().Messages;
            // A null list and an empty list both count as an empty queue here.
            if (response2 == null || response2.Count <= 0)
            {
                try
                {
                    awsSQSClient.DeleteQueueAsync(endpoint).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    throw new QueueException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Lists every queue URL of the account with an empty name prefix and filters locally. A
        /// null prefix keeps all of them; otherwise only URLs whose last path segment starts with
        /// prefix are kept, compared case-sensitively. If the listing call throws, the error is
        /// dropped and an empty array is returned.
        /// </summary>
        public override string[] listQueues(string prefix)
        {
            // log in to service.
            connect();

            // find all matching queues.
            var a = new System.Collections.Generic.List<string>();
            Amazon.SQS.Model.ListQueuesResponse response = null;
            try
            {
                response = awsSQSClient.ListQueuesAsync("").GetAwaiter().GetResult();
            }
            catch (Exception)
            {
            }

            if (response != null && response.QueueUrls != null && response.QueueUrls.Count > 0)
            {
                foreach (var q in response.QueueUrls)
                {
                    // include the queue if there's not prefix or if it contains the prefix.
                    if (prefix == null)
                    {
                        a.Add(q);
                    }
                    else
                    {
                        // For ".../1/orders" the name is "orders", so the prefix "ord" keeps it
                        // while "1" does not.
                        var name = getQueueName(q);
                        if (name != null && name.StartsWith(prefix))
                        {
                            a.Add(q);
                        }
                    }
                }
            }

            return a.ToArray();
        }

        public override long getMessageCount()
        {
            try
            {
                var request = new Amazon.SQS.Model.GetQueueAttributesRequest();
                request.QueueUrl = endpoint;
                // Only the ApproximateNumberOfMessages attribute is requested, and the service
                // reports it as an estimate rather than an exact count.
                request.AttributeNames = new List<string>() { "ApproximateNumberOfMessages" };
                var response = awsSQSClient.GetQueueAttributesAsync(request).GetAwaiter().GetResult();
                if (response != null)
                {
                    return response.ApproximateNumberOfMessages;
                }
            }
            catch (Exception) {}
            // When the request throws or the response is null, 1 is returned in place of a count.
            return 1;
        }

        /**
         * This one can be targeted to the CloudFront service in which case the AWS account email 
         * would have to be used and is defined as a uri such as this:
         * <Grant>
         * <Grantee xsi:type="AmazonCustomerByEmail">
         * <EmailAddress>user@company.example</EmailAddress>
         * </Grantee>
         * <Permission>READ|FULL_CONTROL</Permission>
         * </Grant>        
         */
        public override void addGrant(string email, QueuePermission permission)
        {
            throw new QueueException("Not implemented");
        }

        public override void changeVisibilityTimeout(int visibilityTimeout)
        {
            throw new QueueException("Not implemented");
        }

        /// <summary>
        /// Sends only the message body; the message's id and receipt handle are not passed. Every
        /// exception, whatever its cause, triggers another attempt at once with no delay, and after
        /// RETRY_COUNT failures a QueueException is thrown without the last error.
        /// </summary>
        public override void sendMessage(Message message)
        {
            for (int i = 1; i <= RETRY_COUNT; i++)
            {
                try
                {
                    awsSQSClient.SendMessageAsync(endpoint, message.getBody()).GetAwaiter().GetResult();
                    return;
                }
                catch (Exception)
                {
                    continue;
                }
            }

            throw new QueueException("Unable to send the message after " + RETRY_COUNT + " attempts.");
        }

        /// <summary>
        /// Sends one message at a time in list order; if one exhausts its retries the exception
        /// propagates, the remaining messages are not sent, and earlier ones stay sent.
        /// </summary>
        public override void sendMessages(List<Message> messages)
        {
            foreach (var m in messages)
            {
                this.sendMessage(m);
            }
        }

        /// <summary>
        /// Makes one receive call with the client's default request settings and no retries, and
        /// wraps the first returned message with its id, body and receipt handle. Null is returned
        /// both when no message is available and when the call throws.
        /// </summary>
        public override Message receiveMessage()
        {
            // create request and respond.
            try
            {
                var response = awsSQSClient.ReceiveMessageAsync(endpoint).GetAwaiter().GetResult().Messages;
                if (response != null && response.Count > 0)
                {

                    // receive the message and save it.
                    var message = new Message(response[0].MessageId, response[0].Body, response[0].ReceiptHandle);
                    return message;

                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        public override List<Message> receiveMessages(int maxMessages)
        {
            // Values outside 1 to 10 become 10, so 0, -3 or 25 all request ten messages while 4 is
            // kept; ten is the most a single SQS receive returns.
            if (maxMessages <= 0 || maxMessages > 10)
            {
                maxMessages = 10;
            }

            var sqsRequest = new Amazon.SQS.Model.ReceiveMessageRequest();
            sqsRequest.QueueUrl = endpoint;
            // "All" asks for every message attribute, though only id, body and receipt handle are
            // copied into each Message.
            sqsRequest.AttributeNames = new List<string>() { "All" };
            sqsRequest.MaxNumberOfMessages = maxMessages;
            for ( int i = 1; i <= RETRY_COUNT; i ++){
                try
                {
                    // receive the messages.
                    var messageList = new List<Message>();
                    var sqsResponse = awsSQSClient.ReceiveMessageAsync(sqsRequest).GetAwaiter().GetResult();
                    if (sqsResponse != null && sqsResponse.Messages != null && sqsResponse.Messages.Count > 0)
                    {
                        foreach (var m in sqsResponse.Messages)
                        {
                            messageList.Add(new Message(m.MessageId, m.Body, m.ReceiptHandle));
                        }
                    }
                    // A successful call with no messages returns an empty list rather than null,
                    // so retries happen only on exceptions, not on an empty queue.
                    return messageList;
                }
                catch (Exception) {
                    continue;
                }
            }

            throw new QueueException("Unable to receive the messages after " + RETRY_COUNT + " attempts.");
        }

        /// <summary>
        /// Deletes by the receipt handle stored in the message, which the receive methods fill in
        /// from the service; retries the same way as sendMessage.
        /// </summary>
        public override void deleteMessage(Message message)
        {
            for (int i = 1; i <= RETRY_COUNT; i++)
            {
                try
                {
                    awsSQSClient.DeleteMessageAsync(endpoint, message.getReceiptHandle()).GetAwaiter().GetResult();
                    return;
                }
                catch (Exception)
                {
                    continue;
                }
            }

            throw new QueueException("Unable to delete the message after " + RETRY_COUNT + " attempts.");
        }


        /// <summary>
        /// Deletes in list order and stops at the first message whose retries run out, leaving the
        /// rest in the queue.
        /// </summary>
        public override void deleteMessages(List<Message> messages)
        {
            foreach (var m in messages)
            {
                this.deleteMessage(m);
            }
        }

        /**
         * Parse the endpoint to get the user's service URL.
         */
        protected string getQueueServiceUrl(string endpoint)
        {
            // Returns the text before the first slash that follows the scheme's "//"; when there
            // is no "//", the search starts at index 0.
            string result = null;
            int start = 0;
            if (endpoint.IndexOf("//") >= 0)
            {
                start = endpoint.IndexOf("//") + 2;
            }

            int length = endpoint.IndexOf("/", start);
            // If no slash follows the host, or the only slash found is at index 0, the result
            // stays null.
            if (length > 0)
            {
                result = endpoint.Substring(0, length);
            }

            return result;
        }

        /**
         * Parse the endpoint to get the queue name.
         */
        protected string getQueueName(string endpoint)
        {
            string result = null;
            int start = endpoint.LastIndexOf("/");
            if (start >= 0)
            {
                result = endpoint.Substring(start + 1);
            }
            else
            {
                result = endpoint;
            }
            return result;
        }
    }
}
