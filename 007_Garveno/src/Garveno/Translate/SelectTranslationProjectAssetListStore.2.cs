/*
 * Supplies the option lists for asset filtering in one JSON payload. Get fills an AssetCommonData
 * with asset statuses, asset types, enabled languages and translation project names. The project
 * names come from the first Workspace under the root page and are filtered on the archive flag
 * carried in the id. A failure at any step is logged, and whatever lists were already assigned are
 * still returned. The write verbs return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using FenbeRio.EPiServer.Helpers;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using Newtonsoft.Json;

namespace Garveno.Translate
{
    [RestStore("selecttranslationprojectasssetliststore")]
    public class SelectTranslationProjectAssetListStore : RestControllerBase
    {
        private readonly IContentRepository _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

        public JsonResult Get(string id)
        {
            var assetCommonData = new AssetCommonData();
            var selectTranslationProjectList = new List<SelectListItem>();
            // Only the exact, case-sensitive string "true" selects archived projects; any other
            // id, including null, lists projects that are not archived.
            var archiving = id == "true";
            try
            {
                // Every AssetEnum value except Sending is offered. Value is the numeric enum value
                // as text, and Text is its description.
                var selectAssetStatus = Enum.GetValues(typeof(AssetEnum)).Cast<AssetEnum>()
                    .Where(x => x != AssetEnum.Sending).Select(s => new SelectListItem { Value = ((int)s).ToString(), Text = s.GetEnumDescription() }).ToList();
                assetCommonData.AssetStatues = selectAssetStatus;

                var selectAssetType = Enum.GetValues(typeof(AssetType)).Cast<AssetType>()
                    .Select(t => new SelectListItem { Value = ((int)t).ToString(), Text = t.GetEnumDescription() }).ToList();
                assetCommonData.AssetTypes = selectAssetType;

                // Both value and label are the language ID of each enabled language branch.
                var selectLanguage = ServiceLocator.Current.GetInstance<ILanguageBranchRepository>().ListEnabled()
                    .Select(t => new SelectListItem { Value = t.LanguageID, Text = t.LanguageID }).ToList();
                assetCommonData.Languages = selectLanguage;

                var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
                // Without a workspace the project list stays empty but is still assigned below.
                if (workspace != null)
                {
                    var children = _contentRepository.GetChildren<TranslationProject>(workspace.ContentLink);
                    // Value is Pages.ToString(), the same form used as the parent Id in the
                    // project language list store.
                    selectTranslationProjectList.AddRange(children.Where(project => project.Archive == archiving).Select(project => new SelectListItem { Text = project.Name, Value = project.Pages.ToString() }));
                }

                assetCommonData.ProjectNames = selectTranslationProjectList;
            }
            catch (Exception ex)
            {
                // Any list not yet assigned when the failure happened stays null in the response.
                LogHelper.GetLogger().LogError("translationprojectliststore", ex);
            }
            return new JsonResult()
            {
                Data = assetCommonData,
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue
            };
        }

        /// <summary>
        /// Only Get returns data; the write verbs return null.
        /// </summary>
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

    /// <summary>
    /// Response shape for the filter options; a property is null if its step did not run.
    /// </summary>
    public class AssetCommonData
    {
        public List<SelectListItem> AssetStatues { get; set; }

        public List<SelectListItem> AssetTypes { get; set; }

        public List<SelectListItem> ProjectNames { get; set; }

        public List<SelectListItem> Languages { get; set; }
    }
}
