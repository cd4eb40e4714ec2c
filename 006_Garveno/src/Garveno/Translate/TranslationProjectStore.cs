/*
 * Serves a REST store that lets the edit UI read, refresh, send and cancel translation projects
 * kept as content items in the content repository. Get loads a project and its asset children to
 * decide which actions to offer. Put refreshes translation progress through GetStatus and saves
 * it. Post cancels, or validates a project by gathering every problem into one HTML message and
 * then either marks it in progress or hands it to the translation service. Delete cancels. Every
 * method resolves IContentRepository from the service locator, and every write saves a writable
 * clone with ForceCurrentVersion, SkipValidation and AccessLevel.NoAccess.
 */
#region namespace

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.Workspace.Helpers;
using FenbeRio.Workspace.Helpers;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

#endregion

namespace Garveno.Translate
{
    /// <summary>
    /// Registers this controller with the shell as the REST store named "translationprojectstore".
    /// </summary>
    [RestStore("translationprojectstore")]
    [CamelFilter]
    public class TranslationProjectStore : RestControllerBase
    {
        /// <summary>
        /// Static lazy logger, resolved through the service locator when .Service is read; only
        /// Post's catch block uses it.
        /// </summary>
        private static readonly Injected<ILogger<TranslationProjectStore>> _logger;
        /// <summary>
        /// The id string is parsed by the ContentReference constructor. Cancel is offered when any
        /// asset is ReadyForImport and reimport when any asset is Imported, so assets [Imported,
        /// ReadyForImport] offer both. A cancelled project offers neither.
        /// </summary>
        public RestResult Get(string id)
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var currentPageReference = new ContentReference(id);
            var translationProject = repository.Get<TranslationProject>(currentPageReference);

