/*
 * Reads and rewrites the content selection of a translation project through a REST store. Get
 * turns the project into its JSON model and adds the available languages. The commerce-code flag
 * for that model comes from the first Workspace under the root. Post receives the full desired
 * selection as one string and rebuilds the project's content area to match it. It stores commerce
 * ids in a separate field and saves over the current version. Put and Delete only echo their verb
 * names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Web.Mvc;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Globalization;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.Helpers;
using FenbeRio.Workspace.Helpers;

namespace Garveno.Translate
{
    [RestStore("translationprojecteditorstore")]
    public class EditorStore : RestControllerBase
    {
        public RestResult Get(string id)
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var contentReference = new ContentReference(id);
            var translationProject = repository.Get<TranslationProject>(contentReference);

            var responce = new ResultModel { Id = id };
            var storagedata = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            var isCommerceOn = false;
            // Without a Workspace under the root, commerce display stays off.
            if (storagedata != null)
            {
                isCommerceOn = storagedata.DisplayCodeForCommerceNode;
            }
            var jsonmodel = translationProject.ToJsonModel(repository,translationProject,isCommerceOn);
            var availableLanguages = TreeStoreHelper.GetAvailableLanguages();
            jsonmodel.AvailableLanguages = availableLanguages.Select(l => new LanguageJson { Code = l.LanguageID, Name = l.Name }).ToList();
            responce.Result = jsonmodel;

            return Rest(responce);
        }

        public RestResult Post(string entity)
        {
            // entity is an underscore-separated list. The first element is the project id and the
            // rest are content ids, so "7_12_15" means project 7 with contents 12 and 15. Empty
            // segments are dropped.
            var tempList = entity.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var saveResult = new ResultModel { Result = "Post" };

            var onlyLion = tempList[0];
            tempList.RemoveAt(0);

            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();

            var translationProject = repository.Get<TranslationProject>(new ContentReference(onlyLion));
            var selector = new LanguageSelector(translationProject.SourceLanguage ?? "en");
            // Projects whose status is past WaitingForTranslation are rejected before anything
            // changes.
            if (translationProject.Status > TranslationStatus.WaitingForTranslation)
            {
                saveResult.Error = true;
                saveResult.ErrorMessage = "This project cannot be edited.";
                return Rest(saveResult);
            }

            // Edits go to a writable clone, because loaded EPiServer content is read-only.
            var cloneTranslationProject = (TranslationProject)translationProject.CreateWritableClone();

      
            if (cloneTranslationProject.Content == null)
            {
                cloneTranslationProject.Content = new ContentArea();
            }
            

            // These are the contents already in the project, used below to avoid adding the same
            // ID twice.
            var projectContents = cloneTranslationProject.Content == null
                             ? new List<EPiServer.Core.IContent>()
                             : cloneTranslationProject.Content.Items.Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink))
                                   .Select(x => repository.Get<IContent>(x.ContentLink)).ToList();

            var assetIdsToAdd = new List<string>();
            var commerceContentReferences = new List<ContentReference>();

            foreach (var id in tempList)
            {
                var contentRef=  id.GetContentReference();
                var iscontentExist = repository.Get<IContent>(contentRef);
                // Deleted contents are skipped, so they are never added and any existing item for
                // them is removed by the loop below.
                if (iscontentExist.IsDeleted)
                    continue;
                string cleanId;
                // An id containing "c" counts as commerce content. It goes into CommerceContentIds
                // and never into the content area.
                if (id.Contains("c"))
                {
                    commerceContentReferences.Add(contentRef);
                    continue;
                }
                else
                {
                    cleanId = id;
                    assetIdsToAdd.Add(cleanId);
                }

                // An item is added only when no current project content has the same numeric ID.
                if (projectContents.All(x => x.ContentLink.ID.ToString() != cleanId) && !id.Contains("c"))
                {
                    cloneTranslationProject.Content.Items.Add(new ContentAreaItem { ContentLink = contentRef });
                }

            }


            // Items whose ID is missing from the request are removed, so the content area mirrors
            // the request. i is decremented after each removal so that the item shifted into that
            // slot is also checked. For example, items [12, 20] with a request of [12] leave only
            // 12.
            for (var i = 0; i < cloneTranslationProject.Content.Items.Count; i++)
            {
                if (!assetIdsToAdd.Any(x => x.Equals(cloneTranslationProject.Content.Items[i].ContentLink.ID.ToString())))
                {
                    try
                    {
                        cloneTranslationProject.Content.Items.RemoveAt(i);
                        i--;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // The field is reset on every save, so a request without commerce ids clears it.
            // Otherwise the IDs are joined with ';', as in "3;8".
            cloneTranslationProject.CommerceContentIds = string.Empty;
            if (commerceContentReferences.Any())
            {
                cloneTranslationProject.CommerceContentIds = string.Join(";", commerceContentReferences.Select(x => x.ID));
            }


            // ForceCurrentVersion overwrites the current version instead of creating a new one.
            // SkipValidation bypasses validators, and AccessLevel.NoAccess skips the access check.
            repository.Save(cloneTranslationProject, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);

            return Rest(saveResult);
        }


        public RestResult Put(string entity)
        {
            return Rest(new ResultModel { Result = "Put" });
        }

        public RestResult Delete(ContentReference id)
        {
            var result = new ResultModel { Result = "Delete" };
            return Rest(result);
        }
    }
}
