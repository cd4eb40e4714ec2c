/*
 * Registers, removes and runs a static scheduled job that migrates the statuses of translation
 * projects and their assets, which are stored as content under a workspace. Install and Uninstall
 * find any existing job through GetInstalledJob, so a second Install leaves an existing job and
 * its state untouched. Execute needs some scheduled job's assembly name to have the expected
 * prefix. It then takes the first workspace under the root page and, by that workspace's flags,
 * deletes its projects, stops because the migration already ran, restores older project statuses,
 * or derives new asset and project statuses. The job's result is a summary string with counts.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
using System;
using System.Xml.Serialization;
using System.Linq;
using System.Security.Claims;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Net.Http;
using EPiServer.DataAccess;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Garveno.Translate
{
    [ScheduledPlugIn(DisplayName = "Translation job status migration", Description = "Updates translation job status migration")]
    public class TranslationMigrationStatus
    {
        /// <summary>
        /// Slash-separated type name stored on the job; GetInstalledJob also tries the dotted form,
        /// e.g. Garveno.Translate.TranslationMigrationStatus.
        /// </summary>
        static string _typeName = "Garveno/Translate/TranslationMigrationStatus";
        //Fix schedule job with typename there are different between old and new version. CMS 11 is none .Normal , CMSS.NET12 is /
        static string _assemblyName = null;
        private static string AssemblyName
        {
            get
            {
                // Computed on the first read and cached in the static field, so later reads return
                // the cached name.
                if (!string.IsNullOrEmpty(_assemblyName))
                {
                    return _assemblyName;
                }
                _assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                return _assemblyName;
            }
        }
        public static void Uninstall()
        {
            // Deleting by ID removes only the job that GetInstalledJob found; nothing happens when
            // no job is registered.
            IScheduledJobRepository scheduledJobRepository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            var installedScheduledJob = TranslationMigrationStatus.GetInstalledJob(scheduledJobRepository);
            if (installedScheduledJob != null)
            {
                scheduledJobRepository.Delete(installedScheduledJob.ID);
            }
        }
        public static void Install()
        {
            IScheduledJobRepository scheduledJobRepository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            var installedScheduledJob = TranslationMigrationStatus.GetInstalledJob(scheduledJobRepository);
            if (installedScheduledJob != null)
            {
                return; // Stop if job exists, so we don't reset the state
            }
            // A static job that calls Execute on this type, first due at midnight today and then
            // repeated every 10 weeks.
            var scheduledJob = new ScheduledJob
            {
                Name = "Translation job status migration",
                MethodName = "Execute",
                TypeName = TranslationMigrationStatus._typeName,
                AssemblyName = AssemblyName,
                IsStaticMethod = true,
                NextExecution = DateTime.Today,
                IntervalType = ScheduledIntervalType.Weeks,
                IntervalLength = 10,
                IsEnabled = true
            };
            scheduledJobRepository.Save(scheduledJob);
        }
        /// <summary>
        /// Resolved from the service container whenever .Service is read, that is, at each log
        /// call.
        /// </summary>
        private static readonly Injected<ILogger<TranslationMigrationStatus>> _logger;
        public static string Execute()
        {
            var repo = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            // The job only proceeds when at least one scheduled job's assembly name starts with
            // FenbeRio, compared case-insensitively.
            if (repo.List()?.Where(x => x.AssemblyName.StartsWith("FenbeRio", StringComparison.OrdinalIgnoreCase)).Count() > 0)
            {
                var contentRepo = ServiceLocator.Current.GetInstance<IContentRepository>();
                // Only the first Workspace child of the root page is used; any others are ignored.
                var workspaceContent = contentRepo.GetChildren<Workspace>(ContentReference.RootPage)
                    .FirstOrDefault();
                if (workspaceContent == null)
                {
                    return "No workspace configured";
                }
                // Delete mode takes priority over every other flag and returns without setting
                // IsMigrationRan.
                if (workspaceContent.IsDelete)
                {
                    var childs = contentRepo.GetChildren<TranslationProject>(workspaceContent.ContentLink);
                    var childWriteClones = childs;
                    // Without a DeleteDate every project is removed; with one, only projects
                    // created on or before it are removed, so a project created a day after the
                    // DeleteDate is kept.
                    if (workspaceContent.DeleteDate != null)
                    {
                        childWriteClones = childs.Where(x => x.Created <= workspaceContent.DeleteDate);
                    }
                    int count = 0;
                    foreach (var cloneChild in childWriteClones)
                    {
                        // Children are removed before the project itself, both forced and with
                        // AccessLevel.NoAccess so that no access rights are demanded; an exception
                        // here is not caught and ends the run.
                        contentRepo.DeleteChildren(cloneChild.ContentLink, forceDelete: true, access: EPiServer.Security.AccessLevel.NoAccess);
                        MicrosoftLogger.LogInfoLion(_logger.Service, $"Delete success for {cloneChild.Name}");
                        // Delete 
                        contentRepo.Delete(cloneChild.ContentLink, forceDelete: true, access: EPiServer.Security.AccessLevel.NoAccess);
                        count += 1;
                    }
                    return $"The migration delete {count}";
                }
                else if (workspaceContent.IsMigrationRan)
                {
                    return "The migration was ran on this website";
                }
                // The flag is published as a new version before any project is touched, so a later
                // run returns at the check above even if some projects fail below; the flags read
                // below still come from the original instance.
                if (!workspaceContent.IsMigrationRan)
                {
                    var clone = (workspaceContent as ContentData)?.CreateWritableClone() as Workspace;
                    if (clone != null)
                    {
                        clone.IsMigrationRan = true;
                        contentRepo.Save(clone, SaveAction.Publish | SaveAction.ForceNewVersion, EPiServer.Security.AccessLevel.NoAccess);
                    }
                }
                var listProjects = contentRepo.GetChildren<TranslationProject>(workspaceContent.ContentLink);
                int successProjects = 0, failProject = 0, assetsSuccess = 0, failAssets = 0;
                foreach (var eachProjects in listProjects)
                {
                    // Revert mode copies OldVersionStatus back into Status; a project with a
                    // negative OldVersionStatus is left unchanged and is not counted.
                    if (workspaceContent.IsRevertToOldVersion)
                    {
                        var cloneProject = (eachProjects as ContentData)?.CreateWritableClone() as TranslationProject;
                        if (cloneProject != null && cloneProject.OldVersionStatus >= 0)
                        {
                            try
                            {
                                cloneProject.Status = cloneProject.OldVersionStatus;
                                contentRepo.Save(cloneProject, SaveAction.Save | SaveAction.ForceCurrentVersion, EPiServer.Security.AccessLevel.NoAccess);
                                MicrosoftLogger.LogInfoLion(_logger.Service, $" Revert Migrate success for  {eachProjects.Name} ,link id {eachProjects.ContentLink.ID}");
                                successProjects += 1;
                            }
                            catch (Exception ex)
                            {
                                MicrosoftLogger.LogErrorLion(_logger.Service, ex, $"Failed to migrate project status {eachProjects.ContentLink.ID}  due to ");
                                failProject += 1;
                            }
                        }
                    }
                    else
                    {
                        // Assets are the project's TranslationProjectAsset children; listStatus
                        // collects the new status of each asset migrated in this run.
                        var assets = contentRepo.GetChildren<TranslationProjectAsset>(eachProjects.ContentLink).ToList();
                        var listStatus = new List<AssetEnum>();
                        foreach (var each in assets)
                        {
                            // Only assets still at AssetEnum.None are migrated, so assets handled
                            // by an earlier run are skipped and add nothing to listStatus.
                            if (each.AssetStatus == AssetEnum.None)
                            {
                                // The asset is read again through Get and cloned, because loaded
                                // content is read-only and must be cloned before it can be
                                // changed.
                                var assetClone = (contentRepo.Get<TranslationProjectAsset>(each.ContentLink) as ContentData).CreateWritableClone() as TranslationProjectAsset;
                                if (assetClone != null)
                                {
                                    try
                                    {
                                        // Later checks override earlier ones. Example: with
                                        // project Status 2, an asset at 100 percent with empty
                                        // DownloadedXML and no ImportedDate starts as Published,
                                        // becomes InTranslation, then ReadyForImport; with project
                                        // Status 4 it ends as Cancelled whatever its dates.
                                        AssetEnum assetStatus = AssetEnum.Published;
                                        if (eachProjects.Status != 0)
                                        {
                                            if (string.IsNullOrEmpty(each.DownloadedXML) || each.PercentageComplete != 100)
                                            {
                                                assetStatus = AssetEnum.InTranslation;
                                            }
                                        }
                                        if (each.PercentageComplete == 100 && each.ImportedDate == null)
                                        {
                                            assetStatus = AssetEnum.ReadyForImport;
                                        }
                                        if (each.ImportedDate != null && each.PublishedDate == null)
                                        {
                                            assetStatus = AssetEnum.Imported;
                                        }
                                        if (eachProjects.Status == 4)
                                        {
                                            assetStatus = AssetEnum.Cancelled;
                                        }
                                        assetClone.AssetStatus = assetStatus;
                                        // The status is recorded before the save, so it still
                                        // counts toward the project status if that save throws.
                                        listStatus.Add(assetStatus);
                                        contentRepo.Save(assetClone, SaveAction.Save | SaveAction.ForceCurrentVersion, EPiServer.Security.AccessLevel.NoAccess);
                                        MicrosoftLogger.LogInfoLion(_logger.Service, $" Migrate success for  {eachProjects.Name} - asset {each.Name}, link id {each.ContentLink.ID}");
                                        assetsSuccess += 1;
                                    }
                                    catch (Exception ex)
                                    {
                                        MicrosoftLogger.LogErrorLion(_logger.Service, ex, $"Failed to migrate asset status for {eachProjects.ContentLink.ID}, asset link {each.ContentLink.ID} due to ");
                                        failAssets += 1;
                                    }
                                }
                            }
                        }
                        // A project is updated when at least one asset status was recorded, or
                        // when none was and its Status is 4, which maps to Cancelled.
                        if (listStatus.Any() || (!listStatus.Any() && eachProjects.Status == 4))
                        {
                            var cloneProject = (eachProjects as ContentData)?.CreateWritableClone() as TranslationProject;
                            // Otherwise the smallest AssetEnum value among the recorded asset
                            // statuses becomes the project status; e.g. with one asset at
                            // InTranslation and one at Imported, the project takes whichever of
                            // the two has the smaller enum value.
                            var projStatus = (!listStatus.Any() && eachProjects.Status == 4)
                                ? AssetEnum.Cancelled : listStatus.Min();
                            if (cloneProject != null)
                            {
                                try
                                {
                                    // The previous status is kept in OldVersionStatus before it is
                                    // overwritten; this is the value that the revert branch
                                    // restores.
                                    cloneProject.OldVersionStatus = cloneProject.Status;
                                    cloneProject.Status = (int)projStatus;
                                    contentRepo.Save(cloneProject, SaveAction.Save | SaveAction.ForceCurrentVersion, EPiServer.Security.AccessLevel.NoAccess);
                                    MicrosoftLogger.LogInfoLion(_logger.Service, $" Migrate success for  {eachProjects.Name} ,link id {eachProjects.ContentLink.ID}, total assets in this project is {listStatus.Count}");
                                    successProjects += 1;
                                }
                                catch (Exception ex)
                                {
                                    MicrosoftLogger.LogErrorLion(_logger.Service, ex, $"Failed to migrate project status {eachProjects.ContentLink.ID}  due to ");
                                    failProject += 1;
                                }
                            }
                        }
                    }
                }
                // Projects count as successes in both the revert and the derive paths; asset
                // counts come only from the derive path.
                return $"Migrated success for {successProjects} projects, failed {failProject} projects. Number of assets {assetsSuccess} success, failed {failAssets} failed";
            }
            // Reached when no scheduled job matches the prefix, including when List() returns
            // null, because the lifted null count compared with 0 is false.
            return "No job available";
        }
        private static ScheduledJob GetInstalledJob(IScheduledJobRepository scheduledJobRepository)
        {
            // Every job name is written to the console before the lookup.
            foreach (var item in scheduledJobRepository.List())
            {
                Console.WriteLine(item.Name);
            }
            // The slash form is looked up first, with the dot form as a fallback, so a job stored
            // under either naming is found; the result is null when neither exists.
            return scheduledJobRepository.Get("Execute", _typeName, AssemblyName) ?? scheduledJobRepository.Get("Execute", _typeName.Replace("/", "."), AssemblyName);
        }
    }
}
