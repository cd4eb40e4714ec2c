/*
 * Supplies the filter lists for the asset list view as one JSON object. These are asset statuses,
 * asset types, enabled languages and the names of the workspace's translation projects. Statuses
 * and types come from their enums, with the integer value as text and the enum description as
 * label; the Sending status is left out of the list. The id only picks archived or active projects
 * for the project list. Lists are filled one by one inside a try, so a failure leaves the later
 * lists null while the JSON is still returned and the error is logged.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Shell.Services.Rest;
using EPiServer.ServiceLocation;
using FenbeRio.EPiServer.Constants;
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using FenbeRio.Common.Models;
using FenbeRio.EPiServer.Workspace.Helpers;
using FenbeRio.EPiServer.Workspace.Models.Enum;

namespace Garveno.Translate
{
    /// <summary>
    /// Define a RESTStore called selecttranslationprojectasssetliststore
    /// </summary>
    [RestStore("selecttranslationprojectasssetliststore")]
    public class SelectTranslationProjectAssetListStore : RestControllerBase
    {
        /// <summary>
        /// Resolved once per controller instance from the service locator.
        /// </summary>
        private readonly IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

        // GET api/<controller>
        public JsonResult Get(string id)
        {
            var data = new AssetCommonData();
            var projectNames = new List<SelectListItem>();
            // Only the exact string "true" selects archived projects; any other value, including
            // null, selects active ones.
            var archiving = id == "true";
            try
            {
                // Every status except Sending is offered; each item's value is the enum's integer
                // as a string, for example "3", and its text is the enum description.
                var assetStatus = Enum.GetValues(typeof(AssetEnum))
                    .Cast<AssetEnum>()
                    .Where(x => x != AssetEnum.Sending)
                    .Select(s => new SelectListItem
                    {
                        Value = ((int)s).ToString(),
                        Text = s.GetEnumDescription()
                    }).ToList();
                data.AssetStatues = assetStatus;

                var assetTypes = Enum.GetValues(typeof(AssetType))
                    .Cast<AssetType>()
                    .Select(t => new SelectListItem
                    {
                        Value = ((int)t).ToString(),
                        Text = t.GetEnumDescription()
                    }).ToList();
                data.AssetTypes = assetTypes;

                var locator = ServiceLocator.Current.GetInstance<ILanguageBranchRepository>();

                // Only enabled language branches are listed, with the language id used as both
                // value and label.
                var languageBranches = locator.ListEnabled();

                var languageCodeArray = languageBranches.Select(t => new SelectListItem
                {
                    Value = t.LanguageID,
                    Text = t.LanguageID
                }).ToList();

                data.Languages = languageCodeArray;

                // The first Workspace under the root is used; without one the project list stays
                // empty.
                var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

                if (workspace != null)
                {
                    var projects = _contentRepository.GetChildren<TranslationProject>(workspace.ContentLink);
                    // Project values use Pages.ToString(), the same value the language list store
                    // sends as the parent Id.
                    projectNames.AddRange(projects.Where(project => project.Archive == archiving).Select(project => new SelectListItem { Text = project.Name, Value = project.Pages.ToString() }));
                }

                data.ProjectNames = projectNames;
            }
            catch (Exception ex)
            {
                // Logged under a different store name; the lists assigned before the failure are
                // still returned.
                LogHelper.GetLogger().LogError("translationprojectliststore", ex);
            }

            // AllowGet is needed for MVC to return JSON to a GET request, and the raised length
            // limit avoids the serializer's default size cap.
            return new JsonResult
            {
                Data = data,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue
            };
        }

        // POST api/<controller>
        public RestResult Post(string entity)
        {
            return null;
        }

        // PUT api/<controller>/5
        public RestResult Put(string entity)
        {
            return null;
        }

        // DELETE api/<controller>/5
        public RestResult Delete(ContentReference id)
        {
            return null;
        }
    }

    #region Classes

    /// <summary>
    /// Carries the four filter lists in one response, with the property names used as the JSON keys
    /// exactly as spelled.
    /// </summary>
    public class AssetCommonData
    {
        public List<SelectListItem> AssetStatues { get; set; }

        public List<SelectListItem> AssetTypes { get; set; }

        public List<SelectListItem> ProjectNames { get; set; }

        public List<SelectListItem> Languages { get; set; }
    }

    #endregion Classes
}
