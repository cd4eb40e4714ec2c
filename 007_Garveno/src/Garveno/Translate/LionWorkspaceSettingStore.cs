/*
 * REST store registered as "lionworkspacesettingstore". Get returns the property-type tree for an
 * integer job id. Post dispatches on the posted Action to ILionStorageService, which saves
 * restricted-property settings, and always returns an empty ResultModel.
 */
using System.Threading.Tasks;
using EPiServer.Core;
using EPiServer.Shell.Services.Rest;

namespace Garveno.Translate
{
    [RestStore("lionworkspacesettingstore")]
    public class LionWorkspaceSettingStore : RestControllerBase
    {
        private readonly ILionStorageService _lionStorageService;

        public LionWorkspaceSettingStore(ILionStorageService lionStorageService)
        {
            _lionStorageService = lionStorageService;
        }

        public RestResult Get(int id)
        {
            var result = new ResultModel();
            result.Result = _lionStorageService.GetTreePropertyTypeNodes(id);
            return Rest(result);
        }

        public async Task<RestResult> Post(LionJobRequestDto jobDto)
        {
            var result = new ResultModel();
            // Only "restrictproperties" is handled; any other or null Action saves nothing and
            // still returns the empty result.
            switch (jobDto.Action)
            {
                case "restrictproperties":
                    _lionStorageService.SaveRestrictProperties(jobDto);
                    break;
            }
            
            return Rest(result);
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
