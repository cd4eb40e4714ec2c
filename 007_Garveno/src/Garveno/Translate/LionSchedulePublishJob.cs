/*
 * Registers a static method as an EPiServer scheduled job and, when that job runs, auto-imports
 * and schedule-publishes translation projects found under the first workspace below the root page.
 * Install and Uninstall both find the existing job record through GetInstalledJob, which looks it
 * up by method "Execute" and this type name in two spellings. Execute first requires at least one
 * registered job whose assembly name starts with "FenbeRio". It then picks the projects eligible
 * for import or publish, runs all imports before any publish, and counts successes and failures of
 * each kind into a summary string. The static predicates decide eligibility from status order,
 * completion percentage and the publish date compared in UTC.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garveno.Translate
{
    [ScheduledPlugIn(DisplayName = "Garveno Auto Import & Schedule Publish Job",
    Description = "Schedule publish jobs base on Schedule publish date field and Auto Import checkbox. Frequency should be 1 hour.")]
    public class LionSchedulePublishJob
    {
        /// <summary>
        /// Cached name of the executing assembly, filled on the first read of AssemblyName; an
        /// empty cached value is simply recomputed.
        /// </summary>
        static string _assemblyName = null;
        static string AssemblyName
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
        /// Slash-separated form; GetInstalledJob also tries this with slashes replaced by dots, so
        /// either registration style is found.
        /// </summary>
        static readonly string _typeName = "Garveno/Translate/LionSchedulePublishJob";

        public static void Uninstall()
        {
            var repository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            // When no matching job is registered, Uninstall does nothing.
            var scheduledJob = GetInstalledJob(repository);

            if (scheduledJob != null)
            {
                repository.Delete(scheduledJob.ID);
            }
        }

        public static void Install()
        {
            var repository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();

            // An existing record makes Install return early, so repeated calls never create a
            // second job.
            if (GetInstalledJob(repository) != null)
            {
                return;
            }

            // With IsStaticMethod true the scheduler calls the static Execute below; the first run
            // is due today and the interval here is every 10 weeks.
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
                IsEnabled = true
            };

            repository.Save(job);
        }

        public static string Execute()
        {
            var scheduledJobRepository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            // A null List() result leaves jobs null, which the next line counts as 0, so the
            // method returns before touching any content.
            var jobs = scheduledJobRepository.List()?.Where(x => x.AssemblyName.StartsWith("FenbeRio", StringComparison.OrdinalIgnoreCase));
            if ((jobs?.Count() ?? 0) <= 0) return "No job available";

            var logger = new Log4NetLogger("Garveno");
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            var jobService = ServiceLocator.Current.GetInstance<ILionJobService>();

            // Only the first Workspace child of the root page is used; having none throws instead
            // of returning a message.
            var workspace = repository.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            if (workspace == null) { throw new NotExistWorkspaceException(); }

            var projects = repository.GetChildren<TranslationProject>(workspace.ContentLink).Where(p =>
            {
                string autoPublish = p.AutoPublish;
                // An empty AutoPublish value defaults to any-language mode, and only the exact
                // text "When all languages are imported" selects all-language mode.
                if (string.IsNullOrEmpty(autoPublish))
                {
                    autoPublish = "When any language is imported";
                }
                if (autoPublish.Equals("When all languages are imported"))
                {
                    // A project is kept if it can publish under its own mode or can auto-import,
                    // so the two loops below each filter this shared list again.
                    return IsCanScheduledPublishAllLang(p) || IsCanAutoImport(p);
                }
                return IsCanScheduledPublishAnyLang(p) || IsCanAutoImport(p);
            }).ToList();


            var autoImportCount = 0;
            var autoImportCountFail = 0;
            // Each failing import is logged and counted without stopping the loop; the async call
            // is blocked on so imports run one at a time.
            foreach (var job in projects.Where(j => IsCanAutoImport(j)).ToList())
            {
                try
                {
                    if (job.IsAutoImport)
                    {
                        jobService.ImportJobAsync(job.ContentLink.ID).GetAwaiter().GetResult();
                        autoImportCount++;
                    }
                }
                catch (Exception ex)
                {
                    autoImportCountFail++;
                    logger.LogError("Job auto import run failed", ex);
                }
            }

            var autoPublishCount = 0;
            var autoPublishCountFail = 0;
            // Publish eligibility is judged on the same project objects loaded before the imports
            // ran. An empty AutoPublish fails the Equals check here and takes the any-language
            // rule, matching the default above.
            foreach (TranslationProject project in projects.Where(j => "When all languages are imported".Equals(j.AutoPublish) ? IsCanScheduledPublishAllLang(j) : IsCanScheduledPublishAnyLang(j)).ToList())
            {
                try
                {
                    if (project.PublishDateLion != null)
                    {
                        jobService.PublishJobAsync(project.ContentLink.ID).GetAwaiter().GetResult();
                        autoPublishCount++;
                    }

                }
                catch (Exception ex)
                {
                    autoPublishCountFail++;
                    logger.LogError("Job auto publish run failed", ex);
                }
            }

            var updatedJobs = string.Join(",", projects.Select(p => p.JobId).ToList());

            // Example: two imports succeed, one fails, three publishes succeed gives "Imported 2
            // And Published 3 Jobs." followed by "Imported failed 1 and Published failed 0".
            return $"Imported {autoImportCount} And Published {autoPublishCount} Jobs. \n Imported failed {autoImportCountFail} and Published failed {autoPublishCountFail}";

        }

        static bool IsCanAutoImport(TranslationProject job)
        {
            // Depends on enum declaration order: any status declared before Completed counts as
            // still importable.
            return job.IsAutoImport && job.Status < TranslationJobStatus.Completed;
        }
        static bool IsCanScheduledPublishAllLang(TranslationProject job)
        {
            // Accepts Delivered only at 100 percent, or Closed or Completed, and only once the
            // publish date has passed. For example, Delivered at 80 percent is rejected even when
            // the date is past.
            if (((job.Status == TranslationJobStatus.Delivered && job.PercentageCompleted == 100) || job.Status == TranslationJobStatus.Closed || job.Status == TranslationJobStatus.Completed)
                && job.PublishDateLion != null &&
                (job.PublishDateLion.Value.ToUniversalTime() <= DateTime.UtcNow))
            {
                return true;
            }
            return false;
        }
        static bool IsCanScheduledPublishAnyLang(TranslationProject job)
        {
            // Accepts any status whose enum value lies from Delivered through Completed inclusive.
            // ToUniversalTime treats a date of unspecified kind as local time.
            if ((job.Status >= TranslationJobStatus.Delivered && job.Status <= TranslationJobStatus.Completed)
                && job.PublishDateLion != null &&
                (job.PublishDateLion.Value.ToUniversalTime() <= DateTime.UtcNow))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the mapped form of each comma-separated target language to the current publish
        /// languages, skipping empty mappings and ones already present. It then stamps DoPublish
        /// with the current UTC time. For example, existing "A" with targets mapping to "A" and "B"
        /// yields "A,B"; null TargetLanguages adds nothing.
        /// </summary>
        static void StatePublishableJob(TranslationProject projectWriteable, Workspace workspace)
        {
            var existing = projectWriteable.GetPublishLanguages(workspace.LanguageMappingXML);
            var list = projectWriteable.TargetLanguages?.Split(',').ToList() ?? new List<string>();
            var selectedLanguages = list;

            string language = string.Empty;

            if (string.IsNullOrEmpty(language))
            {
                foreach (var lang in selectedLanguages)
                {
                    var mappingLanguage = LanguageMapping.Get(lang, workspace.LanguageMappingXML);
                    if (!string.IsNullOrEmpty(mappingLanguage))
                    {
                        if (existing.All(c => c != mappingLanguage))
                        {
                            existing.Add(mappingLanguage);
                        }
                    }
                }
            }
            else
            {
                language = language.Trim();

                if (language.Length > 0 && existing.All(c => c != language))
                {
                    existing.Add(language);
                }
            }

            projectWriteable.DoPublish = DateTime.UtcNow;
            projectWriteable.DoPublishLanguage = string.Join(",", existing.Distinct());
        }

        /// <summary>
        /// Same merge as StatePublishableJob but for import fields. The join here has no Distinct,
        /// so duplicates already in the import list are kept.
        /// </summary>
        static void StateImportableJob(TranslationProject projectWriteable, Workspace workspace)
        {
            var existing = projectWriteable.GetImportLanguages(workspace.LanguageMappingXML);
            var selectedLanguages = projectWriteable.TargetLanguages.Split(',');

            string language = string.Empty;

            if (string.IsNullOrEmpty(language))
            {
                foreach (var lang in selectedLanguages)
                {
                    var mappingLanguage = LanguageMapping.Get(lang, workspace.LanguageMappingXML);
                    if (!string.IsNullOrEmpty(mappingLanguage))
                    {
                        if (existing.All(c => c != mappingLanguage))
                        {
                            existing.Add(mappingLanguage);
                        }
                    }
                }
            }
            else
            {
                language = language.Trim();

                if (language.Length > 0 && existing.All(c => c != language))
                {
                    existing.Add(language);
                }
            }

            projectWriteable.DoImport = DateTime.UtcNow;
            projectWriteable.DoImportLanguage = string.Join(",", existing);
        }

        private static ScheduledJob GetInstalledJob(IScheduledJobRepository scheduledJobRepository)
        {
            var installedJobs = scheduledJobRepository.List();
            foreach (var item in installedJobs)
            {
                Console.WriteLine(item.Name);
            }

            // Returns null when neither the slash nor the dotted type name is registered for this
            // assembly.
            var itemObj = scheduledJobRepository.Get("Execute", _typeName, AssemblyName);
            return itemObj ?? scheduledJobRepository.Get("Execute", _typeName.Replace("/", "."), AssemblyName);
        }
    }
}
