using System.Linq;
using System.Net.Http;
using EPiServer;
using EPiServer.Core;
using Garveno.Translate;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace Garveno.Site.Tests
{
    /// <summary>
    /// Starts the site with the add-on, as the CMS does, and reads its stores.
    /// </summary>
    [TestFixture]
    public class SiteTest
    {
        private WebApplicationFactory<Program> _site;
        private HttpClient _client;
        private IContentRepository _repository;

        [OneTimeSetUp]
        public void Start()
        {
            _site = new WebApplicationFactory<Program>();
            _client = _site.CreateClient();
            _repository = _site.Services.GetRequiredService<IContentRepository>();
        }

        [OneTimeTearDown]
        public void Stop()
        {
            _client.Dispose();
            _site.Dispose();
        }

        [Test]
        public void InitializationModulesMakeTheAddOnsContentAndTheDashboardStoreReadsIt()
        {
            Assert.That(_repository.GetChildren<Workspace>(ContentReference.RootPage).Single().Name, Is.EqualTo("System workspace"));
            Assert.That(_repository.GetChildren<AssetErrorLogs>(ContentReference.RootPage).Count(), Is.EqualTo(1));
            var dashboard = _repository.GetChildren<GarveNoDashboard>(ContentReference.RootPage).Single();

            var answer = JObject.Parse(_client.GetStringAsync("/stores/dashboardstore").Result);

            Assert.That((string)answer["pageRef"], Is.EqualTo(dashboard.ContentLink.ID.ToString()));
            Assert.That((string)answer["pageUrl"], Does.StartWith("http://127.0.0.1:5080/"));
        }

        [Test]
        public void WorkspaceStoreMakesTheFirstProjectOnce()
        {
            var workspace = _repository.GetChildren<Workspace>(ContentReference.RootPage).Single();

            var first = JObject.Parse(_client.GetStringAsync("/stores/workspacestore").Result);
            _client.GetStringAsync("/stores/workspacestore").Wait();

            Assert.That((bool)first["error"], Is.False, (string)first["errorMessage"]);
            var project = _repository.GetChildren<TranslationProject>(workspace.ContentLink).Single();
            Assert.That(project.Name, Is.EqualTo("Project 1"));
            Assert.That(project.Pages, Is.EqualTo(project.ContentLink.ID));
        }
    }
}
