/*
 * Starts a fresh site in process for each test and checks the add-on's content and JSON stores,
 * with no queues or translation servers involved. Start and Stop create and dispose the
 * WebApplicationFactory, its client and the content repository around every test. Tests read what
 * the add-on's initialization leaves under the root page: one workspace, one error-log page and
 * one dashboard. They call stores with GET or Post and compare the JSON with what the repository
 * holds.
 */
using System.Linq;
using System.Net.Http;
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
    /// Starts the site with the add-on, as the CMS does, for each test, and uses its stores.
    /// </summary>
    [TestFixture]
    public class SiteTest
    {
        private WebApplicationFactory<Program> _site;
        private HttpClient _client;
        private IContentRepository _repository;

        [SetUp]
        public void Start()
        {
            _site = new WebApplicationFactory<Program>();
            _client = _site.CreateClient();
            // The repository comes from the same site's services, so what tests save is what the
            // stores read over HTTP.
            _repository = _site.Services.GetRequiredService<IContentRepository>();
        }

        [TearDown]
        public void Stop()
        {
            _client.Dispose();
            _site.Dispose();
        }

        [Test]
        public void InitializationModulesMakeTheAddOnsContentAndTheDashboardStoreReadsIt()
        {
            // Initialization is expected to leave exactly one workspace, named "System workspace",
            // and exactly one error-log page under the root.
            Assert.That(_repository.GetChildren<Workspace>(ContentReference.RootPage).Single().Name, Is.EqualTo("System workspace"));
            Assert.That(_repository.GetChildren<AssetErrorLogs>(ContentReference.RootPage).Count(), Is.EqualTo(1));
            var dashboard = _repository.GetChildren<GarveNoDashboard>(ContentReference.RootPage).Single();

            var answer = JObject.Parse(_client.GetStringAsync("/stores/dashboardstore").Result);

            // The dashboard store's pageRef is the dashboard's content ID as a string.
            Assert.That((string)answer["pageRef"], Is.EqualTo(dashboard.ContentLink.ID.ToString()));
            Assert.That((string)answer["pageUrl"], Does.StartWith("http://127.0.0.1:5080/"));
            // Each job the add-on installs names a type the scheduler can load.
            new WorkspaceInitializer().AfterInstall();
            var jobs = _site.Services.GetRequiredService<EPiServer.DataAbstraction.IScheduledJobRepository>().List();
            // Each job's TypeName gets its slashes turned into dots and is joined with its
            // assembly name for Type.GetType. That call gives null for a type it cannot load, and
            // any such job is listed in the failure.
            Assert.That(jobs.Where(j => System.Type.GetType(j.TypeName.Replace('/', '.') + ", " + j.AssemblyName) == null).Select(j => j.TypeName), Is.Empty);
        }

        [Test]
        public void WorkspaceStoreMakesTheFirstProjectOnceAndSettingsAreRead()
        {
            var workspace = _repository.GetChildren<Workspace>(ContentReference.RootPage).Single();

            var first = JObject.Parse(_client.GetStringAsync("/stores/workspacestore").Result);
            // The store is read twice, and the Single below must still find one project, so a
            // second read must not make another.
            _client.GetStringAsync("/stores/workspacestore").Wait();

            Assert.That((bool)first["error"], Is.False, (string)first["errorMessage"]);
            var project = _repository.GetChildren<TranslationProject>(workspace.ContentLink).Single();
            Assert.That(project.Name, Is.EqualTo("Project 1"));
            // The new project's Pages field is expected to equal the project's own content ID.
            Assert.That(project.Pages, Is.EqualTo(project.ContentLink.ID));
            var settings = JObject.Parse(_client.GetStringAsync("/stores/settingstore").Result);
            Assert.That((string)settings["pageRef"], Is.EqualTo(workspace.ContentLink.ID.ToString()));
            // The authentication store is asked with ID 0 and must answer true.
            var signedIn = JObject.Parse(_client.GetStringAsync("/stores/authenticationstore/0").Result);
            Assert.That((bool)signedIn["result"], Is.True);
        }
    
        /// <summary>
        /// Fails the test on a non-success status, with the body as message, before parsing the
        /// JSON.
        /// </summary>
        private JObject Post(string url, string json)
        {
            var response = _client.PostAsync(url, new StringContent(json, System.Text.Encoding.UTF8, "application/json")).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            Assert.That(response.IsSuccessStatusCode, text);
            return JObject.Parse(text);
        }

        [Test]
        public void TheSitesPageAndBlockTypesAreListedWithThePropertiesKeptFromTranslation()
        {
            // A local function, so each call reads the store again and sees the state after the
            // restrict post.
            JToken Listed() => JObject.Parse(_client.GetStringAsync("/stores/lionworkspacesettingstore/0").Result)["result"];
            // The property is found by a name that starts with "Heading", since the listed name
            // may carry more text after it.
            var heading = Listed().Single(t => (string)t["name"] == "TeaserBlock")["nodes"].Single(p => ((string)p["name"]).StartsWith("Heading"));

            Post("/stores/lionworkspacesettingstore", "{\"action\":\"restrictproperties\",\"notTranslateIds\":[" + heading["id"] + "]}");

            var types = Listed();
            Assert.That((string)types.Single(t => (string)t["name"] == "StandardPage")["contentType"], Is.EqualTo("PageType"));
            var teaser = types.Single(t => (string)t["name"] == "TeaserBlock");
            Assert.That((string)teaser["contentType"], Is.EqualTo("BlockType"));
            // After the restrict post, only the Heading node of the teaser type may be selected.
            Assert.That(teaser["nodes"].Where(p => (bool)p["isSelected"]).Select(p => (string)p["name"]), Is.EqualTo(new[] { (string)heading["name"] }));
        }

        [Test]
        public void PagesAndTheirBlocksArePickedForAProject()
        {
            var teaser = _repository.GetDefault<global::Site.TeaserBlock>(ContentReference.GlobalBlockFolder);
            teaser.Name = "Contact teaser";
            teaser.Heading = "Call us";
            var teaserLink = _repository.Save(teaser, SaveAction.Publish, AccessLevel.NoAccess);
            var page = _repository.GetDefault<global::Site.StandardPage>(ContentReference.RootPage);
            page.Name = "About us";
            page.Heading = "Who we are";
            page.MainContentArea = new ContentArea { Items = { new ContentAreaItem { ContentLink = teaserLink.ToReferenceWithoutVersion() } } };
            var pageLink = _repository.Save(page, SaveAction.Publish, AccessLevel.NoAccess);
            var created = Post("/stores/lionjobstore", "{\"action\":\"create\",\"jobName\":\"Site pages\"}");
            var workspace = _repository.GetChildren<Workspace>(ContentReference.RootPage).Single();
            var project = _repository.GetChildren<TranslationProject>(workspace.ContentLink).Single(p => p.Name == "Site pages");
            // A result of 0 from the create action is what counts as success here; errorMessage
            // explains any other value.
            Assert.That((int)created["result"], Is.EqualTo(0), (string)created["errorMessage"]);
            Assert.That(project.SourceLanguage, Is.EqualTo("en"));

            // The tree store takes "parentId;projectId", and -1 as the parent asks for the top of
            // the page tree.
            var raw = _client.GetStringAsync("/stores/translationprojecttreestore/-1;" + project.ContentLink.ID).Result;
            var answer = JObject.Parse(raw);

            Assert.That(answer["result"].Select(n => (string)n["name"]), Does.Contain("About us"));

            var related = Post("/stores/lioncontentstore", "{\"action\":\"fromonenode\",\"contentId\":" + pageLink.ID + ",\"id\":" + project.ContentLink.ID + "}");
            var blocks = JObject.Parse(_client.GetStringAsync("/stores/translationprojectblocktreestore/" + ContentReference.GlobalBlockFolder.ID + ";" + project.ContentLink.ID).Result);
            Assert.That(blocks.ToString(), Does.Contain("Contact teaser"));
            var types = JObject.Parse(_client.GetStringAsync("/stores/lioncontenttypestore/" + _repository.Get<IContent>(pageLink).ContentTypeID).Result);
            // Picking from one node must return the page and the block in its content area, and
            // nothing else.
            Assert.That(related["result"].Select(n => (string)n["name"]), Is.EquivalentTo(new[] { "About us", "Contact teaser" }));
            Assert.That(types["result"].Select(n => (string)n["name"]), Is.SupersetOf(new[] { "Heading", "MainBody", "MainContentArea" }));

            // The body "projectId_pageId" puts that page in the project; its content area must
            // then hold exactly that page.
            var picked = Post("/stores/translationprojecteditorstore", project.ContentLink.ID + "_" + pageLink.ID);
            Assert.That((bool)picked["error"], Is.False, (string)picked["errorMessage"]);
            var content = _repository.Get<TranslationProject>(project.ContentLink.ToReferenceWithoutVersion()).Content;
            Assert.That(content.Items.Select(i => i.ContentLink.ID), Is.EqualTo(new[] { pageLink.ID }));
            var editor = JObject.Parse(_client.GetStringAsync("/stores/translationprojecteditorstore/" + project.ContentLink.ID).Result);
            Assert.That(editor["result"]["assets"].Select(a => (string)a["name"]), Is.EqualTo(new[] { "About us" }));
        }
    
        [Test]
        public void AProjectIsArchivedAndTheStatusMigrationRunsOnce()
        {
            Post("/stores/lionjobstore", "{\"action\":\"create\",\"jobName\":\"Old pages\"}");
            var workspace = _repository.GetChildren<Workspace>(ContentReference.RootPage).Single();
            var project = _repository.GetChildren<TranslationProject>(workspace.ContentLink).Single();

            var archived = Post("/stores/archiveprojectstore", "{\"id\":\"" + project.ContentLink.ID + "\",\"archive\":true}");
            // The migration job runs twice, and only the second answer may say that the migration
            // has already run.
            var first = _client.PostAsync("/jobs/TranslationMigrationStatus", null).Result.Content.ReadAsStringAsync().Result;
            var second = _client.PostAsync("/jobs/TranslationMigrationStatus", null).Result.Content.ReadAsStringAsync().Result;

            Assert.That((bool)archived["error"], Is.False, (string)archived["errorMessage"]);
            Assert.That(_repository.GetChildren<TranslationProject>(workspace.ContentLink).Single().Archive, Is.True);
            var archivedList = JObject.Parse(_client.GetStringAsync("/stores/selecttranslationprojectasssetliststore/true").Result);
            var activeList = JObject.Parse(_client.GetStringAsync("/stores/selecttranslationprojectasssetliststore/false").Result);
            Assert.That(archivedList["projectNames"].Select(p => (string)p["text"]), Is.EqualTo(new[] { "Old pages" }));
            Assert.That(activeList["projectNames"], Is.Empty);
            // The active list still offers the site's languages, in this order, even with no
            // active project.
            Assert.That(activeList["languages"].Select(l => (string)l["value"]), Is.EqualTo(new[] { "en", "sv", "de" }));
            // The project list stores are posted with an empty body; the path's true or false
            // picks archived or active projects.
            var archivedProjects = Post("/stores/translationprojectliststore/true", "");
            Assert.That(archivedProjects["data"].Select(p => (string)p["projectName"]), Is.EqualTo(new[] { "Old pages" }), archivedProjects.ToString());
            Assert.That(Post("/stores/translationprojectliststore/false", "")["data"], Is.Empty);
            Assert.That(first, Is.Not.EqualTo(second));
            Assert.That(second, Is.EqualTo("The migration was ran on this website"));
        }
    
        [Test]
        public void AnAssetsErrorIsListedWithItsTypeAndTheLogsPageIsFound()
        {
            var page = _repository.GetDefault<global::Site.StandardPage>(ContentReference.RootPage);
            page.Name = "About us";
            var pageLink = _repository.Save(page, SaveAction.Publish, AccessLevel.NoAccess);
            Post("/stores/lionjobstore", "{\"action\":\"create\",\"jobName\":\"Site pages\"}");
            var workspace = _repository.GetChildren<Workspace>(ContentReference.RootPage).Single();
            var project = _repository.GetChildren<TranslationProject>(workspace.ContentLink).Single();
            var asset = _repository.GetDefault<TranslationProjectAsset>(project.ContentLink);
            asset.Name = "About us (sv)";
            asset.ItemRef = pageLink.ToReferenceWithoutVersion();
            // An asset in translation with IsError set and a log line is what the error list below
            // should pick up.
            asset.AssetStatus = AssetEnum.InTranslation;
            asset.IsError = true;
            asset.Log = "[Garveno Error] The file could not be read";
            _repository.Save(asset, SaveAction.Publish, AccessLevel.NoAccess);

            var list = JObject.Parse(_client.GetStringAsync("/stores/translationprojectasseterrorlogsliststore").Result);
            var logsPage = JObject.Parse(_client.GetStringAsync("/stores/asseterrorlogsstore").Result);

            Assert.That((int)list["recordsTotal"], Is.EqualTo(1));
            // This error is expected to be listed with the type "Translation Error" and with its
            // log text as the details.
            Assert.That((string)list["data"][0]["errorType"], Is.EqualTo("Translation Error"));
            Assert.That((string)list["data"][0]["errorDetails"], Does.Contain("could not be read"));
            Assert.That((string)logsPage["pageRef"], Is.EqualTo(_repository.GetChildren<AssetErrorLogs>(ContentReference.RootPage).Single().ContentLink.ID.ToString()));
        }
    }
}
