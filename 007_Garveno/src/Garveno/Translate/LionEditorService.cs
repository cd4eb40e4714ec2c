/*
 * Creates, clones, archives and deletes translation projects kept as content under the first
 * Workspace child of the root page, and links content into CMS projects. Create and clone both
 * save a new project once so it gets a content ID, then write that ID into Pages and SendJob and
 * save again. Deletion removes a project and its children locally. When API settings with an auth
 * provider can be loaded for the workspace, it also deletes the matching remote transaction job by
 * the project's JobId. The API settings and API service live in static fields, and each delete
 * call overwrites them.
 */
namespace Garveno.Translate
{
    using System;
using FenbeRio.Optimizely.Workspace.Helpers;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using EPiServer;
    using EPiServer.Core;
    using EPiServer.DataAbstraction;
    using EPiServer.DataAccess;
    using EPiServer.Framework.Localization;
    using EPiServer.Globalization;
    using EPiServer.Security;
    using EPiServer.ServiceLocation;

    using FenbeRio.Common.Services;
    using FenbeRio.Optimizely.ContentApi.Repositories;
    using FenbeRio.Optimizely.ContentApi.Services;

    using Garveno.Translate.Helpers;
    using FenbeRio.Optimizely.ContentApi.Models;

    /// <summary>
    /// Lion editor service
    /// </summary>
    public class LionEditorService : ILionEditorService
    {
        private static readonly GarvenoLogService _garvenoLogService = ConnectorHelper.GetGarvenoLogService();

        private readonly IContentRepository _contentRepository;
        private readonly IContentLoader _contentLoader;
        private readonly ProjectRepository _projectRepository;

        /// <summary>
        /// Static, so every instance sees the settings loaded by the most recent delete call for
        /// the workspace.
        /// </summary>
        private static ApiSetting _apiSetting;

        /// <summary>
        /// Rebuilt from _apiSetting on each delete call that finds an auth provider; it is not
        /// reused between calls.
        /// </summary>
        private static IContentApiService _instanceContentApiService;

        private static readonly IContentApiRepository _instanceContentApiRepository;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="contentRepository"></param>
        /// <param name="contentLoader"></param>
        /// <param name="projectRepository"></param>
        public LionEditorService(IContentRepository contentRepository, IContentLoader contentLoader, ProjectRepository projectRepository)
        {
            _contentRepository = contentRepository;
            _contentLoader = contentLoader;
            _projectRepository = projectRepository;
        }

        /// <summary>
        /// Clone a job.
        /// </summary>
        /// <param name="jobId">Identical id of the job</param>
        /// <param name="jobName">Job name</param>
        /// <param name="creator">The person who creates the job</param>
        public ResultModel CloneJob(int jobId, string jobName, string creator)
        {
            var build = new BuildHelper();
            var result = new ResultModel() { Result = jobId };
            // FirstOrDefault gives null when the root page has no Workspace child, and the later
            // workspace.ContentLink access then throws a NullReferenceException.
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            var workspaceRoot = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            // The source project is read in the master language, and only its SourceLanguage and
            // Content area are carried over to the clone.
            var jobOrg = _contentLoader.Get<TranslationProject>(new ContentReference(jobId), build.GetMasterLanguage());
            var jobOrgClone = (TranslationProject)jobOrg.CreateWritableClone();
            // The new project is created with default values under the workspace and must be saved
            // before editing so that ContentLink.ID exists for Pages and SendJob.
            var jobClone = _contentRepository.GetDefault<TranslationProject>(workspace.ContentLink, build.GetMasterLanguage());
            // An explicit name is trimmed. Otherwise a default is built from the count of existing
            // projects, so with 3 projects and creator "editor" the name becomes "Job_3_editor".
            jobClone.Name = !string.IsNullOrEmpty(jobName) ? jobName.Trim() : GetDefaultProjectName(workspace, creator).Trim();

            _contentRepository.Save(jobClone, SaveAction.SkipValidation, AccessLevel.NoAccess);
            var jobCloneEdit = (TranslationProject)jobClone.CreateWritableClone();
            jobCloneEdit.SourceLanguage = jobOrg.SourceLanguage;
            // Pages and SendJob both hold the clone's own content ID, not the ID of the source
            // project.
            jobCloneEdit.Pages = jobClone.ContentLink.ID;
            jobCloneEdit.SendJob = jobClone.ContentLink.ID;
            // Assets start empty, so only Content items are copied from the source.
            jobCloneEdit.Assets = new ContentArea();

            jobCloneEdit.Content = new ContentArea();
            // Copy content in job clone
            if (jobOrgClone.Content != null && !jobOrgClone.Content.IsEmpty)
            {
                // Items with empty links are skipped. Each remaining link is loaded and only its
                // ContentLink is reused, so the clone points at the same content items rather than
                // copies of them.
                var items = from a in jobOrgClone.Content.Items
                            where !ContentReference.IsNullOrEmpty(a.ContentLink)
                            select (IContent)_contentRepository.Get<IContent>(a.ContentLink);
                foreach (IContent content in items.ToList())
                {
                    jobCloneEdit.Content.Items.Add(new ContentAreaItem() { ContentLink = content.ContentLink });
                }
            }

            // SkipValidation on both saves lets the half-filled clone be stored without its
            // required values being checked.
            _contentRepository.Save(jobCloneEdit, SaveAction.SkipValidation, AccessLevel.NoAccess);
            // The returned link is resolved against the workspace root in the editor's preferred
            // culture.
            result.ItemLink = ContentReferenceHelper.GetAbsoluteContentLink(_contentRepository, workspaceRoot, jobClone.ContentGuid, ContentLanguage.PreferredCulture.Name);
            return result;
        }

