/*
 * Exposes a REST store over translation project content. Get reads a project and its child assets
 * to decide which status actions apply. Post either cancels a project, marks it as sending, or
 * validates it and hands it to the translation service. Put refreshes progress from the remote job
 * status and saves it, and Delete cancels. Each handler resolves the content repository from the
 * service locator per call, and the class keeps no instance state; projects are edited through
 * writable clones and saved with Publish plus ForceCurrentVersion under AccessLevel.NoAccess.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using GarnoNex;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Workspace.Helpers;
using EPiServer.Security;
using Garveno.Translate.Helpers;
using SyneRex.ContentApi.Models;

namespace Garveno.Translate
{
    /// <summary>
    /// The store name given in RestStore is the key the client uses to address these handlers, so
    /// renaming it breaks that lookup.
    /// </summary>
    [RestStore("translationprojectstore")]
    public class TranslationProjectStore : RestControllerBase
    {
        /// <summary>
        /// Builds the view result for one project from its id string, and the two flags tell the
        /// client whether the ready-for-import and done actions apply. For example, assets with
        /// statuses ReadyForImport and Pending give canSetReadyForImport true and canSetDone false.
        /// </summary>
        public RestResult Get(string id)
        {
            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            ContentReference translationProjectReference = new ContentReference(id);
            var translationProject = contentRepository.Get<TranslationProject>(translationProjectReference);
            // Only child assets with a non-empty content link are counted, so children without a
            // link cannot enable either action.
            var translationProjectAssets = contentRepository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink).Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).ToList();

            bool canSetReadyForImport = false;
            canSetReadyForImport = translationProjectAssets.Any(a => a.AssetStatus == AssetEnum.ReadyForImport);
            
            bool canSetDone = false;
            canSetDone = translationProjectAssets.Any(a=>a.AssetStatus == AssetEnum.Imported);

            // A cancelled project turns off both flags whatever its asset statuses are.
            if (translationProject.Status == (int) EnumProjectStatus.Cancelled)
            {
                canSetReadyForImport = false;
                canSetDone = false;
            }

            return Rest(translationProject.ToResult(canSetReadyForImport, canSetDone));
        }

        /// <summary>
        /// Updates the given project in place and returns the same instance, so callers must pass a
        /// writable clone and save it themselves, as Put does. Nothing changes when no Workspace
        /// exists directly under the root page.
        /// </summary>
        private async Task<TranslationProject> GetStatus(TranslationProject translationProject)
        {
            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            if (workspace != null)
            {
                try
                {
                    var apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace);
                                                             
                    // A missing setting or auth provider only flags the error. It does not return,
                    // so the checks below still run.
                    if (apiSetting == null || string.IsNullOrEmpty(apiSetting.AuthProvider))
                    {
                        translationProject.Error = true;
                        translationProject.ErrorMessage = "Login failed wrong user credentials, Please specify your account  information in settings.";
                    }

                    // Projects that are already importable, publishable, completed or deleted are
                    // reported as 100 percent without any remote call.
                    if (translationProject.CanImport || translationProject.CanPublish || translationProject.Status == (int)EnumProjectStatus.Completed || translationProject.Status == (int)EnumProjectStatus.Deleted)
                    {
                        translationProject.PercentageCompleted = 100;
                        return translationProject;
                    }

                    // The setting is still passed on and the status query still runs even when the
                    // check above flagged an error. A failure there ends in the catch below.
                    Helpers.ServiceHelper.SetApiSetting(apiSetting);
      
                    var projectStatusUpdates = await Helpers.ServiceHelper.GetProjectStatues();

                    // Status updates come back for all jobs, and only the newest one for this
                    // project's JobId is used. With no match, PercentageCompleted is left as it
                    // was.
                    var statusUpdate = projectStatusUpdates.Where(x => x.JobId == translationProject.JobId).OrderByDescending(x => x.UpdateTime).FirstOrDefault();
                
                    if (statusUpdate != null)
                    {
                        // The status code string is converted to the job status enum, and the
                        // helper maps that enum to a percentage.
                        translationProject.PercentageCompleted = ProjectHelper.GetCompletePercentageOfTranslation(statusUpdate.StatusCode.ToEnum<JobStatusCodeEnum>());
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including the remote calls, is recorded on the project instead
                    // of thrown, so Put still saves the clone with the error message.
                    translationProject.Error = true;
                    translationProject.ErrorMessage = ex.Message;
                }
                return translationProject;
            }
            return translationProject;
        }


        /// <summary>
        /// entity is split on semicolons. Element 0 is the project id and the last element chooses
        /// the path. "42;cancel" cancels project 42, "42;Sending" only marks it as sending once
        /// validation passes, and any other last element runs validation and then the real send.
        /// With a single element such as "42", that element serves as both id and action.
        /// </summary>
        public async Task<RestResult> Post(string entity)
        {
            var objects = entity.Split(';').ToArray();
            var resultmodel = new ResultModel() { Result = nameof(Post) };

            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var securityRepository = ServiceLocator.Current.GetInstance<IContentSecurityRepository>();

            // Cancellation skips all validation. A non-numeric id makes the method return null
            // rather than a result model.
            if (objects.Last() == "cancel")
            {
                int cancelProjectId;
                if (!int.TryParse(objects[0], out cancelProjectId))
                    return null;
                ResultModel cancelationResult = await ProjectHelper.CancelAsync(new ContentReference(cancelProjectId), repository);
                resultmodel.Error = cancelationResult.Error;
                resultmodel.ErrorMessage = cancelationResult.ErrorMessage;
                return Rest(resultmodel);
            }

            TranslationProject translationProject = null;
            try
            {
                // A writable clone is needed because JobCreator and IsSending are later set and
                // saved on this instance. int.Parse throws on a non-numeric id, which lands in the
                // catch block.
                translationProject = repository.Get<TranslationProject>(new ContentReference(int.Parse(objects[0]))).CreateWritableClone() as TranslationProject;
                // The first Workspace child of the root page holds the settings the checks below
                // use: the job-name rule, the asset limit and the API credentials.
                var workspace = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

                // These helpers fill resultmodel themselves and return true when the request
                // should stop there.
                if (ValidateHelper.ProjectNotExists(translationProject, resultmodel))
                    return Rest(resultmodel);

                if (ValidateHelper.ProjectHasSent(translationProject, resultmodel))
                    return Rest(resultmodel);

                // Each failed check appends its message here. The empty-check adds one extra
                // leading break before the first message, so a missing source language alone
                // yields two breaks followed by the text.
                var errorMessage = "";

                #region 寫入驗證邏輯

                // Web content is reported missing only when there are no commerce ids either,
                // because either source is enough to translate.
                if (translationProject.Content == null || translationProject.Content.Count == 0)
                {
                    if (string.IsNullOrEmpty(translationProject.CommerceContentIds))
                    {
                        if (string.IsNullOrEmpty(errorMessage))
                            errorMessage += "<br/>";
                        errorMessage += "<br/>No content selected for translation.";
                    }
                }

                if (string.IsNullOrEmpty(translationProject.SourceLanguage))
                {
                    if (string.IsNullOrEmpty(errorMessage))
                        errorMessage += "<br/>";
                    errorMessage += "<br/>No source language selected.";
                }

                if (string.IsNullOrEmpty(translationProject.TargetLanguages))
                {
                    if (string.IsNullOrEmpty(errorMessage))
                        errorMessage += "<br/>";
                    errorMessage += "<br/>No target language selected.";
                }

                // When the workspace's ValidateDefaultJobName is false, names still matching the
                // generated pattern Job_ followed by digits and an underscore are rejected.
                // Job_12_News is one example.
                if (!workspace.ValidateDefaultJobName)
                {
                    if (Regex.IsMatch(translationProject.Name, @"^Job_\d+_.*"))
                    {
                        if (string.IsNullOrEmpty(errorMessage))
                            errorMessage += "<br/>";
                        errorMessage += "<br/>Default job name needs to be updated.";
                    }
                }

                // TargetLanguages is a comma-separated list of culture names. It is split without
                // trimming, so entries are compared exactly as stored.
                if (!string.IsNullOrEmpty(translationProject.SourceLanguage) &&
                    translationProject.TargetLanguages != null)
                {
                    var targetLanguages = translationProject.TargetLanguages.Split(new char[] {','},
                        StringSplitOptions.None);
                    if (targetLanguages.Contains(translationProject.SourceLanguage))
                    {
                        if (string.IsNullOrEmpty(errorMessage))
                            errorMessage += "<br/>";
                        errorMessage += "<br/>Source and target language cannot be the same.";
                    }

                    if (!string.IsNullOrEmpty(translationProject.CommerceContentIds))
                    {
                        // CommerceContentIds is a semicolon-separated list of integers, and each
                        // one becomes a content reference. Convert.ToInt32 throws on a non-numeric
                        // entry, which ends in the catch block.
                        var commerceReferences =
                            translationProject.CommerceContentIds
                                .Split(new[] {';'})
                                .Select(commerceId => new CommerceHelper().GetContentReference(Convert.ToInt32(commerceId)))
                                .ToList();
                        if (commerceReferences.Count > 0)
                        {
                            var languagesDictionary = new Dictionary<string, List<string>>();
                            // Only the first catalog/languages pair for each reference is used,
                            // keyed by catalog name. Because the Where runs lazily inside the
                            // foreach, a catalog reached through several references is added once
                            // instead of throwing on a duplicate key.
                            var availableCatalogLanguages = commerceReferences.Select(commerceReference =>
                                    new CommerceHelper().GetCatalogAvailableLanguages(repository, commerceReference)
                                        .FirstOrDefault()).Where(catalogLanguages => !languagesDictionary.ContainsKey(catalogLanguages.Key));
                            foreach (var kv in availableCatalogLanguages)
                            {
                                languagesDictionary.Add(kv.Key, kv.Value);
                            }
                            // For each catalog, this collects the target languages the catalog
                            // does not list, formats each as its native name plus code, and counts
                            // them to choose singular or plural wording.
                            foreach (var catalogLanguage in languagesDictionary)
                            {
                                var languages = "";
                                //languages 是未啟用的語系
                                var count = 0;
                                foreach (var targetLanguage in targetLanguages)
                                {
                                    if (!catalogLanguage.Value.Any(lang => lang == targetLanguage))
                                    {
                                        // new CultureInfo throws for an unknown culture name,
                                        // which lands in the catch block.
                                        var targetCulture = new CultureInfo(targetLanguage);
                                        if (!string.IsNullOrEmpty(languages))
                                        {
                                            languages += ", ";
                                        }
                                        languages += "<b>" + targetCulture.NativeName + "</b>" + " (" + targetLanguage +
                                                     ")";
                                        count++;
                                    }
                                }
                                // Example: with targets de,fr and a catalog listing only de, count
                                // is 1 and the singular message names French. If the catalog lists
                                // neither, count 2 gives the plural message with both languages.
                                if (count == 1)
                                {
                                    if (string.IsNullOrEmpty(errorMessage))
                                        errorMessage += "<br/>";
                                    errorMessage += @"The language " + languages +
                                                    " is currently disabled for the commerce catalog: <u>" +
                                                    catalogLanguage.Key + @" </u>.<br/>";
                                }

                                if (count >= 2)
                                {
                                    if (string.IsNullOrEmpty(errorMessage))
                                        errorMessage += "<br/>";
                                    errorMessage += @"The languages " + languages +
                                                    " are currently disabled for the commerce catalog: <u>" +
                                                    catalogLanguage.Key + @"</u>.<br/>";
                                }
                            }
                        }
                    }
                }

                var dateTime = translationProject.EndDate;
                // EndDate must be later than one day from now in local time, so a date 23 hours
                // ahead fails.
                if (dateTime < DateTime.Now.AddDays(1))
                {
                    errorMessage += "<br/>The end date must be at least one day in the future.";
                }

                if (string.IsNullOrEmpty(translationProject.ProviderId))
                {
                    if (string.IsNullOrEmpty(errorMessage))
                        errorMessage += "<br/>";
                    errorMessage += "<br/>No translation provider selected.";
                }

                // The stored credentials and URL are checked before an API setting is requested
                // with them.
                if (string.IsNullOrEmpty(workspace.ClientId) || string.IsNullOrEmpty(workspace.ClientSecret) || string.IsNullOrEmpty(workspace.RestUrl))
                {
                    if (string.IsNullOrEmpty(errorMessage))
                        errorMessage += "<br/>";
                    errorMessage +=
                        "<br/>There are something wrong in content api configuration setting, Please specify your account information in settings.";
                }

                // The setting obtained here is passed to ServiceHelper again later, just before
                // the send starts.
                var apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace);

                if (apiSetting == null || string.IsNullOrEmpty(apiSetting.AuthProvider))
                {
                    if (string.IsNullOrEmpty(errorMessage))
                        errorMessage += "<br/>";
                    errorMessage += "<br/>Login failed wrong user credentials, Please specify your account  information in settings.";
                }

                // The item count is web content items plus commerce ids, multiplied by the number
                // of target languages. For example, 3 pages, 2 commerce ids and targets de,fr give
                // (3+2)*2 = 10, which exceeds a LimitNumberOfAssets of 8.
                var webContentCount = (int?)(translationProject?.Content?.Count ?? 0);
                var languageCount = translationProject?.TargetLanguages?.Split(',').Length;

                var commerceContentCount = translationProject?.CommerceContentIds?.Split(';').Length;

                if (!string.IsNullOrEmpty(translationProject.CommerceContentIds)) webContentCount += commerceContentCount;

                var limitAmount = workspace.LimitNumberOfAssets;

                if (webContentCount != null && languageCount != null)
                {
                    int logCount = (int)webContentCount * (int)languageCount;

                    // The limit applies only when the project has web content or commerce ids.
                    if ((translationProject.Content != null || !string.IsNullOrEmpty(translationProject.CommerceContentIds)) && logCount > limitAmount)
                    {
                        if (string.IsNullOrEmpty(errorMessage))
                            errorMessage += "<br/>";
                        errorMessage += "<br/>The numbers of content included in project (" + logCount +
                                        ") is in excess of the allowed amount (" + limitAmount +
                                        ").\nThe project has not been sent.";
                    }
                }

                // Each selected page or block is loaded in the source language, and each commerce
                // item by its reference, to check edit rights and deletion. Items with empty links
                // are skipped.
                if (translationProject.Content != null && translationProject.Content.Count > 0 || !string.IsNullOrEmpty(translationProject.CommerceContentIds))
                {
                    var sourceLanguageSelector = new LanguageSelector(translationProject.SourceLanguage);
                    var contentAssets = new List<IContent>();
                    if (translationProject.Content != null)
                    {
                        contentAssets = translationProject.Content.Items
                            .Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).Select(x => repository.Get<IContent>(x.ContentLink, sourceLanguageSelector)).ToList();
                    }
                    if (!string.IsNullOrEmpty(translationProject.CommerceContentIds))
                    {
                        var commerceRefers =
                            translationProject.CommerceContentIds.Split(';').Select(commerceId => new CommerceHelper().GetContentReference(Convert.ToInt32(commerceId))).ToList();
                        if (commerceRefers.Count > 0)
                            contentAssets.AddRange(commerceRefers.Select(repository.Get<IContent>));
                    }

                    foreach (var contentAsset in contentAssets)
                    {
                        if (contentAsset != null)
                        {
                            // Access is refused only when the user has none of Edit, Create,
                            // FullAccess or Publish on the item. The first such item ends the loop
                            // with a single message.
                            var content = securityRepository.Get(contentAsset.ContentLink);
                            if (content != null && !content.HasAccess(User, AccessLevel.Edit) && !content.HasAccess(User, AccessLevel.Create) &&
                                !content.HasAccess(User, AccessLevel.FullAccess) && !content.HasAccess(User, AccessLevel.Publish))
                            {
                                if (string.IsNullOrEmpty(errorMessage))
                                    errorMessage += "<br/>";
                                errorMessage += "<br/>The page(s) unauthorized user can not translate.";

                                break;
                            }

                            // The loop also ends at the first deleted page or block, so at most
                            // one access-or-deletion message is added in total.
                            if (contentAsset is PageData || contentAsset is BlockData)
                            {
                                var page = contentAsset as PageData;
                                var block = contentAsset as BlockData;
                                if (page != null && page.IsDeleted)
                                {
                                    if (string.IsNullOrEmpty(errorMessage))
                                        errorMessage += "<br/>";
                                    errorMessage += "<br/>The page(s) deleted can not translate. Please remove it.";
                                    break;
                                }

                                if (block is IContent && (block as IContent).IsDeleted)
                                {
                                    if (string.IsNullOrEmpty(errorMessage))
                                        errorMessage += "<br/>";
                                    errorMessage += "<br/>The block(s) deleted can not translate. Please remove it.";
                                    break;
                                }
                            }
                        }
                    }

                }

                #endregion

                // When any message was collected, the messages are returned. A freshly loaded
                // clone is reset to status None with an empty status string, unless it is
                // cancelled, and then published.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    resultmodel.Error = true;
                    resultmodel.ErrorMessage = errorMessage;
                    translationProject.IsSending = false;
                    var translationProjectClone =
                        repository.Get<TranslationProject>(new ContentReference(int.Parse(objects[0])))
                            .CreateWritableClone() as TranslationProject;
                    if (translationProjectClone.Status != (int)EnumProjectStatus.Cancelled)
                    {
                        translationProjectClone.Status = (int)EnumProjectStatus.None;
                        translationProjectClone.StatusStr = "";
                    }
                    repository.Save(translationProjectClone, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                    return Rest(resultmodel);
                }


                int id;
                // This path only records the sending state. IsSending is set only while
                // TranslationServiceStatus is empty, status becomes SendingToTranslationProvider,
                // errors are cleared and SendDate is stamped in UTC. No send is started here.
                if (objects.Last() == "Sending")
                {
                    if (int.TryParse(objects[0], out id))
                    {
                        var content = repository.Get<TranslationProject>(new ContentReference(id));
                        var translationProjectClone = content.CreateWritableClone() as TranslationProject;
                        translationProjectClone.IsSending = string.IsNullOrEmpty(content.TranslationServiceStatus);
                        translationProjectClone.Status = (int)EnumProjectStatus.SendingToTranslationProvider;
                        translationProjectClone.StatusStr = "";
                        translationProjectClone.Error = false;
                        translationProjectClone.ErrorMessage = string.Empty;
                        translationProjectClone.SendDate = DateTime.UtcNow;
                        repository.Save(translationProjectClone, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                    }
                    return Rest(resultmodel);
                }

                // The creator and sending flag are set on the working clone so the save below
                // stores them.
                translationProject.JobCreator = PrincipalInfo.Current.Name;
                translationProject.IsSending = true;
                var cancelAble = await ServiceHelper
                    .AllowSendToTranslation(repository, translationProject, LogHelper.GetLogger()).ConfigureAwait(false);

                // An empty string from the allow check means sending may go ahead. Any other value
                // skips both the save and the send, and resultmodel is returned unchanged.
                if (string.IsNullOrEmpty(cancelAble))
                {
                    repository.Save(translationProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                    ServiceHelper.SetApiSetting(apiSetting);
                    // The send runs on a thread-pool task but is awaited, so the response waits
                    // for it, and StartProjectSendItem receives resultmodel.
                    await Task.Run(() => ServiceHelper.StartProjectSendItem(translationProject, resultmodel));
                }

                workspace = null;
                errorMessage = null;
                apiSetting = null;
            }
            catch (Exception ex)
            {
                // On any exception the project is reloaded from the repository, and the partly
                // edited clone is dropped. The exception text and stack trace go into Log. That
                // Log is saved only along with the reset to status None and cleared IsSending,
                // which is skipped for cancelled projects.
                var content = translationProject != null
                    ? repository.Get<TranslationProject>(translationProject.ContentLink)
                        .CreateWritableClone() as TranslationProject
                    : null;
                var logger = LogHelper.GetLogger();
                if (content != null)
                    content.Log = ex.Message + " + " + ex.StackTrace + ", ex";
                if (content != null && content.Status != (int)EnumProjectStatus.Cancelled)
                {
                    content.Status = (int)EnumProjectStatus.None;
                    content.IsSending = false;
                    repository.Save(content, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                }

                resultmodel.Error = true;
                resultmodel.ErrorMessage = ex.Message;
                logger.LogError(ex.Message + ex.StackTrace, ex);
            }
            return Rest(resultmodel);
        }




        /// <summary>
        /// entity is the project id string. The refreshed clone is saved even when GetStatus
        /// recorded an error, so the error message is stored on the project. Failures while loading
        /// or saving are returned in the result model.
        /// </summary>
        public async Task<RestResult> Put(string entity)
        {

            var resultModel = new ResultModel() { Result = nameof(Put) };

            try
            {
                var cr = ServiceLocator.Current.GetInstance<IContentRepository>();
                var contentReference = new ContentReference(entity);
                var translationProject =
                    (TranslationProject) cr.Get<TranslationProject>(contentReference).CreateWritableClone();

                translationProject = await GetStatus(translationProject).ConfigureAwait(false);
                cr.Save(translationProject, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            }
            catch (Exception ex)
            {
                resultModel.Error = true;
                resultModel.ErrorMessage = ex.Message;
            }

            return Rest(resultModel);
        }

        /// <summary>
        /// No content is removed here. The call uses the same cancellation as Post's cancel action,
        /// and its result model replaces the one created first.
        /// </summary>
        public async Task<RestResult> Delete(ContentReference id)
        {
            var result = new ResultModel() { Result = nameof(Delete) };

            IContentRepository contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            result = await ProjectHelper.CancelAsync(id, contentRepository);
            return Rest(result);
        }
    }
}
