/*
 * Holds the keys, endpoint and SQS client shared by the admin, publisher and subscriber services.
 * The setters only store values; checkSQSConnection builds the client on the first operation, so
 * keys set after that never reach it. connectToSQS needs both keys, then targets either the
 * default US East region or a service URL cut from the endpoint. Two helpers split a queue URL
 * into its host part and queue name.
 */
using System;

using com.garnonex.queue.model;
using com.garnonex.queue.service;

using Amazon;
using Amazon.SQS;
using Amazon.SQS.Model;

namespace com.garnonex.queue.service.sqs {
	/// <summary>
	/// Description of QueueGenericServiceSQS.
	/// </summary>
	public class QueueGenericServiceSQS : QueueGenericService
	{
		
		/// <summary>
		/// Sets how many attempts the send, receive and delete loops in the subclasses make before
		/// they give up.
		/// </summary>
		protected int RETRY_COUNT = 10;
		
		
		protected  AmazonSQSClient awsSQSClient = null;
		protected String privateKey = null;
		protected String publicKey = null;
		protected String endpoint = null;
		protected String queueServiceUrl = null;
		protected String queueName = null;
		
		protected void checkSQSConnection()
		{
			if(awsSQSClient == null)
			{
				// Passes the stored endpoint, which connectToSQS writes back into the same field.
				connectToSQS(endpoint);
			}
		}
		protected void connectToSQS(String endpoint)
		{
			//if endpoint empty, the use the default
                if(publicKey == null || publicKey.Length == 0)
                {
                	// Both keys are checked before any client is built, so an operation run before
                	// the setters fails here with a QueueServiceException.
                	throw(new QueueServiceException("Dependency exception: Public key (AWS access key) not set."));
                }
                
                if(privateKey == null || privateKey.Length == 0)
                {
                	throw(new QueueServiceException("Dependency exception: Private key (AWS secret key) not set."));
                }
                
			this.endpoint = endpoint;

            if(String.IsNullOrEmpty(endpoint))
            {
                //This establishes a connection between this application object and Amazon SQS
                awsSQSClient = new AmazonSQSClient(publicKey, privateKey, RegionEndpoint.USEast1);
            }
            else
            {
	           	AmazonSQSConfig config = new AmazonSQSConfig();
	            
				// The client's service URL is only the scheme and host; the full queue URL stays
				// in the endpoint field for each queue call.
				config.ServiceURL = getQueueServiceUrl(endpoint);
	            
	            awsSQSClient = new AmazonSQSClient(publicKey, privateKey, config);
	            
	            queueServiceUrl = getQueueServiceUrl(endpoint);
	            queueName = getQueueName(endpoint);
            }
            
		}	

          
		#region service methods
		
		public void  setPrivateKey(String privateKey) {	
			this.privateKey = privateKey;
		}

		public void setPublicKey(String publicKey){
			this.publicKey = publicKey;
		}
		#endregion
		
		protected String getQueueServiceUrl(String endpoint)
		{
			String qServiceUrl = null;
			
			//clear the header part
			int startHeader = 0;
			// Moves past the scheme's "//" so that the search below finds the first slash of the
			// path, not one from the scheme.
			if(endpoint.IndexOf("//") >= 0)
			{
				startHeader = endpoint.IndexOf("//") + 2;
			}
			
			int endIndex = endpoint.IndexOf("/", startHeader);
			
			if(endIndex > 0)
			{
				qServiceUrl = endpoint.Substring(0, endIndex);
			}
			
			return qServiceUrl;
		}
		
		protected String getQueueName(String endpoint)
		{
			String queueName = null;
			
			int startIndex = endpoint.LastIndexOf("/");
			
			if(startIndex >= 0)
			{
				queueName = endpoint.Substring(startIndex + 1);
			}else
			{
				queueName = endpoint;
			}
			return queueName;
		}
		
		#region IDisposable implementation
		public void Dispose()
		{
			// Does nothing if no operation has built the client yet.
			if(awsSQSClient != null) 
			{
		   		awsSQSClient.Dispose();
			}
	
		}
		#endregion
		
		

	}
}
