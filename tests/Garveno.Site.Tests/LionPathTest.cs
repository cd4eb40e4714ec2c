/*
 * Runs translation projects through the site and a LionServer.Server app started on a local port.
 * The Lion server passes jobs on to a GarnoNexPlatform.Platform, and all sides share one set of
 * accounts from GarnoNexPathTest.Accounts. SetUp points the workspace's REST and OAuth URLs at the
 * Lion app with a client ID and secret. It also saves a teaser block and two pages, which Project
 * puts into a new project. Tests post to the site's stores and jobs in the order the edit UI would
 * and check _lion.Jobs for what arrived. They call processPending so the platform answers, then
 * check the repository for imported and published language versions. Where a store's effect can
 * show up later, WaitFor polls for it.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;
using Garveno.Translate;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace Garveno.Site.Tests
{
    /// <summary>
    /// The workspace points the add-on at the Lion content API stand-in, which hands submitted jobs
    /// on to the GarnoNex platform stand-in (on moto_server); a project goes out and comes back.
    /// </summary>
    [TestFixture]
    public class LionPathTest
    {
        private WebApplication _lionApp;
        private LionServer.Server _lion;
        private GarnoNexPlatform.Platform _platform;
        private WebApplicationFactory<Program> _site;
        private HttpClient _client;
        private IContentRepository _repository;
        private ContentReference _about, _contact, _teaser;

        [SetUp]
        public void SetUp()
        {
            // The source ID is dropped because these tests only check jobs and content, not
            // heartbeats.
            var (sourceXml, targetXml, _) = GarnoNexPathTest.Accounts();
            _platform = new GarnoNexPlatform.Platform(sourceXml, targetXml);
            (_lionApp, _lion) = LionServer.Server.Create("http://127.0.0.1:0", sourceXml, targetXml);
            _lionApp.StartAsync().Wait();
            // The trailing slash is added so the site can join its request paths onto this base
            // URL.
            var lionUrl = _lionApp.Urls.First() + "/";

            _site = new WebApplicationFactory<Program>();
            _client = _site.CreateClient();
            _repository = _site.Services.GetRequiredService<IContentRepository>();
            var workspace = (Workspace)_repository.GetChildren<Workspace>(ContentReference.RootPage).Single().CreateWritableClone();
            workspace.SourceXML = sourceXml;
            workspace.TargetXML = targetXml;
            // The REST and OAuth URLs both point at the one Lion app, which receives the token
            // request as well as the job calls.
            workspace.RestUrl = workspace.OAuthRestUrl = lionUrl;
            workspace.ClientId = "connector";
            workspace.ClientSecret = "secret";
            _repository.Save(workspace, SaveAction.Publish, AccessLevel.NoAccess);

            var teaser = _repository.GetDefault<global::Site.TeaserBlock>(ContentReference.GlobalBlockFolder);
            teaser.Name = "Contact teaser";
            teaser.Heading = "Call us";
            // Stored without a version, so later lookups and the project's content area refer to
            // the current content, not this saved version.
            _teaser = _repository.Save(teaser, SaveAction.Publish, AccessLevel.NoAccess).ToReferenceWithoutVersion();
            _about = SavePage("About us", "Who we are");
            _contact = SavePage("Contact", "Where we are");
        }

        [TearDown]
        public void TearDown()
        {
            _client?.Dispose();
            _site?.Dispose();
            // The Lion app is stopped last, after the site that calls it has been disposed.
            _lionApp?.StopAsync().Wait();
        }

        private ContentReference SavePage(string name, string heading)
        {
            var page = _repository.GetDefault<global::Site.StandardPage>(ContentReference.RootPage);
            page.Name = name;
            page.Heading = heading;
            return _repository.Save(page, SaveAction.Publish, AccessLevel.NoAccess).ToReferenceWithoutVersion();
        }

        /// <summary>
        /// Fails the test on a non-success status before parsing, with the body as the message, so
        /// an error page never reaches JObject.Parse.
        /// </summary>
        private JObject Post(string url, string body)
        {
            var response = _client.PostAsync(url, new StringContent(body, System.Text.Encoding.UTF8, "application/json")).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            Assert.That(response.IsSuccessStatusCode, text);
            return JObject.Parse(text);
        }

        /// <summary>A project with two pages and a block, to Swedish and German, made as the edit UI does.</summary>
        private TranslationProject Project(string targetLanguages = "sv,de")
        {
            // The create action makes a project under the workspace. Single below expects it to be
            // the only one, so each test may call Project once.
            Post("/stores/lionjobstore", "{\"action\":\"create\",\"jobName\":\"Site pages\"}");
            var workspace = _repository.GetChildren<Workspace>(ContentReference.RootPage).Single();
            var project = (TranslationProject)_repository.GetChildren<TranslationProject>(workspace.ContentLink).Single().CreateWritableClone();
            // The content area gets the two pages and the block in that order; the block is added
            // directly, not only through a page's content area.
            project.Content = new ContentArea();
            foreach (var item in new[] { _about, _contact, _teaser }) project.Content.Items.Add(new ContentAreaItem { ContentLink = item });
            // The languages are one comma-separated string, and the empty string is how
            // AProjectWithoutTargetLanguagesIsNotSent gives none.
            project.TargetLanguages = targetLanguages;
            project.ProviderId = "1";
            project.EndDate = DateTime.Now.AddDays(7);
            _repository.Save(project, SaveAction.Publish, AccessLevel.NoAccess);
            return project;
        }

        /// <summary>
        /// Reads the project again without a version, so tests see what stores and jobs saved after
        /// Project returned.
        /// </summary>
        private TranslationProject Stored(TranslationProject project) => _repository.Get<TranslationProject>(project.ContentLink.ToReferenceWithoutVersion());

        /// <summary>
        /// Polls up to 100 times at 100 ms, about 10 seconds, and returns quietly on timeout; the
        /// assertions after it are what fail.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
        }

        [Test]
        public void TheLionJobStoreSendsAProjectToTheServer()
        {
            var project = Project();

            var sent = Post("/stores/lionjobstore", "{\"action\":\"send\",\"id\":" + project.ContentLink.ID + "}");
            // The send is waited on until the Lion server holds a job that is pending delivery.
            WaitFor(() => _lion.Jobs.Values.Any(j => j.StatusCode == "PENDING_DELIVERY"));

            Assert.That((bool)sent["error"], Is.False, (string)sent["errorMessage"]);
            var job = _lion.Jobs.Values.Single();
            // The project's Log is the failure message, so a failed send shows what the site
            // recorded.
            Assert.That(job.StatusCode, Is.EqualTo("PENDING_DELIVERY"), Stored(project).Log);
            Assert.That(Stored(project).JobId, Is.EqualTo(job.JobId));
            // The project's "sv,de" is expected to arrive as one request each for "sv-se" and
            // "de-de".
            Assert.That(job.Requests.Select(r => r.TargetLanguage), Is.EquivalentTo(new[] { "sv-se", "de-de" }));
            Assert.That(job.Files.Values.All(f => f.Bytes.Length > 0));
            // Status is an int on the project, so it is compared with the enum value cast to int.
            Assert.That(Stored(project).Status, Is.EqualTo((int)AssetEnum.InTranslation));
        }

        [Test]
        public void AProjectWithoutTargetLanguagesIsNotSent()
        {
            var project = Project(targetLanguages: "");

            var sent = Post("/stores/lionjobstore", "{\"action\":\"send\",\"id\":" + project.ContentLink.ID + "}");

            // The store answers with success, while error and errorMessage carry the refusal; it
            // does not send an HTTP error.
            Assert.That((bool)sent["error"], Is.True);
            Assert.That((string)sent["errorMessage"], Does.Contain("No target language selected."));
            // The refused project must not reach the Lion server.
            Assert.That(_lion.Jobs, Is.Empty);
            // The editor store takes "projectId_pageId" as its body; the project is expected to
            // stay editable after the refused send.
            var edited = Post("/stores/translationprojecteditorstore", project.ContentLink.ID + "_" + _about.ID);
            Assert.That((bool)edited["error"], Is.False, (string)edited["errorMessage"]);
        }

        [TestCase(true)]
        [TestCase(false)]
        public void TheLionJobStoreImportsAndPublishesALanguageOfWhatComesBack(bool grouped)
        {
            // Both test cases run the same steps, with grouped asset handling switched on or off
            // on the workspace first.
            var workspace = (Workspace)_repository.GetChildren<Workspace>(ContentReference.RootPage).Single().CreateWritableClone();
            workspace.UseGroupedAssetHandling = grouped;
            _repository.Save(workspace, SaveAction.Publish, AccessLevel.NoAccess);
            var project = Project();
            Post("/stores/lionjobstore", "{\"action\":\"send\",\"id\":" + project.ContentLink.ID + "}");
            WaitFor(() => _lion.Jobs.Values.Any(j => j.StatusCode == "PENDING_DELIVERY"));
            // The platform pass only runs once the job is pending, so it has the job's files to
            // answer.
            _platform.processPending();

            var answer = _client.PostAsync("/jobs/GarnoNexTranslationProjectsJob", null).Result.Content.ReadAsStringAsync().Result;
            var assets = _repository.GetChildren<TranslationProjectAsset>(project.ContentLink.ToReferenceWithoutVersion());
            // Every asset of the project must be ready for import after the projects job; answer
            // shows the job's report otherwise.
            Assert.That(assets.Select(a => a.AssetStatus), Is.All.EqualTo(AssetEnum.ReadyForImport), answer);

            var imported = Post("/stores/lionjobstore", "{\"action\":\"import\",\"id\":" + project.ContentLink.ID + ",\"language\":\"sv-se\"}");
            // Waiting for any imported asset is enough, because the checks below read the content
            // itself.
            WaitFor(() => _repository.GetChildren<TranslationProjectAsset>(project.ContentLink.ToReferenceWithoutVersion()).Any(a => a.AssetStatus == AssetEnum.Imported));
            Assert.That((bool)imported["error"], Is.False, (string)imported["errorMessage"]);
            // The site's language branch is "sv", while the job language is "sv-se"; the expected
            // heading carries the job language as its prefix.
            Assert.That(_repository.Get<global::Site.StandardPage>(_about, new LanguageSelector("sv")).Heading, Is.EqualTo("[sv-se] Who we are"));
            // Only Swedish was imported, so no German branch of the contact page may exist yet.
            Assert.That(_repository.TryGet<IContent>(_contact, new LanguageSelector("de"), out _), Is.False);

            var published = Post("/stores/lionjobstore", "{\"action\":\"publish\",\"id\":" + project.ContentLink.ID + ",\"language\":\"sv-se\"}");
            // Only the page and the block are waited on, but the contact page must be published in
            // Swedish as well.
            WaitFor(() => Published(_about, "sv") && Published(_teaser, "sv"));
            Assert.That((bool)published["error"], Is.False, (string)published["errorMessage"]);
            Assert.That(Published(_about, "sv") && Published(_contact, "sv") && Published(_teaser, "sv"), Is.True);
        }

        [Test]
        public void TheBackgroundJobSendsAProjectMarkedForSending()
        {
            var project = Project();

            // The body "id;Sending" marks the project for sending; the background job started next
            // is what sends it.
            var marked = Post("/stores/translationprojectstore", project.ContentLink.ID + ";Sending");
            var answer = _client.PostAsync("/jobs/TranslationBackgroundWorkJob", null).Result.Content.ReadAsStringAsync().Result;

            Assert.That((bool)marked["error"], Is.False, (string)marked["errorMessage"]);
            Assert.That(answer, Is.EqualTo("Cycle has been run"));
            // Exactly one job, pending delivery, must be on the Lion server after one background
            // cycle; the project's ErrorMessage explains any other outcome.
            Assert.That(_lion.Jobs.Values.Select(j => j.StatusCode), Is.EqualTo(new[] { "PENDING_DELIVERY" }), Stored(project).ErrorMessage);
            Assert.That(Stored(project).JobId, Is.EqualTo(_lion.Jobs.Keys.Single()));
        }

        /// <summary>Sends the project, lets the platform translate it, reads its answers and imports them.</summary>
        private JObject SendAndImport(TranslationProject project)
        {
            // Posting just the ID to this store sends the project. The check right after has no
            // WaitFor, so the job must already be pending when the store answers.
            var sent = Post("/stores/translationprojectstore", project.ContentLink.ID.ToString());
            Assert.That((bool)sent["error"], Is.False, (string)sent["errorMessage"]);
            Assert.That(_lion.Jobs.Values.Select(j => j.StatusCode), Is.EqualTo(new[] { "PENDING_DELIVERY" }), Stored(project).ErrorMessage);
            _platform.processPending();
            // The job's answer is not checked here; the import below fails if the answers were not
            // read.
            _client.PostAsync("/jobs/GarnoNexTranslationProjectsJob", null).Wait();
            return Post("/stores/importprojectstore", project.ContentLink.ID.ToString());
        }

        /// <summary>
        /// True when any version of the content in that language branch has Published status.
        /// </summary>
        private bool Published(ContentReference content, string language) => _site.Services.GetRequiredService<IContentVersionRepository>()
            .List(content).Any(v => v.LanguageBranch == language && v.Status == VersionStatus.Published);

        [Test]
        public void TranslationsComeBackAndAreImported()
        {
            // The teaser type's Heading is marked as not to translate. That is why the German
            // teaser heading below stays "Call us" while the page headings get a language prefix.
            var teaserType = _repository.Get<IContent>(_teaser).ContentTypeID;
            var properties = JObject.Parse(_client.GetStringAsync("/stores/lionworkspacesettingstore/" + teaserType).Result)["result"];
            var heading = properties.Single(p => (string)p["name"] == "Heading")["id"];
            Post("/stores/lionworkspacesettingstore", "{\"action\":\"restrictproperties\",\"notTranslateIds\":[" + heading + "]}");
            var project = Project();

            var imported = SendAndImport(project);

            Assert.That((bool)imported["error"], Is.False, (string)imported["errorMessage"]);
            Assert.That(_repository.Get<global::Site.StandardPage>(_about, new LanguageSelector("sv")).Heading, Is.EqualTo("[sv-se] Who we are"));
            Assert.That(_repository.Get<global::Site.StandardPage>(_contact, new LanguageSelector("de")).Heading, Is.EqualTo("[de-de] Where we are"));
            Assert.That(_repository.Get<global::Site.TeaserBlock>(_teaser, new LanguageSelector("de")).Heading, Is.EqualTo("Call us"));
            // After the import, the project itself must be marked Imported.
            Assert.That(Stored(project).Status, Is.EqualTo((int)AssetEnum.Imported));
            // The Lion server's requests may reach FINISHED after the import store has answered,
            // so they are polled for first.
            WaitFor(() => _lion.Jobs.Values.Single().Requests.All(r => r.StatusCode == "FINISHED"));
            Assert.That(_lion.Jobs.Values.Single().Requests.Select(r => r.StatusCode), Is.All.EqualTo("FINISHED"));
        }

        [Test]
        public void ImportedTranslationsArePublishedByLanguageAndOnSchedule()
        {
            var project = Project();
            SendAndImport(project);

            var swedish = Post("/stores/publishprojectlanguagestore", "{\"id\":\"" + project.ContentLink.ID + "\",\"language\":\"sv-se\"}");
            Assert.That((bool)swedish["error"], Is.False, (string)swedish["errorMessage"]);
            // Publishing one language must leave the other unpublished: Swedish now, German only
            // after the scheduled job.
            Assert.That(Published(_about, "sv") && Published(_contact, "sv"), Is.True);
            Assert.That(Published(_about, "de"), Is.False);

            var scheduled = (TranslationProject)Stored(project).CreateWritableClone();
            // A publish time one minute in the past makes the project due for the scheduled
            // publish job started next.
            scheduled.PublishDateLion = DateTime.UtcNow.AddMinutes(-1);
            _repository.Save(scheduled, SaveAction.Publish, AccessLevel.NoAccess);
            var answer = _client.PostAsync("/jobs/LionSchedulePublishJob", null).Result.Content.ReadAsStringAsync().Result;
            WaitFor(() => Published(_about, "de"));

            // The job's text reports how many projects it published, and only this one is due.
            Assert.That(answer, Does.Contain("Published 1 Jobs"));
            Assert.That(Published(_about, "de") && Published(_teaser, "de"), Is.True);
        }
    }
}
