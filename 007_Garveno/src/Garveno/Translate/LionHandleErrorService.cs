/*
 * Records failures on a TranslationProject content item identified by its content ID. Each handler
 * loads the project, takes a writable clone and clears the fields that requested the failed
 * action. It then sets Error and an error message, sets Status to the stage for that failure and
 * logs the clone together with the exception. Only the send handler publishes the clone and resets
 * the project's assets to Draft, and it does so only when the stored project is not Cancelled.
 */
using Garveno.Translate.Helpers;
using EPiServer;
using EPiServer.DataAccess;
using EPiServer.Security;
using EPiServer.Shell.Web.Mvc;
using System;
using FenbeRio.Optimizely.Workspace.Helpers;
using System.Linq;
using EPiServer.Core;
using EPiServer.Framework.Localization;

namespace Garveno.Translate
{
    public class LionHandleErrorService : ILionHandleErrorService
    {
        private readonly Log4NetLogger _logger;
        private readonly IContentRepository _contentRepository;

        public LionHandleErrorService(IContentRepository contentRepository)
        {
            _logger = new Log4NetLogger("Garveno");
            _contentRepository = contentRepository;
        }

        /// <summary>
        /// Clears IsSending and SendDate and sets Status to Created. Child assets are read before
        /// the cancellation check, and a Cancelled project returns without saving. Otherwise the
        /// clone is published with SkipValidation and AccessLevel.NoAccess, which skips validation
        /// and access checks, and every child asset is then set to Draft through ConnectorHelper.
        /// </summary>
        public void HandleSendJobError(int jobId, Exception e)
        {
            var message = "Error sending project: " + jobId;
            // jobId is used as the project's content ID.
            var oldproject = _contentRepository.Get<TranslationProject>(new ContentReference(jobId));
            var clone = oldproject.CreateWritableClone() as TranslationProject;
            clone.IsSending = false;
            clone.SendDate = null;
            clone.Error = true;
            clone.ErrorMessage = message;
            clone.Status = (int)ProjectStatus.Created;
            _logger.LogErrorLion(clone, e, message);
            var translableAssets = _contentRepository.GetChildren<TranslationProjectAsset>(clone.ContentLink).ToList();
            if (IsCancelled(oldproject)) return;
            clone.Status = (int)ProjectStatus.Created;
            _contentRepository.Save(clone, SaveAction.Publish | SaveAction.SkipValidation, AccessLevel.NoAccess);
            if (translableAssets.Any())
            {
                foreach (TranslationProjectAsset asset in translableAssets)
                {
                    ConnectorHelper.UpdateAssetStatus(clone, asset.AssetID, AssetEnum.Draft, false);
                }
            }
        }
        /// <summary>
        /// Clears DoImport and DoImportLanguage, marks the error and sets Status to
        /// PostReadyForReview before logging the clone.
        /// </summary>
        public void HandleImportJobError(int jobId, Exception e)
        {
            var message = $"Error importing project {jobId}";
            var clone = _contentRepository.Get<TranslationProject>(new ContentReference(jobId)).CreateWritableClone() as TranslationProject;
            clone.DoImport = null;
            clone.DoImportLanguage = string.Empty;
            clone.Error = true;
            clone.ErrorMessage = message;
            clone.Status = (int)ProjectStatus.PostReadyForReview;
            _logger.LogErrorLion(clone, e, message);
        }

        /// <summary>
        /// Clears DoPublish and DoPublishLanguage and sets Status to PostPublishing; the message is
        /// the same whichever content item failed.
        /// </summary>
        public void HandlePublishJobError(int jobId, Exception e)
        {
            var message = "Some content publish failed";
            var clone = _contentRepository.Get<TranslationProject>(new ContentReference(jobId)).CreateWritableClone() as TranslationProject;
            clone.DoPublish = null;
            clone.DoPublishLanguage = string.Empty;
            clone.Error = true;
            clone.ErrorMessage = message;
            clone.Status = (int)ProjectStatus.PostPublishing;
            _logger.LogErrorLion(clone, e, message);
        }

        /// <summary>
        /// Re-reads the project by ID from the repository, so the check sees the stored status
        /// rather than the in-memory clone.
        /// </summary>
        private bool IsCancelled(TranslationProject translationProject)
        {
            var project = _contentRepository.Get<TranslationProject>(new ContentReference(translationProject.ContentLink.ID));
            return project != null && project.Status == (int)ProjectStatus.Cancelled;
        }
    }
}