            // Children with an empty content link are dropped before the status checks, so they
            // can never enable an action.
            var content = repository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink).Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).ToList();
            var canCancel = false;
            canCancel = content.Any(a => a.AssetStatus == AssetEnum.ReadyForImport);
            var canReimport = false;
            canReimport = content.Any(a => a.AssetStatus == AssetEnum.Imported);
            if (translationProject.Status == TranslationStatusEnum.Cancelled)
            {
                canCancel = false;
                canReimport = false;
            }
            return Rest(translationProject.ToResult(canCancel,canReimport));
        }
        /// <summary>
        /// Updates the project passed in and returns that same instance, so the caller must pass a
        /// writable clone, as Put does. Nothing happens unless a Workspace exists directly under
        /// the root page. Failures are written to Error and ErrorMessage instead of being thrown.
        /// </summary>
        private async Task<TranslationProject> GetStatus(TranslationProject translationProject)
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var workspace = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace != null)
            {
                try
                {
                    var apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace);
                    // Missing credentials flag the error but do not stop the method; the
                    // percentage step below still runs with this setting.
                    if (apiSetting == null || string.IsNullOrEmpty(apiSetting.AuthProvider))
                    {
                        translationProject.Error = true;
                        translationProject.ErrorMessage =
                            "Login failed wrong user credentials, Please specify your account  information in settings.";
                    }
                    // Projects that are importable, publishable, inactive or done are reported as
                    // finished without asking the translation service.
                    if(translationProject.CanImport || translationProject.CanPublish || translationProject.Status == TranslationStatusEnum.InActive || translationProject.Status == TranslationStatusEnum.Done)
                    {
                        // 1 * 100 evaluates to 100, which is full completion on the 0 to 100
                        // scale.
                        translationProject.PercentageCompleted = 1 * 100;
                    }
                    else
                    {
                        Helpers.ServiceHelper.SetApiSetting(apiSetting);
                        var repo = await Helpers.ServiceHelper.GetProjectStatues();
                        // The service can return several records for one job, and the newest by
                        // UpdateTime wins. When none matches, PercentageCompleted keeps its stored
                        // value.
                        var projectStatus = repo.Where(x => x.JobId == translationProject.JobId).OrderByDescending(x => x.UpdateTime).FirstOrDefault();

                        if (projectStatus != null)
                        {
                            // The status code is converted to JobStatusCodeEnum, and ProjectHelper
                            // maps that to a percentage.
                            translationProject.PercentageCompleted = ProjectHelper.GetCompletePercentageOfTranslation(projectStatus.StatusCode.ToEnum<JobStatusCodeEnum>());
                        }
                    }
                }
                catch (Exception exception)
                {
                    translationProject.Error = true;
                    translationProject.ErrorMessage = exception.Message;
                }
            }


            return translationProject;

        }

        /// <summary>
        /// The entity is split on ';', the first part is the project content id and the last part
        /// picks the action. "42;cancel" cancels project 42. "42;Sending" validates it and only
        /// marks it in progress. A bare "42" has "42" as its last part, so it takes the full send
        /// path.
        /// </summary>
        public async Task<RestResult> Post(string entity)
        {
            var commerceIds = entity.Split(';').ToArray();
            var resultmodel = new ResultModel { Result = "Post" };
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var securityRepository = ServiceLocator.Current.GetInstance<IContentSecurityRepository>();
            if (commerceIds.Last() == "cancel")
            {
                // A non-numeric id on the cancel path returns null instead of a result model.
                if (int.TryParse(commerceIds[0], out var contentLinkId))
                {
                    var cancelResult = await ProjectHelper.CancelAsync(new ContentReference(contentLinkId), repository);
                    resultmodel.Error = cancelResult.Error;
                    resultmodel.ErrorMessage = cancelResult.ErrorMessage;
                    return Rest(resultmodel);
                }
                return null;
            }
            TranslationProject translationProject = null;
            try
            {
                // A writable clone is needed because the send path changes and saves this object.
                // int.Parse throws on a non-numeric id, and the catch below handles that.
                translationProject =
                    (TranslationProject)repository.Get<TranslationProject>(new ContentReference(int.Parse(commerceIds[0])))
                        .CreateWritableClone();
                // The first Workspace under the root supplies the job-name rule, the credential
                // checks and the asset limit used below.
                var workspace = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

                // Each ValidateHelper check fills resultmodel itself and returns true when the
                // request must stop here.
                if (ValidateHelper.ProjectNotExists(translationProject, resultmodel))
                {
                    return Rest(resultmodel);
                }
                if (ValidateHelper.ProjectHasSent(translationProject, resultmodel))
                {
                    return Rest(resultmodel);
                }
                // Collects every failed check as HTML. The first message gets an extra "<br/>" in
                // front, and any non-empty text at the end blocks sending.
                var reasonForNotSend = "";

                // Missing content only counts as a problem when there are no commerce ids either.
                if (translationProject.Content == null || translationProject.Content.Count == 0)
                {
                    if (string.IsNullOrEmpty(translationProject.CommerceContentIds))
                    {
                        if (string.IsNullOrEmpty(reasonForNotSend))
                        {
                            reasonForNotSend += "<br/>";
                        }
                        reasonForNotSend += "<br/>No content selected for translation.";
                    }
                }
                if (string.IsNullOrEmpty(translationProject.SourceLanguage))
                {
                    if (string.IsNullOrEmpty(reasonForNotSend))
                    {
                        reasonForNotSend += "<br/>";
                    }
                    reasonForNotSend += "<br/>No source language selected.";
                }
                if (string.IsNullOrEmpty(translationProject.TargetLanguages))
                {
                    if (string.IsNullOrEmpty(reasonForNotSend))
                    {
                        reasonForNotSend += "<br/>";
                    }
                    reasonForNotSend += "<br/>No target language selected.";
                }
                // Matches names such as "Job_12_Spring", that is "Job_", digits, "_" and anything
                // else. Such names are rejected when the workspace's ValidateDefaultJobName flag
                // is false.
                var rg = new Regex(@"^Job_\d+_.*");
                if (!workspace.ValidateDefaultJobName && rg.IsMatch(translationProject.Name))
                {
                    if (string.IsNullOrEmpty(reasonForNotSend))
                    {
                        reasonForNotSend += "<br/>";
                    }
                    reasonForNotSend += "<br/>Default job name needs to be updated.";
                }

                // Targets are comma separated and compared exactly, so source "en" with targets
                // "sv,en" is rejected.
                if (!string.IsNullOrEmpty(translationProject.SourceLanguage) && translationProject.TargetLanguages != null)
                {
                    var languages = translationProject.TargetLanguages.Split(',');
                    if (languages.Contains(translationProject.SourceLanguage))
                    {
                        if (string.IsNullOrEmpty(reasonForNotSend))
                        {
                            reasonForNotSend += "<br/>";
                        }
                        reasonForNotSend += "<br/>Source and target language cannot be the same.";
                    }
                    if (!string.IsNullOrEmpty(translationProject.CommerceContentIds))
                    {
                        // Commerce ids are semicolon-separated integers; Convert.ToInt32 throws on
                        // other text, which ends in the catch block.
                        var commerceReferences = translationProject.CommerceContentIds.Split(';').Select(commerceId => new CommerceHelper().GetContentReference(Convert.ToInt32(commerceId))).ToList();

                        if (commerceReferences.Count > 0)
                        {
                            var languagesDictionary = new Dictionary<string, List<string>>();
                            // For each reference, the first entry of the available-language lookup
                            // is taken as a catalog key with its enabled languages. The Where runs
                            // lazily while items are added, so a repeated catalog key is skipped
                            // and each catalog is checked once.
                            foreach (var catalogLanguages in commerceReferences.Select(commerceReference => new CommerceHelper().GetCatalogAvailableLanguages(repository, commerceReference).FirstOrDefault()).Where(catalogLanguages => !languagesDictionary.ContainsKey(catalogLanguages.Key)))
                            {
                                languagesDictionary.Add(catalogLanguages.Key, catalogLanguages.Value);
                            }
                            foreach (var language in languagesDictionary)
                            {
                                var disabledLanguages = "";
                                var numberOfDissabledLanguage = 0;
                                // Each target missing from the catalog's list is added as its bold
                                // native name plus code, for example "<b>svenska</b> (sv)". An
                                // unknown culture name makes CultureInfo throw.
                                foreach (var lang in languages)
                                {
                                    if (!language.Value.Any(targetLanguage => targetLanguage == lang))
                                    {
                                        var targetCultureInfo = new System.Globalization.CultureInfo(lang);
                                        if (!string.IsNullOrEmpty(disabledLanguages))
                                        {
                                            disabledLanguages += ", ";
                                        }
                                        disabledLanguages += "<b>" + targetCultureInfo.NativeName + "</b>" + @" (" + lang + ")";
                                        numberOfDissabledLanguage++;

                                    }
                                }
                                // Singular wording for one disabled language; the next branch uses
                                // plural wording for two or more.
                                if (numberOfDissabledLanguage == 1)
                                {
                                    if (string.IsNullOrEmpty(reasonForNotSend))
                                    {
                                        reasonForNotSend += "<br/>";
                                    }
                                    reasonForNotSend += "<br/>The language " + disabledLanguages +
                                                          " is currently disabled for the commerce catalog: <u>" + language.Key + @" </u>." +
                                                          "<br/>";
                                }
                                if (numberOfDissabledLanguage >= 2)
                                {
                                    if (string.IsNullOrEmpty(reasonForNotSend))
                                    {
                                        reasonForNotSend += "<br/>";
                                    }
                                    reasonForNotSend += "<br/>The languages " + disabledLanguages +
                                                          " are currently disabled for the commerce catalog: <u>" + language.Key + "</u>." +
                                                          "<br/>";
                                }
                            }

                        }
                    }
                }


                // Compares against local time plus one day: at Monday 10:00 an end date of Tuesday
                // 09:00 fails. This message adds no leading break even when it is the first one.
                if (translationProject.EndDate < DateTime.Now.AddDays(1))
                {
                    reasonForNotSend += "<br/>The end date must be at least one day in the future.";
                }

                if (string.IsNullOrEmpty(translationProject.ProviderId))
                {
                    if (string.IsNullOrEmpty(reasonForNotSend))
                    {
                        reasonForNotSend += "<br/>";
                    }
                    reasonForNotSend += "<br/>No translation provider selected.";
                }
                if (string.IsNullOrEmpty(workspace.ClientId) || string.IsNullOrEmpty(workspace.ClientSecret) || string.IsNullOrEmpty(workspace.RestUrl))
                {
                    if (string.IsNullOrEmpty(reasonForNotSend))
                    {
                        reasonForNotSend += "<br/>";
                    }
                    reasonForNotSend += "<br/>There are something wrong in content api configuration setting, Please specify your account information in settings.";
                }
                var apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace);
                if (apiSetting == null || string.IsNullOrEmpty(apiSetting.AuthProvider))
                {
                    if (string.IsNullOrEmpty(reasonForNotSend))
                    {
                        reasonForNotSend += "<br/>";
                    }
                    reasonForNotSend += "<br/>Login failed wrong user credentials, Please specify your account  information in settings.";
                }
                // The asset count is content items plus commerce ids, multiplied by the number of
                // targets. With 3 items, 2 commerce ids and "de,fr" that gives (3 + 2) * 2 = 10,
                // which fails against a limit of 8. Null targets make the product null, and the
                // check is skipped.
                int? totalNumberOfItems = translationProject?.Content?.Count;
                var totalNumberOfLanguages = translationProject?.TargetLanguages?.Split(',').Count();
                var numberOfAssets = workspace.LimitNumberOfAssets;
                if (!string.IsNullOrEmpty(translationProject.CommerceContentIds))
                {
                    // A null Content list counts as zero before the commerce ids are added.
                    totalNumberOfItems = (totalNumberOfItems ?? 0) + translationProject.CommerceContentIds.Split(';').Length;
                }

                if (totalNumberOfItems != null)
                {
                    var totalItems = totalNumberOfItems * totalNumberOfLanguages;
                    if (totalNumberOfLanguages != null)
                    {
                        if ((translationProject.Content != null || !string.IsNullOrEmpty(translationProject.CommerceContentIds)) && totalItems > numberOfAssets)
                        {

                            var exmessage = "<br/>The numbers of content included in project (" + totalItems +
                                            ") is in excess of the allowed amount (" + numberOfAssets + ").\nThe project has not been sent.";
                            if (string.IsNullOrEmpty(reasonForNotSend))
                            {
                                reasonForNotSend += "<br/>";
                            }
                            reasonForNotSend += exmessage;
                        }
                    }
                }
                // Pages and blocks are loaded in the source language and commerce items by
                // reference alone. Each one is then checked for access and deletion. The first
                // failure breaks the loop, so at most one of these three messages is added.
                if ((translationProject.Content != null && translationProject.Content.Count > 0) || !string.IsNullOrEmpty(translationProject.CommerceContentIds))
                {
                    var sourceLanguageSelector = new LanguageSelector(translationProject.SourceLanguage);
                    var contents = new List<IContent>();
                    if (translationProject.Content != null)
                    {
                        contents = translationProject.Content.Items.Select(x => repository.Get<IContent>(x.ContentLink, sourceLanguageSelector)).ToList();
                    }
                    if (!string.IsNullOrEmpty(translationProject.CommerceContentIds))
                    {
                        var commerceReferences = translationProject.CommerceContentIds.Split(';').Select(commerceId => new CommerceHelper().GetContentReference(Convert.ToInt32(commerceId))).ToList();
                        if (commerceReferences.Count > 0)
                        {
                            contents.AddRange(commerceReferences.Select(repository.Get<IContent>));
                        }
                    }
                    foreach (var content in contents)
                    {
                        if (content != null)
                        {
                            var security = securityRepository.Get(content.ContentLink);
                            // Blocked only when an access list exists and the user has none of
                            // Edit, Create, FullAccess or Publish; null security lets the item
                            // pass.
                            if (security != null && (!security.HasAccess(User, AccessLevel.Edit) &&
                                                     !security.HasAccess(User, AccessLevel.Create) &&
                                                     !security.HasAccess(User, AccessLevel.FullAccess) &&
                                                     !security.HasAccess(User, AccessLevel.Publish)))
                            {
                                if (string.IsNullOrEmpty(reasonForNotSend))
                                {
                                    reasonForNotSend += "<br/>";
                                }
                                reasonForNotSend += "<br/>The page(s) unauthorized user can not translate.";
                                break;
                            }
                            // Only pages and blocks get the deletion check; other content types
                            // such as commerce entries skip it.
                            var page = content as PageData;
                            var block = content as BlockData;
                            if (page != null || block != null)
                            {
                                if (page != null && page.IsDeleted)
                                {
                                    if (string.IsNullOrEmpty(reasonForNotSend))
                                    {
                                        reasonForNotSend += "<br/>";
                                    }
                                    reasonForNotSend += "<br/>The page(s) deleted can not translate. Please remove it.";
                                    break;
                                }
                                var blockContent = block as IContent;
                                if (blockContent != null && blockContent.IsDeleted)
                                {
                                    if (string.IsNullOrEmpty(reasonForNotSend))
                                    {
                                        reasonForNotSend += "<br/>";
                                    }
                                    reasonForNotSend += "<br/>The block(s) deleted can not translate. Please remove it.";
                                    break;
                                }
                            }
                        }
                    }
                }
                // On failure the stored project is read again, so this save uses a fresh copy and
                // not the validated clone. Status goes back to None unless the project is
                // cancelled.
                if (!string.IsNullOrEmpty(reasonForNotSend))
                {
                    resultmodel.Error = true;
                    resultmodel.ErrorMessage = reasonForNotSend;
                    translationProject.IsSending = false;
                    var obj = (TranslationProject)repository.Get<TranslationProject>(new ContentReference(int.Parse(commerceIds[0])))
                        .CreateWritableClone();
                    if (obj.Status != TranslationStatusEnum.Cancelled)
                    {
                        obj.Status = TranslationStatusEnum.None;
                        obj.StatusStr = "";
                    }
                    // ForceCurrentVersion overwrites the current version instead of creating a new
                    // one, SkipValidation bypasses content validators, and NoAccess saves without
                    // checking the user's rights.
                    repository.Save(obj, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                    return Rest(resultmodel);
                }
                // The "Sending" action only updates flags and status; nothing is sent to the
                // service here. IsSending becomes true only when no service status has been
                // recorded yet, and SendDate is stored in UTC.
                if (commerceIds.Last() == "Sending")
                {
                    int linkId;
                    if (int.TryParse(commerceIds[0], out linkId))
                    {
                        var obj = repository.Get<TranslationProject>(new ContentReference(linkId));
                        var writableData = (TranslationProject)obj.CreateWritableClone();
                        writableData.IsSending = string.IsNullOrEmpty(obj.TranslationServiceStatus);
                        writableData.Status = TranslationStatusEnum.InProgress;
                        writableData.StatusStr = "";
                        writableData.Error = false;
                        writableData.ErrorMessage = string.Empty;
                        writableData.SendDate = DateTime.UtcNow;
                        repository.Save(writableData, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                    }
                    return Rest(resultmodel);
                }
                // Full send: records who created the job and sets IsSending. An empty job name
                // from AllowSendToTranslation means sending may go ahead. Any other value skips
                // the save and the send and returns resultmodel unchanged.
                translationProject.JobCreator = PrincipalInfo.CurrentPrincipal.Identity.Name;
                translationProject.IsSending = true;
                var jobName = await Helpers.ServiceHelper.AllowSendToTranslation(repository, translationProject).ConfigureAwait(false);
                if (string.IsNullOrEmpty(jobName))
                {
                    repository.Save(translationProject, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                    // The API setting is handed to the helper just before sending, in the same
                    // order GetStatus uses before fetching statuses.
                    Helpers.ServiceHelper.SetApiSetting(apiSetting);
                    // The Task.Run call is awaited, so the response is built only after it
                    // completes; StartProjectSendItem can write into resultmodel.
                    await Task.Run(() => Helpers.ServiceHelper.StartProjectSendItem(translationProject, resultmodel));

                }
            }
            catch (Exception ex)
            {
                // Reloads the project if the id parses and the item exists, then writes the
                // message and stack trace to Log. It resets status and IsSending and saves, except
                // for cancelled projects, which are not saved.
                TranslationProject obj = null;
                if (int.TryParse(commerceIds[0], out var failedId) && repository.TryGet<TranslationProject>(new ContentReference(failedId), out var existing))
                {
                    obj = (TranslationProject)existing.CreateWritableClone();
                }
                if (obj != null)
                {
                    obj.Log = ex.Message + " + " + ex.StackTrace + @", ex";
                    if (obj.Status != TranslationStatusEnum.Cancelled)
                    {
                        obj.Status = TranslationStatusEnum.None;
                        obj.IsSending = false;
                        repository.Save(obj, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
                    }
                }
                resultmodel.Error = true;
                resultmodel.ErrorMessage = ex.Message;
                // The exception is logged, and its message is also returned to the caller.
                _logger.Service.LogErrorLion(ex);
            }
            return Rest(resultmodel);
        }


        /// <summary>
        /// Refreshes progress for the project whose content id is the entity string. The project is
        /// saved even when GetStatus recorded an error on it, and only exceptions reach
        /// resultModel.
        /// </summary>
        public async Task<RestResult> Put(string entity)
        {
            var resultModel = new ResultModel { Result = "Put" };
            try
            {
                var cr = ServiceLocator.Current.GetInstance<IContentRepository>();
                var reference = new ContentReference(entity);
                var translationProject = (TranslationProject)cr.Get<TranslationProject>(reference).CreateWritableClone();
                translationProject = await GetStatus(translationProject).ConfigureAwait(false);
                cr.Save(translationProject, SaveAction.ForceCurrentVersion | SaveAction.SkipValidation, AccessLevel.NoAccess);
            }
            catch (Exception exception)
            {
                resultModel.Error = true;
                resultModel.ErrorMessage = exception.Message;
            }
            return Rest(resultModel);
        }

        /// <summary>
        /// The "Delete" result model is replaced by whatever CancelAsync returns, so a delete is
        /// answered as a cancellation.
        /// </summary>
        public async Task<RestResult> Delete(ContentReference id)
        {
            var resultModel = new ResultModel { Result = "Delete" };
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            resultModel = await ProjectHelper.CancelAsync(id, repository);
            return Rest(resultModel);
        }
    }
}
