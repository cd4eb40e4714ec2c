/*
 * Serves one GET endpoint that gathers the filter options for an asset list into an
 * AssetCommonData and returns it as JSON. Status and type options come from enum values, and
 * language options from the enabled language branches. Project options come from the
 * TranslationProject children of the first Workspace under the root page. Post, Put and Delete
 * return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Logging;

namespace Garveno.Translate
{
    /// <summary>
    /// The data will be used in the Rest Store for Select Translation Project asset list store.
    /// </summary>
    [RestStore("selecttranslationprojectasssetliststore")]
    [CamelFilter]
    public class SelectTranslationProjectAssetListStore : RestControllerBase
    {
        private readonly IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

        private static readonly Injected<ILogger<SelectTranslationProjectAssetListStore>> _logger;

        [HttpGet]
        public JsonResult Get(string id)
        {
           
            AssetCommonData assetModel = new AssetCommonData();
            List<SelectListItem> projectsList = new List<SelectListItem>();
            // Only the exact string "true" selects archived projects; any other id, including
            // null, lists the non-archived ones.
            bool archiving = id == "true";
            try
            {
                // Each option's Value is the enum member's integer value as text, and its Text is
                // the member's description; Sending is left out of the status list but not out of
                // the type list.
                var assetStatuses = Enum.GetValues(typeof(AssetEnum))
                    .Cast<AssetEnum>()
                    .Where(x => x != AssetEnum.Sending)
                    .Select(s => new SelectListItem
                    {
                        Value = ((int)s).ToString(),
                        Text = s.GetEnumDescription()
                    }).ToList();
                assetModel.AssetStatues = assetStatuses;

                var assetTypeStatuses = Enum.GetValues(typeof(AssetType)).Cast<AssetType>().Select(t => new SelectListItem
                {
                    Value = ((int)t).ToString(),
                    Text = t.GetEnumDescription()
                }).ToList() ;
                assetModel.AssetTypes = assetTypeStatuses;

                // Both Value and Text are the language ID, so an enabled branch "sv" gives an
                // option with "sv" on both sides.
                var languageBranch = ServiceLocator.Current.GetInstance<ILanguageBranchRepository>().ListEnabled();
                var language = languageBranch.Select(t => new SelectListItem
                {
                    Value = t.LanguageID,
                    Text = t.LanguageID
                }).ToList();
                assetModel.Languages = language;

                // Only the first Workspace child of the root page is read; if there is none,
                // ProjectNames is still set, to an empty list.
                Workspace workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
                if (workspace != null)
                {
                    IEnumerable<TranslationProject> translationProjects = _contentRepository.GetChildren<TranslationProject>(workspace.ContentLink);
                    // Value is the project's Pages property as text, not its content ID, so the
                    // client receives that value when an option is picked.
                    projectsList.AddRange(translationProjects
                        .Where(project => project.Archive == archiving)
                        .Select(project =>
                            new SelectListItem
                            {
                                Text = project.Name,
                                Value = project.Pages.ToString()
                            }));
                    
                }
                assetModel.ProjectNames = projectsList;
            }
            catch(Exception ex) 
            {
                // The partly filled model is still returned after a failure, so any list not yet
                // assigned is null in the JSON.
                MicrosoftLogger.LogErrorLion(_logger.Service, ex, "translationprojectliststore");
            }
            
            return Json(assetModel);

        }

        public RestResult Post(string entity)
        {
            return null;
        }

        public RestResult Put(string entity)
        {
            return null;
        }

        public RestResult Delete(ContentReference id)
        {
            return null;
        }
    }
}
