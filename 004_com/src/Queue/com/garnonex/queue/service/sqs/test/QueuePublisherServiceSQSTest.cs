/*
 * Runs publisher tests against a live queue. Before each test, setUp creates a fresh queue through
 * the admin service and points a new publisher at its URL; TearDown then force-deletes that queue.
 * If queue creation throws, the exception is rethrown from setUp and the test does not run.
 * The success test passes as long as sendMessage returns without throwing. The failure test needs
 * a QueueServiceException to escape.
 */
using System;
using com.garnonex.queue.model;
using com.garnonex.queue.service;
using com.garnonex.queue.service.sqs;
using NUnit.Framework;



namespace  Queue.com.garnonex.queue.service.sqs.test
{
	/// <summary>
	/// Description of QueuePublisherServiceSQSTest.
	/// </summary>
	/// 
	 [TestFixture]
	public class QueuePublisherServiceSQSTest
	{
		
		protected QueuePublisherService queuePublisherService = null;
		protected QueueAdminService queueAdminService = null;
		protected String queueEndpoint = null;
		
		
		 [SetUp]
		 public void setUp() {
		 	
		 	queueAdminService = new QueueAdminServiceSQS();
		 	queueAdminService.setPublicKey("YOUR_AWS_ACCESS_KEY_ID");
		 	queueAdminService.setPrivateKey("YOUR_AWS_SECRET_ACCESS_KEY");
		 	
		 	try {	 		
		 		// The suffix joins hour, minute, second and millisecond without padding, e.g.
		 		// 9:05:07.042 gives "95742", so the queue name changes from run to run.
		 		string d = System.DateTime.Now.Hour.ToString()+ System.DateTime.Now.Minute.ToString() + System.DateTime.Now.Second.ToString() + System.DateTime.Now.Millisecond.ToString();
			 	queueEndpoint = queueAdminService.createQueue("test-queue-id_subTest" + d);
			 	
		 	}catch(Exception e)
		 	{
		 		throw;
		 		
		 	}
		 	
		 	queuePublisherService = new QueuePublisherServiceSQS();
		 	queuePublisherService.setPublicKey("YOUR_AWS_ACCESS_KEY_ID");
		 	queuePublisherService.setPrivateKey("YOUR_AWS_SECRET_ACCESS_KEY");
		 	queuePublisherService.setEndpoint(queueEndpoint);

	
		 }
		 
		 [TearDown]
		 
		 public void TearDown()
		 {
		 	try 
		 	{
				// The forced path skips the emptiness check, so the queue is removed even though
				// the tests sent messages into it.
				queueAdminService.forceDeleteQueue(queueEndpoint);
		 	}catch(Exception e)
		 	{
		 		
		 	}
		 	
		 }

		 [Test]
		 public void testSuccessSendMessage()
		 {
			 	Message message = new Message("test-message", "message-body");
			 	queuePublisherService.sendMessage(message);
			 	
			 	Assert.True(true);

		 }
		 
		 
		 [Test]
		 public void testFailSendMessage()
		 {
		 		try
		 		{
			 		// The publisher builds its client on its first send, so the key and endpoint
			 		// set here, before any send, are the ones that client uses.
			 		queuePublisherService.setPublicKey("fsdfsdfsdfsdf");
			 		queuePublisherService.setEndpoint("nothing");
		 		
				 	Message message = new Message("test-message", "message-body");
				 	queuePublisherService.sendMessage(message);
				 	
				 	// Reached only if sendMessage returns normally, because the catch below takes
				 	// only QueueServiceException.
				 	Assert.Fail("");
		 		}catch(QueueServiceException e)
		 		{
		 			Assert.True(true);
		 		}
		 }


	}
}
