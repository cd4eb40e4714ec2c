/*
 * Handles the "workspacestore" REST endpoint for translation projects and their jobs. Get makes
 * sure a first TranslationProject exists under the first Workspace below the root page. Post
 * deletes all jobs when the JSON body asks for it, and DeleteAsync deletes one job by content ID,
 * both through the injected ILionJobService. Failures are caught and returned as Error and
 * ErrorMessage on the ResultModel, and job errors are also logged.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Optimizely.ContentApi.Repositories;
using FenbeRio.Optimizely.ContentApi.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Garveno.Translate
{
    [RestStore("workspacestore")]
    [CamelFilter]
    public class WorkspaceStore : RestControllerBase
    {
        private static FenbeRio.Optimizely.ContentApi.Models.ApiSetting _apiSetting;
        private static IContentApiService _instanceContentApiService;
        private static IContentApiRepository _instanceContentApiRepository;

        private readonly ILionJobService _lionJobService;

        /// <summary>
        /// Being static, this is resolved through the service locator when Service is read, not
        /// through the constructor.
        /// </summary>
        private static readonly Injected<ILogger<WorkspaceStore>> _logger;

        public WorkspaceStore(ILionJobService lionJobService) => _lionJobService = lionJobService;

        // GET
        public RestResult Get()
        {
            var result = new ResultModel { Result = "Get", Id = "0" };

            try
            {
                var contentRepo = ServiceLocator.Current.GetInstance<IContentRepository>();
                var helper = new BuildHelper();

                // If no Workspace exists under the root, workspaceRoot is null and the next
                // statement throws. The catch turns that into an error result.
                var workspaceRoot = contentRepo.GetChildren<Workspace>(ContentReference.RootPage)
                .FirstOrDefault();

                // Check if initial Lion Project exists
                var lionProjects = contentRepo.GetChildren<TranslationProject>(workspaceRoot.ContentLink);

                // Create Lion Project if it doesnt exist
                if (!lionProjects.Any())
                {
                    // The project is saved once to get its ContentLink ID, then Pages is set to
                    // that ID and the project is saved again. AccessLevel.NoAccess means the save
                    // doesn't check the current user's rights.
                    var translationProject = contentRepo.GetDefault<TranslationProject>(workspaceRoot.ContentLink, helper.GetMasterLanguage());
                    translationProject.Name = "Project 1";
                    contentRepo.Save(translationProject, EPiServer.DataAccess.SaveAction.Save, AccessLevel.NoAccess);
                    translationProject.Pages = translationProject.ContentLink.ID;
                    contentRepo.Save(translationProject, EPiServer.DataAccess.SaveAction.Save, AccessLevel.NoAccess);
                }
                else
                {
                    contentRepo.GetChildren<TranslationProject>(lionProjects.FirstOrDefault().ContentLink);
                }
            }
            catch (Exception ex)
            {
                result.Error = true;
                result.ErrorMessage = ex.Message;
            }

            return Rest(result);
        }

        // POST
        public RestResult Post(string entity)
        {
            string access_token = string.Empty;
            var result = new ResultModel { Result = access_token };

            try
            {
                var listJobsDto = JsonConvert.DeserializeObject<ListJobsDto>(entity);
                // A body whose Action is anything other than "deleteall" does nothing and returns
                // the same empty-string result.
                if (listJobsDto != null && listJobsDto.Action == "deleteall")
                {
                    // The returned task is waited on, so the response returns after deletion
                    // finishes, and a failure inside the task reaches this catch.
                    _lionJobService.DeleteJobsAsync(listJobsDto).GetAwaiter().GetResult();
                    return Rest(result);
                }
            }
            catch (Exception ex)
            {
                result.Error = true;
                result.ErrorMessage = ex.Message;
                MicrosoftLogger.LogErrorLion(_logger.Service, ex, "Error delete jobs");
            }

            return Rest(result);
        }

        // PUT
        public RestResult Put(string entity)
        {
            // Echoes the request body back unchanged.
            return Rest(entity);
        }

        // DELETE
        public async Task<RestResult> DeleteAsync(ContentReference id)
        {
            var result = new ResultModel { Result = true };

            try
            {
                // Only the integer ID of the reference is passed on. Result stays true unless the
                // delete throws.
                await _lionJobService.DeleteJobAsync(id.ID);
            }
            catch (Exception ex)
            {
                result.Error = true;
                result.ErrorMessage = ex.Message;
                MicrosoftLogger.LogErrorLion(_logger.Service, ex, "DeleteAsync: Error delete project");
            }

            return Rest(result);
        }
    }
}
