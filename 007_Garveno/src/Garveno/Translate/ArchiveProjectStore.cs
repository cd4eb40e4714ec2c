/*
 * Handles archive requests sent by the editor UI as a JSON body and hands them to
 * ILionEditorService. With IsMulti set it passes the whole parameter list; otherwise it passes the
 * single job built from id and archive. A failure is returned in the result model with Error set
 * and the exception message, not thrown.
 */
using EPiServer.Shell.Services.Rest;
using Newtonsoft.Json;
using System.Threading.Tasks;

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

        #region post method;

        public async Task<RestResult> Post(string entity)
        {
            var param = JsonConvert.DeserializeObject<ListArchiveParams>(entity);
            var result = new ResultModel()
            {
                Result = "Post"
            };
            try
            {
                // With IsMulti false, only id and archive are used and Archives is ignored.
                if (param.IsMulti)
                {
                    _lionEditorService.ArchiveJobs(param);
                }
                else
                {
                    _lionEditorService.ArchiveJob(param.Job);
                }
            }
            catch(System.Exception ex)
            {
                result.Error = true;
                result.ErrorMessage = ex.Message;
            }


            return Rest(result);
        }

        #endregion
    }
}
