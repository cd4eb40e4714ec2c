/*
 * Runs one integration round trip against the hosted queue, with both accounts rebuilt by SetUp
 * before the test. The owner account serializes itself, creates its queue, lists queues, sends
 * four messages, then counts, receives and deletes them. It then grants full control to the second
 * account, which sends one message that the owner receives and deletes before force-deleting the
 * queue. Each step depends on the ones before it.
 */
using com.garnonex.queue.model.enm;
using NUnit.Framework;
using System.Collections.Generic;
using System.Threading;

namespace com.garnonex.queue.model.test
{
    [TestFixture]
    public class QueueAccountSQSTest
    {
        IQueueAccount account;
        /// <summary>
        /// Second identity that only sends, and only after the owner's addGrant, to the endpoint
        /// copied from the owner.
        /// </summary>
        IQueueAccount accountGranted;

        // Set up test environment.
        [SetUp]
        public void SetUp()
        {
            // Setup test Queue accounts.
            account = new QueueAccountSQS ();
            account.setEmail("platform@tenant.example");
			account.setUsername("YOUR_ACCESS_KEY_ID");
			account.setPassword("YOUR_SECRET_ACCESS_KEY");
			account.setEndpoint("demo-platform-test");

			accountGranted = new QueueAccountSQS();
			accountGranted.setEmail("producer-cms1@tenant.example");
			accountGranted.setUsername("YOUR_GRANTED_ACCESS_KEY_ID");
			accountGranted.setPassword("YOUR_GRANTED_SECRET_ACCESS_KEY");
			accountGranted.setEndpoint("demo-platform-test");
        }

        // Tear down test environment.
        [TearDown]
        public void TearDown()
        {
            // No tear down procedure needed.
        }

        /// <summary>
        /// Test for Queue account.
        /// </summary>
        [Test]
        [Ignore("QueueAccountSQS.changeVisibilityTimeout and addGrant throw 'Not implemented'")]
        public void testQueues()
        {
            // Test to XML.
            account.toXml(account);

            // Create a new Queue.
            account.createQueue();
            // Assert.True(true) always passes, so these steps check only that the preceding call
            // returned without throwing.
            Assert.True(true);

            // List existing queues.
            string[] queues = account.listQueues(null);
            if(queues.Length > 0)
            {
                Assert.True(true);
            }

            // Send Messages.
            Message message = new Message();

            // First Message.
            message.setBody("Test 1");
            // One Message instance is reused, and its body is overwritten before each of the four
            // sends.
            account.sendMessage(message);

            // Second Message.
            message.setBody("Test 2");
            account.sendMessage(message);

            // Third Message.
            message.setBody("Test 3");
            account.sendMessage(message);

            // Fourth Message.
            message.setBody("Test 4");
            account.sendMessage(message);
            Assert.True(true);

            // Wait for Messages to go through Amazon processing.
            Thread.Sleep(5000);          

            // Get Message count.
            account.getMessageCount();
            Assert.True(true);

			// Change Visibility Timeout.
			account.changeVisibilityTimeout(5000);
			Assert.True(true);

            // Receive a single Message.
            Message messageReceived = account.receiveMessage();
            // After the five-second pause, at least one of the four messages is expected to be
            // receivable.
            Assert.NotNull(messageReceived);

            // Delete the first Message.
            account.deleteMessage(messageReceived);
            Assert.True(true);

            // Receive Messages.
            List<Message> messagesReceived = account.receiveMessages(100);
            // Only non-null is checked, so the list may hold fewer than 100 messages, or none.
            Assert.NotNull(messagesReceived);

            // Delete Messages.
            account.deleteMessages(messagesReceived);
            Assert.True(true);

			// Add grant to another account.
			account.addGrant(accountGranted.getEmail(), QueuePermission.FullControl);

			// Use other account.
			accountGranted.setEndpoint (account.getEndpoint ());

            // Send Message.
			message.setBody ("Test 5");
			// Relies on addGrant giving this account FullControl and on its endpoint being set to
			// the owner's.
			accountGranted.sendMessage(message);
			Assert.True(true);

            // Wait for Messages to go through Amazon processing.
            Thread.Sleep(5000);          

            // Receive a single Message.
            messageReceived = account.receiveMessage();
            // The owner, not the granted account, receives the message the granted account sent.
            Assert.NotNull(messageReceived);

            // Delete the first Message.
            account.deleteMessage(messageReceived);
            Assert.True(true);

            // Remove Queue.
            account.deleteQueue(true);
            // Passes force as true when removing the queue created at the start.
            Assert.True(true);
        }
    }
}
