/*
 * Sends text messages to the queue at the configured endpoint. Each body is encoded as UTF-8 and
 * then Base64, which the subscriber's decoding reverses. A send gets up to RETRY_COUNT attempts
 * with no pause between them, and a QueueServiceException is thrown only after every attempt
 * fails. Only the body is sent; the message's id is not.
 */
using System;

using Amazon;
using Amazon.SQS;
using Amazon.SQS.Model;

using com.garnonex.queue.model;
using com.garnonex.queue.service;

using Message = com.garnonex.queue.model.Message;

namespace com.garnonex.queue.service.sqs {
	
	/// <summary>
	/// Description of QueuePublisherServiceSQS.
	/// </summary>
	public class QueuePublisherServiceSQS : QueueGenericServiceSQS, QueuePublisherService
	{
		
		static QueuePublisherServiceSQS()
		{
			String vinfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
			
		}
		
		public void sendMessage(Message message) {
			checkSQSConnection();
			
			//note: try to send a message up to RETRY_COUNT times before failing
			for (int retryCount = 1; retryCount <= RETRY_COUNT; retryCount++) 
			{
		
				try
				{
					
					// A null body makes GetBytes throw, and the loop treats that like any other
					// failed send.
					String tmpMsg = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(message.getBody()));
					awsSQSClient.SendMessageAsync(endpoint, tmpMsg).GetAwaiter().GetResult();
				} catch (Exception ex) {
					
					
					String msg = ex.Message;
		
					continue;
				}
				
				//leave, for it was successful
				return;
			}
			
			throw new QueueServiceException("Unable to send the message after " + RETRY_COUNT + " attempts.");
		}


		#region service methods
		
		public void setEndpoint(String endpoint)
		{
			// This only has an effect before the first send, because the client is built from the
			// endpoint at that point.
			this.endpoint = endpoint;
		}
		#endregion
		

	}
}
