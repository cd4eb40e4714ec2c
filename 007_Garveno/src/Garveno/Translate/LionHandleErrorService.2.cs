/*
 * Records a failure in a translation project's send, import or publish step. Each handler loads
 * the project by its integer content id, sets Error and ErrorMessage on a writable clone, clears
 * that step's flags, and logs the clone with the exception. Only the send handler saves the clone
 * and returns the project's assets to Draft, and it skips both when the stored project is
 * cancelled.
 */
using System;
using System.Linq;
using FenbeRio.Common;
using Garveno.Translate.Helpers;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;
using static FenbeRio.EPiServer.Workspace.Models.Enum.Enum;

namespace Garveno.Translate
{
    public class LionHandleErrorService : ILionHandleErrorService
    {
        private readonly Log4NetLogger _logger;
        private readonly IContentRepository _contentRepository;
        public LionHandleErrorService(IContentRepository contentRepository) {
            _logger = new Log4NetLogger("Garveno");
            _contentRepository = contentRepository;
        }

        public void HandleSendJobError(int jobId, Exception e)
        {
            var message = "Error sending project: " + jobId;
            var clone = _contentRepository.Get<TranslationProject>(new ContentReference(jobId));
            // Content read from the repository is read-only, so the changes go on a writable
            // clone.
            var updateProject = clone.CreateWritableClone() as TranslationProject;
            updateProject.IsSending = false;
            updateProject.SendDate = null;
            updateProject.Error = true;
            updateProject.ErrorMessage = message;
            updateProject.Status = (int)ProjectStatus.New;

            _logger.LogErrorLion(updateProject, e, new string[] { message });
            // The child assets are read before the cancellation check, but they are used only if
            // that check passes.
            var allProjectsAssetIds = _contentRepository.GetChildren<TranslationProjectAsset>(updateProject.ContentLink).ToList();

            // IsCancelled reloads the project, so it sees the stored status rather than the New
            // status set on the clone. A cancelled project is neither saved nor has its assets
            // reset.
            if (IsCancelled(clone)) return;

            updateProject.Status = (int) ProjectStatus.New;
            // ForceNewVersion with ForceCurrentVersion stores a new version and makes it current;
            // AccessLevel.NoAccess means no access rights are required for this save.
            _contentRepository.Save(updateProject, SaveAction.ForceNewVersion | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);

            if (allProjectsAssetIds.Any())
            {
                foreach (var projectAsset in allProjectsAssetIds)
                {
                    // Each asset under the project is set back to Draft, matching the project's
                    // New status.
                    ConnectorHelper.UpdateAssetStatus(updateProject, projectAsset.AssetID, AssetEnum.Draft, false);
                }
            }
        }

        public void HandleImportJobError(int jobId, Exception e)
        {
            var message = string.Format("Error importing project {0}", jobId);

            var updateProject = _contentRepository.Get<TranslationProject>(new ContentReference(jobId)).CreateWritableClone() as TranslationProject;
            updateProject.DoImport = null;
            updateProject.DoImportLanguage = string.Empty;
            updateProject.Error = true;
            updateProject.ErrorMessage = message;
            // The import handler keeps the status at Importing rather than New.
            updateProject.Status = (int)ProjectStatus.Importing;
            _logger.LogErrorLion(updateProject, e, new string[] { message });
        }

        public void HandlePublishJobError(int jobId, Exception e)
        {
            var message = "Some content publish failed";
            var updateProject = _contentRepository.Get<TranslationProject>(new ContentReference(jobId)).CreateWritableClone() as TranslationProject;
            updateProject.DoPublish = null;
            updateProject.DoPublishLanguage = string.Empty;
            updateProject.Error = true;
            updateProject.ErrorMessage = message;
            // The publish handler keeps the status at Publishing and clears the publish flags.
            updateProject.Status = (int)ProjectStatus.Publishing;
            _logger.LogErrorLion(updateProject, e, new string[] { message });
        }

        private bool IsCancelled(TranslationProject translationProject)
        {
            var project = _contentRepository.Get<TranslationProject>(new ContentReference(translationProject.ContentLink.ID));
            // A project that cannot be found counts as not cancelled.
            return project != null && project.Status == (int)ProjectStatus.Cancelled;
        }
    }

}
