/*
 * Publishes one target language of a translation project, or deletes a project. POST deserializes
 * the request body into ImportParam and hands it to ProjectHelper.Publish. Any exception from
 * publishing is returned as Error and ErrorMessage on the result rather than thrown. DELETE passes
 * the id to ProjectHelper.DeleteAsync, and GET and PUT return fixed results.
 */
using System;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.Shell.Services.Rest;
using EPiServer.ServiceLocation;
using Newtonsoft.Json;
using Garveno.Translate.Helpers;

namespace Garveno.Translate
{
    /// <summary>
    /// Define a RESTStore called publishprojectlanguageStore
    /// </summary>
    [RestStore("publishprojectlanguagestore")]
    public class PublishProjectLanguageStore : RestControllerBase
    {
        // GET api/<controller>
        public RestResult Get()
        {
            return Rest("Get");
        }

        // POST api/<controller>
        public async Task<RestResult> Post(string entity)
        {
            // Deserialization runs outside the try, so a malformed body fails the request instead
            // of being reported in the result.
            var param = JsonConvert.DeserializeObject<ImportParam>(entity);
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();

            // If Publish throws, this placeholder result is the one returned, with the error
            // fields set.
            var result = new ResultModel { Result = "Post" };
            try
            {

                result = await ProjectHelper.Publish(param, contentRepository);
            }
            catch (Exception ex)
            {
                result.Error = true;
                result.ErrorMessage = ex.Message;
            }

            return Rest(result);
        }

        // PUT api/<controller>/5
        public RestResult Put(string entity)
        {
            return Rest(new ResultModel { Result = "Put" });
        }

        // DELETE api/<controller>/5
        public async Task<RestResult> Delete(ContentReference id)
        {
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var result = await ProjectHelper.DeleteAsync(id, contentRepository);
            return Rest(result);
        }
    }
}
