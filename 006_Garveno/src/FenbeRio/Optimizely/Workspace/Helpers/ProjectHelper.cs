/*
 * Drives the lifecycle of translation projects stored as CMS content. It decides from asset
 * percentages and import or publish dates whether import or publish actions are offered, queues
 * import and publish runs, cancels or deletes projects, and maps remote status codes to progress
 * percentages. Each action loads the project, runs the shared ValidateHelper checks, edits a
 * writable clone and saves it over the current version without access checks. Import and publish
 * store a start timestamp and language list before handing the project to ServiceHelper and clear
 * them if anything throws, so the timestamp works as a 24-hour lock.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using FenbeRio.Optimizely.Constants;
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.ContentApi.Repositories;
using FenbeRio.Optimizely.ContentApi.Services;
using Garveno.Translate;
using Garveno.Translate.Helpers;
using Microsoft.Extensions.Logging;
using FenbeRio.EPiServer.Workspace.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ApiSetting = FenbeRio.Optimizely.ContentApi.Models.ApiSetting;
using LionJobStatus = FenbeRio.Optimizely.Constants.LionJobStatus;

namespace FenbeRio.Optimizely.Workspace.Helpers
{
    public static class ProjectHelper
    {
        #region properties

        /// <summary>
        /// These static fields are shared by every caller in the process. DeleteAsync overwrites
        /// this setting and the service below on each call, building the service from the setting
        /// it has just fetched.
        /// </summary>
        private static ApiSetting _apiSetting = null;
        private static IContentApiService _instanceContentApiService = null;
        private static IContentApiRepository _instanceContentApiRepository = null;
        private static readonly ILogger _logger = MicrosoftLogger.GetMicrosoftLogger();

        #endregion

        #region methods

        /// <summary>
        /// Projects that are new or cancelled, or with no assets, count as uniform. Otherwise true only when
        /// every asset across all target languages has one and the same status; grouping by
        /// language does not change that result.
        /// </summary>
        public static bool HasSameStatusAtLanguageLevel(TranslationProject project, IEnumerable<TranslationProjectAsset> translationProjectAsset)
        {
            // A null project skips this shortcut and falls through to the asset check.
            if (project != null && (project.Status == ProjectStatus.New || project.Status == ProjectStatus.Cancelled))
            {
                return true;
            }
            if (!translationProjectAsset.Any())
            {
                return true;
            }

            Dictionary<string, IGrouping<string, TranslationProjectAsset>> projectAssetsGroup = translationProjectAsset
                    .GroupBy(c => c.EPiServerTargetLanguage)
                    .ToDictionary(c => c.Key, c => c);

            List<int> assetStatus = new List<int>();
            foreach (var projectAssets in projectAssetsGroup)
            {
                assetStatus.AddRange(projectAssets.Value.Select(asset => (int)asset.AssetStatus));
            }

            // Example: statuses 2, 2 and 3 across two languages give two distinct values and
            // return false, while a list of all 2s returns true.
            return assetStatus.Distinct().Count() == 1;
        }

        /// <summary>
        /// Both conditions must hold: every asset is at exactly 100 percent, and at least one of
        /// them has no import date. Example: assets at 100 and 100 with one imported return true;
        /// assets at 100 and 80 return false; an empty list returns false because the second Any
        /// finds nothing.
        /// </summary>
        public static bool CanImport(TranslationProject project, IEnumerable<TranslationProjectAsset> translationProjectAsset)
        {           
            if (translationProjectAsset == null)
            {
                return false;
            }
            if (project.Status == ProjectStatus.Cancelled)
                return false;
            return translationProjectAsset.Any(asset => asset.PercentageComplete != 100) != true && translationProjectAsset.Any(asset => asset.PercentageComplete == 100 && !asset.ImportedDate.HasValue) == true;
        }

        /// <summary>
        /// True when every asset has an import date and at least one imported asset has no publish
        /// date yet; an empty list returns false. Example: two imported assets with one already
        /// published return true, and any unimported asset makes it false.
        /// </summary>
        public static bool CanPublish(TranslationProject project, IEnumerable<TranslationProjectAsset> translationProjectAsset)
        {
            if (translationProjectAsset == null)
            {
                return false;
            }
            if (project.Status == ProjectStatus.Cancelled)
                return false;
            return translationProjectAsset.Any(asset => !asset.ImportedDate.HasValue) != true && translationProjectAsset.Any(asset => asset.ImportedDate.HasValue && !asset.PublishedDate.HasValue) == true;
        }

         /// <summary>
         /// Uses the same completeness test as CanImport but without the null and cancelled-project
         /// checks, so a null sequence makes Any throw ArgumentNullException.
         /// </summary>
         public static bool HasDeliveryAvailable(IEnumerable<TranslationProjectAsset> translationProjectAsset)
        {
            return translationProjectAsset.Any(asset => asset.PercentageComplete != 100) != true && translationProjectAsset.Any(asset => asset.PercentageComplete == 100 && !asset.ImportedDate.HasValue) == true;
        }

        /// <summary>
        /// Except yields each current language that is not in the executed list, once each, in
        /// first-seen order. Example: en, de, de, fr minus fr gives en, de.
        /// </summary>
        public static IEnumerable<string> LanguageNotRun(IList<string> currentLanguages, IList<string> executeLanguages)
            => currentLanguages.Except(executeLanguages);
        /// <summary>
        /// Unlike CanImport, which needs every asset complete, this checks each target language on
        /// its own and returns true as soon as one language group qualifies. Example: all en assets
        /// at 100 with one unimported, alongside de assets at 50, still returns true.
        /// </summary>
        public static bool CanImportAll(TranslationProject project, IEnumerable<TranslationProjectAsset> translationProjectAsset)
        {
            if (translationProjectAsset == null)
            {
                return false;
            }

            Dictionary<string, IGrouping<string, TranslationProjectAsset>> projectAssetsGroup = translationProjectAsset
                    .GroupBy(c => c.EPiServerTargetLanguage)
                    .ToDictionary(c => c.Key, c => c);

            foreach (var projectAssets in projectAssetsGroup)
            {
                if (CanImport(project, projectAssets.Value))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Per-language counterpart of CanPublish: true when at least one target language has all
        /// of its assets imported and one still unpublished.
        /// </summary>
        public static bool CanPublishAll(TranslationProject project, IEnumerable<TranslationProjectAsset> translationProjectAsset)
        {
            if (translationProjectAsset == null)
            {
                return false;
            }

            Dictionary<string, IGrouping<string, TranslationProjectAsset>> projectAssetsGroup = translationProjectAsset
                    .GroupBy(c => c.EPiServerTargetLanguage)
                    .ToDictionary(c => c.Key, c => c);

            foreach (var projectAssets in projectAssetsGroup)
            {
                if (CanPublish(project, projectAssets.Value))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Queues an import for a project whose numeric id arrives as text. Int32.Parse sits
        /// outside the try, so a non-numeric id throws to the caller instead of producing an error
        /// model.
        /// </summary>
        public static ResultModel Import(ImportParam result, IContentRepository repository)
        {
            var id = result.id;
            ResultModel resultmodel = new ResultModel
            {
                Result = "Post"
            };

            // The project is read in its master language; Publish reads it without a language
            // selector.
            TranslationProject project = repository.Get<TranslationProject>(new ContentReference(Int32.Parse(id)), LanguageSelector.MasterLanguage());

            // The validators receive resultmodel, and it is returned as they left it, so any error
            // they set reaches the caller.
            if (ValidateHelper.ProjectNotExists(project, resultmodel))
                return resultmodel;

            if (ValidateHelper.ProjectHasCancelled(project, resultmodel))
                return resultmodel;

            if (ValidateHelper.CommerceNotSupportedLanguages(project, repository, resultmodel))
            {
                return resultmodel;
            }

            TranslationProject writableClone = project.CreateWritableClone() as TranslationProject;

            if (writableClone == null)
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = "Can not clone project item";
                return resultmodel;
            }
            // A DoImport timestamp less than 24 hours old counts as a running import. Example: one
            // set 23 hours ago rejects the request, while one set 25 hours ago lets it proceed and
            // overwrite the timestamp.
            if (writableClone.DoImport.HasValue && (DateTime.UtcNow.Subtract(writableClone.DoImport.Value).TotalHours < 24))
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = "Import is already in progress.";
                return resultmodel;
            }
            try
            {
                string language = result.language;

                // The first Workspace child of the root supplies the language mapping. With none,
                // reading LanguageMappingXML throws inside the try and the catch path resets the
                // project.
                Garveno.Translate.Workspace defaultWorkspace = repository.GetChildren<Garveno.Translate.Workspace>(ContentReference.RootPage).FirstOrDefault();
                // Starts from the list returned for the project and only appends to it, so earlier
                // entries are kept.
                IList<string> doImportLanguages = writableClone.GetImportLanguages(defaultWorkspace.LanguageMappingXML);

                var languageCode = writableClone.TargetLanguages.Split(',');
                // With no language given, each target code is run through the mapping and appended
                // unless the mapped value is empty or already listed; codes are not trimmed after
                // the comma split. With a language given, only that trimmed value is appended, and
                // blank input adds nothing.
                if (string.IsNullOrEmpty(language))
                {
                    foreach (string code in languageCode)
                    {
                        string mappingLanguage = LanguageMapping.Get(code, defaultWorkspace.LanguageMappingXML);
                        if (!string.IsNullOrEmpty(mappingLanguage) && doImportLanguages.All(c => c != mappingLanguage))
                        {
                            doImportLanguages.Add(mappingLanguage);
                        }
                    }

                }
                else
                {
                    language = language.Trim();
                    if (language.Length > 0 && doImportLanguages.All(c => c != language))
                    {
                        doImportLanguages.Add(language);
                    }
                }

                // Saving the timestamp and language list before StartImportItem is what makes a
                // later request hit the 24-hour check above.
                writableClone.DoImport = DateTime.UtcNow;
                writableClone.DoImportLanguage = string.Join(",", doImportLanguages);
                repository.Save(writableClone, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

                ServiceHelper.StartImportItem(writableClone);
            }
            catch (Exception ex)
            {
                // Clearing both fields and saving again releases the 24-hour lock so the import
                // can be retried at once. If this save itself throws, the exception leaves the
                // method.
                writableClone.DoImport = null;
                writableClone.DoImportLanguage = string.Empty;
                repository.Save(writableClone, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

                resultmodel.Error = true;
                resultmodel.ErrorMessage = ex.Message;

                MicrosoftLogger.LogErrorLion(_logger, ex, $"Error importing project {writableClone.Name}");
            }
            return resultmodel;
        }

        /// <summary>
        /// Cancellation is local only: a project that already carries a JobId is refused with an
        /// error message. Otherwise the clone is marked Cancelled, with import and sending flags
        /// off and progress at 0.
        /// </summary>
        public static async Task<ResultModel> CancelAsync(ContentReference id, IContentRepository repository, CancellationToken cancellationToken = default(CancellationToken))
        {
            ResultModel resultmodel = new ResultModel
            {
                Result = "Cancel"
            };
            LogHelper.GetLogger();

            try
            {
                TranslationProject project = repository.Get<TranslationProject>(id);

                if (ValidateHelper.ProjectNotExists(project, resultmodel))
                    return resultmodel;

                if (ValidateHelper.ProjectHasCancelled(project, resultmodel))
                    return resultmodel;

                if (!String.IsNullOrEmpty(repository.Get<TranslationProject>(id)?.JobId))
                {
                    resultmodel.Error = true;
                    resultmodel.ErrorMessage = "Can not do the cancellation because the job is sending or sent already to translation provider. Please contact with Garveno to request for the cancellation!";
                    MicrosoftLogger.LogInfoLion(_logger, "CancelAsync: Can not do the cancellation because the job is sending or sent already to translation provider. Please contact with Garveno to request for the cancellation!");
                    return resultmodel;
                }
                TranslationProject writableProject = (TranslationProject)project.CreateWritableClone();
                writableProject.Status = ProjectStatus.Cancelled;
                writableProject.CanImport = false;
                writableProject.IsSending = false;
                writableProject.PercentageCompleted = 0;

                repository.Save(writableProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            }
            catch (Exception ex)
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = ex.Message;
                MicrosoftLogger.LogErrorLion(_logger, ex, "CancelAsync: Error cancel project");
            }
            return resultmodel;
        }

        /// <summary>
        /// Deletes the remote translation job and then marks the local project Cancelled. An
        /// exception from any step, including the remote call, becomes an error model and leaves
        /// the stored project unchanged.
        /// </summary>
        public static async Task<ResultModel> DeleteAsync(ContentReference id, IContentRepository repository)
        {
            ResultModel resultmodel = new ResultModel
            {
                Result = "Delete"
            };
            LogHelper.GetLogger();

            try
            {
                TranslationProject project = repository.Get<TranslationProject>(id);

                if (ValidateHelper.ProjectNotExists(project, resultmodel))
                    return resultmodel;

                if (ValidateHelper.ProjectHasCancelled(project, resultmodel))
                    return resultmodel;

                TranslationProject writableProject = (TranslationProject)project.CreateWritableClone();

                var workspace = repository.GetChildren<Garveno.Translate.Workspace>(ContentReference.RootPage).FirstOrDefault();
                // Returns null instead of a ResultModel when the workspace has no API setting or
                // auth provider, so callers must handle a null result.
                _apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace).ConfigureAwait(false);
                if (_apiSetting == null || String.IsNullOrEmpty(_apiSetting.AuthProvider))
                {
                    return null;
                }
                _instanceContentApiService = new ContentApiService(_apiSetting);
                // Picks the most recently updated status entry for this project's JobId from all
                // statuses the service returns.
                var projectStatus = (await ServiceHelper.GetProjectStatues())
                                .Where(x => x.JobId == writableProject.JobId)
                                .OrderByDescending(x => x.UpdateTime)
                                .FirstOrDefault();
                // When the service has no status yet and the project is still sending, the remote
                // delete is skipped and the project is left as it is.
                if (projectStatus == null && writableProject.IsSending)
                {
                    resultmodel.Error = true;
                    resultmodel.ErrorMessage = "Can not delete the translation job because the it is being send to translation provider. Please try soon!";
                    MicrosoftLogger.LogInfoLion(_logger, $"CancelAsync: Can not delete the translation job {writableProject.JobId} because the it is being sent to translation provider. Please try soon!");
                    return resultmodel;
                }
                else
                {
                    await _instanceContentApiService.DeleteTransactionJob(_apiSetting.AuthProvider, writableProject.JobId).ConfigureAwait(false);
                }

                MicrosoftLogger.LogInfoLion(_logger, $"Deleted project {writableProject.Name} - projectId: {writableProject.JobId}");

                // Local state changes only after the remote delete call has returned without
                // throwing.
                writableProject.Status = ProjectStatus.Cancelled;
                writableProject.StatusStr = LionJobStatus.Cancelled;
                writableProject.PercentageCompleted = 0;

                repository.Save(writableProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            }
            catch (Exception ex)
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = ex.Message;
                MicrosoftLogger.LogErrorLion(_logger, ex, "DeleteAsync: Error delete project");
            }
            return resultmodel;
        }

        /// <summary>
        /// Mirrors Import, using the DoPublish fields, the publish language list and an awaited
        /// StartPublishItem. Unlike Import, it loads the project without a master-language selector
        /// and removes duplicates when joining the languages.
        /// </summary>
        public static async Task<ResultModel> Publish(ImportParam result, IContentRepository repository)
        {
            var id = result.id;
            ResultModel resultmodel = new ResultModel
            {
                Result = "Post"
            };

            TranslationProject project = repository.Get<TranslationProject>(new ContentReference(Int32.Parse(id)));

            if (ValidateHelper.ProjectNotExists(project, resultmodel))
                return resultmodel;

            if (ValidateHelper.ProjectHasCancelled(project, resultmodel))
                return resultmodel;

            if (ValidateHelper.CommerceNotSupportedLanguages(project, repository, resultmodel))
            {
                return resultmodel;
            }

            TranslationProject writableProject = project.CreateWritableClone() as TranslationProject;
            if (writableProject == null)
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = "Can not clone project item";
                return resultmodel;
            }
            // Applies the same 24-hour lock as Import, based on DoPublish.
            if (writableProject.DoPublish.HasValue && (DateTime.UtcNow.Subtract(writableProject.DoPublish.Value).TotalHours < 24))
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = "Publish is already in progress.";
                return resultmodel;
            }

            try
            {
                Garveno.Translate.Workspace defaultWorkspace = repository.GetChildren<Garveno.Translate.Workspace>(ContentReference.RootPage).FirstOrDefault();

                IList<string> doPublishLanguages = writableProject.GetPublishLanguages(defaultWorkspace.LanguageMappingXML);
                var languageCode = writableProject.TargetLanguages.Split(',');
                string language = result.language;

                if (string.IsNullOrEmpty(language))
                {
                    foreach (string code in languageCode)
                    {
                        string mappingLanguage = LanguageMapping.Get(code, defaultWorkspace.LanguageMappingXML);
                        if (!string.IsNullOrEmpty(mappingLanguage) && doPublishLanguages.All(c => c != mappingLanguage))
                        {
                            doPublishLanguages.Add(mappingLanguage);
                        }
                    }
                }
                else
                {
                    language = language.Trim();
                    if (language.Length > 0 && doPublishLanguages.All(c => c != language))
                    {
                        doPublishLanguages.Add(language);
                    }
                }
                writableProject.DoPublish = DateTime.UtcNow;
                writableProject.DoPublishLanguage = string.Join(",", doPublishLanguages.Distinct());
                repository.Save(writableProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

                await ServiceHelper.StartPublishItem(writableProject);
            }
            catch (Exception ex)
            {
                // Resets the lock so that publishing can be requested again right away.
                writableProject.DoPublish = null;
                writableProject.DoPublishLanguage = string.Empty;
                repository.Save(writableProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

                resultmodel.Error = true;
                resultmodel.ErrorMessage = ex.Message;

                MicrosoftLogger.LogErrorLion(_logger, ex, $"Error publishing project {writableProject.Name}");
            }
            return resultmodel;
        }

        /// <summary>
        /// Maps a request status to a progress percentage. The early stages climb through 5, 10, 20
        /// and 30; both Finished and PublishRequestEnded count as done at 100; Started2, Error and
        /// any unlisted code give 0.
        /// </summary>
        public static int GetCompletePercentageOfRequest(RequestStatusCodeEnum statusCode)
        {
            switch (statusCode)
            {
                case RequestStatusCodeEnum.Started:
                    return 5;
                case RequestStatusCodeEnum.BringItemsRequested:
                    return 10;
                case RequestStatusCodeEnum.ImportInProgress:
                    return 20; 
                case RequestStatusCodeEnum.LionInternalImportComplete:
                    return 30;
                case RequestStatusCodeEnum.Finished:
                    return 100;
                case RequestStatusCodeEnum.Started2:
                    return 0;
                case RequestStatusCodeEnum.PublishRequestEnded:
                    return 100;
                case RequestStatusCodeEnum.Error:
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Applies the same idea to translation job status: NotStarted gives 5 up to 30 for
        /// DeliveryInProgress, Delivered gives 100, and Cancelled or any unlisted code gives 0.
        /// </summary>
        public static int GetCompletePercentageOfTranslation(JobStatusCodeEnum statusCode)
        {
            switch (statusCode)
            {
                case JobStatusCodeEnum.NotStarted:
                    return 5;
                case JobStatusCodeEnum.ReadyToSubmit:
                    return 10;
                case JobStatusCodeEnum.PendingDelivery:
                    return 20;
                case JobStatusCodeEnum.DeliveryInProgress:
                    return 30;
                case JobStatusCodeEnum.Delivered:
                    return 100;
                case JobStatusCodeEnum.Cancelled:
                    return 0;
                default:
                    return 0;
            }
        }
        #endregion

    }
}
