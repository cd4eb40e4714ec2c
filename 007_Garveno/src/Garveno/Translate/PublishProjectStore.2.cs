/*
 * Publishes a whole translation project. Post takes a project id, builds an ImportParam with an
 * empty language, and awaits ProjectHelper.Publish. Any exception becomes an Error flag and
 * message on the returned ResultModel. Delete passes the reference to ProjectHelper.DeleteAsync,
 * while Get and Put return fixed placeholders.
 */
using System;
using EPiServer;
using EPiServer.Core;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.Helpers;
using System.Threading.Tasks;

namespace Garveno.Translate
{
    [RestStore("publishprojectstore")]
    public class PublishProjectStore : RestControllerBase
    {
        public RestResult Get()
        {
            return Rest("Get");
        }

        public async Task<RestResult> Post(string entity)
        {
            // format is {projectId}_{timeticks} which timeticks is created on the screen to make url different
            if (entity.Contains("_"))
                entity = entity.Split('_')[0];

            // The language is left empty, unlike the per-language store, which takes it from the
            // posted JSON.
            var param = new ImportParam()
            {
                id = entity,
                language = string.Empty
            };
            var contentRepository = EPiServer.ServiceLocation.ServiceLocator.Current.GetInstance<IContentRepository>();
            var resultmodel = new ResultModel { Result = "Post" };
            try
            {
                resultmodel = await ProjectHelper.Publish(param, contentRepository);
            }
            catch (Exception ex)
            {
                // The returned model keeps Result "Post" and carries the exception message.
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
