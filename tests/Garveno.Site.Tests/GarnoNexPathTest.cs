using System;
using System.Linq;
using System.Net.Http;
using com.garnonex.queue.service.sqs;
using com.garnonex.storage.service.s3;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using Garveno.Translate;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using NUnit.Framework;

namespace Garveno.Site.Tests
{
    /// <summary>
    /// The workspace points the add-on at a GarnoNex platform (the stand-in, on moto_server); the
    /// site's jobs talk to it.
    /// </summary>
    [TestFixture]
    public class GarnoNexPathTest
    {
        private WebApplicationFactory<Program> _site;
        private HttpClient _client;
        private GarnoNexPlatform.Platform _platform;
        private string _sourceId;

        private static string Account(string id, string queue, string bucket)
        {
            return "<account><id>" + id + "</id><publicKey>test</publicKey><privateKey>test</privateKey><storageBucket>"
                + bucket + "</storageBucket><queueEndpoint>" + queue + "</queueEndpoint></account>";
        }

        [SetUp]
        public void SetUp()
        {
            var run = Guid.NewGuid().ToString("N").Substring(0, 12);
            var queues = new QueueAdminServiceSQS();
            queues.setPublicKey("test");
            queues.setPrivateKey("test");
            var storage = new StorageAdminServiceS3();
            storage.setPublicKey("test");
            storage.setPrivateKey("test");
            storage.createStorageBucket("garnonex-" + run);
            _sourceId = "source-" + run;
            var sourceXml = Account(_sourceId, queues.createQueue("connector-" + run), "garnonex-" + run);
            var targetXml = Account("target-" + run, queues.createQueue("platform-" + run), "garnonex-" + run);
            _platform = new GarnoNexPlatform.Platform(sourceXml, targetXml);

            _site = new WebApplicationFactory<Program>();
            _client = _site.CreateClient();
            var repository = _site.Services.GetRequiredService<IContentRepository>();
            var workspace = (Workspace)repository.GetChildren<Workspace>(ContentReference.RootPage).Single().CreateWritableClone();
            workspace.SourceXML = sourceXml;
            workspace.TargetXML = targetXml;
            repository.Save(workspace, SaveAction.Publish, AccessLevel.NoAccess);
        }

        [TearDown]
        public void TearDown()
        {
            _client.Dispose();
            _site.Dispose();
        }

        [Test]
        public void HeartbeatJobReachesThePlatform()
        {
            var answer = _client.PostAsync("/jobs/TranslationHeartbeatJob", null).Result.Content.ReadAsStringAsync().Result;

            Assert.That(answer, Is.EqualTo("Cycle has been run"));
            Assert.That(_platform.processPending(), Is.EqualTo(1));
            Assert.That(_platform.HeartBeats.Single().getSourceAccountId(), Is.EqualTo(_sourceId));
        }
    }
}
