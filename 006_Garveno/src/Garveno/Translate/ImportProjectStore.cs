/*
 * Imports a whole project without choosing a language. POST treats the raw entity as the project
 * ID and runs ProjectHelper.Import, catching any error into the result. DELETE removes the project
 * the same way the language store does, and PUT is a placeholder.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Optimizely.Workspace.Helpers;

namespace Garveno.Translate
{
    [RestStore("importprojectstore")]
    [CamelFilter]
    public class ImportProjectStore : RestControllerBase
    {
        public RestResult Get()
        {
            return Rest("Get");
        }

        public RestResult Post(string entity)
        {
            // The entity is used as the ID unchanged, and the language is string.Empty, unlike the
            // language store, which takes it from JSON.
            ImportParam param = new ImportParam() {id = entity, language = string.Empty};
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var result = new ResultModel()
            {
                Result = "Post"
            };

            try
            {
                // A successful import replaces the placeholder result with the helper's model.
                result = ProjectHelper.Import(param, repository);
            }
            catch (System.Exception ex)
            {
                result.Error = true;
                result.ErrorMessage = ex.Message;
            }

            return Rest(result);
        }

        public RestResult Put(string entity)
        {
            var resultModel = new ResultModel()
            {
                Result = "Put"
            };
            return Rest(resultModel);
        }

        public RestResult Delete(ContentReference id)
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // GetAwaiter().GetResult() waits on the asynchronous delete and rethrows its exception
            // directly rather than wrapped.
            var result = ProjectHelper.DeleteAsync(id, repository).GetAwaiter().GetResult();
            return Rest(result);
        }
    }
}
