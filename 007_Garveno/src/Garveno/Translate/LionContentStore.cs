/*
 * Exposes a REST store that answers editor UI requests for content nodes linked to a job. Only
 * Post has behaviour: it reads the requested action from the DTO, asks ILionStorageService for
 * either directly related nodes or descendant plus related nodes, and wraps the answer in a
 * ResultModel.
 */
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.EpiServer.Core;
using System.Threading.Tasks;

namespace Garveno.Translate
{
    [RestStore("lioncontentstore")]
    public class LionContentStore : RestControllerBase
    {
        private readonly ILionStorageService _lionStorageService;

        public LionContentStore(ILionStorageService lionStorageService)
        {
            _lionStorageService = lionStorageService;
        }
        /// <summary>
        /// Get, Put and Delete give back null instead of a result.
        /// </summary>
        public RestResult Get(string id)
        {
            return null;
        }

        public async Task<RestResult> Post(LionJobRequestDto jobDto)
        {

            var result = new ResultModel();
            // Action strings are compared exactly and case-sensitively. Any value other than these
            // two leaves Result unassigned, but a result is still returned.
            if (jobDto.Action == "fromonenode")
            {
                result.Result = _lionStorageService.GetRelatedContentNodes(jobDto.ContentId, jobDto.Id, jobDto.Option);
            }
            else
            {
                if (jobDto.Action == "fromallnode")
                {
                    // Unlike "fromonenode", this branch also gathers descendants of the content,
                    // using the same ContentId, Id and Option arguments.
                    result.Result = _lionStorageService.GetDescendentAndRelatedContentNodes(jobDto.ContentId, jobDto.Id, jobDto.Option);
                }
            }
            return Rest(result);
        }

        public RestResult Put(string entity)
        {
            return null;
        }

        public RestResult Delete(EPiServer.Core.ContentReference id)
        {
            return null;
        }

    }
}
