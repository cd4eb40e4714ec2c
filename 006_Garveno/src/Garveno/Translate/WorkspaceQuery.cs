/*
 * Lists the non-archived translation projects under the first Workspace page below the root, for a
 * content query in the CMS UI. The sort column and direction come from the request's "column" and
 * "order" parameters. Each result is a writable clone whose Name packs the project name,
 * percentage completed, lowest asset status, error flag and error message, joined by a "|___|"
 * divider. Any exception is logged and an empty sequence is returned instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Cms.Shell.UI.Rest.ContentQuery;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ContentQuery;
using EPiServer.Shell.Search;
using Microsoft.Extensions.Logging;

namespace Garveno.Translate
{
    /// <summary>
    /// Registers the class as an IContentQuery implementation, so the CMS shell can find it by its
    /// Name.
    /// </summary>
    [ServiceConfiguration(typeof(IContentQuery))]
    public class WorkspaceQuery : ContentQueryBase
    {
        private readonly IContentRepository _contentRepository;
        private readonly SearchProvidersManager _searchProvidersManager;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly IContentVersionRepository _versionRepository;

        private static readonly Injected<ILogger<WorkspaceQuery>> _logger;

        public WorkspaceQuery(
            IContentQueryHelper queryHelper,
            IContentRepository contentRepository,
            SearchProvidersManager searchProvidersManager,
            LanguageSelectorFactory languageSelectorFactory,
            IContentVersionRepository versionRepository)
            : base(contentRepository, queryHelper)
        {
            _contentRepository = contentRepository;
            _searchProvidersManager = searchProvidersManager;
            _languageSelectorFactory = languageSelectorFactory;
            _versionRepository = versionRepository;
        }

        /// <summary>
        /// The key the shell UI uses to ask for this query.
        /// </summary>
        public override string Name => "WorkspaceQuery";
        protected override IEnumerable<IContent> GetContent(ContentQueryParameters parameters)
        {
            try
            {
                // Only the first Workspace child of the root is used. When there is none, WSPage
                // is null, the ContentLink access below throws, and the catch returns an empty
                // result.
                Workspace WSPage = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
                List<TranslationProject> projects = new List<TranslationProject>();
                // GetValues yields null when the parameter is absent. The null-conditional then
                // gives a null sortCol, which falls to the default branch.
                string sortCol = parameters.AllParameters.GetValues("column")?.FirstOrDefault();
                string sortOrd = parameters.AllParameters.GetValues("order")?.FirstOrDefault();
                
                switch (sortCol)
                {
                    case "Date":
                        // For Date, "true" means newest first, and any other value means oldest
                        // first.
                        if (sortOrd == "true")
                        {
                            projects = _contentRepository.GetChildren<TranslationProject>(WSPage.ContentLink).Where(j => j.Archive == false).OrderByDescending(j => j.Created).ToList();
                        }
                        else
                        {
                            projects = _contentRepository.GetChildren<TranslationProject>(WSPage.ContentLink).Where(j => j.Archive == false).OrderBy(j => j.Created).ToList();
                        }
                        break;
                    case "Name":
                        // For Name, "true" means alphabetical A to Z, the reverse of the Date
                        // meaning.
                        if (sortOrd == "true")
                        {
                            projects = _contentRepository.GetChildren<TranslationProject>(WSPage.ContentLink).Where(j => j.Archive == false).OrderBy(j => j.Name).ToList();
                        }
                        else
                        {
                            projects = _contentRepository.GetChildren<TranslationProject>(WSPage.ContentLink).Where(j => j.Archive == false).OrderByDescending(j => j.Name).ToList();
                        }
                        break;
                    case "Status":
                        if (sortOrd == "true")
                        {
                            // Sorts on the lowest AssetStatus among the project's assets, using
                            // Draft when it has none, then on PercentageCompleted. The child
                            // assets are fetched up to three times per project for each key.
                            projects = _contentRepository.GetChildren<TranslationProject>(WSPage.ContentLink).Where(j => j.Archive == false).OrderBy(j => _contentRepository.GetChildren<TranslationProjectAsset>(j.ContentLink) != null && _contentRepository.GetChildren<TranslationProjectAsset>(j.ContentLink).Any() ? _contentRepository.GetChildren<TranslationProjectAsset>(j.ContentLink).Min(a => a.AssetStatus) : AssetEnum.Draft).ThenBy(j => j.PercentageCompleted).ToList();
                        }
                        else
                        {
                            projects = _contentRepository.GetChildren<TranslationProject>(WSPage.ContentLink).Where(j => j.Archive == false).OrderByDescending(j => _contentRepository.GetChildren<TranslationProjectAsset>(j.ContentLink) != null && _contentRepository.GetChildren<TranslationProjectAsset>(j.ContentLink).Any() ? _contentRepository.GetChildren<TranslationProjectAsset>(j.ContentLink).Min(a => a.AssetStatus) : AssetEnum.Draft).ThenByDescending(j => j.PercentageCompleted).ToList();
                        }
                        break;
                    default:
                        // With no column or an unknown one, projects are listed newest first.
                        projects = _contentRepository.GetChildren<TranslationProject>(WSPage.ContentLink).Where(j => j.Archive == false).OrderByDescending(j => j.Created).ToList();
                        break;
                }

                List<TranslationProject> newProjects = new List<TranslationProject>();
                // Separates the fields packed into Name. A consumer must split on this exact
                // token, so a project name containing it would shift the fields.
                string divider = "|___|";

                foreach (var project in projects)
                {
                    // Content from the repository is read-only, so Name is changed on a writable
                    // clone. The clone is returned without being saved.
                    TranslationProject newProject = project.CreateWritableClone() as TranslationProject;
                    IEnumerable<TranslationProjectAsset> assets = _contentRepository.GetChildren<TranslationProjectAsset>(project.ContentLink);
                    // Assets are fetched again here. With no assets the status is 0 cast to
                    // AssetEnum, which this sort does not use.
                    AssetEnum min = assets != null && assets.Count() > 0 ? assets.Min(ass => ass.AssetStatus) : 0;
                    // For example, project Alpha at 40 percent, lowest status value 1 and an empty
                    // ErrorMessage gives "Alpha|___|40|___|1|___|<Error>|___|na". The status is
                    // written as its integer value.
                    newProject.Name = project.Name + divider + newProject.PercentageCompleted.ToString() + divider + ((int)min).ToString() + divider + newProject.Error.ToString() + divider + (string.IsNullOrEmpty(newProject.ErrorMessage) ? "na" : newProject.ErrorMessage);
                    newProjects.Add(newProject as TranslationProject);
                }

                return newProjects;
            }
            catch (Exception ex)
            {
                // Logs the error and falls through to return an empty sequence, so the caller
                // never sees the exception.
                _logger.Service.LogErrorLion(ex, "Error getting content");
            }

            return Enumerable.Empty<IContent>();
        }
    }
}
