/*
 * Publishes a project language on request. Post reads an ImportParam from the JSON entity, awaits
 * ProjectHelper.Publish with it and returns that result. If Publish throws, the reply is the
 * preset "Post" model flagged with the exception message. Delete hands the reference to
 * ProjectHelper.DeleteAsync, and Get and Put return fixed placeholders.
 */
using System;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Optimizely.Constants;
using FenbeRio.Optimizely.Workspace.Helpers;
using Garveno.Translate;
using EPiServer.ServiceLocation;
using Newtonsoft.Json;

namespace Garveno.Translate
{
    [RestStore("publishprojectlanguagestore")]
    [CamelFilter]
    public class PublishProjectLanguageStore : RestControllerBase
    {
        public RestResult Get()
        {
            return Rest("Get");
        }

        public async Task<RestResult> Post(string entity)
        {
            // Deserialization runs outside the try block, so malformed JSON makes Post throw
            // instead of returning an error model.
            var importParam = JsonConvert.DeserializeObject<ImportParam>(entity);
            var localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // This model is returned only when Publish throws; otherwise Publish's own result
            // replaces it.
            var resultmodel = new ResultModel()
            {
                Result = "Post"
            };
            try
            {
                resultmodel = await ProjectHelper.Publish(importParam, localContentRepository);
            }
            catch (Exception e)
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = e.Message;
            }

            return Rest(resultmodel);
        }

        public RestResult Put(string entity)
        {
            return Rest(new ResultModel()
            {
                Result = "Put"
            });
        }

        public async Task<RestResult> Delete(ContentReference id)
        {
            var localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // No exception handling here, so a failure in DeleteAsync leaves the method.
            var resultmodel = await ProjectHelper.DeleteAsync(id, localContentRepository);

            return Rest(resultmodel);
        }
    }
}
