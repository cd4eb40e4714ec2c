/*
 * Validates translation projects before they are sent, imported or published, and decides whether
 * a queued project may still go to translation. The send check gathers every problem it finds into
 * a list and throws them together as one BeforeSendAggregateException, in up to three rounds. The
 * import and publish checks throw a single exception at the first rule that fails and otherwise
 * return true. IsAllowSendToTranslation reloads the stored project, deletes the remote job through
 * the CAPI service when a job id exists and the project is cancelled, and returns false for
 * cancelled or deleted projects.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using Garveno.Translate.Helpers;
using SyneRex.ContentApi.Models;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Garveno.Translate.Models;
using Garveno.Translate.Constant;
using System.Collections.Generic;
using System.Web;

namespace Garveno.Translate
{
    public class LionJobValidatorService : ILionJobValidatorService
    {
        private readonly IContentRepository _contentRepository;
        private readonly Log4NetLogger _logger;
        private readonly ILionStorageService _lionStorageService;
        private readonly ICapiService _capiService;
        private readonly IContentSecurityRepository _securityRepository;

        public LionJobValidatorService(
            IContentRepository contentRepository,
            ILionStorageService lionStorageService,
            IContentSecurityRepository securityRepository,
            ICapiService capiService)
        {
            _contentRepository = contentRepository;
            // The logger is built here with a fixed category name rather than injected, so every
            // instance logs under that same name.
            _logger = new Log4NetLogger("Garveno");
            _lionStorageService = lionStorageService;
            _capiService = capiService;
            _securityRepository = securityRepository;
        }

        /// <summary>
        /// Check condition to send job
        /// </summary>
        public async Task IsJobValidToSend(TranslationProject job, Workspace workspace)
        {
            if (job == null)
            {
                throw new Exception();
            }
            if (workspace == null)
            {
                throw new Exception();
            }
            // Problems are collected rather than thrown one by one, so the caller can show all
            // missing fields at once.
            var exceptions = new List<Exception>();
            if (job.Content == null || !job.Content.Items.Any())
            {
                exceptions.Add(new MissingFieldCmsJobException("No content selected."));
            }
            if (string.IsNullOrEmpty(job.SourceLanguage))
            {
                exceptions.Add(new MissingFieldCmsJobException("No source language selected."));
            }
            if (string.IsNullOrEmpty(job.TargetLanguages))
            {
                exceptions.Add(new MissingFieldCmsJobException("No target language selected."));
            }
            // The check runs only when ValidateDefaultJobName is false: a name such as
            // "Job_42_Home" matches the anchored pattern and is rejected, while "MyJob_42_Home"
            // does not match.
            if (!workspace.ValidateDefaultJobName && Regex.IsMatch(job.Name, "^Job_\\d+_.*"))
            {
                exceptions.Add(new MissingFieldCmsJobException("Default job name needs to be updated."));
            }
            // Targets are split on commas with no trimming, so source "de" with targets "en,de"
            // conflicts, but targets "en, de" yield " de" and do not.
            if (!string.IsNullOrEmpty(job.SourceLanguage) && job.TargetLanguages != null
                && job.TargetLanguages.Split(new[] { ',' }).Contains(job.SourceLanguage))
            {
                exceptions.Add(new MissingFieldCmsJobException("Source and target language cannot be the same."));
            }
            // Compares against local time plus 24 hours, so an end date only 23 hours ahead is
            // rejected.
            if (job.EndDate < DateTime.Now.AddDays(1))
            {
                exceptions.Add(new MissingFieldCmsJobException("The end date must be at least one day in the future."));
            }

            // Copy-source-to-target jobs stop after the basic field checks: they throw if any were
            // found and otherwise skip the provider, credential, status, asset-limit and
            // permission checks.
            if (job.IsCopySourceToTarget && exceptions.Any())
            {
                throw new BeforeSendAggregateException("Job not valid", exceptions);
            }
            if (job.IsCopySourceToTarget) return; //no need validate further

            if (string.IsNullOrEmpty(job.ProviderId))
            {
                exceptions.Add(new MissingFieldCmsJobException("No translation provider selected."));
            }
            //Check Capi Setting
            if (IsMissingCapiSetting(workspace))
            {
                exceptions.Add(new MissingFieldCmsJobException("You are missing configuration setting."));
            }
            // Fetching the access settings proves the credentials; a null result, an empty
            // AuthProvider and any thrown exception all give the same login message.
            try
            {
                ApiSetting capiSetting = await ConnectorHelper.GetApiAccessSetting(workspace);
                if (capiSetting == null || string.IsNullOrEmpty(capiSetting.AuthProvider))
                {
                    exceptions.Add(new MissingFieldCmsJobException("Login failed wrong user credentials."));
                }
            }
            catch
            {
                exceptions.Add(new MissingFieldCmsJobException("Login failed wrong user credentials."));
            }
            //throw exceptions
            if (exceptions.Any())
            {
                throw new BeforeSendAggregateException("Job not valid", exceptions);
            }
            //Check job already sent
            if (job.Status > (int)JobStatusEnum.Requested)
            {
                exceptions.Add(new HadSendJobException());
            }
            //Check limit Assets
            int countTargetLanguages = string.IsNullOrEmpty(job.TargetLanguages) ? 0 : job.TargetLanguages.Split(',').Length;
            int countAssets = job.Content == null ? 0 : job.Content.Items.Count * countTargetLanguages;
            if (job.Content != null && job.Content.Items.Any())
            {
                if (countAssets > workspace.LimitNumberOfAssets)
                {
                    exceptions.Add(new ExceedLimitAssetsException(countAssets, workspace.LimitNumberOfAssets));
                }

                // An item fails only when the user from the current HttpContext lacks all four
                // access levels; the first such item adds one exception and ends the loop.
                foreach (var item in job.Content.Items)
                {
                    if (item == null) continue;
                    //Check permission
                    IContentSecurityDescriptor contentSecurityDescriptor = _securityRepository.Get(item.ContentLink);
                    if (contentSecurityDescriptor != null
                        && !contentSecurityDescriptor.HasAccess(System.Web.HttpContext.Current.User, AccessLevel.Edit) //edit
                        && !contentSecurityDescriptor.HasAccess(System.Web.HttpContext.Current.User, AccessLevel.Create) //create
                        && !contentSecurityDescriptor.HasAccess(System.Web.HttpContext.Current.User, AccessLevel.FullAccess) //full access
                        && !contentSecurityDescriptor.HasAccess(System.Web.HttpContext.Current.User, AccessLevel.Publish)) //publish
                    {
                        exceptions.Add(new UnauthorizedContentException());
                        break;
                    }
                }
            }

            //throw exceptions
            if (exceptions.Any())
            {
                throw new BeforeSendAggregateException("Job not valid", exceptions);
            }
        }

        public bool IsJobValidToImport(TranslationProject job, Workspace workspace, List<TranslationProjectAsset> translationProjectAssets)
        {
            if (job == null)
            {
                throw new Exception();
            }
            if (workspace == null)
            {
                throw new Exception();
            }
            // Min means the job is rejected only when every asset has reached Imported or beyond;
            // one asset still below it lets the import proceed. An empty list makes Min throw.
            if (translationProjectAssets.Min(a => (int)a.AssetStatus) >= (int)AssetEnum.Imported)
            {
                throw new HadImportedJobException();
            }
            // Existence is checked before cancellation, so a missing project reports
            // NotExistJobException.
            if (ValidateHelper.ProjectNotExists(job, null))
            {
                throw new NotExistJobException();
            }
            if (ValidateHelper.ProjectHasCancelled(job, null))
            {
                throw new JobHasCancelledException();
            }
            return true;
        }

        public bool IsJobValidToPublish(TranslationProject job, Workspace workspace, List<TranslationProjectAsset> translationProjectAssets)
        {
            if (job == null)
            {
                throw new Exception();
            }
            if (workspace == null)
            {
                throw new Exception();
            }
            // Same rule as import but against Published, and no existence check is made before the
            // cancellation check.
            if (translationProjectAssets.Min(a => (int)a.AssetStatus) >= (int)AssetEnum.Published)
            {
                throw new HadPublishedJobException();
            }
            if (ValidateHelper.ProjectHasCancelled(job, null))
            {
                throw new JobHasCancelledException();
            }
            return true;
        }

        public async Task<bool> IsAllowSendToTranslation(TranslationProject job, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Reloads the project by id so the decision uses the stored status, not the possibly
            // stale instance passed in.
            var latestProject = _contentRepository.Get<TranslationProject>(new ContentReference(job.ContentLink.ID));
            if ((!string.IsNullOrEmpty(job.JobId) && latestProject != null && latestProject.Status == (int)JobStatusEnum.Cancelled) || (latestProject == null && !string.IsNullOrEmpty(job.JobId)))
            {
                // Removes the remote job only when the project already has a JobId, so projects
                // never sent cause no remote call.
                await _capiService.DeleteJobCapiApiAsync(job.JobId, cancellationToken);
            }
            if (latestProject != null && latestProject.Status == (int)JobStatusEnum.Cancelled)
            {
                // Deletes the project's children with force delete and NoAccess as the required
                // level before reporting the cancellation.
                _contentRepository.DeleteChildren(job.ContentLink, true, AccessLevel.NoAccess);
                string loggerText = $"The  project {job.ContentLink.ID} was cancelled!";
                _logger.LogErrorLion(loggerText);
                return false;
            }
            if (latestProject == null)
            {
                string loggerText = $"The project {job.ContentLink.ID} was deleted!";
                _logger.LogErrorLion(loggerText);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports missing configuration when any one of the REST URL, client id or client secret
        /// is null or empty.
        /// </summary>
        private bool IsMissingCapiSetting(Workspace workspace)
        {
            ApiSetting capiSetting = _capiService.GetWorkspaceSetting(workspace);
            return string.IsNullOrEmpty(capiSetting.RestUrl) || string.IsNullOrEmpty(capiSetting.Client_Id) || string.IsNullOrEmpty(capiSetting.Client_Secret);
        }
    }
}