        /// <summary>
        /// Create job.
        /// </summary>
        /// <param name="jobId">Identical id of the job</param>
        /// <param name="jobName">Job name</param>
        /// <param name="creator">The person who creates the job</param>
        public ResultModel CreateJob(int jobId, string jobName, string creator)
        {
            var result = new ResultModel() { Result = jobId };
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            var build = new BuildHelper();
            var workspaceRoot = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            // The workspace and workspaceRoot variables come from the same query. The new project
            // is created under workspaceRoot, and its link is later resolved against workspace.
            var job = _contentRepository.GetDefault<TranslationProject>(workspaceRoot.ContentLink, build.GetMasterLanguage());
            job.Assets = new ContentArea();
            job.Name = !string.IsNullOrEmpty(jobName) ? jobName.Trim() : GetDefaultProjectName(workspaceRoot, creator).Trim();
            // The source language comes from the auto-detected language branch of the current
            // request, not from any input.
            job.SourceLanguage = LanguageSelector.AutoDetect().LanguageBranch.ToString();
            _contentRepository.Save(job, SaveAction.Save, AccessLevel.NoAccess);
            // The ID written here only exists after the first Save, so the two saves must stay in
            // this order.
            job.Pages = job.ContentLink.ID;
            job.SendJob = job.ContentLink.ID;
            _contentRepository.Save(job, SaveAction.Save, AccessLevel.NoAccess);
            result.ItemLink = ContentReferenceHelper.GetAbsoluteContentLink(_contentRepository, workspace, job.ContentGuid, ContentLanguage.PreferredCulture.Name);
            return result;
        }

        /// <summary>
        /// Archive jobs.
        /// </summary>
        /// <param name="data">Identical id of the job</param>
        public void ArchiveJobs(ListArchiveParams data)
        {
            // Each entry is forced to archive = true whatever flag it arrived with, so this path
            // can only archive jobs.
            foreach (var job in data.Archives)
            {
                job.archive = true;
                ArchiveJob(job);
            }
        }

