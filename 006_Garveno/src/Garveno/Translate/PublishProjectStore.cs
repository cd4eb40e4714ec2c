/*
 * Publishes a whole translation project from a bare id string. Post trims the entity at its first
 * underscore, builds an ImportParam with an empty language and awaits ProjectHelper.Publish. If
 * Publish throws, it returns the preset "Post" model flagged with the exception message. Delete
 * delegates to ProjectHelper.DeleteAsync, while Get and Put return fixed placeholders.
 */
using System;
using EPiServer;
using EPiServer.ServiceLocation;
using System.Threading.Tasks;
using EPiServer.Core;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Optimizely.Constants;
using FenbeRio.Optimizely.Workspace.Helpers;
using Garveno.Translate;

namespace Garveno.Translate
{
    [RestStore("publishprojectstore")]
    [CamelFilter]
    public class PublishProjectStore : RestControllerBase
    {
        public RestResult Get()
        {
            return Rest("Get");
        }

        public async Task<RestResult> Post(string entity)
        {
            // Only the part before the first underscore is kept: "123_en" becomes "123", and an
            // entity without an underscore is used as it is.
            if (entity.Contains("_"))
            {
                entity = entity.Split('_')[0];
            }
            // The empty language is passed on as it is.
            var importParam = new ImportParam() { id = entity, language = string.Empty };
            var localContentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // Replaced by Publish's result unless Publish throws.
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
            return Rest(new ResultModel() { Result = "Put" });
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
