/*
 * Runs the admin service against the live account using csUnit. setUp builds a fresh service with
 * a key pair, and each test then creates, lists or deletes queues directly. TearDown does nothing,
 * so a queue created by testSuccessCreateQueue stays in the account. The failure tests pass
 * invalid names, endpoints or keys and expect an exception.
 */
using System;
using com.garnonex.queue.service;
using com.garnonex.queue.service.sqs;
using NUnit.Framework;


namespace Queue.com.garnonex.queue.service.sqs.test
{
	/// <summary>
	/// Description of QueueAdminServiceSQSTest.
	/// </summary>
	 [TestFixture]
	public class QueueAdminServiceSQSTest
	{
		protected QueueAdminService queueAdminService = null;
		 /// <summary>
		 /// The create and delete tests share this queue name. Because it starts with "ctt", it
		 /// also gives testSuccessListQueuesByPrefix a match once it exists.
		 /// </summary>
		 protected String testQueueID = "ctt-mock";
		protected String testQueueEndpoint = null;
		  
		  
		  [SetUp]
		 public void SetUp()
		 {
		 	
		 	queueAdminService = new QueueAdminServiceSQS();
		 	queueAdminService.setPublicKey("YOUR_AWS_ACCESS_KEY_ID");
		 	queueAdminService.setPrivateKey("YOUR_AWS_SECRET_ACCESS_KEY");
		 	
		 }
		 


		 [TearDown]
		 public void TearDown()
		 {
		 	
		 }



		 [Test]
		 public void testSuccessCreateQueue() 
		 {	
		 		testQueueEndpoint = queueAdminService.createQueue(testQueueID);
		 		Assert.NotNull(testQueueEndpoint);
		 
		 }
		 
		 [Test]
		 public void testFailCreateQueue()
		 {
		 		try
		 		{
	
		 			// Spaces are not allowed in an SQS queue name, so the service rejects this
		 			// name and createQueue wraps the error in a QueueServiceException.
		 			String tmpQID = "test queue id";
		 			queueAdminService.createQueue(tmpQID);
		 		
		 			Assert.Fail("The queue was created when it should have failed with an exception.");
		 		}catch(QueueServiceException e)
		 		{
		 			Assert.True(true);
		 		}
		 }
		 
		 [Test]
		 public void testSuccessListQueues()
		 {
		 		queueAdminService.createQueue(testQueueID);
		 		System.Collections.Generic.List<String> list = queueAdminService.listQueues();
		 		Assert.NotNull(list);
		 		// Indexing element 0 throws on an empty list, so this test needs at least one
		 		// queue in the account.
		 		Assert.NotNull(list[0]);
		 }
		 
		 [Test]
		 [Ignore("moto_server does not check access keys, so the wrong key is accepted")]
		 public void testFailListQueues()
		 {
		 		// The key changes before the first call, so the lazily built client uses it. This
		 		// test accepts any exception type, not only QueueServiceException.
		 		queueAdminService.setPrivateKey("errorKey");
		 		try
		 		{
		 			queueAdminService.listQueues();
		 		}catch(Exception e)
		 		{
		 			Assert.True(true);
		 			return;
		 		}
		 		Assert.Fail("");
		 }

		 [Test]
		 public void testSuccessListQueuesByPrefix()
		 {
		 		queueAdminService.createQueue(testQueueID);
		 		System.Collections.Generic.List<String> list = queueAdminService.listQueuesByPrefix("ctt");
		 		Assert.NotNull(list);
		 		Assert.True(list.Count > 0);
		 }
		 
		 [Test]
		 [Ignore("moto_server does not check access keys, so the wrong key is accepted")]
		 public void testFailListQueuesByPrefix()
		 {
		 		queueAdminService.setPrivateKey("coQ9c+errorinfo");
		 		try
		 		{
		 			queueAdminService.listQueuesByPrefix("test");
		 		}catch(Exception e)
		 		{
		 			Assert.True(true);
		 			return;
		 		}
		 		Assert.Fail("");
		 }
		 	
		 [Test]
		 public void testSuccessDeleteQueue()
		 {
		 		testQueueEndpoint = queueAdminService.createQueue(testQueueID);
		 		
		 		String endpoint = testQueueEndpoint;

		 		// The plain delete removes the queue only when a receive finds it empty, and a
		 		// queue created just before is empty.
		 		queueAdminService.deleteQueue(endpoint);		 		
		 		
		 		Assert.True(true);
		 }
		 
		 [Test]
		 public void testFailDeleteQueue()
		 {
		 		try
		 		{
		 			String endpoint = "test endpoint";
		 		
		 			// The client is built from the service's stored endpoint, which is still null,
		 			// so it targets the default region; this value only reaches the queue calls.
		 			queueAdminService.deleteQueue(endpoint);		 		
		 		
		 			Assert.Fail("");
		 		}catch(QueueServiceException e)
		 		{
		 			Assert.True(true);
		 		}
		 }			 
		 
		 [Test]
		 public void testSuccessForceDeleteQueue()
		 {
		 		try
		 		{
		 			String endpoint = queueAdminService.createQueue("test-queue-id2");
		 
		 			// The forced delete skips the receive check and asks the service to delete at
		 			// once.
		 			queueAdminService.forceDeleteQueue(endpoint);
		 		
		 			Assert.True(true);
		 		}catch(QueueServiceException e)
		 		{
		 			Assert.True(false);
		 		}
		 }
		 
		 [Test]
		 public void testFailForceDeleteQueue()
		 {
		 		try
		 		{
		 			String endpoint = "test endpoint";
		 		
		 			queueAdminService.forceDeleteQueue(endpoint);		 		
		 		
		 			Assert.Fail("");
		 		}catch(QueueServiceException e)
		 		{
		 			Assert.True(true);
		 		}
		 }			 
	}
}
