/*
 * Handles the step after translation. POST takes a project ID, requires the project's Status to be
 * 1, and saves a writable clone of each page in its content area so that each page gets a new
 * version. It then sets the project's Status to 2. Failures are reported in the result model
 * instead of being thrown to the caller.
 */
using System;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;

namespace Garveno.Translate
{
    /// <summary>
    /// The store to handle all the request that coming from the translation workspace in the CMS admin mode
    /// </summary>
    [RestStore("garnonexstore")]
    [CamelFilter]
    public class GarnoNexStore : RestControllerBase
    {
        public RestResult Get()
        {
            return Rest("Get");
        }

        /// <summary>
        /// The method handles when the user wants to create new versions in the translation project
        /// </summary>
        /// <param name="entity">project Id in string format</param>
        /// <returns></returns>
        public RestResult Post(string entity)
        {
            var resultModel = new ResultModel()
            {
                Result = "Post"
            };

            try
            {
                var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
                // int.Parse throws on a non-numeric entity, and the catch below returns that
                // message as the error. The project is read in its master language.
                var project = repository.Get<TranslationProject>(new ContentReference((int.Parse(entity))), LanguageSelector.MasterLanguage());
                var pageRoot = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
                // Only status 1 passes, so an untouched project (0) or an already processed one
                // (2) is rejected before any page is saved.
                if (project.Status != 1)
                {
                    resultModel.Error = true;
                    resultModel.ErrorMessage = "Project has not been translated.";
                    return Rest(resultModel);
                }

                foreach (var item in project.Content.Items)
                {
                    var page = repository.Get<PageData>(item.ContentLink);
                    if (page != null)
                    {
                        // Save, unlike ForceCurrentVersion, stores a new version of each page.
                        repository.Save(page.CreateWritableClone(), SaveAction.Save, AccessLevel.NoAccess);
                    }
                }

                // The status changes only after every page has been saved. If one save throws, the
                // earlier saves remain and the project keeps status 1, so a retry saves all pages
                // again.
                project = (TranslationProject)project.CreateWritableClone();
                project.Status = 2;
                repository.Save(project, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
            }
            catch (Exception ex)
            {
                resultModel.Error = true;
                resultModel.ErrorMessage = ex.Message;
            }

            return Rest(resultModel);
        }

        public RestResult Put(string entity)
        {
            return Rest("Put");
        }

        public RestResult Delete(ContentReference id)
        {
            return Rest("Delete");
        }
    }
}
