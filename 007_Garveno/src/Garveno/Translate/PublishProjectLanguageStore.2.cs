/*
 * Publishes a translation project language on request. Post deserializes an ImportParam from the
 * JSON body and hands it to ProjectHelper.Publish, returning that helper's ResultModel. Delete
 * passes the reference to ProjectHelper.DeleteAsync. Get and Put return fixed placeholder values.
 */
using System;
using EPiServer;
using EPiServer.Core;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.Helpers;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Garveno.Translate
{
    [RestStore("publishprojectlanguagestore")]
    public class PublishProjectLanguageStore : RestControllerBase
    {
        public RestResult Get()
        {
            return Rest("Get");
        }

        public async Task<RestResult> Post(string entity)
        {
            var param = JsonConvert.DeserializeObject<ImportParam>(entity);
            var contentRepository = EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<IContentRepository>();
            var resultmodel = new ResultModel { Result = "Post" };
            try
            {
                // The helper's model replaces the initial one only if Publish completes.
                resultmodel = await ProjectHelper.Publish(param, contentRepository);
            }
            catch (Exception ex)
            {
                // On an exception the client gets the initial model, with Result "Post", Error set
                // and the exception message.
                resultmodel.Error = true;
                resultmodel.ErrorMessage = ex.Message;
            }
            
            return Rest(resultmodel);
        }

        public RestResult Put(string entity)
        {
            return Rest(new ResultModel { Result = "Put" });
        }

        public async Task<RestResult> Delete(ContentReference id)
        {
            var contentRepository = EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<IContentRepository>();
            var result = await ProjectHelper.DeleteAsync(id, contentRepository);
            return Rest(result);
        }
    }
}
