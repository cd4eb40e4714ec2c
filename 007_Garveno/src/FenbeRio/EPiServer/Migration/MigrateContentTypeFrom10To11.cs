/*
 * Moves translation data stored under content types whose model class no longer resolves onto the
 * current Workspace, TranslationProject and TranslationProjectAsset models. Run drives the whole
 * process. First it drops scheduled jobs from older assemblies and rebinds orphaned types to three
 * empty placeholder classes so their items can be loaded. Then it either copies the placeholder
 * tree under an existing Workspace root and deletes it, or, when no such root exists, turns the
 * placeholder types into the current models with fixed GUIDs. Placeholder types still registered
 * are removed last.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Linq;
using Garveno.Translate;
using FenbeRio.Optimizely.Workspace.Helpers;
using Translate = Garveno.Translate;

namespace FenbeRio.EPiServer.Migration
{
    /// <summary>
    /// Placeholder model with no properties; binding an orphaned workspace content type to it makes
    /// its items loadable, and their values are read back by property name.
    /// </summary>
    public class WorkspaceVersion11 : BasicContent
    {
    }

    /// <summary>
    /// Placeholder bound to orphaned project content types; old values are read by name through the
    /// Property collection.
    /// </summary>
    public class TranslationProjectVersion11 : BasicContent
    {
    }

    /// <summary>
    /// Placeholder bound to orphaned asset content types; old values are read by name in
    /// CopyAssetProperties.
    /// </summary>
    public class TranslationProjectAssetVersion11 : BasicContent
    {
    }

    /// <summary>
    /// This class handles content type migration from the previous version.
    /// Content types of the previous version that no longer have a model class are first moved to temporary content types,
    /// so that their data in the database can be migrated to the new content types.
    /// </summary>
    public class MigrateContentTypeFrom10To11
    {
        private readonly IContentTypeRepository _contentTypeRepository;
        private readonly IContentRepository _contentRepository;

        /// <summary>
        /// Both repositories come from the service locator rather than constructor injection.
        /// </summary>
        public MigrateContentTypeFrom10To11()
        {
            _contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            _contentTypeRepository = ServiceLocator.Current.GetInstance<IContentTypeRepository>();
        }

        /// <summary>
        /// Order matters: rebinding to placeholders must come before the GetChildren calls, because
        /// no items of the placeholder type exist until then. Here oldRoot is the first root child
        /// of the current Workspace type and newRoot the first of the placeholder type. Any
        /// exception is logged and swallowed, so a failure skips every later step, including
        /// removal of placeholder types.
        /// </summary>
        public void Run()
        {
            try
            {
                DeleteOutdatedScheduleJobs();
                MigrateVersion11TypesToTempTypes();
                var oldRoot = _contentRepository.GetChildren<Translate.Workspace>(ContentReference.RootPage).FirstOrDefault();
                var newRoot = _contentRepository.GetChildren<WorkspaceVersion11>(ContentReference.RootPage).FirstOrDefault();
                if (oldRoot != null)
                {
                    // Pins the current types to the fixed GUIDs before any items are created under
                    // them.
                    SyncContentTypeGuid();
                    if (newRoot != null)
                    {
                        // The names swap between caller and callee: inside CopyDataFromTempToNew,
                        // oldRoot is the placeholder root and newRoot the current Workspace root.
                        CopyDataFromTempToNew(newRoot, oldRoot);
                        // Reached only when every project copied without throwing; the placeholder
                        // tree is deleted with force and without access checks.
                        _contentRepository.Delete(newRoot.ContentLink, true, AccessLevel.NoAccess);
                    }
                }
                else if (newRoot != null)
                {
                    // No current Workspace root exists, so the placeholder types themselves become
                    // the current model types and their items stay where they are.
                    MigrateTempContentTypeToNewType();
                }
                // Runs on every path that did not throw and removes any content type still bound
                // to a placeholder class.
                DeleteTempContentTypes();
            }
            catch (Exception ex)
            {
                LogHelper.GetLogger().LogError("Exception when migrating ContentType", ex);
            }
        }

        private void DeleteOutdatedScheduleJobs()
        {
            var scheduledJobRepository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            var jobs = scheduledJobRepository.List();
            var assemblyName = typeof(GarnoNexTranslationProjectsJob).Assembly.GetName().Name;
            // Removes jobs whose assembly name extends the current one but is not equal to it: if
            // the current name is "A", a job under "A.Legacy" is deleted while one under "A"
            // stays.
            foreach (var job in jobs.Where(j => j.AssemblyName.StartsWith(assemblyName) && !j.AssemblyName.Equals(assemblyName)))
            {
                scheduledJobRepository.Delete(job.ID);
            }
        }

        private void MigrateTempContentTypeToNewType()
        {
            var contentTypes = _contentTypeRepository.List();
            // These three GUIDs must match those in SyncContentTypeGuid, so both paths leave the
            // types with the same identity.
            MigrateFromTempToNew(contentTypes, typeof(WorkspaceVersion11), typeof(Translate.Workspace), Guid.Parse("1056C095-8B50-4A8D-A38A-E46AC83B577E"));
            MigrateFromTempToNew(contentTypes, typeof(TranslationProjectVersion11), typeof(TranslationProject), Guid.Parse("6F5D440C-7418-464C-8739-FED5EF63580F"));
            MigrateFromTempToNew(contentTypes, typeof(TranslationProjectAssetVersion11), typeof(TranslationProjectAsset), Guid.Parse("F18CE385-F301-4312-A063-6E7310D40E2E"));
        }

        /// <summary>
        /// Does nothing when no content type is bound to tempType; contentTypes is the list read
        /// before any of the three calls.
        /// </summary>
        private void MigrateFromTempToNew(IEnumerable<global::EPiServer.DataAbstraction.ContentType> contentTypes, Type tempType, Type newType, Guid newGuid)
        {
            var stayType = contentTypes.FirstOrDefault(t => t.ModelType == tempType);
            if (stayType != null)
            {
                if (contentTypes.Any(t => t.ModelType == newType))
                {
                    // Deletes any type already bound to the new model first, so that after the
                    // save only one content type maps to it.
                    _contentTypeRepository.Delete(newType);
                }
                // Saving the writable clone updates the placeholder's stored type record,
                // rebinding it and the items under it to newType with the fixed GUID.
                var newStayType = stayType.CreateWritableClone() as global::EPiServer.DataAbstraction.ContentType;
                newStayType.ModelType = newType;
                newStayType.ModelTypeString = newType.AssemblyQualifiedName;
                newStayType.GUID = newGuid;
                _contentTypeRepository.Save(newStayType);
            }
        }

        /// <summary>
        /// Each delete is guarded by a check against a list read once, so a placeholder that is
        /// already gone is skipped.
        /// </summary>
        private void DeleteTempContentTypes()
        {
            var contenttypes = _contentTypeRepository.List();
            if (contenttypes.Any(t => t.ModelType == typeof(WorkspaceVersion11)))
            {
                _contentTypeRepository.Delete(typeof(WorkspaceVersion11));
            }
            if (contenttypes.Any(t => t.ModelType == typeof(TranslationProjectVersion11)))
            {
                _contentTypeRepository.Delete(typeof(TranslationProjectVersion11));
            }
            if (contenttypes.Any(t => t.ModelType == typeof(TranslationProjectAssetVersion11)))
            {
                _contentTypeRepository.Delete(typeof(TranslationProjectAssetVersion11));
            }
        }

        /// <summary>
        /// Rebuilds each placeholder project under the current root: save once to get an ID, create
        /// its assets beneath it, copy fields, then save again. A failure removes the half-built
        /// project and rethrows, which stops the remaining projects and the rest of Run.
        /// </summary>
        private void CopyDataFromTempToNew(WorkspaceVersion11 oldRoot, Translate.Workspace newRoot)
        {
            var projects = _contentRepository.GetChildren<TranslationProjectVersion11>(oldRoot.ContentLink);
            var contenttypes = _contentTypeRepository.List();
            foreach (var project in projects)
            {
                var assets = _contentRepository.GetChildren<TranslationProjectAssetVersion11>(project.ContentLink);
                var newProject = _contentRepository.GetDefault<TranslationProject>(newRoot.ContentLink).CreateWritableClone() as TranslationProject;
                newProject.Name = project.Name;
                // This fallback only covers the first save; CopyProjectProperties later overwrites
                // SourceLanguage with the old stored value.
                if (newProject.SourceLanguage == null)
                {
                    newProject.SourceLanguage = LanguageSelector.AutoDetect().LanguageBranch.ToString();
                }
                try
                {
                    // The first save assigns ContentLink an ID, which Pages takes and which
                    // CopyAssets uses as the parent for the new assets.
                    _contentRepository.Save(newProject, AccessLevel.NoAccess);
                    newProject.Pages = newProject.ContentLink.ID;
                    // CopyAssets is lazy: no asset is created until CopyProjectProperties
                    // enumerates it, and a second enumeration would create every asset again.
                    var newAssets = CopyAssets(assets, newProject);
                    CopyProjectProperties(project, newProject, newAssets);
                    _contentRepository.Save(newProject, AccessLevel.NoAccess);
                }
                catch (Exception ex)
                {
                    LogHelper.GetLogger().LogError("Error when migrating content data.", ex);
                    // Deletes the partly saved project only if it already got a positive ID, then
                    // rethrows to Run's handler.
                    if(newProject.ContentLink != null && newProject.ContentLink.ID > 0)
                    {
                        _contentRepository.Delete(newProject.ContentLink, true, AccessLevel.NoAccess);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Iterator: each asset is created under the project and saved before it is yielded, so its
        /// ContentLink is set by the time the caller adds it to the area.
        /// </summary>
        private IEnumerable<TranslationProjectAsset> CopyAssets(IEnumerable<TranslationProjectAssetVersion11> v11assets, TranslationProject project)
        {
            foreach (var v11Asset in v11assets)
            {
                var asset = _contentRepository.GetDefault<TranslationProjectAsset>(project.ContentLink).CreateWritableClone() as TranslationProjectAsset;
                CopyAssetProperties(v11Asset, asset);
                _contentRepository.Save(asset, AccessLevel.NoAccess);
                yield return asset;
            }
        }

        /// <summary>
        /// Enumerating assets here is what actually creates the new asset items; the area lists
        /// them in the same order as the old children.
        /// </summary>
        private static void CopyProjectProperties(TranslationProjectVersion11 v11project, TranslationProject project, IEnumerable<TranslationProjectAsset> assets)
        {
            var contentArea = new ContentArea();
            foreach (var asset in assets)
            {
                contentArea.Items.Add(new ContentAreaItem { ContentLink = asset.ContentLink });
            }
            project.Assets = contentArea;
            // Content goes through the Property indexer; the null-conditional yields null when the
            // property is absent, and a non-ContentArea value also becomes null.
            project.Content = v11project.Property["Content"]?.Value as ContentArea;
            project.GarnoNexID = v11project.GetPropertyValue<string>("GarnoNexID");
            project.DownloadedTranslations = v11project.GetPropertyValue<string>("DownloadedTranslations");
            project.EPiServerSourceLanguage = v11project.GetPropertyValue<string>("EPiServerSourceLanguage");
            var endDate = v11project.GetPropertyValue<DateTime?>("EndDate");
            // When the old EndDate is null, the new project keeps the EndDate it got from
            // GetDefault.
            if (endDate != null)
            {
                project.EndDate = endDate.Value;
            }
            project.Error = v11project.GetPropertyValue<bool>("Error");
            project.ErrorMessage = v11project.GetPropertyValue<string>("ErrorMessage");
            project.PercentageCompleted = v11project.GetPropertyValue<int>("PercentageCompleted");
            project.SourceLanguage = v11project.GetPropertyValue<string>("SourceLanguage");
            project.SEOTranslation = v11project.GetPropertyValue<bool>("SEOTranslation");
            project.Status = v11project.GetPropertyValue<int>("Status");
        }

        /// <summary>
        /// Copies each asset field by its stored property name; Name comes from the content item
        /// itself.
        /// </summary>
        private static void CopyAssetProperties(TranslationProjectAssetVersion11 v11asset, TranslationProjectAsset asset)
        {
            asset.AssetID = v11asset.GetPropertyValue<string>("AssetID");
            asset.DownloadedXML = v11asset.GetPropertyValue<string>("DownloadedXML");
            asset.EPiServerTargetLanguage = v11asset.GetPropertyValue<string>("EPiServerTargetLanguage");
            asset.ImportedDate = v11asset.GetPropertyValue<DateTime?>("ImportedDate");
            asset.ItemRef = v11asset.GetPropertyValue<ContentReference>("ItemRef");
            asset.Log = v11asset.GetPropertyValue<string>("Log");
            asset.Name = v11asset.Name;
            asset.PendingReferredAssetsCompletion = v11asset.GetPropertyValue<bool>("PendingReferredAssetsCompletion");
            asset.PercentageComplete = v11asset.GetPropertyValue<int>("PercentageComplete");
            asset.PublishedDate = v11asset.GetPropertyValue<DateTime?>("PublishedDate");
            asset.ReferencedAssets = v11asset.GetPropertyValue<string>("ReferencedAssets");
            asset.ReferencedContent = v11asset.GetPropertyValue<string>("ReferencedContent");
            asset.ReferencingContent = v11asset.GetPropertyValue<string>("ReferencingContent");
            asset.TargetLanguage = v11asset.GetPropertyValue<string>("TargetLanguage");
        }

        private void SyncContentTypeGuid()
        {
            var contentTypes = _contentTypeRepository.List();
            // Same fixed GUIDs as in MigrateTempContentTypeToNewType.
            CheckAndSyncGuid(contentTypes, typeof(Translate.Workspace), Guid.Parse("1056C095-8B50-4A8D-A38A-E46AC83B577E"));
            CheckAndSyncGuid(contentTypes, typeof(Translate.TranslationProject), Guid.Parse("6F5D440C-7418-464C-8739-FED5EF63580F"));
            CheckAndSyncGuid(contentTypes, typeof(Translate.TranslationProjectAsset), Guid.Parse("F18CE385-F301-4312-A063-6E7310D40E2E"));
        }

        private void CheckAndSyncGuid(IEnumerable<global::EPiServer.DataAbstraction.ContentType> contentTypes, Type type, Guid guid)
        {
            // Matches only a type bound to this model whose GUID differs, so a type that already
            // carries the fixed GUID is left unsaved.
            var target = contentTypes.FirstOrDefault(t => t.ModelType == type && t.GUID != guid);
            if (target != null)
            {
                var id = target.CreateWritableClone() as global::EPiServer.DataAbstraction.ContentType;
                id.GUID = guid;
                _contentTypeRepository.Save(id);
            }
        }

        private void MigrateVersion11TypesToTempTypes()
        {
            var contentTypes = _contentTypeRepository.List();
            MigrateContentType(contentTypes, typeof(Translate.Workspace), typeof(WorkspaceVersion11));
            MigrateContentType(contentTypes, typeof(Translate.TranslationProject), typeof(TranslationProjectVersion11));
            MigrateContentType(contentTypes, typeof(Translate.TranslationProjectAsset), typeof(TranslationProjectAssetVersion11));
        }

        private void MigrateContentType(IEnumerable<global::EPiServer.DataAbstraction.ContentType> contentTypes, Type newType, Type tempType)
        {
            // Picks the first type with no resolved ModelType whose stored string names newType.
            // For newType Garveno.Translate.Workspace, "Garveno.Translate.Workspace,
            // OtherAssembly" matches through the comma test, while "Garveno.Translate.WorkspaceX"
            // does not.
            var target = contentTypes.Where(t => t.ModelType == null && !String.IsNullOrEmpty(t.ModelTypeString) && (t.ModelTypeString == newType.FullName || t.ModelTypeString.StartsWith(newType.FullName + ","))).FirstOrDefault();

            if (target != null)
            {
                var contenttype = target.CreateWritableClone() as global::EPiServer.DataAbstraction.ContentType;
                contenttype.ModelType = tempType;
                contenttype.ModelTypeString = tempType.AssemblyQualifiedName;
                _contentTypeRepository.Save(contenttype);
            }
        }
    }
}
