/*
 * Exposes a REST store that deserializes a JSON body into ListArchiveParams and passes it to the
 * editor service, which archives either a batch or a single job. Exceptions from the service come
 * back as an error flag with the exception message.
 */
using EPiServer.Shell.Services.Rest;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Garveno.Translate;

namespace Garveno.Translate
{
    [RestStore("archiveprojectstore")]
    public class ArchiveProjectStore : RestControllerBase
    {
        private readonly ILionEditorService _lionEditorService;

        public ArchiveProjectStore(ILionEditorService editorService)
        {
            _lionEditorService = editorService;
        }

        public async Task<RestResult> Post(string entity)
        {
            // Deserialization runs before the try block, so malformed JSON raises an exception
            // instead of producing an error result.
            var archiveParams = JsonConvert.DeserializeObject<ListArchiveParams>(entity);
            var save = new ResultModel { Result = "Post" };
            try
            {
                // IsMulti selects the batch call; otherwise only the top-level id and archive
                // pair, wrapped by Job, reaches the service.
                if (archiveParams.IsMulti)
                {
                    _lionEditorService.ArchiveJobs(archiveParams);
                    return Rest(save);
                }

                _lionEditorService.ArchiveJob(archiveParams.Job);
            }
            catch (System.Exception ex)
            {
                save.Error = true;
                save.ErrorMessage = ex.Message;
            }

            return Rest(save);
        }
    }
}
