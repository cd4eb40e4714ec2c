/*
 * Checks whether a translation project may be sent, imported or published, and whether a send may
 * still go ahead. The send check gathers each failed rule into a list and throws them together as
 * one aggregate exception. Null guards, the already-sent guard and the import and publish checks
 * throw a single specific exception at once instead. Each check returns true only when it does not
 * throw. The send-permission check reloads the stored project and removes its remote job through
 * the Capi service when the project is cancelled or gone, then returns false in those cases
 * instead of throwing.
 */
namespace Garveno.Translate {
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;

    using GarnoNex;
    using EPiServer;
    using EPiServer.Core;
    using EPiServer.DataAbstraction;
    using EPiServer.Security;
    using EPiServer.Web;

    using Helpers;

    using SyneRex.ContentApi.Models;

    using EPiServer = EPiServer;

    #endregion

    /// <summary>
    /// Lion Servicec validate
    /// </summary>
    public class LionJobValidatorService : ILionJobValidatorService {
        #region Fields

        /// <summary>
        /// The content repository
        /// </summary>
        private readonly IContentRepository _contentRepository;

        /// <summary>
        /// The logger
        /// </summary>
        private readonly Log4NetLogger _logger;

        /// <summary>
        ///     The lion storage service.
        /// </summary>
        private readonly ILionStorageService _lionStorageService;

        /// <summary>
        ///     The service
        /// </summary>
        private readonly ICapiService _capiService;

