/*
 * Runs the service's calls end to end against real SQS queues and an S3 bucket, with a
 * GarnoNexPlatform.Platform object on the other side. SetUp creates two queues and one bucket
 * under a random run suffix, so tests do not share messages or objects. It then connects the
 * service, using account XML from account, and builds the platform object from the same two
 * strings. Each test drives the service and calls processPending so the platform handles what was
 * sent. It then checks the platform's lists, or reads the answers back with ReadProjectMessage
 * until it returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Amazon.SQS;
using Amazon.SQS.Model;
using com.garnonex.model.Event;
using com.garnonex.queue.service.sqs;
using com.garnonex.storage.service.s3;
using GarnoNex;
using GarnoNex.Model;
using NUnit.Framework;

namespace GarnoNex.Sdk.Tests
{
    /// <summary>
    /// The GarnoNex service's jobs against moto_server (AWS_ENDPOINT_URL) and the platform stand-in.
    /// </summary>
    [TestFixture]
    public class GarnoNexServiceTest
    {
        /// <summary>
        /// Keeps only error text, so tests can assert on what the service reported as failed; info
        /// and debug calls are dropped on purpose.
        /// </summary>
        private class ListLogger : IMyLogger
        {
            public readonly List<string> Errors = new List<string>();
            public void LogError(string message) { Errors.Add(message); }
            /// <summary>
            /// The exception form joins the message and the exception's Message with a colon, so an
            /// assertion can match text from either part.
            /// </summary>
            public void LogError(string message, Exception exception) { Errors.Add(message + ": " + exception.Message); }
            public void LogInfo(string message) { }
            public void LogDebug(string message) { }
        }

        /// <summary>
        /// All are set again in each SetUp. sourceQueue is the value createQueue returned; it is
        /// used both as the source account's queueEndpoint and as the SQS queue URL in
        /// DeleteMessage_RemovesTheMessageForGood.
        /// </summary>
        private string sourceXml, targetXml, sourceQueue, bucket;
        private ListLogger logger;
        private GarnoNexService service;
        private GarnoNexPlatform.Platform platform;

        /// <summary>
        /// Builds the account XML by plain concatenation with no escaping, so id, queue and bucket
        /// must not hold XML special characters. Both keys are "test", the same credentials set on
        /// the admin services in SetUp.
        /// </summary>
        private static string account(string id, string queue, string storageBucket)
        {
            return "<account><id>" + id + "</id><publicKey>test</publicKey><privateKey>test</privateKey><storageBucket>"
                + storageBucket + "</storageBucket><queueEndpoint>" + queue + "</queueEndpoint></account>";
        }

        [SetUp]
        public void SetUp()
        {
            // The "N" format has no dashes or braces, so the first 12 characters are hex digits
            // that fit into queue and bucket names.
            string run = Guid.NewGuid().ToString("N").Substring(0, 12);
            var queues = new QueueAdminServiceSQS();
            queues.setPublicKey("test");
            queues.setPrivateKey("test");
            sourceQueue = queues.createQueue("connector-" + run);
            // The target account gets its own queue, while both accounts below point at the one
            // bucket created here.
            string targetQueue = queues.createQueue("platform-" + run);
            bucket = "garnonex-" + run;
            var storage = new StorageAdminServiceS3();
            storage.setPublicKey("test");
            storage.setPrivateKey("test");
            storage.createStorageBucket(bucket);

            sourceXml = account("source-" + run, sourceQueue, bucket);
            targetXml = account("target-" + run, targetQueue, bucket);
            logger = new ListLogger();
            // The logger is kept in a field so tests such as
            // ReadProjectMessage_UnreadableAssetIsLoggedAsAProcessingError can inspect the errors
            // logged during their calls.
            service = new GarnoNexService(logger);
            service.Connect(sourceXml, targetXml, true);
            // The platform object is given the same two account strings as the service, so both
            // sides work on the queues and bucket made above.
            platform = new GarnoNexPlatform.Platform(sourceXml, targetXml);
        }

        /// <summary>
        /// Sends one project with one asset per given file, each asset aimed at both fi and sv and
        /// given page IDs counting up from 100. Two files give pages "100" and "101". The value
        /// SendProject returns is passed back, and the tests use it as the project ID.
        /// </summary>
        private string sendProject(params string[] files)
        {
            var model = new SendProjectModel
            {
                ProjectName = "Spring pages",
                EPiServerTranslationProjectID = "42",
                SourceLanguage = "en",
                TargetLanguages = new[] { "fi", "sv" },
                JobStartDate = DateTime.Now,
                JobDueDate = DateTime.Now.AddDays(7),
            };
            for (int i = 0; i < files.Length; i++)
                model.Assets.Add(new SendProjectAssetModel
                {
                    AssetID = Guid.NewGuid().ToString("N"),
                    EPiServerPageID = (100 + i).ToString(),
                    Name = "Page " + i,
                    FileBytes = Encoding.UTF8.GetBytes(files[i]),
                    TargetLanguages = new[] { "fi", "sv" },
                });
            return service.SendProject(model);
        }

        /// <summary>
        /// Reads until ReadProjectMessage returns null, so the list holds every message the service
        /// hands out at that moment, in read order.
        /// </summary>
        private List<ProjectMessageModel> readAll()
        {
            var messages = new List<ProjectMessageModel>();
            for (var message = service.ReadProjectMessage(); message != null; message = service.ReadProjectMessage())
                messages.Add(message);
            return messages;
        }

        [Test]
        public void Connect_ThenReadOnAnEmptyQueueGivesNothing()
        {
            // Nothing has been sent yet, so a null here is how the service reports an empty queue;
            // readAll relies on the same null to stop.
            Assert.IsNull(service.ReadProjectMessage());
        }

        [Test]
        public void SendProject_StoresEachAssetAndSendsOneEventPerAssetAndTheSubmit()
        {
            string projectId = sendProject("<page><title Translate=\"true\">One</title></page>", "<page><title Translate=\"true\">Two</title></page>");

            Assert.IsNotEmpty(projectId);
            var storage = new StorageAdminServiceS3();
            storage.setPublicKey("test");
            storage.setPrivateKey("test");
            // Two objects in the shared bucket for two files means one stored object per asset.
            Assert.AreEqual(2, storage.listStorageObjects(bucket).Length);
            // Three handled messages for two assets; by the test's name, that is one event per
            // asset plus the submit.
            Assert.AreEqual(3, platform.processPending());
        }

        [Test]
        public void ReadProjectMessage_ReviewDownloadsTheTranslationAndApprovesIt()
        {
            sendProject("<page><title Translate=\"true\">One</title></page>", "<page><title Translate=\"true\">Two</title></page>");
            platform.processPending();

            var reviews = readAll().Where(m => m.Type == ProjectMessageModelType.ReadyForReview).ToList();

            // Four ReadyForReview messages are 2 assets × 2 target languages. The text check
            // expects the file's text prefixed with its language, such as "[fi] One".
            Assert.AreEqual(4, reviews.Count);
            Assert.That(reviews.Select(m => m.XML), Has.Some.Contains("[fi] One").And.Some.Contains("[sv] Two"));
            // Reading the messages is expected to have sent approvals. This second pass is what
            // makes platform.Approved hold them: exactly one task ID per ReadyForReview message,
            // in any order.
            platform.processPending();
            CollectionAssert.AreEquivalent(reviews.Select(m => m.AssetTaskId), platform.Approved);
        }

        [Test]
        public void ReadProjectMessage_UnreadableAssetIsLoggedAsAProcessingError()
        {
            sendProject("not xml at all");
            platform.processPending();

            var messages = readAll();

            // The test relies on the message order. First comes a message of type None for the
            // asset that could not be parsed, with the reason in the logged errors. After it comes
            // the Completion message.
            Assert.AreEqual(ProjectMessageModelType.None, messages[0].Type);
            Assert.That(logger.Errors, Has.Some.Contains("can't be read"));
            Assert.AreEqual(ProjectMessageModelType.Completion, messages[1].Type);
        }

        [Test]
        public void DeleteMessage_RemovesTheMessageForGood()
        {
            // A one-second visibility timeout on the source queue means that a message read but
            // not deleted would be visible again well within the sleep below.
            using (var sqs = new AmazonSQSClient("test", "test", new AmazonSQSConfig { ServiceURL = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL") }))
                sqs.SetQueueAttributesAsync(sourceQueue, new Dictionary<string, string> { { "VisibilityTimeout", "1" } }).Wait();
            sendProject("<page><title>One</title></page>");
            platform.processPending();

            foreach (var message in readAll())
                service.DeleteMessage(message);
            // The 2.5 s wait is longer than the 1 s timeout set above, so a null read afterwards
            // shows the messages were deleted, not just hidden.
            Thread.Sleep(2500);

            Assert.IsNull(service.ReadProjectMessage());
        }

        [Test]
        public void ReadProject_GathersTheStateOfThatProject()
        {
            string projectId = sendProject("<page><title Translate=\"true\">One</title></page>", "<page><title Translate=\"true\">Two</title></page>");
            // A second project goes through the same platform pass, so ReadProject has another
            // project's results to keep apart from projectId.
            sendProject("<page><title>Other</title></page>");
            platform.processPending();

            ReadProjectModel project = service.ReadProject(projectId);

            Assert.IsTrue(project.Updated);
            Assert.AreEqual("Completed", project.Status);
            Assert.AreEqual(100, project.PercentDone);
            // The test expects nine handle results. Exactly four of them are successful
            // ReviewAssetTask results, which is the first project's 2 assets × 2 languages.
            Assert.AreEqual(9, project.HandleResults.Count);
            Assert.That(project.HandleResults.Where(r => r.Type.EndsWith(".ReviewAssetTask")).Select(r => r.Success), Has.Exactly(4).True);
        }

        [Test]
        public void CancelProject_ReachesThePlatform()
        {
            string projectId = sendProject("<page><title>One</title></page>");

            // The cancel is sent before any platform pass, so the single processPending handles
            // the submit and the cancel together.
            service.CancelProject(projectId);
            platform.processPending();

            CollectionAssert.AreEqual(new[] { projectId }, platform.Cancelled);
        }

        [Test]
        public void SendHeartbeat_ReachesThePlatform()
        {
            var heartBeat = new HeartBeat();
            heartBeat.setSourceAccountId("source");

            // SendHeartbeat is static and takes the account XML itself, so it works without
            // Connect; that is why the platform handles just one message.
            GarnoNexService.SendHeartbeat(sourceXml, targetXml, heartBeat);

            Assert.AreEqual(1, platform.processPending());
            Assert.AreEqual("source", platform.HeartBeats.Single().getSourceAccountId());
        }

        [Test]
        public void CallsBeforeConnect_SayConnectFirst()
        {
            var unconnected = new GarnoNexService(logger);

            // Assert.Throws<Exception> matches the exact type, so each call must throw a plain
            // Exception whose message names the method called.
            Assert.AreEqual("Use Connect() before calling SendProject", Assert.Throws<Exception>(() => unconnected.SendProject(new SendProjectModel())).Message);
            Assert.AreEqual("Use Connect() before calling CancelProject", Assert.Throws<Exception>(() => unconnected.CancelProject("1")).Message);
        }
    }
}
