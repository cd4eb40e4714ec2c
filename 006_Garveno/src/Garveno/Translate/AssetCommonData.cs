/*
 * Holds the four dropdown option lists that SelectTranslationProjectAssetListStore fills and
 * returns as JSON: asset statuses, asset types, project names and languages.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;

namespace Garveno.Translate
{
    public class AssetCommonData
    {
        public List<SelectListItem> AssetStatues { get; set; }
        public List<SelectListItem> AssetTypes { get; set; }
        public List<SelectListItem> ProjectNames { get; set; }
        public List<SelectListItem> Languages { get; set; }
    }
}
