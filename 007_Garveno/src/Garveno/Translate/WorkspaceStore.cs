/*
 * Runs the REST store "workspacestore", which sets up translation projects and forwards job
 * commands to ILionEditorService. Get makes sure the first Workspace under the root page holds at
 * least one TranslationProject and creates a published "Project 1" when it holds none. Post reads
 * the Action of a ListJobsDto and calls the matching service method, passing the current user's
 * name for clone and create. DeleteAsync removes one job by the numeric part of a content
 * reference. Exceptions from these calls are caught and returned in the ResultModel's Error and
 * ErrorMessage rather than thrown to the client.
 */
using FenbeRio.Common.Services;
using SyneRex.ContentApi.Models;
using SyneRex.ContentApi.Repositories;
using SyneRex.ContentApi.Services;
using EPiServer;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using System;
using System.Linq;
using System.Threading.Tasks;
using Garveno.Translate.Helpers;
using EPiServer.Shell.Services;
using GarnoNex;

namespace Garveno.Translate
{
    [RestStore("workspacestore")]
    public class WorkspaceStore : RestControllerBase
    {
        private static readonly ApiSetting _apiSetting;
        private static readonly IContentApiService _instanceContentApiService;
        private static readonly IContentApiRepository _instanceContentApiRepository;
        private static readonly GarvenoLogService _garvenoLogService = ConnectorHelper.GetGarvenoLogService();

        private readonly Injected<IContentRepository> _contentRepository;
        private readonly ILionEditorService _lionEditorService;
        private readonly IMyLogger _logger;

        /// <summary>
        /// The editor service comes from dependency injection, while the logger is fetched from
        /// LogHelper.
        /// </summary>
        public WorkspaceStore(ILionEditorService lionEditorService)
        {
            _lionEditorService = lionEditorService;
            _logger = LogHelper.GetLogger();
        }

        /// <summary>
        /// The result always reports Result "Get" and Id "0". A missing Workspace child under the
        /// root page throws inside the try and is returned as an error.
        /// </summary>
        public RestResult Get()
        {
            var returnValue = new ResultModel
            {
                Result = "Get",
                Id = "0"
            };

            try
            {

                var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
                var buildHelper = new BuildHelper();
                var workspace =
                    contentRepository.GetChildren<Workspace>(ContentReference.RootPage)
                        .FirstOrDefault();
                var projects = contentRepository.GetChildren<TranslationProject>(workspace.ContentLink);

                if (!projects.Any())
                {
                    // Create default project
                    var project = contentRepository.GetDefault<TranslationProject>(workspace.ContentLink, buildHelper.GetMasterLanguage());
                    project.Name = "Project 1";
                    // The first save assigns the new ContentLink; AccessLevel.NoAccess lets both
                    // saves run without a permission check for the current user.
                    contentRepository.Save(project, EPiServer.DataAccess.SaveAction.Publish, AccessLevel.NoAccess);

                    // Assign default project values
                    project.Pages = project.ContentLink.ID;

                    // Pages can only be set to the project's own ID after the first save has
                    // created it, so a second publish is needed to store that value.
                    contentRepository.Save(project, EPiServer.DataAccess.SaveAction.Publish, AccessLevel.NoAccess);
                }
                else
                {
                    var childrenNodes = contentRepository.GetChildren<TranslationProject>(projects.FirstOrDefault().ContentLink);
                }
                return Rest(returnValue);
            }
            catch (Exception e)
            {
                returnValue.Error = true;
                returnValue.ErrorMessage = e.Message;
            }
            return Rest(returnValue);
        }

        /// <summary>
        /// A null dto returns an empty Result without error. An empty Action throws
        /// WrongDtoException, which the catch turns into an error response. Any other unknown
        /// action also ends with the empty Result.
        /// </summary>
        public RestResult Post(ListJobsDto test)
        {
            
            ResultModel returnValue = new ResultModel
            {
                Result = string.Empty
            };
            if (test == null)
            {
                return Rest(returnValue);
            }

            try
            {
                var dto = test;
                if (string.IsNullOrEmpty(dto.Action)) throw new WrongDtoException();
                if (dto.Action == "deleteall")
                {
                    // The asynchronous delete is waited on synchronously, so the response is sent
                    // only after all jobs are removed.
                    _lionEditorService.DeleteJobsAsync(dto).GetAwaiter().GetResult();
                    return Rest(returnValue);
                }
                else if (dto.Action == "clone")
                {
                    return Rest(_lionEditorService.CloneJob(dto.Id, dto.JobName, PrincipalInfo.CurrentPrincipal.Identity.Name));
                }
                else if (dto.Action == "create")
                {
                    return Rest(_lionEditorService.CreateJob(dto.Id, dto.JobName, PrincipalInfo.CurrentPrincipal.Identity.Name));
                }
            }
            catch(Exception ex)
            {
                // The failure is logged and its message copied into the response so the caller
                // sees why the action failed.
                _logger.LogError("Error: " + ex.Message);
                returnValue.Error = true;
                returnValue.ErrorMessage = ex.Message;
            }

            return Rest(returnValue);
        }

        public RestResult Put(string entity)
        {
            // Returns the received entity unchanged.
            return Rest(entity);
        }

        public async Task<RestResult> DeleteAsync(ContentReference id)
        {
            ResultModel jobs = new ResultModel { Result = true };
            try
            {
                // Only the numeric ID of the reference is passed on; the result stays true unless
                // the service throws, in which case the error is logged at info level.
                await _lionEditorService.DeleteJobAsync(id.ID);                
            }
            catch (Exception e)
            {
                jobs.Error = true;
                jobs.ErrorMessage = e.Message;
                _logger.LogInfo("DeleteAsync: Error delete project " + e.Message);
            }

            return Rest(jobs);
        }
    }
}
