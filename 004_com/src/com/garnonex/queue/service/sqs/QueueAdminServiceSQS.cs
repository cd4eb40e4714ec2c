/*
 * Creates, deletes and lists queues through the SQS client that it inherits and builds on first
 * use. createQueue returns the new queue's URL, and the other operations take that URL as their
 * endpoint. The plain delete first receives from the queue and deletes it only if nothing comes
 * back; the forced delete removes it at once. Listing fetches every queue URL and filters by the
 * name after the last slash.
 */
using System;
using System.Collections.Generic;

using com.garnonex.queue.model;
using com.garnonex.queue.service;

using System.Net;

using Amazon.SQS;
using Amazon.SQS.Model;

namespace com.garnonex.queue.service.sqs {

		
			

	/// <summary>
	/// Description of QueueAdminServiceSQS.
	/// </summary>
	public class QueueAdminServiceSQS : QueueGenericServiceSQS, QueueAdminService
	{
		
		public String createQueue(String queueId) 
		{
            // Stays null unless the service answers HTTP 200, so a caller can get null without any
            // exception.
            String queueEndpoint = null;

            checkSQSConnection();
         
            try
            {
                CreateQueueResponse response = awsSQSClient.CreateQueueAsync(queueId).GetAwaiter().GetResult();
                
                if(response != null)
                {
                	
                    if ( response.HttpStatusCode.Equals(System.Net.HttpStatusCode.OK))
                    {
                        queueEndpoint = response.QueueUrl;
                    }
                }
            
            }catch (Exception ex) {
            
            	// Any failure from the client, including a rejected name, reaches the caller as a
            	// QueueServiceException.
            	throw new QueueServiceException(ex);
			}
            
            return queueEndpoint;
		}

		public void deleteQueue(String endpoint) 
		{
			deleteQueue(endpoint, false);
		}
		
		private void deleteQueue(String endpoint, bool force)
		{
            // The client is built from the stored endpoint field, not from this argument, which
            // only reaches the delete and receive calls.
            checkSQSConnection();
            
            if(force)
            {
            	try
            	{
                	awsSQSClient.DeleteQueueAsync(endpoint).GetAwaiter().GetResult();
                }catch(Exception e)
                {
                	throw new QueueServiceException(e);
                }
            }
            else
            {
                //Retrieve any messages in the queue
                List<Amazon.SQS.Model.Message> messages;
                try { messages = awsSQSClient.ReceiveMessageAsync(endpoint).GetAwaiter().GetResult().Messages; }
                catch (Exception ex) { throw new QueueServiceException(ex); }

                //If queue is empty, delete it.
                if ( messages == null || messages.Count <= 0)
                {
                	// If the receive returned a message, the queue is left in place and the method
                	// returns normally. That message stays hidden from other receivers until its
                	// visibility timeout runs out.
                	try
                	{
                        awsSQSClient.DeleteQueueAsync(endpoint).GetAwaiter().GetResult();
                    } catch (Exception ex) {

            			throw new QueueServiceException(ex);
					}
                }
            }
		}
		
		public void forceDeleteQueue(String endpoint)
		{
			deleteQueue(endpoint, true);
		}


		public List<String> listQueues()
		{
			// A null prefix turns off filtering, so every URL the service returns is kept.
			return listQueuesByPrefix(null);
		}
		
		public List<String> listQueuesByPrefix(String prefix) 
		{
            checkSQSConnection();
            
            List<String> queueList = new List<String>();
            ListQueuesResponse response = null;
            
            try
            {
                // Asks the service for all queues with an empty name prefix; the caller's prefix
                // is applied below, locally.
                response = awsSQSClient.ListQueuesAsync("").GetAwaiter().GetResult();
           
      		}catch (Exception ex) 
      		{
      			throw new QueueServiceException(ex);
        	}
	
            if (response.QueueUrls != null && response.QueueUrls.Count > 0) 
            {
                foreach(String tmpQueue in response.QueueUrls)
                {
                	
                	if(prefix == null)
                	{
                		queueList.Add(tmpQueue);
                	}
                	else
                	{
                		//test if matches the prefix
                		String queueName = getQueueName(tmpQueue);
                		// For a URL ending in "/ctt-mock", getQueueName gives "ctt-mock", which
                		// matches the prefix "ctt". The match is case-sensitive.
                		if(queueName != null && queueName.StartsWith(prefix) )
                		{
                			queueList.Add(tmpQueue);
                		}
                	}
                }
            }
            
            return queueList;
		}	

	}
}
