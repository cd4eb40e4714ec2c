/*
 * Decides which actions on a translation project may be offered, and carries those actions out
 * against the content repository. The Can and Has checks look at project status and at each
 * asset's PercentageComplete, ImportedDate and PublishedDate. The All variants group assets by
 * target language and succeed as soon as one language group passes. Import and Publish validate
 * the project, refuse a repeat request within 24 hours, record the languages on a writable clone,
 * publish it and then start the run. CancelAsync and DeleteAsync mark projects cancelled;
 * DeleteAsync first deletes the remote job through a content API service kept in static fields.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using SyneRex.ContentApi.Constants;
using SyneRex.ContentApi.Models;
using SyneRex.ContentApi.Repositories;
using SyneRex.ContentApi.Services;
using FenbeRio.Common.Services;
using FenbeRio.EPiServer.Constants;
using Garveno.Translate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.Security;

namespace Garveno.Translate.Helpers
{
    public static class ProjectHelper
    {
        /// <summary>
        /// Created once when the class is first used. It is passed to every ContentApiService that
        /// DeleteAsync builds.
        /// </summary>
        private static readonly GarvenoLogService _garvenoLogService = ConnectorHelper.GetGarvenoLogService();

        /// <summary>
        /// Both this field and the service field below are overwritten on every DeleteAsync call,
        /// so all callers of this static class share the most recent values.
        /// </summary>
        private static ApiSetting _apiSetting;
        private static IContentApiService _instanceContentApiService;
        // This needs to come through constructor not static...
        private static readonly IContentApiRepository _instanceContentApiRepository;

        /// <summary>
        /// New or Cancelled projects count as uniform, and so does an empty asset list. Otherwise
        /// every asset status from every language group goes into a single list, so the check
        /// compares across all languages: statuses 2, 2, 2 give true, while 2, 2, 3 give false. A
        /// null project skips the first test. A null asset sequence makes Any throw
        /// ArgumentNullException.
        /// </summary>
        public static bool HasSameStatusAtLanguageLevel(TranslationProject project,
            IEnumerable<TranslationProjectAsset> translationProjectAsset)
        {
            if (project != null && (project.Status == (int) TranslationProjectStatus.New || project.Status == (int) TranslationProjectStatus.Cancelled))
            {
                return true;
            }

            if (!translationProjectAsset.Any())
            {
                return true;
            }


            // ToDictionary throws if an asset has a null EPiServerTargetLanguage, because
            // dictionary keys cannot be null.
            var translationProjectAssetsByLanguage =
                translationProjectAsset.GroupBy(c => c.EPiServerTargetLanguage)
                    .ToDictionary(c => c.Key, c => c);
            var statusCodes = new List<int>();

            foreach (var item in translationProjectAssetsByLanguage)
            {
                statusCodes.AddRange(item.Value.Select(asset => (int) asset.AssetStatus));
            }
            return statusCodes.Distinct().Count() == 1;
        }

        /// <summary>
        /// Returns true if can import
        /// </summary>
        /// <param name="project"></param>
        /// <param name="translationProjectAsset"></param>
        /// <returns></returns>
        public static bool CanImport(TranslationProject project,
            IEnumerable<TranslationProjectAsset> translationProjectAsset)
        {
            // A null asset list gives false, and a null project throws on the Status read. If
            // three assets are all at 100 and one has no ImportedDate, the result is true; if any
            // asset is at 90, it is false. An empty list passes the "not 100" test but fails the
            // final Any, so it yields false.
            if (translationProjectAsset == null) return false;

            if (project.Status == (int) TranslationProjectStatus.Cancelled)
            {
                return false;
            }

            //if any thing on translating state, hide import
            if (translationProjectAsset.Any(asset => asset.PercentageComplete != 100))
            {
                return false;
            }

            return (translationProjectAsset.Any(asset => asset.PercentageComplete == 100 && !asset.ImportedDate.HasValue));
        }

        /// <summary>
        /// Follows the same pattern as CanImport, but on dates. Every asset must already have an
        /// ImportedDate, and at least one must still lack a PublishedDate. An empty list gives
        /// false.
        /// </summary>
        public static bool CanPublish(TranslationProject project,
            IEnumerable<TranslationProjectAsset> translationProjectAsset)
        {
            if (translationProjectAsset == null) return false;

            if (project.Status == (int)TranslationProjectStatus.Cancelled)
            {
                return false;
            }

            //can only publish since all imported
            if (translationProjectAsset.Any(asset => asset.ImportedDate == null))
            {
                return false;
            }

            return
                (translationProjectAsset.Any(
                    asset => asset.ImportedDate != null && asset.PublishedDate == null));
        }

        /// <summary>
        /// This method just to hide the import button in projectheader when all assets are imported
        /// to make sure not import any updated one (translation form is reopened)
        /// </summary>
        /// <param name="translationProjectAsset"></param>
        /// <returns></returns>
        public static bool HasDeliveryAvailable(IEnumerable<TranslationProjectAsset> translationProjectAsset)
        {
            //if any thing on translating state, hide import
            if (translationProjectAsset.Any(asset => asset.PercentageComplete != 100))
            {
                return false;
            }

            // Applies CanImport's rule without the null and cancellation checks, so a null
            // sequence throws instead of returning false.
            return
                (translationProjectAsset.Any(
                    asset => asset.PercentageComplete == 100 && !asset.ImportedDate.HasValue));
        }

        /// <summary>
        /// Returns a deferred, distinct sequence of current languages that are not in
        /// executeLanguages, in their original order, using case-sensitive string comparison. For
        /// example, ["en","sv","sv"] minus ["en"] gives ["sv"].
        /// </summary>
        public static IEnumerable<string> LanguageNotRun(IList<string> currentLanguages,
            IList<string> executeLanguages)
        {
            return currentLanguages.Except(executeLanguages);
        }

        /// <summary>
        /// Returns true as soon as one language's assets pass CanImport. So one finished language
        /// enables import even while others are still translating.
        /// </summary>
        public static bool CanImportAll(TranslationProject project,
            IEnumerable<TranslationProjectAsset> translationProjectAsset)
        {
            if (translationProjectAsset == null) return false;

            var translationProjectAssetsByLanguage =
                translationProjectAsset.GroupBy(c => c.EPiServerTargetLanguage)
                    .ToDictionary(c => c.Key, c => c);

            foreach (var items in translationProjectAssetsByLanguage)
            {
                if (CanImport(project, items.Value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as one language's assets pass CanPublish, so one fully imported
        /// language is enough.
        /// </summary>
        public static bool CanPublishAll(TranslationProject project,
            IEnumerable<TranslationProjectAsset> translationProjectAsset)
        {
            if (translationProjectAsset == null) return false;

            var translationProjectAssetsByLanguage =
                translationProjectAsset.GroupBy(c => c.EPiServerTargetLanguage)
                    .ToDictionary(c => c.Key, c => c);

            foreach (var items in translationProjectAssetsByLanguage)
            {
                if (CanPublish(project, items.Value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The id string is parsed outside the try block, so a non-numeric id throws to the caller.
        /// Each ValidateHelper check fills ret itself when it fails, and the method then returns
        /// early.
        /// </summary>
        public static ResultModel Import(ImportParam result, IContentRepository repository)
        {
            var id = result.id;
            var ret = new ResultModel {Result = "Post"};

            var project =
                repository.Get<TranslationProject>(new ContentReference(int.Parse(id)));
            if (ValidateHelper.ProjectNotExists(project, ret)) return ret;
            
            if(ValidateHelper.ProjectHasCancelled(project, ret))
            {
                return ret;
            }

            if (ValidateHelper.CommerceNotSupportedLanguages(project, repository, ret))
            {
                return ret;
            }

            // Loaded content is read-only, so the flags must be set on a writable clone. The as
            // cast yields null if the clone is not a TranslationProject.
            var clonedProject = project.CreateWritableClone() as TranslationProject;
            if (clonedProject == null)
            {
                ret.Error = true;
                ret.ErrorMessage = "Can not clone project item";
                return ret;
            }

            // If DoImport was set 3 hours ago, 3 < 24 and the request is rejected. At 25 hours it
            // is allowed again, so a stale marker stops blocking after a day.
            if (clonedProject.DoImport != null && DateTime.UtcNow.Subtract(clonedProject.DoImport.Value).TotalHours < 24)
            {
                ret.Error = true;
                ret.ErrorMessage = "Import is already in progress.";
                return ret;
            }

            var logger = LogHelper.GetLogger();
            try
            {
                var language = result.language;
                // The first Workspace under the root page is used. If there is none, the next line
                // throws and the catch block clears the flags.
                var workspace = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
                // The list starts with the languages the project already has queued for import,
                // and new entries are appended to it.
                var importLanguages = clonedProject.GetImportLanguages(workspace.LanguageMappingXML);

                var targetLanguages = clonedProject.TargetLanguages.Split(',');

                // With no language given, each target language is mapped, and a mapping is added
                // only if it is non-empty and not already listed. For targets "a,b" where b maps
                // to an empty string, only a's mapping is added.
                if (string.IsNullOrEmpty(language))
                {
                    foreach (var targetLanguage in targetLanguages)
                    {
                        var mappingLanguage = LanguageMapping.Get(targetLanguage, workspace.LanguageMappingXML);
                        if (!string.IsNullOrEmpty(mappingLanguage)
                            && importLanguages.All(c => c != mappingLanguage))
                        {
                            importLanguages.Add(mappingLanguage);
                        }
                    }
                }
                else
                {
                    // An explicit language is trimmed and added without mapping. Whitespace-only
                    // input adds nothing.
                    language = language.Trim();
                    if (language.Length > 0 && importLanguages.All(c => c != language))
                    {
                        importLanguages.Add(language);
                    }
                }

                // The timestamp and language list are published before StartImportItem runs. This
                // timestamp is what the 24-hour guard checks on later requests.
                clonedProject.DoImport = DateTime.UtcNow;
                clonedProject.DoImportLanguage = string.Join(",", importLanguages);
                repository.Save(clonedProject, SaveAction.Publish | SaveAction.ForceNewVersion, AccessLevel.NoAccess);
                ServiceHelper.StartImportItem(clonedProject);
            }
            catch (Exception ex)
            {
                // On failure the markers are cleared and saved again, so the next request is not
                // blocked for 24 hours. If this Save also throws, the exception leaves the method.
                clonedProject.DoImport = null;
                clonedProject.DoImportLanguage = string.Empty;
                repository.Save(clonedProject, SaveAction.Publish | SaveAction.ForceNewVersion, AccessLevel.NoAccess);
                ret.Error = true;
                ret.ErrorMessage = ex.Message;
                logger.LogInfo($"Error importing project {clonedProject.Name}: {ex.Message}");
            }
            return ret;
        }
        
        /// <summary>
        /// Contains no await, so it runs synchronously and returns an already completed task.
        /// </summary>
        public static async Task<ResultModel> CancelAsync(ContentReference id, IContentRepository repository)
        {
            var ret = new ResultModel { Result = "Cancel" };
            var logger = LogHelper.GetLogger();
          
            try
            {
                var project = repository.Get<TranslationProject>(id);
                if (ValidateHelper.ProjectNotExists(project, ret)) return ret;

                if(ValidateHelper.ProjectHasCancelled(project, ret)) return ret;

                // A non-empty JobId means the job has already been handed to the provider. In that
                // case the method returns an error and saves nothing.
                var jobId = repository.Get<TranslationProject>(id)?.JobId;
                if (!string.IsNullOrEmpty(jobId))
                {
                    ret.Error = true;
                    ret.ErrorMessage =
                        "Can not do the cancellation because the job is sending or sent already to translation provider. Please contact with Garveno to request for the cancellation!";
                    logger.LogInfo(
                        $"CancelAsync: Can not do the cancellation because the job is sending or sent already to translation provider. Please contact with Garveno to request for the cancellation!");
                }
                else
                {
                    // Cancelling also clears CanImport and IsSending and resets progress to 0
                    // before a new published version is saved.
                    var clonedProject = (TranslationProject) project.CreateWritableClone();
                    clonedProject.Status = (int) TranslationProjectStatus.Cancelled;
                    clonedProject.CanImport = false;
                    clonedProject.IsSending = false;
                    clonedProject.PercentageCompleted = 0;
                    repository.Save(clonedProject, SaveAction.Publish | SaveAction.ForceNewVersion, AccessLevel.NoAccess);
                }
            }
            catch (Exception ex)
            {
                ret.Error = true;
                ret.ErrorMessage = ex.Message;
                logger.LogInfo($"CancelAsync: Error cancel project {ex.Message}");
            }

            return ret;
        }

        /// <summary>
        /// Follows the same steps as the overload above. The cancellation token is never read, and
        /// failures are logged through LogErrorLion with the exception object.
        /// </summary>
        public static async Task<ResultModel> CancelAsync(ContentReference id, IContentRepository repository, CancellationToken cancellationToken = default(CancellationToken))
        {
            var ret = new ResultModel { Result = "Cancel" };
            var logger = new Log4NetLogger("Garveno");

            try
            {
                var project = repository.Get<TranslationProject>(id);
                if (ValidateHelper.ProjectNotExists(project, ret)) return ret;

                if (ValidateHelper.ProjectHasCancelled(project, ret)) return ret;

                var jobId = repository.Get<TranslationProject>(id)?.JobId;
                if (!string.IsNullOrEmpty(jobId))
                {
                    ret.Error = true;
                    ret.ErrorMessage =
                        "Can not do the cancellation because the job is sending or sent already to translation provider. Please contact with Garveno to request for the cancellation!";
                    logger.LogInfoLion(
                        $"CancelAsync: Can not do the cancellation because the job is sending or sent already to translation provider. Please contact with Garveno to request for the cancellation!");
                }
                else
                {
                    var clonedProject = (TranslationProject)project.CreateWritableClone();
                    clonedProject.Status = (int)TranslationProjectStatus.Cancelled;
                    clonedProject.CanImport = false;
                    clonedProject.IsSending = false;
                    clonedProject.PercentageCompleted = 0;
                    repository.Save(clonedProject, SaveAction.Publish | SaveAction.ForceNewVersion, AccessLevel.NoAccess);
                }
            }
            catch (Exception ex)
            {
                ret.Error = true;
                ret.ErrorMessage = ex.Message;
                logger.LogErrorLion($"CancelAsync: Error cancel project", ex);
            }

            return ret;
        }

        /// <summary>
        /// Loads and validates the project, then reads the API settings for the first workspace. If
        /// the settings or their AuthProvider are missing, the method returns null rather than a
        /// ResultModel, so callers must handle a null result.
        /// </summary>
        public static async Task<ResultModel> DeleteAsync(ContentReference id, IContentRepository repository)
        {
            var ret = new ResultModel { Result = "Delete" };
            var logger = LogHelper.GetLogger();

            try
            {
                var project = repository.Get<TranslationProject>(id);
                if (ValidateHelper.ProjectNotExists(project, ret)) return ret;

                if(ValidateHelper.ProjectHasCancelled(project, ret)) return ret;
                
                var cloneProject = (TranslationProject) project.CreateWritableClone();

                var workspace = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

                _apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace).ConfigureAwait(false);
                if (_apiSetting == null || string.IsNullOrEmpty(_apiSetting.AuthProvider))
                    return null;
                // Replaces the shared static service with one built from the settings just read.
                _instanceContentApiService = new ContentApiService(_apiSetting, _garvenoLogService);
                // Keeps only status records for this project's JobId and takes the newest by
                // UpdateTime. A null result means no status record exists yet.
                var model = (await ServiceHelper
                    .GetProjectStatues())
                    .Where(x => x.JobId == cloneProject.JobId)
                    .OrderByDescending(x => x.UpdateTime)
                    .FirstOrDefault();

                // With no record and IsSending true, deletion is refused as still in transit. In
                // every other case the remote job is deleted first.
                if (model == null && cloneProject.IsSending)
                {
                    ret.Error = true;
                    ret.ErrorMessage =
                        $"Can not delete the translation job because the it is being send to translation provider. Please try soon!";
                    logger.LogInfo(
                        $"CancelAsync: Can not delete the translation job {cloneProject.JobId} because the it is being sent to translation provider. Please try soon!");
                    return ret;
                }
                else
                {
                    await _instanceContentApiService
                        .DeleteTransactionJob(_apiSetting.AuthProvider, cloneProject.JobId)
                        .ConfigureAwait(false);
                }

                // These updates run only after the remote delete succeeds. If that call throws,
                // the catch block skips them and the local project keeps its state.
                logger.LogInfo($"Deleted project {cloneProject.Name} - projectId: {cloneProject.JobId}");
                cloneProject.Status = (int) TranslationProjectStatus.Cancelled;
                // Unlike CancelAsync, this also sets StatusStr, and it leaves CanImport and
                // IsSending untouched.
                cloneProject.StatusStr = LionJobStatus.Cancelled;
                cloneProject.PercentageCompleted = 0;
                repository.Save(cloneProject, SaveAction.Publish | SaveAction.ForceNewVersion, AccessLevel.NoAccess);
            }
            catch (Exception ex)
            {
                ret.Error = true;
                ret.ErrorMessage = ex.Message;
                logger.LogInfo($"DeleteAsync: Error delete project {ex.Message}");
            }

            return ret;
        }

        /// <summary>
        /// Mirrors Import but uses DoPublish, DoPublishLanguage and GetPublishLanguages. It awaits
        /// StartPublishItem, so failures there also reach the catch block that clears the markers.
        /// </summary>
        public static async Task<ResultModel> Publish(ImportParam result, IContentRepository repository)
        {
            var id = result.id;
            var ret = new ResultModel {Result = "Post"};

            var project = repository.Get<TranslationProject>(new ContentReference(int.Parse(id)));
            if (ValidateHelper.ProjectNotExists(project, ret)) return ret;

            if(ValidateHelper.ProjectHasCancelled(project, ret)) return ret;
            
            if (ValidateHelper.CommerceNotSupportedLanguages(project, repository, ret))
            {
                return ret;
            }

            var clonedProject = project.CreateWritableClone() as TranslationProject;
            if (clonedProject == null)
            {
                ret.Error = true;
                ret.ErrorMessage = "Can not clone project item";
                return ret;
            }

            // Uses the same 24-hour window as Import, measured from DoPublish.
            if (clonedProject.DoPublish != null && DateTime.UtcNow.Subtract(clonedProject.DoPublish.Value).TotalHours < 24)
            {
                ret.Error = true;
                ret.ErrorMessage = "Publish is already in progress.";
                return ret;
            }

            var logger = LogHelper.GetLogger();
            try
            {
                var workspace = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
                var importLanguages = clonedProject.GetPublishLanguages(workspace.LanguageMappingXML);

                var targetLanguages = clonedProject.TargetLanguages.Split(',');

                var language = result.language;
                if (string.IsNullOrEmpty(language))
                {
                    foreach (var targetLanguage in targetLanguages)
                    {
                        var mappingLanguage = LanguageMapping.Get(targetLanguage, workspace.LanguageMappingXML);
                        if (!string.IsNullOrEmpty(mappingLanguage)
                            && importLanguages.All(c => c != mappingLanguage))
                        {
                            importLanguages.Add(mappingLanguage);
                        }
                    }
                }
                else
                {
                    language = language.Trim();
                    if (language.Length > 0 && importLanguages.All(c => c != language))
                    {
                        importLanguages.Add(language);
                    }   
                }

                clonedProject.DoPublish = DateTime.UtcNow;
                // Distinct removes repeats that may already be in the list returned by
                // GetPublishLanguages before the languages are joined with commas.
                clonedProject.DoPublishLanguage = string.Join(",", (importLanguages.Distinct()));
                repository.Save(clonedProject, SaveAction.Publish | SaveAction.ForceNewVersion, AccessLevel.NoAccess);
                await ServiceHelper.StartPublishItem(clonedProject);
            }
            catch (Exception ex)
            {
                // Clearing and re-saving the markers lets a new publish request through right
                // away, instead of after 24 hours.
                clonedProject.DoPublish = null;
                clonedProject.DoPublishLanguage = string.Empty;
                repository.Save(clonedProject, SaveAction.Publish | SaveAction.ForceNewVersion, AccessLevel.NoAccess);
                ret.Error = true;
                ret.ErrorMessage = ex.Message;
                logger.LogInfo($"Error publishing project {clonedProject.Name}: {ex.Message}");
            }
            return ret;
        }

        /// <summary>
        /// Progress rises 5, 10, 20, 30 through the provider stages and becomes 100 once the
        /// request is Imported or Published. Cancelled, Failed and any unlisted value give 0, so
        /// the figure can fall back to 0.
        /// </summary>
        public static int GetCompletePercentageOfRequest(RequestStatusCodeEnum statusCode)
        {
            switch (statusCode)
            {
                case RequestStatusCodeEnum.Submited:// 1
                    return 5;
                case RequestStatusCodeEnum.InProgress:// 2
                    return 10;
                case RequestStatusCodeEnum.CompletedWithSuccess:// 3
                    return 20;
                case RequestStatusCodeEnum.CompletedWithFailures: // 4
                    return 30;
                case RequestStatusCodeEnum.Imported: //5
                    return 100;
                case RequestStatusCodeEnum.Cancelled:// 6
                    return 0;
                case RequestStatusCodeEnum.Published:// 7
                    return 100;
                case RequestStatusCodeEnum.Failed:// 8
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Follows the same scale as the request mapping, with Completed as the only 100 case.
        /// Cancelled and unlisted values give 0.
        /// </summary>
        public static int GetCompletePercentageOfTranslation(JobStatusCodeEnum statusCode)
        {
            switch (statusCode)
            {
                case JobStatusCodeEnum.Submited: // 1
                    return 5;
                case JobStatusCodeEnum.InProgress: // 2
                    return 10;
                case JobStatusCodeEnum.CompletedWithSuccess: // 3
                    return 20;
                case JobStatusCodeEnum.CompletedWithFailures: // 4
                    return 30;
                case JobStatusCodeEnum.Completed: //5
                    return 100;
                case JobStatusCodeEnum.Cancelled: // 6
                    return 0;
                default:
                    return 0;
            }
        }
    }
}
