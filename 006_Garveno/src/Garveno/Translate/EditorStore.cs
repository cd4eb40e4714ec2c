/*
 * Backs the project editor. GET loads a translation project, turns it into a JSON model and adds
 * the site's available languages to it. POST replaces the project's content area with a list of
 * content references sent in the request and saves the project, unless its Status is above zero.
 * PUT and DELETE return placeholder result models.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Workspace.Helpers;
using System.Linq;

namespace Garveno.Translate
{
    /// <summary>
    /// The store to handle all the request that coming from the editor workspace
    /// </summary>
    [RestStore("translationprojecteditorstore")]
    [CamelFilter]
    public class EditorStore : RestControllerBase
    {
        public RestResult Get(string id)
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var projectId = new ContentReference(id);

            // We have to load project with the current language because the content area can have 
            // digital assets which don't have the master language versions
            var project = repository.Get<TranslationProject>(projectId);

            var result = new ResultModel()
            {
                Id = id
            };
            // The Workspace page under the root decides whether code fields are shown; when it is
            // missing, the flag stays false.
            var pageRoot = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            var displayCodeField = false;

            if (pageRoot != null)
            {
                displayCodeField = pageRoot.DisplayCodeForCommerceNode;
            }
            
            var jsonModel = project.ToJsonModel(repository, project, displayCodeField);
            var availableLanguages = TreeStoreHelper.GetAvailableLanguages();
            // AvailableLanguages is filled here rather than by ToJsonModel, mapping each
            // language's LanguageID to Code and Name to Name.
            jsonModel.AvailableLanguages = availableLanguages.Select(l => new LanguageJson()
            {
                Code = l.LanguageID,
                Name = l.Name
            }).ToList();
            
            result.Result = jsonModel;
            return Rest(result);
        }

        public RestResult Post(string entity)
        {
            // The entity is "projectId_ref1_ref2…", and empty segments are dropped, so "12__34_56"
            // gives ["12", "34", "56"].
            var paramList = entity.Split(new[] {'_'},System.StringSplitOptions.RemoveEmptyEntries).ToList();
            
            var resultModel = new ResultModel()
            {
                Result = "Post"
            };

            // The first segment is the project ID; removing it leaves only asset references for
            // the loop below.
            var id = paramList[0];
            paramList.RemoveAt(0);
            
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var project = repository.Get<TranslationProject>(new ContentReference(id));
            // Any status above zero blocks editing. GarnoNexStore moves a project to 1 and then 2,
            // so only status 0 projects can still change their content.
            if (project.Status > 0)
            {
                resultModel.Error = true;
                resultModel.ErrorMessage = "This project cannot be edited.";
                return Rest(resultModel);
            }
            // Loaded content is read-only, so a writable clone is edited. The fresh ContentArea
            // discards the old items, so the posted list replaces the content rather than
            // appending to it.
            var newProject = (TranslationProject)project.CreateWritableClone();
            newProject.Content = new ContentArea();
            foreach (var p in paramList)
            {
                var cRef = new ContentReference(p);
                var asset = repository.Get<IContent>(cRef);
                // Deleted assets are left out. The rest are added in request order, and repeated
                // references are added again.
                if (!asset.IsDeleted)
                {
                    newProject.Content.Items.Add(new ContentAreaItem()
                    {
                        ContentLink = cRef
                    });
                }
            }
            
            // ForceCurrentVersion overwrites the current version instead of creating a new one,
            // SkipValidation bypasses validators, and AccessLevel.NoAccess requires no rights from
            // the user.
            repository.Save(newProject, EPiServer.DataAccess.SaveAction.ForceCurrentVersion | EPiServer.DataAccess.SaveAction.SkipValidation, EPiServer.Security.AccessLevel.NoAccess);
            
            return Rest(resultModel);
        }

        public RestResult Put(string entity)
        {
            var resultModel = new ResultModel()
            {
                Result = "Put"
            };
            return Rest(resultModel);
        }

        public RestResult Delete(ContentReference id)
        {
            var resultModel = new ResultModel()
            {
                Result = "Delete"
            };
            
            return Rest(resultModel);
        }
    }
}
