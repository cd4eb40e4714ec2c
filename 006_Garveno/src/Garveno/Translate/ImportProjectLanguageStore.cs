/*
 * Imports a project in a chosen language. ImportParam carries a project ID and a language code.
 * POST deserializes it from JSON and hands it to ProjectHelper.Import, PUT cancels the project's
 * translation tasks, and DELETE removes the project through ProjectHelper.
 */
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Optimizely.Workspace.Helpers;
using Newtonsoft.Json;

namespace Garveno.Translate
{
    public class ImportParam
    {
        /// <summary>
        /// Lowercase property names match the JSON keys directly, e.g. {"id":"42","language":"de"}.
        /// </summary>
        public string id { get; set; }
        
        public string language { get; set; }
    }

    [RestStore("importprojectlanguagestore")]
    [CamelFilter]
    public class ImportProjecLanguageStore : RestControllerBase
    {
        public RestResult Get()
        {
            return Rest("Get");
        }

        public RestResult Post(string entity)
        {
            ImportParam param = JsonConvert.DeserializeObject<ImportParam>(entity);
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var result = new ResultModel()
            {
                Result = "Post"
            };

            try
            {
                // The helper's own result replaces the initial model; the "Post" placeholder
                // survives only when Import throws, and then it carries the error.
                result = ProjectHelper.Import(param, repository);
            }
            catch (System.Exception ex)
            {
                result.Error = true;
                result.ErrorMessage = ex.Message;
            }

            return Rest(result);
        }

        /// <summary>
        /// The method for cancel the translation tasks for the given project
        /// </summary>
        /// <param name="id">Project Id</param>
        /// <returns></returns>
        public async Task<RestResult> Put(ContentReference id)
        {
            var result = new ResultModel()
            {
                Result = "Post"
            };
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // No try/catch surrounds the call, so unlike POST an exception from CancelAsync
            // propagates out of the request.
            result = await ProjectHelper.CancelAsync(id, repository);
            return Rest(result);
        }

        public RestResult Delete(ContentReference id)
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // The request thread blocks until the asynchronous delete finishes.
            var result = ProjectHelper.DeleteAsync(id, repository).GetAwaiter().GetResult();
            return Rest(result);
        }
    }
}
