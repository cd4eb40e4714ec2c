/*
 * Starts the site in process with WebApplicationFactory and checks the jobs that talk to a
 * GarnoNexPlatform.Platform over real queues and a bucket. Accounts creates two queues and one
 * bucket under a random suffix and returns the account XML for both sides. SetUp writes that XML
 * into the site's single workspace and builds the platform object on the same accounts. Each test
 * starts a job by posting to its /jobs URL and lets the platform handle what arrived. It then
 * checks the platform's lists or the content and stores the job updated. LionPathTest also calls
 * Accounts, which is why it is internal static.
 */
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
using Newtonsoft.Json.Linq;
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
        private string _sourceId, _sourceXml, _targetXml;
        private IContentRepository _repository;

        /// <summary>
        /// Plain concatenation with no escaping, so the values must not hold XML special
        /// characters; both keys match the "test" credentials used on the admin services.
        /// </summary>
        private static string Account(string id, string queue, string bucket)
        {
            return "<account><id>" + id + "</id><publicKey>test</publicKey><privateKey>test</privateKey><storageBucket>"
                + bucket + "</storageBucket><queueEndpoint>" + queue + "</queueEndpoint></account>";
        }

        /// <summary>The connector's (source) and the platform's (target) GarnoNex accounts, with their queues and bucket on moto_server.</summary>
        internal static (string Source, string Target, string SourceId) Accounts()
        {
            // Twelve hex characters from a new GUID keep each test's queue, bucket and account
            // names apart.
            var run = Guid.NewGuid().ToString("N").Substring(0, 12);
            var queues = new QueueAdminServiceSQS();
            queues.setPublicKey("test");
            queues.setPrivateKey("test");
            var storage = new StorageAdminServiceS3();
            storage.setPublicKey("test");
            storage.setPrivateKey("test");
            storage.createStorageBucket("garnonex-" + run);
            // Both accounts share one bucket but get their own queues. The third value is the
            // source account ID, which HeartbeatJobReachesThePlatform compares with what the
            // platform receives.
            return (Account("source-" + run, queues.createQueue("connector-" + run), "garnonex-" + run),
                Account("target-" + run, queues.createQueue("platform-" + run), "garnonex-" + run), "source-" + run);
        }

        [SetUp]
        public void SetUp()
        {
            var (sourceXml, targetXml, sourceId) = Accounts();
            _sourceXml = sourceXml;
            _targetXml = targetXml;
            _sourceId = sourceId;
            _platform = new GarnoNexPlatform.Platform(sourceXml, targetXml);

            // A new factory for each test starts a fresh site; TearDown disposes it with its
            // client.
            _site = new WebApplicationFactory<Program>();
            _client = _site.CreateClient();
            var repository = _repository = _site.Services.GetRequiredService<IContentRepository>();
            // Single expects exactly one workspace under the root and throws otherwise. Content
            // read from the repository is read-only, so it is cloned before its fields are set.
            var workspace = (Workspace)repository.GetChildren<Workspace>(ContentReference.RootPage).Single().CreateWritableClone();
            workspace.SourceXML = sourceXml;
            workspace.TargetXML = targetXml;
            // Publishing with AccessLevel.NoAccess saves without an access check, so the jobs
            // started in the tests read these account strings from the workspace.
            repository.Save(workspace, SaveAction.Publish, AccessLevel.NoAccess);
        }

        [TearDown]
        public void TearDown()
        {
            // The null-conditional calls let TearDown run even when SetUp failed before the client
            // or site existed.
            _client?.Dispose();
            _site?.Dispose();
        }

        [Test]
        public void HeartbeatJobReachesThePlatform()
        {
            // The job URL answers with plain text; .Result blocks until the job has run, so the
            // platform pass below sees what it sent.
            var answer = _client.PostAsync("/jobs/TranslationHeartbeatJob", null).Result.Content.ReadAsStringAsync().Result;

            Assert.That(answer, Is.EqualTo("Cycle has been run"));
            // One handled message: the heartbeat the job sent.
            Assert.That(_platform.processPending(), Is.EqualTo(1));
            Assert.That(_platform.HeartBeats.Single().getSourceAccountId(), Is.EqualTo(_sourceId));
        }
    
        [Test]
        public void ProjectsJobReadsTheTranslatedFileIntoTheProjectsAsset()
        {
            var page = _repository.GetDefault<global::Site.StandardPage>(ContentReference.RootPage);
            page.Name = "About us";
            var pageLink = _repository.Save(page, SaveAction.Publish, AccessLevel.NoAccess);
            var workspace = _repository.GetChildren<Workspace>(ContentReference.RootPage).Single();
            var project = _repository.GetDefault<TranslationProject>(workspace.ContentLink);
            project.Name = "Spring pages";
            var projectLink = _repository.Save(project, SaveAction.Publish, AccessLevel.NoAccess);
            // JobId is the project's own content ID, which exists only after the first save, so a
            // second save stores it. The same JobId goes out as EPiServerTranslationProjectID and
            // EPiServerPageID below, which is what the job later has to match to this project.
            project.JobId = projectLink.ID.ToString();
            _repository.Save(project, SaveAction.Publish, AccessLevel.NoAccess);
            var asset = _repository.GetDefault<TranslationProjectAsset>(projectLink);
            asset.Name = "About us (sv)";
            asset.ItemRef = pageLink.ToReferenceWithoutVersion();
            // The asset is for sv-SE, the same language the model below targets; the store query
            // later filters by that language.
            asset.TargetLanguage = "sv-SE";
            _repository.Save(asset, SaveAction.Publish, AccessLevel.NoAccess);
            // The asset file is an XmlSerializer form of Garveno.Translate.Xml.TranslationProject
            // that names only this page, with empty commerce and block arrays.
            var file = new System.IO.StringWriter();
            new System.Xml.Serialization.XmlSerializer(typeof(Garveno.Translate.Xml.TranslationProject)).Serialize(file,
                new Garveno.Translate.Xml.TranslationProject { PageAssets = new[] { new Garveno.Translate.Xml.Page { Id = pageLink.ID, Name = "About us" } }, CommerceNodeAssets = new Garveno.Translate.Xml.CommerceNode[0], BlockAssets = new Garveno.Translate.Xml.Block[0] });
            // A connector instance of its own sends the project on the same accounts, so the
            // platform pass leaves an answer on the queue for the site's job to read.
            var connector = new GarnoNex.GarnoNexService(new Log4NetLogger("test"));
            connector.Connect(_sourceXml, _targetXml, true);
            var model = new GarnoNex.Model.SendProjectModel { ProjectName = "Spring pages", EPiServerTranslationProjectID = project.JobId, SourceLanguage = "en", TargetLanguages = new[] { "sv-SE" }, JobStartDate = DateTime.Now, JobDueDate = DateTime.Now.AddDays(7) };
            model.Assets.Add(new GarnoNex.Model.SendProjectAssetModel { AssetID = Guid.NewGuid().ToString("N"), EPiServerPageID = project.JobId, Name = "Spring pages", FileBytes = System.Text.Encoding.UTF8.GetBytes(file.ToString()), TargetLanguages = new[] { "sv-SE" } });
            connector.SendProject(model);
            _platform.processPending();

            // answer is passed as the message of the next assertion, so a failure shows what the
            // job reported.
            var answer = _client.PostAsync("/jobs/GarnoNexTranslationProjectsJob", null).Result.Content.ReadAsStringAsync().Result;

            var updated = _repository.GetChildren<TranslationProjectAsset>(projectLink).Single();
            Assert.That(updated.AssetStatus, Is.EqualTo(AssetEnum.ReadyForImport), answer);
            // The downloaded file is expected to still name the page by its content ID.
            Assert.That(updated.DownloadedXML, Does.Contain("<Page Id=\"" + pageLink.ID + "\""));
            // languages and assets come from two stores keyed by the project's ID; the asset list
            // is paged with draw, start and length.
            var languages = JObject.Parse(_client.GetStringAsync("/stores/projecttranslationlanguageliststore/" + projectLink.ID).Result);
            var assets = JObject.Parse(_client.GetStringAsync("/stores/projectassetliststore/" + projectLink.ID + "?language=sv-SE&draw=1&start=0&length=10").Result);
            Assert.That((string)languages["data"][0]["status"], Is.EqualTo("Ready for import"));
            Assert.That((bool)languages["data"][0]["canImport"], Is.True);
            Assert.That(assets["data"].Count(), Is.EqualTo(1), assets.ToString());
            // With start and length left off, the asset list is still expected to return the one
            // asset.
            var withoutStart = JObject.Parse(_client.GetStringAsync("/stores/projectassetliststore/" + projectLink.ID + "?language=sv-SE&draw=1").Result);
            Assert.That(withoutStart["data"].Count(), Is.EqualTo(1), withoutStart.ToString());

            // The project is set to Status 1 and given the page as its content. The store is then
            // posted only the project ID as plain text. After that, the stored project is expected
            // at Status 2, with done shown if it is not.
            var translated = (TranslationProject)_repository.Get<TranslationProject>(projectLink.ToReferenceWithoutVersion()).CreateWritableClone();
            translated.Status = 1;
            translated.Content = new ContentArea { Items = { new ContentAreaItem { ContentLink = pageLink.ToReferenceWithoutVersion() } } };
            _repository.Save(translated, SaveAction.Publish, AccessLevel.NoAccess);
            var done = _client.PostAsync("/stores/garnonexstore", new StringContent(projectLink.ID.ToString())).Result.Content.ReadAsStringAsync().Result;
            Assert.That(_repository.Get<TranslationProject>(projectLink.ToReferenceWithoutVersion()).Status, Is.EqualTo(2), done);
        }
    }
}
