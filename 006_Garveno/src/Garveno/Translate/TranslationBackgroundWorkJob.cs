/*
 * Registers, removes and runs a scheduled job entry for translation background work. Install and
 * Uninstall find an existing entry through GetInstalledJob, which looks it up by the Execute
 * method name and the type name in slash form and then in dot form, within the executing assembly.
 * Execute runs one cycle of import, publish, project send and statistics through ServiceHelper,
 * and Start only checks that the entry exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
using Garveno.Translate.Helpers;
using Garveno.Translate.Xml;

namespace Garveno.Translate
{
    [ScheduledPlugIn(DisplayName = "Translation background jobs", Description = "Runs time consuming actions on user actions on translation projects")]
    public class TranslationBackgroundWorkJob
    {
        /// <summary>
        /// Slash-separated type name saved on the job entry. GetInstalledJob also tries the same
        /// name with dots.
        /// </summary>
        private static string _typeName = "Garveno/Translate/TranslationBackgroundWorkJob";
        private static XmlSerializer _wrappedAssetSerializer;
        private readonly ISourceXmlParser sourceXmlParser;
        private static string _assemblyName = null;

        public TranslationBackgroundWorkJob(ISourceXmlParser sourceXmlParser)
        {
            this.sourceXmlParser = sourceXmlParser;
        }

        /// <summary>
        /// Caches the executing assembly's short name on first use. It is used both to save the job
        /// entry and to find it again.
        /// </summary>
        private static string AssemblyName
        {
            get
            {
                if (!string.IsNullOrEmpty(_assemblyName))
                {
                    return _assemblyName;
                }
                var executingAssembly = Assembly.GetExecutingAssembly();
                _assemblyName = executingAssembly.GetName().Name;
                return _assemblyName;
            }
        }

        public static void Uninstall()
        {
            // Kind of ugly, but we only allow one instance of the job. Find the job added through the administrative interface.
            IScheduledJobRepository scheduledjobRepository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            ScheduledJob job = GetInstalledJob(scheduledjobRepository);
            if (job != null)
            {
                scheduledjobRepository.Delete(job.ID);
            }
        }

        /// <summary>
        /// Prints every job name to the console before the lookup. Returns null when neither form
        /// of the type name matches.
        /// </summary>
        private static ScheduledJob GetInstalledJob(IScheduledJobRepository scheduledJobRepository)
        {
            var allJobs = scheduledJobRepository.List();

            foreach (ScheduledJob j in allJobs)
            {
                Console.WriteLine(j.Name);
            }
            return scheduledJobRepository.Get("Execute", _typeName, AssemblyName)
                   ?? scheduledJobRepository.Get("Execute", _typeName.Replace("/", "."), AssemblyName);
        }

        /// <summary>
        /// Called to install the background job in EPiServer. Does not replace an already installed job.
        /// </summary>
        public static void Install()
        {
            IScheduledJobRepository scheduledjobRepository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            if (GetInstalledJob(scheduledjobRepository) != null)
            {
                return;
            }

            // The entry calls the static Execute method, is first due today and then runs every 5
            // months.
            ScheduledJob job = new ScheduledJob
            {
                Name = "Translation background jobs",
                MethodName = "Execute",
                TypeName = _typeName,
                AssemblyName = AssemblyName,
                IsStaticMethod = true,
                NextExecution = DateTime.Today,
                IntervalType = ScheduledIntervalType.Months,
                IntervalLength = 5,
                IsEnabled = true
            };
            scheduledjobRepository.Save(job);
        }

        public static string Execute()
        {
            // The cycle runs only when at least one scheduled job comes from an assembly whose
            // name starts with "FenbeRio" (case ignored).
            if (ServiceLocator.Current.GetInstance<IScheduledJobRepository>().List()?.Where(x => x.AssemblyName.StartsWith("FenbeRio", StringComparison.OrdinalIgnoreCase)).Count() > 0)
            {
                // With no Workspace under the root page, the cycle is skipped but reports the same
                // message as a full run.
                if (ServiceLocator.Current.GetInstance<IContentRepository>().GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault() == default)
                {
                    return "Cycle has been run";
                }
                ServiceHelper.StartImport();

                // Each step is waited on before the next one starts, so publishing finishes before
                // sending and sending finishes before statistics.
                ServiceHelper.StartPublish().Wait();
                ServiceHelper.StartProjectSend().Wait();
                ServiceHelper.StartStatistics().Wait();
                return "Cycle has been run";
            }
            return "No job available";
        }

        public static void Start()
        {
            // Start only checks installation and throws when the job entry cannot be found.
            if (GetInstalledJob(ServiceLocator.Current.GetInstance<IScheduledJobRepository>()) == null)
            {
                throw new Exception($"The job {_typeName} is not installed");
            }
        }
    }
}
