/*
 * Scheduled job that runs one translation cycle: it starts an import, then waits in turn on
 * publish, project send and statistics through ServiceHelper. The static Install, Uninstall and
 * Start methods find the job's registration by method name "Execute", type name and assembly name.
 * Install registers it enabled, due today and repeating every five weeks, unless it is already
 * present. Execute runs the cycle only when some scheduled job's assembly name starts with
 * "FenbeRio.EPiServer" and a Workspace exists under the root page.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
using Garveno.Translate.Helpers;

namespace Garveno.Translate
{
    [ScheduledPlugIn(DisplayName = "Translation background jobs", Description = "Runs time consuming actions on user actions on translation projects")]
    public class TranslationBackgroundWorkJob
    {
        /// <summary>
        /// The type name uses slashes. GetInstalledJob also looks it up with dots, so registrations
        /// stored in either form are found.
        /// </summary>
        private static readonly string _typeName = "Garveno/Translate/" + nameof(TranslationBackgroundWorkJob);
        private static readonly XmlSerializer _wrappedAssetSerializer;
        private readonly ISourceXmlParser sourceXmlParser;
        
        public TranslationBackgroundWorkJob(ISourceXmlParser sourceXmlParser)
        {
            this.sourceXmlParser = sourceXmlParser;
        }

        private static string _assemblyName = null;

        /// <summary>
        /// Computed once from the executing assembly and cached, because every registration lookup
        /// and save is keyed on it.
        /// </summary>
        private static string AssemblyName
        {
            get
            {
                if (!string.IsNullOrEmpty(_assemblyName))
                    return _assemblyName;

                _assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                return _assemblyName;
            }
        }

        public static void Uninstall()
        {
            var repository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            var installedJob = GetInstalledJob(repository);

            if (installedJob != null)
            {
                repository.Delete(installedJob.ID);
            }
        }

        private static ScheduledJob GetInstalledJob(IScheduledJobRepository scheduledJobRepository)
        {
            foreach (ScheduledJob job in scheduledJobRepository.List())
            {
                Console.WriteLine(job.Name);
            }

            // Tries the slash form first and falls back to the dotted form. It returns null when
            // neither form is registered.
            return scheduledJobRepository.Get("Execute", _typeName, AssemblyName)
                ?? scheduledJobRepository.Get("Execute", _typeName.Replace("/", "."), AssemblyName);
        }

        public static void Install()
        {
            var repository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            var installedJob = GetInstalledJob(repository);

            // Already registered, so nothing is added and repeated calls are harmless.
            if (installedJob != null)
            {
                return;
            }

            var job = new ScheduledJob
            {
                Name = "Translation background jobs",
                MethodName = "Execute",
                TypeName = _typeName,
                AssemblyName = AssemblyName,
                IsStaticMethod = true,
                NextExecution = DateTime.Today,
                IntervalType = ScheduledIntervalType.Weeks,
                IntervalLength = 5,
                IsEnabled = true
            };

            repository.Save(job);
        }

        public static string Execute()
        {
            var repository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            var jobs = repository.List();
            var connectorJobs = jobs?.Where(x => x.AssemblyName.StartsWith("FenbeRio.EPiServer", StringComparison.OrdinalIgnoreCase));
            // A null list or no matching jobs both end here without running anything.
            if (!(connectorJobs?.Count() > 0)) return "No job available";

            var rootPage = ServiceLocator.Current.GetInstance<IContentRepository>();
            var workspace = rootPage.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

            // With no Workspace under the root page, nothing runs, although the returned text is
            // the same as for a completed cycle.
            if (workspace == null) return "Cycle has been run";

            // The import is started without waiting on it. Publish, send and statistics are each
            // awaited before the next one starts.
            ServiceHelper.StartImport();
            ServiceHelper.StartPublish().Wait();
            ServiceHelper.StartProjectSend().Wait();
            ServiceHelper.StartStatistics().Wait();

            return "Cycle has been run";
        }

        public static void Start()
        {
            var repository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            var job = GetInstalledJob(repository);

            // Start requires a prior Install. Otherwise it throws, naming the slash form of the
            // type name.
            if (job == null)
            {
                throw new Exception("The job " + _typeName + " is not installed");
            }

            job.Execute(true);
        }
    }
}
