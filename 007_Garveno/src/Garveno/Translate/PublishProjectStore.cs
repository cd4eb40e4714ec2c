/*
 * Publishes a whole translation project, or deletes one. POST strips any suffix after an
 * underscore from the posted id and builds an ImportParam with an empty language. This is unlike
 * the per-language store, which reads both values from a JSON body. Publishing goes through
 * ProjectHelper.Publish, and an exception is returned as Error and ErrorMessage on a placeholder
 * result. DELETE uses ProjectHelper.DeleteAsync, and GET and PUT return fixed results.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Shell.Services.Rest;
using EPiServer.ServiceLocation;
using FenbeRio.EPiServer.Constants;
using FenbeRio.EPiServer.Workspace.RestStores.Models;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using FenbeRio.EPiServer.BaseClasses;
using FenbeRio.EPiServer.Workspace.RestStores.Models.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Garveno.Translate
{
    /// <summary>
    /// Define a RESTStore called publishprojectstore
    /// </summary>
    [RestStore("publishprojectstore")]
    public class PublishProjectStore : RestControllerBase
    {
        // GET api/<controller>
        public RestResult Get()
        {
            return Rest("Get");
        }

        // POST api/<controller>
        public async Task<RestResult> Post(string entity)
        {
            if (entity.Contains("_"))
            {
                // Only the text before the first underscore is kept; for example, "123_fr" becomes
                // "123".
                entity = entity.Split('_')[0];
            }

            // The language is left empty, so only the project id reaches Publish.
            var param = new ImportParam { id = entity, language = string.Empty };
            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var result = new ResultModel { Result = "Post" };

            try
            {

                result = await ProjectHelper.Publish(param, contentRepository);
            }
            catch (Exception ex)
            {
                // The exception text goes back to the caller in place of a thrown error.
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
