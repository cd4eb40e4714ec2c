/*
 * Content query that lists the translation projects of the first Workspace under the root page. It
 * reads the "column" and "order" request parameters to sort them, and leaves out archived
 * projects. Each project is returned as a writable clone whose Name packs several display fields
 * together with a "|___|" delimiter, so the client can split them. Any exception is logged and
 * turned into an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarnoNex;
using EPiServer;
using EPiServer.Cms.Shell.UI.Rest.ContentQuery;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Search;
using Garveno.Translate.Helpers;

namespace Garveno.Translate
{
    [ServiceConfiguration(typeof(EPiServer.Shell.ContentQuery.IContentQuery))]
    public class WorkspaceQuery : ContentQueryBase
    {
        private readonly IContentRepository _contentRepository;
        private readonly SearchProvidersManager _searchProvidersManager;
        private readonly LanguageSelectorFactory _languageSelectorFactory;
        private readonly IContentVersionRepository _versionRepository;

        private static readonly IMyLogger _log = LogHelper.GetLogger();

#pragma warning disable EPS001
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
#pragma warning restore EPS001

        /// <summary>
        /// This name is the key the UI uses to select this query among the registered IContentQuery
        /// implementations.
        /// </summary>
        public override string Name => "WorkspaceQuery";

        protected override IEnumerable<IContent> GetContent(ContentQueryParameters parameters)
        {
            try
            {
                // If the root has no Workspace child this is null, and the ContentLink access
                // below throws. The catch then logs the exception and the query returns an empty
                // list.
                var workspaceRoot = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

                var projects = new List<TranslationProject>();
                // Only the first value of each parameter is used. A missing "column" falls to the
                // default branch, and any "order" other than "true" means ascending.
                var col = parameters.AllParameters.GetValues("column")?.FirstOrDefault();
                var isdesc = parameters.AllParameters.GetValues("order")?.FirstOrDefault();
                switch (col)
                {
                    case "Date":
                        // Date and Name both sort descending exactly when order is "true"; every
                        // branch first excludes projects whose Archive is true.
                        projects = isdesc == "true" ?
                            _contentRepository.GetChildren<TranslationProject>(workspaceRoot.ContentLink).Where(j => j.Archive != true).OrderByDescending(j => j.Created).ToList() :
                            _contentRepository.GetChildren<TranslationProject>(workspaceRoot.ContentLink).Where(j => j.Archive != true).OrderBy(j => j.Created).ToList();
                        break;
                    case "Name":
                        projects = isdesc != "true" ?
                            _contentRepository.GetChildren<TranslationProject>(workspaceRoot.ContentLink).Where(j => j.Archive != true).OrderBy(j => j.Name).ToList() :
                            _contentRepository.GetChildren<TranslationProject>(workspaceRoot.ContentLink).Where(j => j.Archive != true).OrderByDescending(j => j.Name).ToList();
                        break;
                    case "Status":
                        // The status key is the lowest AssetStatus among the project's child
                        // assets, or Draft when it has none, with PercentageCompleted breaking
                        // ties in the same direction. The children are fetched again for each key
                        // evaluation.
                        projects = isdesc != "true" ?
                                _contentRepository.GetChildren<TranslationProject>(workspaceRoot.ContentLink).Where(j => j.Archive != true).OrderBy(j => _contentRepository.GetChildren<TranslationProjectAsset>(j.ContentLink) != null && _contentRepository.GetChildren<TranslationProjectAsset>(j.ContentLink).Any() ? _contentRepository.GetChildren<TranslationProjectAsset>(j.ContentLink).Min(a => a.AssetStatus) : AssetEnum.Draft).ThenBy(j => j.PercentageCompleted).ToList():
                                _contentRepository.GetChildren<TranslationProject>(workspaceRoot.ContentLink).Where(j => j.Archive != true).OrderByDescending(j => _contentRepository.GetChildren<TranslationProjectAsset>(j.ContentLink) != null && _contentRepository.GetChildren<TranslationProjectAsset>(j.ContentLink).Any() ? _contentRepository.GetChildren<TranslationProjectAsset>(j.ContentLink).Min(a => a.AssetStatus) : AssetEnum.Draft).ThenByDescending(j => j.PercentageCompleted).ToList();
                        break;
                    default:
                        // An unknown or missing column sorts newest first by Created.
                        projects = _contentRepository.GetChildren<TranslationProject>(workspaceRoot.ContentLink).Where(j => j.Archive != true).OrderByDescending(j => j.Created).ToList();
                        break;
                }

                var results = new List<TranslationProject>();
                var deli = "|___|";
                foreach (var j in projects)
                {
                    // Content from the repository is read-only, so a writable clone is needed
                    // before Name can be rewritten for display.
                    var job = j.CreateWritableClone() as TranslationProject;
                    var asss = _contentRepository.GetChildren<TranslationProjectAsset>(j.ContentLink);
                    // With no child assets the status falls back to 0, and the value is sent as
                    // its integer value.
                    var minStatus = (asss != null && asss.Count() > 0) ? asss.Min(ass => ass.AssetStatus) : 0;
                    // Example: project "Spring" at 40 percent, with a lowest status value of 2 and
                    // no error message, gets a name that starts "Spring|___|40|___|2|___|", then
                    // the Error value, and ends "|___|na".
                    job.Name = j.Name + deli + job.PercentageCompleted + deli + (int)minStatus + deli + job.Error + deli + (string.IsNullOrEmpty(job.ErrorMessage) ? "na" : job.ErrorMessage);
                    results.Add(job);
                }
                return results;
            }
            catch (Exception ex)
            {
                // Errors are swallowed here, so the UI sees an empty list instead of a failure.
                _log.LogError("Error getting content", ex);
            }

            return Enumerable.Empty<IContent>();
        }
    }
}
