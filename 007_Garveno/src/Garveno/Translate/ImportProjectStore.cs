/*
 * Exposes two REST stores that start, cancel and delete translation project imports, plus the JSON
 * shapes for projects, assets and languages. Each action gets the content repository from the
 * service locator and hands the work to ProjectHelper. The language store reads a JSON body naming
 * a project id and a language. The plain store treats the posted string itself as the id and sends
 * an empty language. Import failures become an error flag and message on the returned result,
 * while cancel and delete calls are not wrapped, so their exceptions leave the action.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.Helpers;
using System;
using System.Threading.Tasks;

namespace Garveno.Translate
{
    #region Import Project Power
    /// <summary>
    /// Request body for an import: the project id and its target language. The plain import store
    /// fills language with an empty string.
    /// </summary>
    public class ImportParam
    {
        public string id { get; set; }

        public string language { get; set; }
    }

    [RestStore("importprojectlanguagestore")]
    public class ImportProjecLanguageStore : RestControllerBase
    {
        public RestResult Get()
        {
            return Rest("Get");
        }

        public RestResult Post(string entity)
        {
            // Json.NET maps the body's id and language properties by name onto ImportParam. This
            // runs outside the try, so malformed JSON leaves the action as an exception rather
            // than as an error result.
            var param = Newtonsoft.Json.JsonConvert.DeserializeObject<ImportParam>(entity);
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var result = new ResultModel { Result = "Post" };
            try
            {
                result = ProjectHelper.Import(param, repository);
            }
            catch (Exception ex)
            {
                // Reached only when Import throws, so result is still the placeholder created
                // above, now flagged and carrying the exception message.
                result.Error = true;
                result.ErrorMessage = ex.Message;
            }
            return Rest(result);
        }

        public async Task<RestResult> Put(ContentReference id)
        {
            var result = new ResultModel { Result = "Post" };
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            result = await ProjectHelper.CancelAsync(id, repository);
            return Rest(result);
        }

        public RestResult Delete(ContentReference id)
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // Task.Run moves the async delete to the thread pool and GetResult blocks until it
            // finishes, so the awaited work never needs the request thread that is waiting. Any
            // exception is rethrown unwrapped.
            var result = Task.Run(() => ProjectHelper.DeleteAsync(id, repository)).GetAwaiter().GetResult();
            return Rest(result);
        }
    }

    [RestStore("importprojectstore")]
    public class ImportProjectStore : RestControllerBase
    {
        public RestResult Get()
        {
            return Rest("Get");
        }

        public RestResult Post(string entity)
        {
            // The posted string is the project id itself, not JSON, and the empty language is
            // passed to Import as is.
            var param = new ImportParam { id = entity, language = string.Empty };
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var result = new ResultModel { Result = "Post" };
            try
            {
                result = ProjectHelper.Import(param, repository);
            }
            catch (Exception ex)
            {
                result.Error = true;
                result.ErrorMessage = ex.Message;
            }
            return Rest(result);
        }

        public RestResult Put(string entity)
        {
            var result = new ResultModel { Result = "Put" };
            return Rest(result);
        }

        public RestResult Delete(ContentReference id)
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var result = Task.Run(() => ProjectHelper.DeleteAsync(id, repository)).GetAwaiter().GetResult();
            return Rest(result);
        }
    }

    public class TranslationProjectJson
    {
        public int ID { get; set; }
        public string Status { get; set; }
        public System.Collections.Generic.List<TranslationProjectAssetJson> Assets { get; set; }
        public System.Collections.Generic.List<TranslationProjectAssetJson> BlockAssets { get; set; }
        public bool Editable { get; set; }
        public System.Collections.Generic.List<LanguageJson> AvailableLanguages { get; set; }

        /// <summary>
        /// Both asset lists start empty so they serialize as arrays; AvailableLanguages stays null
        /// until assigned.
        /// </summary>
        public TranslationProjectJson()
        {
            this.Assets = new System.Collections.Generic.List<TranslationProjectAssetJson>();
            this.BlockAssets = new System.Collections.Generic.List<TranslationProjectAssetJson>();
        }
    }

    public class TranslationProjectAssetJson
    {
        public string ID { get; set; }
        public string Status { get; set; }
        public string ProviderName { get; set; }
        public string Name { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class LanguageJson
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
    #endregion
}
