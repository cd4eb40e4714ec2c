/*
 * Migrates translation status data under the first Workspace below the root page and is registered
 * as a scheduled job that runs every 10 minutes. Install, Uninstall and GetInstalledJob match the
 * job by the slash or dotted type name. Execute picks exactly one mode from the workspace flags,
 * in this order. IsDelete deletes projects and stops. IsMigrationRan stops at once. Otherwise the
 * flag is set first, and then either each project's Status is reverted from OldVersionStatus, or
 * every asset still marked Migrating gets a derived AssetEnum and its project takes the lowest of
 * those states. Each project and asset save is wrapped separately, so one failure is logged and
 * counted without stopping the run, and the counts come back as the result string.
 */
using GarnoNex;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.DataAccess;
using EPiServer.Security;
using Garveno.Translate.Helpers;
using FenbeRio.Common.Services;

namespace Garveno.Translate
{
    [ScheduledPlugIn(DisplayName = "Translation job status migration", Description = "Updates translation job status migration")]
    public class TranslationMigrationStatus
    {
        private static readonly string _typeName = "Garveno/Translate/TranslationMigrationStatus";
        private static string _assemblyName = null;
        private static readonly GarvenoLogService _garvenoLogService =
            ConnectorHelper.GetGarvenoLogService();

        /// <summary>
        /// Caches the executing assembly's simple name after the first read. An empty value is
        /// treated as unset.
        /// </summary>
        private static string AssemblyName
        {
            get
            {
                if (!string.IsNullOrEmpty(_assemblyName))
                {
                    return _assemblyName;
                }
                _assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                return _assemblyName;
            }
        }

        public static void Uninstall()
        {
            var repository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            var scheduledJob = GetInstalledJob(repository);
            if (scheduledJob != null)
            {
                repository.Delete(scheduledJob.ID);
            }
        }

        /// <summary>
        /// Returns without saving when the job is already registered. A new job runs Execute
        /// statically every 10 minutes, first due at midnight of the current day.
        /// </summary>
        public static void Install()
        {
            var repository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            if (GetInstalledJob(repository) != null)
            {
                return;
            }

            ScheduledJob job = new ScheduledJob
            {
                Name = "Translation job status migration",
                MethodName = "Execute",
                TypeName = _typeName,
                AssemblyName = AssemblyName,
                IsStaticMethod = true,
                NextExecution = DateTime.Today,
                IntervalType = ScheduledIntervalType.Minutes,
                IntervalLength = 10,
                IsEnabled = true
            };

            repository.Save(job);
        }

        public static string Execute()
        {
            var scheduled =
                ServiceLocator.Current.GetInstance<IScheduledJobRepository>()?.List()
                    ?.Where(x =>
                        x.AssemblyName.StartsWith("FenbeRio.EPiServer", StringComparison.OrdinalIgnoreCase));
            // A null repository or list, or no job whose assembly starts with
            // "FenbeRio.EPiServer", gives "No job available" because "null > 0" is false.
            if (!(scheduled?.Count() > 0))
            {
                return "No job available";
            }

            var logger = LogHelper.GetLogger();
            var contentLoader = ServiceLocator.Current.GetInstance<IContentRepository>();
            var workspace = contentLoader.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null)
            {
                return "No workspace configured";
            }


            /*
             * Delete all project before date
             */
            if (workspace.IsDelete)
            {
                // With DeleteDate set, only projects created on or before it are chosen. Without
                // it, every project under the workspace is chosen.
                var projects = contentLoader.GetChildren<TranslationProject>(workspace.ContentLink);
                var existType = workspace.DeleteDate.HasValue
                    ? projects.Where(x => x.Created <= workspace.DeleteDate)
                    : projects;
                var total = 0;
                foreach (var project in existType)
                {
                    // Deletes each project's descendants, then the project itself, with forced
                    // deletion and AccessLevel.NoAccess. The method then returns the count, so a
                    // delete run never reaches the migration, even when IsMigrationRan is false.
                    contentLoader.DeleteChildren(project.ContentLink, true, AccessLevel.NoAccess);
                    logger.LogInfo("Delete success for " + project.Name);
                    contentLoader.Delete(project.ContentLink, true, AccessLevel.NoAccess);
                    total++;
                }

                return $"The migration delete {total}";
            }


            /**
             * Set workspace as ran
             */
            if (workspace.IsMigrationRan)
            {
                // After the flag is stored, later scheduled runs stop here, so the migration below
                // runs once per workspace unless the flag is cleared.
                return "The migration was ran on this website";
            }

            if (!workspace.IsMigrationRan)
            {
                // The flag is published before any project is touched, so an exception later in
                // this run still leaves it set. If the clone isn't a Workspace, nothing is saved
                // and the migration continues anyway.
                var writablePage = workspace.CreateWritableClone() as Workspace;
                if (writablePage != null)
                {
                    writablePage.IsMigrationRan = true;
                    contentLoader.Save(writablePage, SaveAction.Publish | SaveAction.ForceCurrentVersion, AccessLevel.NoAccess);
                }
            }

