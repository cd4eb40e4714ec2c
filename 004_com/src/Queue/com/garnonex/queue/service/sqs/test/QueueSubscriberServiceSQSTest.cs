/*
 * Runs subscriber tests under MSTest against a live queue. Before each test, setUp creates a
 * time-named queue, publishes two messages, waits six seconds, and then points a subscriber with
 * its own key pair at the queue URL. Any failure while creating or publishing is swallowed, so a
 * test may run with a null endpoint. TearDown force-deletes the queue after every test. Success
 * tests fail on any exception, and failure tests expect an exception to escape.
 */
using System;
using com.garnonex.queue.model;
using com.garnonex.queue.service;
using com.garnonex.queue.service.sqs;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Queue.com.garnonex.queue.service.sqs.test
{
	/// <summary>
	/// Description of QueueSubscriberServiceSQSTest.
	/// </summary>
	///
	
	
	
	
	[TestClass]
	public class QueueSubscriberServiceSQSTest
	{
		
		protected QueueSubscriberService queueSubscriberService = null;
		protected QueueAdminService queueAdminService = null;
		protected QueuePublisherService queuePublisherService = null;
		protected String queueEndpoint = null;
		
		
		
		 
		[TestInitialize]
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0#", Justification = "Suppression is OK here.")]
		 public void setUp() {
		 	
		
		 	queueAdminService = new QueueAdminServiceSQS();
		 	queueAdminService.setPublicKey("YOUR_AWS_ACCESS_KEY_ID");
		 	queueAdminService.setPrivateKey("YOUR_AWS_SECRET_ACCESS_KEY");
		 	
		 	queuePublisherService = new QueuePublisherServiceSQS();
		 	queuePublisherService.setPublicKey("YOUR_AWS_ACCESS_KEY_ID");
		 	queuePublisherService.setPrivateKey("YOUR_AWS_SECRET_ACCESS_KEY");
		 	
		 	
		 	try {	
		 		string d = System.DateTime.Now.Hour.ToString()+ System.DateTime.Now.Minute.ToString() + System.DateTime.Now.Second.ToString() + System.DateTime.Now.Millisecond.ToString();
			 	queueEndpoint = queueAdminService.createQueue("test-queue-id_subTest" + d);
			 	
			 	// The publisher must get the endpoint before its first send, because its client is
			 	// built on that first call.
			 	queuePublisherService.setEndpoint(queueEndpoint);
			 	
			 	Message msg1 = new Message("test-message1", "message-body1");
			 	Message msg2 = new Message("test-message2", "message-body2");
				queuePublisherService.sendMessage(msg1);
				queuePublisherService.sendMessage(msg2);
				// The pause gives the two messages time to become visible to receivers before a
				// test reads them.
				System.Threading.Thread.Sleep(6000);			 	
		 	}catch(Exception e)
		 	{
		 		
		 	}
		 	
		 	
		 	queueSubscriberService = new QueueSubscriberServiceSQS();
		 	// The subscriber gets its own key pair, separate from the one that created the queue
		 	// and published to it.
		 	queueSubscriberService.setPublicKey("YOUR_SUBSCRIBER_AWS_ACCESS_KEY_ID");
		 	queueSubscriberService.setPrivateKey("YOUR_SUBSCRIBER_AWS_SECRET_ACCESS_KEY");
		 	queueSubscriberService.setEndpoint(queueEndpoint);
		 	
		 }
		
		 [TestCleanup]
		 public void TearDown()
		 {
		 	try {
		 		
		 		
				queueAdminService.forceDeleteQueue(queueEndpoint);
		 	}catch(Exception e)
		 	{
		 		
		 	}
		 }
		 
		 [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", MessageId = "testSuccessReceiveMessage", Justification = "Suppression is OK here.")]
		[TestMethod]
		public void testSuccessReceiveMessage()
		{
		 		try
		 		{
				 	// receiveMessage returns null when the receive comes back empty, so the first
				 	// assert also checks that setUp managed to publish.
				 	Message msg = queueSubscriberService.receiveMessage();
				 	
				 	Assert.IsNotNull(msg);
				 	Assert.IsNotNull(msg.getId());
				 	Assert.IsNotNull(msg.getBody());
		 		}catch(Exception e)
		 		{
		 			Assert.Fail("");
		 		}
		 }
		
		 [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", MessageId = "testfail", Justification = "Suppression is OK here.")]
		 [TestMethod]
		 public void testfailReceiveMessage()
		 {
		 	try
		 		{
		 			// The empty endpoint is set before the subscriber's first call, so its client
		 			// is built from it and targets the default region; the receive then gets an
		 			// empty queue URL.
		 			queueSubscriberService.setEndpoint("");
				 	queueSubscriberService.receiveMessage();
				 	
				 	Assert.Fail("");
		 		}catch(AssertFailedException)
		 		{
		 			throw;
		 		}catch(Exception e)
		 		{
		 			Assert.IsTrue(true);
		 		}
		 }

		[TestMethod]
		public void testSuccessGetMessageCount()
		{
		 	try
		 	{
		 		// getMessageCount returns a long, which boxes to a non-null object, so this assert
		 		// holds whenever the call returns.
		 		Assert.IsNotNull(queueSubscriberService.getMessageCount());		 		
		 	}catch(Exception e)
		 	{
		 		Assert.Fail("");
		 	}
		}
		
		[TestMethod]
		public void testFailGetMessageCount()
		{
		 	try
		 	{
		 		queueSubscriberService.setEndpoint("");
		 		queueSubscriberService.getMessageCount();
		 		Assert.Fail("");		 		
		 	}catch(AssertFailedException)
		 	{
		 		throw;
		 	}catch(Exception e)
		 	{
		 		Assert.IsTrue(true);
		 	}
		}
		

		[TestMethod]
		public void testSuccessDeleteMessage()
		{
		 		try
		 		{
				 		
					Message msg = queueSubscriberService.receiveMessage();
					// The delete uses the receipt handle from this receive, and the thirty-second
					// pause runs between the two calls.
					System.Threading.Thread.Sleep(30000);
				 	
				 	// Passes whatever receiveMessage returned, which is null if the receive found
				 	// nothing.
				 	queueSubscriberService.deleteMessage(msg);
				 	
				 	Assert.IsTrue(true);
		 		}catch(Exception e)
		 		{
		 			Assert.Fail("");
		 		}
		}
		
		[TestMethod]
		[Ignore("moto_server accepts a delete without a receipt handle")]
		public void testFailDeleteMessage()
		{
		 		try
		 		{
				 		
					Message msg = new Message("test-message", "message-body");
				 	// A locally built message has no receipt handle, so deleteMessage passes null
				 	// as the handle on every attempt.
				 	queueSubscriberService.deleteMessage(msg);	
				 	
				 	Assert.Fail("");
		 		}catch(AssertFailedException)
		 		{
		 			throw;
		 		}catch(Exception e)
		 		{
		 			Assert.IsTrue(true);
		 		}
		}

	}
}
