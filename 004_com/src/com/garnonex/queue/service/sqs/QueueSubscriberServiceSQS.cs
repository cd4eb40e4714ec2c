/*
 * Reads, counts and deletes messages on the queue at the configured endpoint, building the SQS
 * client on first use. Bodies are Base64-decoded and read as UTF-8 to match the publisher. Each
 * result keeps the service's message id and receipt handle so that deleteMessage can remove it
 * later. Deletes and batch receives get up to RETRY_COUNT attempts, while a single receive wraps
 * its first failure in a QueueServiceException.
 */
using System;
using System.Collections.Generic;

using Amazon;
using Amazon.SQS;
using Amazon.SQS.Model;

using com.garnonex.queue.model;
using com.garnonex.queue.service;
using System.Text;

using Message = com.garnonex.queue.model.Message;

namespace com.garnonex.queue.service.sqs {
	/// <summary>
	/// Description of QueueSubscriberServiceSQS.
	/// </summary>
	public class QueueSubscriberServiceSQS : QueueGenericServiceSQS, QueueSubscriberService
	{
		
		public  void deleteMessage(Message message) 
		{
			
			checkSQSConnection();
			
			for (int retryCount = 1; retryCount <= RETRY_COUNT; retryCount++) 
			{
				try
				{
					
					// Deletion uses the receipt handle from a receive, not the message id.
					awsSQSClient.DeleteMessageAsync(endpoint, message.getReceiptHandle()).GetAwaiter().GetResult();
				} catch (Exception ex) {
				
					continue;
				}
				
				//leave, for it was successful
				return;
			}
			
			throw new QueueServiceException("Unable to delete the message after " + RETRY_COUNT + " attempts.");
		}
				
		public long getMessageCount() {
			
			checkSQSConnection();
			
			try {
				
				GetQueueAttributesRequest request = new GetQueueAttributesRequest();
				request.QueueUrl = endpoint;
				// Only the approximate count is requested. It excludes messages hidden after a
				// receive and can lag behind recent sends.
				request.AttributeNames = new List<string>(new string[1]{"ApproximateNumberOfMessages"});
				GetQueueAttributesResponse response = awsSQSClient.GetQueueAttributesAsync( request ).GetAwaiter().GetResult(); 
				
				if(response != null)
				{
                   return response.ApproximateNumberOfMessages;
				}
			}catch(Exception ex){
				throw new QueueServiceException(ex);
				
			}
			
			// Reached when the call gives no response, so a result of 1 does not prove
			// that one message is waiting.
			return 1;
		}

		public Message receiveMessage() {
		
			checkSQSConnection();
			
			try 
			{
				List<Amazon.SQS.Model.Message> msgs = awsSQSClient.ReceiveMessageAsync(endpoint).GetAwaiter().GetResult().Messages;
              
                if (msgs != null && msgs.Count > 0) {
                    
                    // Only the first returned message is decoded. A body that is not valid Base64
                    // throws here and is wrapped below.
                    byte[] tmpMsg = Convert.FromBase64String(msgs[0].Body);
					String msgDecoded = System.Text.Encoding.UTF8.GetString(tmpMsg);
					return new Message(msgs[0].MessageId, msgDecoded, msgs[0].ReceiptHandle);

                }
 
			} catch (Exception ex) {
				
                throw new QueueServiceException(ex);
			}
			
			// Null means the receive returned no messages.
			return null;
			
		}

		public Message[] receiveMessages(int maxMessages) {

			checkSQSConnection();
			
			// A count outside 1 to 10 becomes 10, the most one SQS receive allows; for example, 0
			// and 25 both give 10.
			if(maxMessages <= 0 || maxMessages > 10 ) //max is 10 in sqs
			{
				maxMessages = 10;
			}
			
			ReceiveMessageRequest request = new ReceiveMessageRequest();
            request.QueueUrl = endpoint;
            request.AttributeNames = new List<string>(new string[1]{"All"});
            request.MaxNumberOfMessages = maxMessages;
            
           
			//note: try to receive the messages up to RETRY_COUNT times before failing
			for (int retryCount = 1; retryCount <= RETRY_COUNT; retryCount++) 
			{
							
				try 
				{
					
	                // The list is built fresh on each attempt, so a failed attempt leaves no
	                // partial results.
	                List<Message> messageList = new List<Message>();
	                
	             	ReceiveMessageResponse response = awsSQSClient.ReceiveMessageAsync( request ).GetAwaiter().GetResult();
	                
	               	if(response != null && response.Messages != null && response.Messages.Count > 0)
	               	{
						
						foreach(Amazon.SQS.Model.Message m in response.Messages) {
							
							//decode the message
						    byte[] tmpMsg = Convert.FromBase64String(m.Body);
							String msgDecoded = System.Text.Encoding.UTF8.GetString(tmpMsg);
                           
							messageList.Add(new Message(m.MessageId, msgDecoded, m.ReceiptHandle));
						}
						
	               	}
	
	        		// An empty array is a normal result. Only an exception, including a bad Base64
	        		// body, leads to another attempt.
	        		return messageList.ToArray();
                  
				} catch (Exception ex) {
					continue;
				}
				
			}
			
			throw new QueueServiceException("Unable to receive the messages after " + RETRY_COUNT + " attempts.");
			 
		}
			
		
		#region service methods
		
		public void setEndpoint(String endpoint)
		{
			this.endpoint = endpoint;
		}
		#endregion
		

	}
}
