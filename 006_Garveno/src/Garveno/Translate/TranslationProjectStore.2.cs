/*
 * Serves a single translation project through a REST store, with three operations. Get loads the
 * project by id and reports whether import or publish is available, based on its asset children's
 * statuses. Put refreshes the project's error state and completion percentage through the private
 * GetStatus step, which reads the API settings from the first workspace and asks ServiceHelper for
 * the job statuses, and then saves the project over its current version. Delete hands cancellation
 * to ProjectHelper.CancelAsync and returns its result.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Framework.Localization;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using EPiServer.Shell.Services.Rest;
using EPiServer.Web;
using Garveno.Translate.Extensions;
using Garveno.Translate.Helpers;
using FenbeRio.Optimizely.Constants;
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.Workspace.Helpers;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Garveno.Translate
{
    [RestStore("translationprojectstore")]
    [CamelFilter]
    public class TranslationProjectStore : RestControllerBase
    {
        private static readonly Injected<ILogger<TranslationProjectStore>> _logger;

        /// <summary>
        /// Gets the specified project.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public RestResult Get(string id)
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            ContentReference reference = new ContentReference(id);
            var item = repository.Get<TranslationProject>(reference);

            // Assets whose ContentLink is null or empty are left out before the availability
            // checks.
            var assets = repository.GetChildren<TranslationProjectAsset>(item.ContentLink).Where(x
                                => !ContentReference.IsNullOrEmpty(x.ContentLink)).ToList();
            bool importAvailable = false;
            // Import is offered when at least one asset is ReadyForImport, and publish when at
            // least one asset is Imported.
            importAvailable = assets.Any(a => a.AssetStatus == AssetEnum.ReadyForImport);

            bool publishAvailable = false;
            publishAvailable = assets.Any(a => a.AssetStatus == AssetEnum.Imported);

            // A project whose Status is 8 reports neither action, whatever its assets show.
            if (item.Status == 8)
            {
                importAvailable = false;
                publishAvailable = false;
            }

            return Rest(item.ToResult(importAvailable, publishAvailable));
        }

        /// <summary>
        /// update project data by get status call
        /// </summary>
        /// <param name="translationProject"></param>
        /// <returns></returns>
        private async Task<TranslationProject> GetStatus(TranslationProject translationProject)
        {
            // Without a workspace, the project is returned unchanged.
            var workspace = ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace != null)
            {
                try
                {
                    ApiSetting apiAccessSetting = await ConnectorHelper.GetApiAccessSetting(workspace);
                    // Missing settings or an empty AuthProvider mark the project as failed, but
                    // the method does not return here, so the checks below still run.
                    if (apiAccessSetting == null || string.IsNullOrEmpty(apiAccessSetting.AuthProvider))
                    {
                        translationProject.Error = true;
                        translationProject.ErrorMessage = "Login failed wrong user credentials, Please specify your account  information in settings.";
                    }
                    // Projects that can already import or publish, or whose Status is 5 or 7, are
                    // set to 100 percent without any remote status request.
                    if (translationProject.CanImport || translationProject.CanPublish || translationProject.Status == 5 || translationProject.Status == 7)
                    {
                        translationProject.PercentageCompleted = 100;
                        return translationProject;
                    }
                    ServiceHelper.SetApiSetting(apiAccessSetting);
                    var statuses = await ServiceHelper.GetProjectStatues();
                    // Only the newest status entry (by UpdateTime) for the project's JobId counts;
                    // with none, PercentageCompleted keeps its previous value.
                    var statusUpdate = statuses.Where(x => x.JobId == translationProject.JobId)
                                               .OrderByDescending(x => x.UpdateTime)
                                               .FirstOrDefault();
                    if (statusUpdate != null)
                    {
                        translationProject.PercentageCompleted = ProjectHelper.GetCompletePercentageOfTranslation(statusUpdate.StatusCode.ToEnum<JobStatusCodeEnum>());
                    }
                }
                catch (Exception ex)
                {
                    // Failures are written onto the project rather than rethrown, so Put still
                    // saves the project with the error recorded.
                    translationProject.Error = true;
                    translationProject.ErrorMessage = ex.Message;
                }
            }
            return translationProject;
        }

        public async Task<RestResult> Put(string entity)
        {
            ResultModel resultmodel = new ResultModel() { Result = "Put" };
            try
            {
                var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
                ContentReference reference = new ContentReference(entity);
                // Loaded content is read-only, so a writable clone is edited and saved instead.
                var translationProject = repository.Get<TranslationProject>(reference).CreateWritableClone() as TranslationProject;
                translationProject = await GetStatus(translationProject).ConfigureAwait(false);
                // ForceCurrentVersion overwrites the current version instead of creating a new
                // one, SkipValidation bypasses content validation, and AccessLevel.NoAccess saves
                // without an access check.
                repository.Save(translationProject, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
            }
            catch (Exception ex)
            {
                // Any failure during load, status refresh or save is returned in the result model
                // instead of being thrown.
                resultmodel.Error = true;
                resultmodel.ErrorMessage = ex.Message;
            }

            return Rest(resultmodel);
        }

        /// <summary>
        /// Cancels the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public async Task<RestResult> Delete(ContentReference id)
        {
            ResultModel result = new ResultModel() { Result = "Delete" };
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // The preset "Delete" result is replaced by whatever CancelAsync returns.
            result = await ProjectHelper.CancelAsync(id, repository);

            return Rest(result);
        }
    }
}
