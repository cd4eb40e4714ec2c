/*
 * Validates translation projects before they are sent, imported or published, and checks before a
 * send whether the stored project still exists and is not cancelled. Missing arguments and
 * already-finished stages throw at once. The send check instead gathers most problems into a list
 * and throws them together as one BeforeSendAggregateException. The import and publish checks
 * compare the lowest asset status against a threshold. IsAllowSendToTranslation reloads the
 * project by ID and asks the content API service to delete the remote job when the stored copy is
 * cancelled or gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using FenbeRio.Optimizely.ContentApi.Models;
using FenbeRio.Optimizely.Workspace.Helpers;
using Microsoft.Extensions.Logging;

namespace Garveno.Translate
{
    public class LionJobValidatorService : ILionJobValidatorService
    {
        private readonly IContentRepository _contentRepository;
        private readonly ILogger _logger;
        private readonly ILionStorageService _lionStorageService;
        private readonly ICapiService _capiService;
        private readonly IContentSecurityRepository _securityRepository;

        public LionJobValidatorService(
            IContentRepository contentRepository,
            ILionStorageService lionStorageService,
            ICapiService capiService,
            IContentSecurityRepository securityRepository,
            ILogger<LionJobValidatorService> logger)
        {
            _contentRepository = contentRepository;
            _logger = logger;
            _lionStorageService = lionStorageService;
            _capiService = capiService;
            _securityRepository = securityRepository;
        }
        public bool IsJobValidToSend(TranslationProject job, Workspace workspace)
        {
            if (job is null)
            {
                throw new NotExistJobException();
            }

            if (workspace is null)
            {
                throw new NotExistWorkspaceException();
            }

            var exceptions = new List<Exception>();

            // Status is compared as an integer against the enum, so any status at or past Sent
            // stops validation before the field checks run.
            if (job.Status >= (int)TranslationStatus.Sent)
            {
                throw new HadSendJobException();
            }

            if (job.Content is null || !job.Content.Items.Any())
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

            // The pattern matches names that start with "Job_", then digits, then an underscore,
            // such as "Job_12_Draft". The check only runs when the workspace's
            // ValidateDefaultJobName flag is false.
            if (!workspace.ValidateDefaultJobName && Regex.IsMatch(job.Name, @"^Job_\d+_.*"))
            {
                exceptions.Add(new MissingFieldCmsJobException("Default job name needs to be updated."));
            }

            // Targets are split on commas with no trimming, so source "de" matches "en,de" but not
            // "en, de".
            if (!string.IsNullOrEmpty(job.SourceLanguage) && job.TargetLanguages != null && job.TargetLanguages.Split(',').Contains(job.SourceLanguage))
            {
                exceptions.Add(new MissingFieldCmsJobException("Source and target language cannot be the same."));
            }

            // not validate because it's copy job only
            if (job.IsCopySourceToTarget && exceptions.Any())
            {
                // For copy jobs only the basic field checks above count, and their errors are
                // thrown together here.
                throw new BeforeSendAggregateException("Job not valid", exceptions);
            }

            // Copy jobs skip the end date, provider, credential, asset limit, permission and API
            // login checks.
            if (job.IsCopySourceToTarget)
                return true;


            // The end date is compared to local time plus one day. At noon today, an end date
            // before noon tomorrow fails.
            if (job.EndDate < DateTime.Now.AddDays(1))
            {
                exceptions.Add(new MissingFieldCmsJobException("The end date must be at least one day in the future."));
            }

            if (string.IsNullOrEmpty(job.ProviderId))
            {
                exceptions.Add(new MissingFieldCmsJobException("No translation provider selected."));
            }

            if (string.IsNullOrEmpty(workspace.ClientId) ||
                string.IsNullOrEmpty(workspace.ClientSecret) ||
                string.IsNullOrEmpty(workspace.RestUrl))
            {
                exceptions.Add(new MissingFieldCmsJobException(
                    "There are something wrong in content api configuration setting, Please specify your account information in settings."));
            }

            if ((job.Content is not null && job.Content.Items.Any()))
            {
                var targetCount = string.IsNullOrEmpty(job.TargetLanguages)
                    ? 0
                    : job.TargetLanguages.Split(',').Length;

                // Assets are counted per target language. Three items with targets "fr,de" give 6,
                // and a total equal to LimitNumberOfAssets still passes.
                var totalAssets = (job.Content?.Items?.Count ?? 0) * targetCount;

                if (totalAssets > workspace.LimitNumberOfAssets)
                {
                    exceptions.Add(new ExceedLimitAssetsException(totalAssets, workspace.LimitNumberOfAssets));
                }

                // An item passes if the current principal has any one of the four access levels.
                // Null items and items with no security descriptor are skipped. The first failing
                // item adds a single exception and ends the loop.
                foreach (var item in job.Content.Items)
                {
                    if (item != null)
                    {
                        var descriptor = _securityRepository.Get(item.ContentLink);
                        if (descriptor != null)
                        {
                            var hasPublish = descriptor.HasAccess(PrincipalInfo.CurrentPrincipal, AccessLevel.Publish);
                            var hasEdit = descriptor.HasAccess(PrincipalInfo.CurrentPrincipal, AccessLevel.Edit);
                            var hasAccess = descriptor.HasAccess(PrincipalInfo.CurrentPrincipal, AccessLevel.FullAccess);
                            var hasCreate = descriptor.HasAccess(PrincipalInfo.CurrentPrincipal, AccessLevel.Create);
                            if (!hasEdit && !hasCreate && !hasAccess && !hasPublish)
                            {
                                exceptions.Add(new UnauthorizedContentException());
                                break;
                            }
                        }
                    }
                }
            }

            // The async settings call is blocked on with Result and runs even when errors were
            // already found, so a login failure is reported alongside them.
            var accessSetting = ConnectorHelper.GetApiAccessSetting(workspace).Result;
            if (accessSetting is null || string.IsNullOrEmpty(accessSetting.AuthProvider))
            {
                exceptions.Add(new MissingFieldCmsJobException(
                    "Login failed wrong user credentials, Please specify your account  information in settings."));
            }

            if (exceptions.Any())
            {
                throw new BeforeSendAggregateException("Job not valid", exceptions);
            }

            return true;
        }

        public bool IsJobValidToImport(TranslationProject job, Workspace workspace, List<TranslationProjectAsset> assets)
        {
            if (job is null)
            {
                throw new NotExistJobException();
            }

            if (workspace is null)
            {
                throw new NotExistWorkspaceException();
            }

            // Using Min means the import is refused only once every asset has reached Imported. An
            // empty asset list makes Enumerable.Min throw InvalidOperationException.
            if (assets.Min(a => a.AssetStatus) >= AssetEnum.Imported)
            {
                throw new HadImportedJobException();
            }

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

        public bool IsJobValidToPublish(TranslationProject job, Workspace workspace, List<TranslationProjectAsset> assets)
        {
            // Unlike the other checks, missing arguments here raise a plain Exception with no
            // message.
            if (job is null)
            {
                throw new Exception();
            }

            if (workspace is null)
            {
                throw new Exception();
            }

            // The publish check is blocked only when every asset is at Check or later, again by
            // taking the minimum status.
            if (assets.Min(a => a.AssetStatus) >= AssetEnum.Check)
            {
                throw new HadPublishedJobException();
            }

            if (ValidateHelper.ProjectHasCancelled(job, null))
            {
                throw new JobHasCancelledException();
            }

            return true;
        }

        public async Task<bool> IsAllowSendToTranslation(TranslationProject job,
            CancellationToken cancellationToken = default)
        {
            // The reference is rebuilt from the ID alone, so the latest stored project is read
            // rather than a specific version. The TryGet result is ignored, and latestProject
            // stays null when nothing is found.
            _contentRepository.TryGet<TranslationProject>(new ContentReference(job.ContentLink.ID), out var latestProject);
            // Because && binds tighter than ||, the remote job is deleted when a JobId exists and
            // the stored project is either cancelled or missing.
            if (!string.IsNullOrEmpty(job.JobId) && latestProject?.Status == (int)TranslationStatus.Cancelled
                || latestProject is null && !string.IsNullOrEmpty(job.JobId))
            {
               await _capiService.DeleteJobCapiApiAsync(job.JobId,cancellationToken);
            }

            if (latestProject != null && latestProject.Status == (int)TranslationStatus.Cancelled)
            {
                // Child content of a cancelled project is deleted with AccessLevel.NoAccess, so
                // the deletion does not depend on the current user's rights. It happens after any
                // remote delete, and the send is refused.
                _contentRepository.DeleteChildren(job.ContentLink, true, AccessLevel.NoAccess);
                var message = $"The  project {job.ContentLink.ID} was cancelled!";
                MicrosoftLogger.LogErrorLion(_logger, message);
                return false;
            }

            // A deleted project has already had its remote job removed above, so only logging and
            // refusal remain.
            if (latestProject is null)
            {
                var message = $"The project {job.ContentLink.ID} was deleted!";
                MicrosoftLogger.LogErrorLion(_logger, message);
                return false;
            }

            return true;
        }

        private static bool IsCancelled(IContentRepository contentRepository,
            TranslationProject translationProject)
        {
            // Like IsAllowSendToTranslation, this reloads the project by ID only and treats it as
            // cancelled just when the stored status equals Cancelled.
            var latestProject = contentRepository.Get<TranslationProject>(new ContentReference(translationProject.ContentLink.ID));
            return latestProject != null && latestProject.Status == (int)TranslationStatus.Cancelled;
        }
    }
}