            var workspaceChildren = contentLoader.GetChildren<TranslationProject>(workspace.ContentLink);
            var totalProjectSuccess = 0;
            var totalProjectFailed = 0;
            var totalAssetSuccess = 0;
            var totalAssetFailed = 0;
            foreach (var tp in workspaceChildren)
            {

                /**
                 * Resort to old version 
                 *
                 */
                if (workspace.IsRevertToOldVersion)
                {
                    var tpWritableVersion = tp.CreateWritableClone() as TranslationProject;
                    // Only projects whose OldVersionStatus is 0 or more are reverted, and the
                    // others are skipped without being counted. The revert saves without
                    // publishing and skips validation. The continue below leaves the assets
                    // untouched.
                    if (tpWritableVersion != null && tpWritableVersion.OldVersionStatus >= 0)
                    {
                        try
                        {
                            tpWritableVersion.Status = tpWritableVersion.OldVersionStatus;
                            contentLoader.Save(tpWritableVersion, SaveAction.Save | SaveAction.SkipValidation, AccessLevel.NoAccess);
                             
                            logger.LogInfo($" Revert Migrate success for  {tp.Name} ,link id {tp.ContentLink.ID}");
                            totalProjectSuccess++;
                        }
                        catch (Exception ex)
                        {
                            logger.LogError(
                                $"Failed to migrate project status {tp.ContentLink.ID}  due to ", ex);
                            totalProjectFailed++;
                        }
                    }

                    continue;
                }

                var children = contentLoader.GetChildren<TranslationProjectAsset>(tp.ContentLink).ToList();
                var states = new List<AssetEnum>();

                #region AssetStatus

                //Handle asset status
                foreach (var tpa in children)
                {
                    // Only assets still marked Migrating are rewritten, and only they add to
                    // states. Every other asset leaves the project's derived state unaffected.
                    if (tpa.AssetStatus != AssetEnum.Migrating)
                    {
                        continue;
                    }
                    // Reloads the asset through Get before cloning it. A clone that isn't a
                    // TranslationProjectAsset is skipped without being counted.
                    var tpaWritable = contentLoader.Get<TranslationProjectAsset>(tpa.ContentLink).CreateWritableClone() as TranslationProjectAsset;
                    if (tpaWritable == null)
                    {
                        continue;
                    }

                    try
                    {
                        // Later checks override earlier ones, and project Status 4 overrides
                        // everything. Example: project Status 2, asset 100% complete with
                        // DownloadedXML and ImportedDate set but no PublishedDate gives Imported.
                        // A project with Status 0 and an asset at 40% with no dates stays
                        // Published.
                        var assetState = AssetEnum.Published;
                        if (tp.Status != 0) //migrate as normal
                        {
                            if (string.IsNullOrEmpty(tpa.DownloadedXML) || tpa.PercentageComplete != 100)
                            {
                                assetState = AssetEnum.InTranslation;
                            }
                        }

                        if (tpa.PercentageComplete == 100 && !tpa.ImportedDate.HasValue)
                        {
                            assetState = AssetEnum.ReadyForImport;
                        }
                        if (tpa.ImportedDate.HasValue && !tpa.PublishedDate.HasValue)
                        {
                            assetState = AssetEnum.Imported;
                        }

                        if (tp.Status == 4)
                        {
                            assetState = AssetEnum.Cancelled;
                        }

                        tpaWritable.AssetStatus = assetState;
                        // The state is recorded before the save, so an asset whose save throws
                        // still counts toward the project's minimum while being counted as failed.
                        states.Add(assetState);


                        contentLoader.Save(tpaWritable, SaveAction.Save | SaveAction.SkipValidation, AccessLevel.NoAccess);
                        logger.LogInfo($" Migrate success for  {tp.Name} - asset {tpaWritable.Name}, link id {tpa.ContentLink.ID}");
                        totalAssetSuccess++;
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(
                            $"Failed to migrate asset status for {tp.ContentLink.ID}, asset link {tpa.ContentLink.ID} due to ",
                            ex);
                        totalAssetFailed++;
                    }
                }

                #endregion
                

                //Loop all combinated states , minus the value base on enum rule
                if (states.Any() ||
                    !states.Any() && tp.Status == 4
                    ) //Is cancle project will cascade down to items and wont have any state
                {
                    var tpWritable = tp.CreateWritableClone() as TranslationProject;
                    // Min compares the enum's underlying values, so the project takes the lowest
                    // state among its migrated assets.
                    var state = !states.Any() && tp.Status == 4
                        ? AssetEnum.Cancelled
                        : states.Min();

                    if (tpWritable != null)
                    {
                        try
                        {
                            // Keeps the previous Status in OldVersionStatus before overwriting it
                            // with the enum's int value. The revert mode reads that value back.
                            tpWritable.OldVersionStatus = tpWritable.Status;
                            tpWritable.Status = (int)state;
                            contentLoader.Save(tpWritable, SaveAction.Save | SaveAction.SkipValidation, AccessLevel.NoAccess);
                            logger.LogInfo(
                                $" Migrate success for  {tp.Name} ,link id {tp.ContentLink.ID}, total assets in this project is {states.Count}");

                            totalProjectSuccess++;

                        }
                        catch (Exception ex)
                        {
                            logger.LogError(
                                $"Failed to migrate project status {tp.ContentLink.ID}  due to ", ex);
                            totalProjectFailed++;
                        }
                    }
                }
            }

            // Project counts include revert and migration saves alike. Asset counts include only
            // assets that were Migrating.
            return $"Migrated success for {totalProjectSuccess} projects, failed {totalProjectFailed} projects. Number of assets {totalAssetSuccess} success, failed {totalAssetFailed} failed";
        }

        /// <summary>
        /// Writes each job name to the console, then tries the slash type name first and the dotted
        /// one, e.g. "Garveno.Translate.TranslationMigrationStatus", second.
        /// </summary>
        private static ScheduledJob GetInstalledJob(IScheduledJobRepository scheduledJobRepository)
        {
            foreach (ScheduledJob job in scheduledJobRepository.List())
            {
                Console.WriteLine(job.Name);
            }
            return scheduledJobRepository.Get("Execute", _typeName, AssemblyName)
                   ?? scheduledJobRepository.Get("Execute", _typeName.Replace("/", "."), AssemblyName);
        }
    }
}
