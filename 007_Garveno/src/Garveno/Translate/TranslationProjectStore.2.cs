/*
 * REST store that lets the CMS user interface read, refresh and cancel translation projects. Get
 * loads a project and its child assets to work out whether it can be imported or has been
 * imported. Put takes a writable clone, has GetStatus fill in the completion percentage or an
 * error from the remote translation service, and publishes it. Delete passes cancellation to
 * ProjectHelper. Each call gets the content repository from the service locator.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using Garveno.Translate.Helpers;
using SyneRex.ContentApi.Models;
using FenbeRio.Common.Helpers;
using FenbeRio.Workspace.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;
using EPiServer;
using SyneRex.ContentApi.Enums;

namespace Garveno.Translate
{
    [RestStore("translationprojectstore")]
    public class TranslationProjectStore : RestControllerBase
    {
        public RestResult Get(string id)
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var contentReference = new ContentReference(id);
            var translationProject = repository.Get<TranslationProject>(contentReference);
            // Assets whose ContentLink is empty are dropped before either flag is worked out.
            var projectAssets = repository.GetChildren<TranslationProjectAsset>(translationProject.ContentLink).Where(x => !ContentReference.IsNullOrEmpty(x.ContentLink)).ToList();
            bool canImport = false;
            canImport = projectAssets.Any(a => a.AssetStatus == AssetEnum.ReadyForImport);
            bool isImport = false;
            isImport = projectAssets.Any(a => a.AssetStatus == AssetEnum.Imported);
            // A cancelled project reports neither flag, even when some assets are ready for import
            // or already imported.
            if (translationProject.Status == (int)ProjectEnum.Cancelled)
            {
                canImport = false;
                isImport = false;
            }

            return Rest(translationProject
                .ToResult(canImport, isImport)
                );
        }
        /// <summary>
        /// Only the first Workspace under the root page is used; if there is none, the project
        /// comes back unchanged. Failures are stored on the project as Error and ErrorMessage
        /// rather than thrown.
        /// </summary>
        private async Task<TranslationProject> GetStatus(TranslationProject translationProject)
        {
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var workspace = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace != null)
            {
                try
                {
                    var setting = await ConnectorHelper.GetApiAccessSetting(workspace);
                    // A missing setting or an empty AuthProvider stops here with a credentials
                    // message, before any remote call is made.
                    if (setting == null || string.IsNullOrEmpty(setting.AuthProvider))
                    {
                        translationProject.Error = true;
                        translationProject.ErrorMessage = "Login failed wrong user credentials, Please specify your account  information in settings.";
                        return translationProject;
                    }

                    // Projects that can already be imported or published, or are exported or
                    // imported, are set to 100 percent without asking the service.
                    if (translationProject.CanImport || translationProject.CanPublish || translationProject.Status == (int)ProjectEnum.Exported || translationProject.Status == (int)ProjectEnum.Imported)
                    {
                        translationProject.PercentageCompleted = 100;
                        return translationProject;
                    }

                    // The access setting is handed to ServiceHelper before the status query is
                    // made.
                    ServiceHelper.SetApiSetting(setting);
                    // Of the statuses for this JobId, the most recently updated one is used; if
                    // none match, PercentageCompleted keeps its stored value.
                    var lastStatement = (await ServiceHelper.GetProjectStatues())
                        .Where(x => x.JobId == translationProject.JobId)
                        .OrderByDescending(x => x.UpdateTime).
                        FirstOrDefault();
                    if (lastStatement != null)
                    {
                        translationProject.PercentageCompleted = ProjectHelper.GetCompletePercentageOfTranslation(lastStatement.StatusCode.ToEnum<JobStatusCodeEnum>());
                    }

                }
                catch (Exception ex)
                {
                    translationProject.Error = true;
                    translationProject.ErrorMessage = ex.Message;
                }
            }
            return translationProject;
        }

        public async Task<RestResult> Put(string entity)
        {
            var resultmodel = new ResultModel()
            {
                Result = "Put"
            };
            try
            {
                var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
                var contentReference = new ContentReference(entity);
                // The repository returns a read-only instance, so a writable clone is needed
                // before the status fields can be changed and saved.
                var translationProject = (TranslationProject)repository.Get<TranslationProject>(contentReference).CreateWritableClone();
                translationProject = await GetStatus(translationProject).ConfigureAwait(false);
                // Because GetStatus records errors instead of throwing, a project with Error set
                // is still saved here, and the result reports no error.
                repository.Save(translationProject, EPiServer.DataAccess.SaveAction.Publish | EPiServer.DataAccess.SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
            }
            catch (Exception ex)
            {
                resultmodel.Error = true;
                resultmodel.ErrorMessage = ex.Message;
            }
            return Rest(resultmodel);
        }

        public async Task<RestResult> Delete(ContentReference id)
        {
            var resultmodel = new ResultModel()
            {
                Result = "Delete"
            };
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // The "Delete" model built above is replaced by whatever CancelAsync returns.
            resultmodel = await ProjectHelper.CancelAsync(id,repository);
            return Rest(resultmodel);
        }
    }
}