        /// <summary>
        /// The security repository
        /// </summary>
        private readonly IContentSecurityRepository _securityRepository;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     The class constructor
        /// </summary>
        /// <param name="contentRepository">The content repository.</param>
        /// <param name="lionStorageService">The lion storage service.</param>
        /// <param name="securityRepository ">The security repository</param>
        /// <param name="capiService">The Capi service</param>
        public LionJobValidatorService(
            IContentRepository contentRepository,
            ILionStorageService lionStorageService,
            IContentSecurityRepository securityRepository,
            ICapiService capiService) {
            // Dependencies are kept as given; the logger is not injected but created here under
            // the fixed name Garveno.
            this._contentRepository = contentRepository;
            this._logger = new Log4NetLogger("Garveno");
            this._lionStorageService = lionStorageService;
            this._capiService = capiService;
            this._securityRepository = securityRepository;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     The is job valid to send.
        /// </summary>
        /// <param name="job">
        ///     The job.
        /// </param>
        /// <param name="workspace">
        ///     The workspace.
        /// </param>
        /// <returns>
        ///     The <see cref="bool" />.
        /// </returns>
        /// <exception cref="Exception">
        /// </exception>
        public bool IsJobValidToSend(TranslationProject job, Workspace workspace) {
            // A null job or workspace throws a bare Exception before any rule is checked, so
            // callers get no aggregate for these two cases.
            if (job == null) {
                throw new Exception();
            }

            if (workspace == null) {
                throw new Exception();
            }

            // From here on, errors are collected rather than thrown, so one call reports every
            // failed rule at once; only a job already at or past Sent status aborts immediately
            // with HadSendJobException.
            var exceptions = new List<Exception>();
            if (job.Status >= (int)ProjectStatusEnum.Sent) {
                throw new HadSendJobException();
            }

            if (job.Content == null || !job.Content.Items.Any()) {
                exceptions.Add(new MissingFieldCmsJobException("No content selected."));
            }

            if (string.IsNullOrEmpty(job.SourceLanguage)) {
                exceptions.Add(new MissingFieldCmsJobException("No source language selected."));
            }

            if (string.IsNullOrEmpty(job.TargetLanguages)) {
                exceptions.Add(new MissingFieldCmsJobException("No target language selected."));
            }

            // When the workspace's ValidateDefaultJobName flag is false, a name still in the
            // generated form is rejected: Job_42_Homepage matches because it starts with Job_,
            // digits and an underscore, while Job_Homepage does not.
            if (!workspace.ValidateDefaultJobName && Regex.IsMatch(job.Name, @"^Job_\d+_.*")) {
                exceptions.Add(new MissingFieldCmsJobException("Default job name needs to be updated."));
            }

            // TargetLanguages is a comma-separated list compared entry by entry with exact string
            // equality: source en with targets de,en is rejected, whereas de,fr passes.
            if (!string.IsNullOrEmpty(job.SourceLanguage) && job.TargetLanguages != null
                && job.TargetLanguages.Split(',').ToList().Contains(job.SourceLanguage)) {
                exceptions.Add(new MissingFieldCmsJobException("Source and target language cannot be the same."));
            }

            // Copy-source-to-target jobs need only the checks above; they skip the date, provider,
            // credentials, asset limit, permission and login checks and return true once those
            // basic checks pass.
            if (job.IsCopySourceToTarget && exceptions.Any()) {
                throw new BeforeSendAggregateException("Job not valid", exceptions);
            }

            if (job.IsCopySourceToTarget) {
                return true;
            }

            // The end date must be no earlier than exactly 24 hours from now: at 10:00 today, an
            // end date of tomorrow 09:00 fails and tomorrow 11:00 passes.
            if (job.EndDate < DateTime.Now.AddDays(1)) {
                exceptions.Add(new MissingFieldCmsJobException("The end date must be at least one day in the future."));
            }
            
            if (string.IsNullOrEmpty(job.ProviderId)) {
                exceptions.Add(new MissingFieldCmsJobException("No translation provider selected."));
            }

            // Any of the three Content API settings being empty adds a single error, not one per
            // setting.
            if (string.IsNullOrEmpty(workspace.ClientId) ||
                string.IsNullOrEmpty(workspace.ClientSecret) ||
                string.IsNullOrEmpty(workspace.RestUrl)) {
                exceptions.Add(
                    new MissingFieldCmsJobException(
                        "There are something wrong in content api configuration setting, Please specify your account information in settings."));
            }

            if (job.Content != null && job.Content.Items.Any()) {
                // The asset count is items times target languages: 3 content items with targets
                // de,fr,es give 9 assets, which fails when LimitNumberOfAssets is 8.
                var targetLanguagesNumber = string.IsNullOrEmpty(job.TargetLanguages) ? 0 : job.TargetLanguages.Split(',').Length;
                var assetNumber = job.Content.Items.Count * targetLanguagesNumber;
                if (assetNumber > workspace.LimitNumberOfAssets) {
                    exceptions.Add(new ExceedLimitAssetsException(assetNumber, workspace.LimitNumberOfAssets));
                }

                // Each item's access descriptor is checked for the current HTTP user; lacking all
                // four of Edit, Create, FullAccess and Publish adds one
                // UnauthorizedContentException and stops the loop, so several unauthorized items
                // still yield one error. Items with a null descriptor are not checked.
                foreach (var content in job.Content.Items) {
                    if (content != null) {
                        var descriptor = _securityRepository.Get(content.ContentLink);
                        if (descriptor != null) {
                            if (!descriptor.HasAccess(HttpContext.Current.User, EPiServer.Security.AccessLevel.Edit)
                                && !descriptor.HasAccess(HttpContext.Current.User, EPiServer.Security.AccessLevel.Create)
                                && !descriptor.HasAccess(HttpContext.Current.User, EPiServer.Security.AccessLevel.FullAccess)
                                && !descriptor.HasAccess(HttpContext.Current.User, EPiServer.Security.AccessLevel.Publish)) {
                                exceptions.Add(new UnauthorizedContentException());
                                break;
                            }
                        }
                    }
                }
            }

            // Blocks the calling thread on the async settings lookup; a null result or an empty
            // AuthProvider is reported as a failed login.
            var glConnSet = ConnectorHelper.GetApiAccessSetting(workspace).Result;
            if (glConnSet == null || string.IsNullOrEmpty(glConnSet.AuthProvider)) {
                exceptions.Add(
                    new MissingFieldCmsJobException("Login failed wrong user credentials, Please specify your account  information in settings."));
            }

            // All collected errors are thrown together; reaching the return means every rule
            // passed.
            if (exceptions.Any()) {
                throw new BeforeSendAggregateException("Job not valid", exceptions);
            }

            return true;
        }

        /// <summary>
        ///     The is job valid to import.
        /// </summary>
        /// <param name="job">
        ///     The job.
        /// </param>
        /// <param name="workspace">
        ///     The workspace.
        /// </param>
        /// <param name="translationProjectAssets">
        /// </param>
        /// <returns>
        ///     The <see cref="bool" />.
        /// </returns>
        public bool IsJobValidToImport(TranslationProject job, Workspace workspace, List<TranslationProjectAsset> translationProjectAssets) {
            if (job == null) {
                throw new Exception();
            }

            if (workspace == null) {
                throw new Exception();
            }

            // Min takes the least advanced asset status, so the job counts as already imported
            // only when every asset is at least Translated; an empty asset list makes Min throw
            // InvalidOperationException.
            if (translationProjectAssets.Min(a => a.AssetStatus) >= AssetEnum.Translated) {
                throw new HadImportedJobException();
            }

            // Existence is tested before cancellation, so this order decides which exception the
            // caller sees when both conditions hold.
            if (ValidateHelper.ProjectNotExists(job)) {
                throw new NotExistJobException();
            }

            if (ValidateHelper.ProjectHasCancelled(job)) {
                throw new JobHasCancelledException();
            }

            return true;
        }

        /// <summary>
        ///     Determines whether [is job valid to publish] [the specified job].
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="workspace">The workspace.</param>
        /// <param name="translationProjectAssets">The translation project assets.</param>
        /// <returns>The <see cref="bool" />.</returns>
        /// <exception cref="Exception"></exception>
        public bool IsJobValidToPublish(TranslationProject job, Workspace workspace, List<TranslationProjectAsset> translationProjectAssets) {
            if (job == null) {
                throw new Exception();
            }

            if (workspace == null) {
                throw new Exception();
            }

            // As with import, publishing is refused only when every asset has reached Published; a
            // single asset at an earlier stage lets the check go on to the cancellation test.
            if (translationProjectAssets.Min(a => a.AssetStatus) >= AssetEnum.Published) {
                throw new HadPublishedJobException();
            }

            if (ValidateHelper.ProjectHasCancelled(job)) {
                throw new JobHasCancelledException();
            }

            return true;
        }

        /// <summary>
        /// Check Is allow Send to translation
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public async Task<bool> IsAllowSendToTranslation(TranslationProject job, CancellationToken cancellationToken = default(CancellationToken)) {
            TranslationProject latestProject;
            // Reloads the stored project by the job's content ID, so the decision uses the saved
            // status rather than the job object passed in; TryGet leaves latestProject null when
            // the content cannot be loaded.
            _contentRepository.TryGet(new ContentReference(job.ContentLink.ID), out latestProject);
            // A remote job exists only when JobId is set; it is deleted through the Capi service
            // when the stored project is cancelled or no longer loads, before the local outcome is
            // decided.
            if ((!string.IsNullOrEmpty(job.JobId) && latestProject != null && latestProject.Status == (int)ProjectStatusEnum.Cancelled) ||
                (latestProject == null && !string.IsNullOrEmpty(job.JobId))) {
                await _capiService.DeleteJobCapiApiAsync(job.JobId, cancellationToken);
            }

            if (latestProject != null && latestProject.Status == (int)ProjectStatusEnum.Cancelled) {
                // For a cancelled project, its child content is deleted with the force flag and
                // required access level NoAccess, then the cancellation is logged and false is
                // returned.
                _contentRepository.DeleteChildren(job.ContentLink, true, EPiServer.Security.AccessLevel.NoAccess);
                var message = string.Format("The  project {0} was cancelled!", job.ContentLink.ID);
                _logger.LogErrorLion(message);
                return false;
            }

            // A project that can no longer be loaded is logged as deleted and also yields false;
            // only a loaded, non-cancelled project returns true.
            if (latestProject == null) {
                var message = string.Format("The project {0} was deleted!", job.ContentLink.ID);
                _logger.LogErrorLion(message);
                return false;
            }

            return true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Check project was cancelled
        /// </summary>
        /// <param name="contentRepository"></param>
        /// <param name="translationProject"></param>
        /// <returns></returns>
        private static bool IsCancelled(IContentRepository contentRepository, TranslationProject translationProject) {
            // Returns true only when the reloaded project's saved status is Cancelled.
            var latestProject = contentRepository.Get<TranslationProject>(new ContentReference(translationProject.ContentLink.ID));
            return latestProject != null && latestProject.Status == (int)ProjectStatusEnum.Cancelled;
        }
        #endregion
    }
}