        /// <summary>
        /// Archive job.
        /// </summary>
        /// <param name="job">Job infomation</param>
        public void ArchiveJob(ArchiveParam job)
        {
            // The id arrives as a string; int.Parse in the next step throws FormatException for
            // non-numeric input.
            var jobId = job.id;
            var isArchive = job.archive;

            TranslationProject translationProject = _contentLoader.Get<TranslationProject>(new ContentReference(int.Parse(jobId)));

            // In case the component is submited => Could not archive. 
            if (translationProject.Status == TranslationStatusEnum.SendingLaunch || translationProject.Status == TranslationStatusEnum.RequestSending)
            {
                // Submitted jobs are skipped silently, and the caller gets no signal that nothing
                // changed.
                return;
            }

            TranslationProject writableClone = (TranslationProject)translationProject.CreateWritableClone();
            // The flag is copied as given, so calling ArchiveJob directly with archive false
            // un-archives the job.
            writableClone.Archive = isArchive;

            // ForceCurrentVersion publishes the change onto the current version instead of
            // creating a new version.
            _contentRepository.Save(writableClone, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
        }

        /// <summary>
        /// Delete job.
        /// </summary>
        public async Task DeleteJobAsync(int jobId)
        {
            TranslationProject translationProject = _contentRepository.Get<TranslationProject>(new ContentReference(jobId));
            TranslationProject writableClone = (TranslationProject)translationProject.CreateWritableClone();

            // The workspace is looked up before deletion because the API access settings are read
            // for it afterwards.
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            if (translationProject == null)
            {
                throw new NotExistJobException();
            }

            // Children are removed before the project itself. The true argument forces each
            // deletion even if the content is still referenced.
            _contentRepository.DeleteChildren(translationProject.ContentLink, true, AccessLevel.NoAccess);
            _contentRepository.Delete(translationProject.ContentLink, true, AccessLevel.NoAccess);
            // Settings are loaded only after the local delete, so when they are missing the local
            // deletion stands and any remote job is left in place.
            _apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace).ConfigureAwait(false);

            if (_apiSetting == null || string.IsNullOrEmpty(_apiSetting.AuthProvider))
            {
                return;
            }

            _instanceContentApiService = new ContentApiService(_apiSetting);

            if (!string.IsNullOrEmpty(writableClone.JobId))
            {
                // JobId is read from the clone taken before deletion, and only projects that carry
                // a remote JobId trigger the API call.
                await _instanceContentApiService.DeleteTransactionJob(_apiSetting.AuthProvider, writableClone.JobId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Delete jobs in archive.
        /// </summary>
        public async Task DeleteJobsAsync(ListJobsDto data)
        {
            var listJobs = new List<TranslationProject>();
            var workspace = _contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            foreach (var job in data.Jobs)
            {
                var jobId = int.Parse(job.Id);
                // A missing project throws here after earlier projects in the list were already
                // deleted locally, and before any remote deletion runs.
                TranslationProject translationProject = _contentRepository.Get<TranslationProject>(new ContentReference(jobId), LanguageSelector.MasterLanguage());

                if (translationProject == null)
                {
                    throw new NotExistJobException();
                }

                // When status are sending or sending complete, they are not delete.
                if (translationProject.Status == TranslationStatusEnum.Sending || translationProject.Status == TranslationStatusEnum.SendingComplete)
                {
                    // Skipped projects stay both locally and remotely, and the loop moves on to
                    // the next id.
                    continue;
                }

                // Only projects deleted locally are collected, so remote deletion runs for exactly
                // those.
                listJobs.Add(translationProject);
                _contentRepository.DeleteChildren(translationProject.ContentLink, true, AccessLevel.NoAccess);
                _contentRepository.Delete(translationProject.ContentLink, true, AccessLevel.NoAccess);
            }

            _apiSetting = await ConnectorHelper.GetApiAccessSetting(workspace).ConfigureAwait(false);

            if (_apiSetting == null || string.IsNullOrEmpty(_apiSetting.AuthProvider))
            {
                return;
            }

            // One service instance handles all remote deletions, and each call is awaited before
            // the next starts.
            _instanceContentApiService = new ContentApiService(_apiSetting);
            foreach (var job in listJobs)
            {
                if (!string.IsNullOrEmpty(job.JobId))
                {
                    await _instanceContentApiService.DeleteTransactionJob(_apiSetting.AuthProvider, job.JobId).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Add content to a project, saving a new version first when the content already belongs to a project.
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="contentData"></param>
        public void AddContentToProject(int projectId, ContentData contentData)
        {
            // contentData is cast to IContent, so content that does not implement it leaves
            // content null and the next line throws.
            var content = contentData as IContent;
            // This finds every project item for this content link across all projects.
            var projectItems = _projectRepository.GetItems(new[] { content.ContentLink });

            // When any project already holds this content, a new version is forced and that new
            // version is the one added. The projects therefore do not share a version.
            if (projectItems.Any())
            {
                var writableContent = contentData.CreateWritableClone() as IContent;
                _contentRepository.Save(writableContent, SaveAction.ForceNewVersion, AccessLevel.NoAccess);
                content = writableContent;
            }

            var projectItem = new ProjectItem(projectId, content);
            // The item is saved with the given projectId and the link of whichever version was
            // chosen above.
            _projectRepository.SaveItems(new[] { projectItem });
        }

        private string GetDefaultProjectName(Workspace workspace, string creator)
        {
            // The repository is resolved from the service locator here instead of using the
            // injected _contentRepository.
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();

            // The count includes only direct TranslationProject children of the workspace,
            // archived ones included, so numbers can repeat after deletions.
            return $"Job_{repository.GetChildren<TranslationProject>(workspace.ContentLink).Count()}_{creator}";
        }
    }
}
