/*
 * Read-only REST store registered as "lioncontenttypestore" for the editing UI. Both Get and Post
 * ask ILionStorageService for the property-type tree of one job id and wrap the result in a
 * ResultModel. Get takes the id as a string, while Post takes it already typed in a
 * LionJobRequestDto body.
 */
using EPiServer.Shell.Services.Rest;
using System.Threading.Tasks;
using EPiServer.Core;

namespace Garveno.Translate
{

    [RestStore("lioncontenttypestore")]
    public class LionContentTypeStore : RestControllerBase
    {
        private readonly ILionStorageService _lionStorageService;

        public LionContentTypeStore(ILionStorageService lionStorageService)
        {
            _lionStorageService = lionStorageService;
        }

        public RestResult Get(string id)
        {
            var result = new ResultModel();
            // The TryParse result is ignored, so a missing or non-numeric id becomes 0 and the
            // tree is looked up for job id 0.
            int.TryParse(id, out var jobId);
            result.Result = _lionStorageService.GetTreePropertyTypeNodes(jobId);
            
            return Rest(result);
        }

        public async Task<RestResult> Post(LionJobRequestDto jobDto)
        {
            var result = new ResultModel();
            // Only Id is read from the posted body; Action and the other fields have no effect
            // here.
            result.Result = _lionStorageService.GetTreePropertyTypeNodes(jobDto.Id);
            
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
