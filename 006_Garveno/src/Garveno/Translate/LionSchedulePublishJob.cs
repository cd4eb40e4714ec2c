/*
 * Runs as a static scheduled job that imports and publishes translation projects stored under the
 * first workspace beneath the root page. Install registers the job once with the scheduled job
 * repository and Uninstall removes it. Both locate it through GetInstalledJob by method name, type
 * name and assembly name. Execute imports each due auto-import project, then publishes each
 * project whose publish date has passed under its AutoPublish rule. It counts successes and
 * failures per phase and returns them as the job's status message.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace Garveno.Translate
{
    [ScheduledPlugIn(DisplayName = "Garveno Auto Import & Schedule Publish Job", Description = "Schedule publish & Auto Import jobs base on Schedule publish date field or Auto Import checkbox. Frequency should be 1 hour.")]
    public class LionSchedulePublishJob
    {
        private static Injected<ILogger<GarnoNexTranslationProjectsJob>> _logger;
        /// <summary>
        /// Cached on first read; Install and GetInstalledJob both use it, so the saved job and the
        /// lookup agree on the assembly name.
        /// </summary>
        private static string _assemblyName = null;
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

        /// <summary>
        /// Slash-separated type name stored on the job; GetInstalledJob also tries the
        /// dot-separated form, so a job saved under either spelling is found.
        /// </summary>
        private static string _typeName = "Garveno/Translate/LionSchedulePublishJob";
        
        public static void Uninstall()
        {
            var repository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            var job = GetInstalledJob(repository);
            if (job != null)
            {
                repository.Delete(job.ID);
            }
        }

        public static void Install()
        {
            var repository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            // Returns early when the job already exists, so calling Install repeatedly leaves a
            // single registration.
            if (GetInstalledJob(repository) != null)
            {
                return;
            }

            // IsStaticMethod with MethodName "Execute" makes the scheduler call the static Execute
            // below; the first run is due from the start of today, then every 10 weeks.
            var job = new ScheduledJob
            {
                Name = "LionSchedulePublishJob",
                MethodName = "Execute",
                TypeName = _typeName,
                AssemblyName = AssemblyName,
                IsStaticMethod = true,
                NextExecution = DateTime.Today,
                IntervalType = ScheduledIntervalType.Weeks,
                IntervalLength = 10,
                IsEnabled = true,
                IsStoppable = true
            };

            repository.Save(job);
        }

        public static string Execute()
        {
            // Does nothing unless at least one scheduled job comes from an assembly whose name
            // starts with "FenbeRio".
            var listAllJob = ServiceLocator.Current.GetInstance<IScheduledJobRepository>().List()?.Where(x => x.AssemblyName.StartsWith("FenbeRio", StringComparison.OrdinalIgnoreCase));
            if (!(listAllJob?.Count() > 0))
            {
                return "No job available";
            }

            var contentRepository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var lionJobService = ServiceLocator.Current.GetInstance<ILionJobService>();

            // Projects are read only from the first workspace under the root page; without one the
            // run fails with NotExistWorkspaceException.
            var workspace = contentRepository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            if (workspace == null)
                throw new NotExistWorkspaceException();


            var jobs = contentRepository
                .GetChildren<TranslationProject>(workspace.ContentLink)
                .Where(p =>
                {
                    var autoPublish = p.AutoPublish;
                    //Added for Backward compatibility
                    if (string.IsNullOrEmpty(autoPublish))
                    {
                        // An empty setting takes the any-language rule, matching the publish loop
                        // below, where an empty value also falls to IsCanScheduledPublishAnyLang.
                        autoPublish = "When any language is imported";
                    }

                    return autoPublish.Equals("When all languages are imported")
                        ? (IsCanScheduledPublishAllLang(p) || IsCanAutoImport(p) )
                        : (IsCanScheduledPublishAnyLang(p) || IsCanAutoImport(p) );
                }).ToList();

            var countImport = 0;
            var countFailedImport = 0;
            // A failed import is counted and logged and the loop moves on, so one project cannot
            // stop the rest of the run.
            foreach (var autoImportJob in jobs.Where(j => IsCanAutoImport(j)).ToList())
            {
                try
                {
                    if (autoImportJob.IsAutoImport)
                    {
                        lionJobService.ImportJobAsync(autoImportJob.ContentLink.ID).GetAwaiter().GetResult();
                        countImport += 1;
                    }
                }
                catch (Exception ex)
                {
                    countFailedImport += 1;
                    _logger.Service.LogError(ex, "Job auto import run failed");
                }
            }

            var countPublish = 0;
            var countFailedPublish = 0;
            // Includes every fetched project whose date has passed under the rule chosen by its
            // own AutoPublish setting.
            foreach (var scheduledJob in jobs.Where(j => "When all languages are imported".Equals(j.AutoPublish) ? IsCanScheduledPublishAllLang(j) : IsCanScheduledPublishAnyLang(j)).ToList())
            {
                try
                {
                    lionJobService.PublishJobAsync(scheduledJob.ContentLink.ID).GetAwaiter().GetResult();
                    countPublish += 1;
                }
                catch (Exception ex)
                {
                    countFailedPublish += 1;
                    _logger.Service.LogError(ex, "Job auto publish run failed");
                }
            }

            var jonIds = string.Join(',', jobs.Select(p => p.JobId).ToList());

            // Example: two successful imports, one failed import and three publishes give
            // "Imported 2 And Published 3 Jobs." with the failure counts on a new line.
            return $"Imported {countImport} And Published {countPublish} Jobs. \n Imported failed {countFailedImport} and Published failed {countFailedPublish}";
        }

        private static bool IsCanAutoImport(TranslationProject job)
        {
            // Only projects whose numeric status is below ComplexProccessed are imported, so
            // projects at that status or beyond are skipped.
            return job.IsAutoImport && job.Status < (int)StatusEnum.ComplexProccessed;
        }
        private static bool IsCanScheduledPublishAllLang(TranslationProject job)
        {
            // All-language rule: imported at 100 percent, completed, or complex processed, and a
            // publish date set.
            if (
                    ((job.Status == (int)StatusEnum.Imported && job.PercentageCompleted == 100) || // Status Imported and 100%
                    job.Status == (int)StatusEnum.Completed || // Status Completed
                    job.Status == (int)StatusEnum.ComplexProccessed) 
                    && // Status Complex processed
                    job.PublishDateLion != null) // Has Publish Date 
            {
                // ToUniversalTime treats a date of unspecified kind as local time; the project is
                // due once that instant is at or before now, so a date one minute ago qualifies
                // and one a minute ahead does not.
                var dateUtc = job.PublishDateLion?.ToUniversalTime();
                var utcNow = DateTime.UtcNow;
                if (dateUtc == null)
                {
                    return false; //Fix for nullable object must have value.
                }
#pragma warning disable CA1305 // Specify IFormatProvider
                return dateUtc.Value.Ticks <= utcNow.Ticks;
#pragma warning restore CA1305 // Specify IFormatProvider
            }
            return false;
        }
        private static bool IsCanScheduledPublishAnyLang(TranslationProject job)
        {
            // Any-language rule: any status numerically from Imported through ComplexProccessed,
            // so partly imported projects qualify as well.
            if (
                    (job.Status >= (int)StatusEnum.Imported  && job.Status <= (int)StatusEnum.ComplexProccessed) // Status Imported
                    &&
                    job.PublishDateLion != null) // Has Publish Date 
            {
                var dateUtc = job.PublishDateLion?.ToUniversalTime();
                var utcNow = DateTime.UtcNow;
                if (dateUtc == null)
                {
                    return false; //Fix for nullable object must have value.
                }
#pragma warning disable CA1305 // Specify IFormatProvider
                return dateUtc.Value.Ticks <= utcNow.Ticks;
#pragma warning restore CA1305 // Specify IFormatProvider
            }
            return false;
        }

        private static ScheduledJob GetInstalledJob(IScheduledJobRepository scheduledJobRepository)
        {
            // Writes every job's name to the console before the lookup; this does not change the
            // result.
            foreach (var job in scheduledJobRepository.List())
            {
                Console.WriteLine( job.Name);
            }

            // Looks up by method, slash-separated type name and assembly, falling back to the
            // dotted type name.
            return scheduledJobRepository.Get("Execute", _typeName, AssemblyName) ?? scheduledJobRepository.Get("Execute", _typeName.Replace("/", "."),  AssemblyName);
        }
    }
}
