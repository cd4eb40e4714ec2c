/*
 * Registers a recurring scheduled job in the EPiServer job repository and, on each run, sends a
 * heartbeat that describes this host and the configured source and target accounts. Install and
 * Uninstall both find the job through GetInstalledJob, so installing twice creates only one entry.
 * The scheduler calls the static Execute through the stored method name "Execute". Execute stops
 * unless some scheduled job's assembly name starts with "FenbeRio.EPiServer". It then reads the
 * first Workspace under the root page, and that workspace's SourceXML and TargetXML feed the
 * account providers whose ids go into the heartbeat.
 */
using System;
using System.Configuration.Provider;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Web;
using System.Xml.Serialization;
using GarnoNex;
using com.garnonex.model;
using com.garnonex.model.Event;
using com.garnonex.provider;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.PlugIn;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using File = com.garnonex.model.File;

namespace Garveno.Translate
{
    /// <summary>
    /// Heartbeat Job.
    /// </summary>
    [ScheduledPlugIn(DisplayName = "Translation heartbeat job", Description = "Sending a Heartbeat Message from FenbeRio to the GarnoNex Platform")]
    public class TranslationHeartbeatJob
    {
        private static readonly string _typeName = "Garveno/Translate/TranslationHeartbeatJob";
        private static string _assemblyName = null;

        private static readonly XmlSerializer _wrappedAssetSerializer = null;

        private readonly Helpers.ISourceXmlParser sourceXmlParser;

        public TranslationHeartbeatJob(Helpers.ISourceXmlParser sourceXmlParser)
        {
            this.sourceXmlParser = sourceXmlParser;
        }
        /// <summary>
        /// Caches the executing assembly's simple name on first read, and Install and
        /// GetInstalledJob use it. An empty cached value counts as unset and is read again.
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
        /// Writes every job name to the console, then looks the job up by the slash-separated type
        /// name. If that finds nothing it tries the dotted form, e.g.
        /// "Garveno.Translate.TranslationHeartbeatJob", so a job stored under either spelling is
        /// found.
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

        public static void Install()
        {
            var repository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            // Returns early when the job exists, so repeated Install calls don't add duplicate
            // entries.
            if (GetInstalledJob(repository) != null)
            {
                return;
            }

            // The job runs the static Execute every 30 minutes, with its first due time at
            // midnight of the current day.
            ScheduledJob job = new ScheduledJob
            {
                Name = "Translation heartbeat job",
                MethodName = "Execute",
                TypeName = _typeName,
                AssemblyName = AssemblyName,
                IsStaticMethod = true,
                NextExecution = DateTime.Today,
                IntervalType = ScheduledIntervalType.Minutes,
                IntervalLength = 30,
                IsEnabled = true
            };

            repository.Save(job);
        }

        public static string Execute()
        {
            var scheduled =
                ServiceLocator.Current.GetInstance<IScheduledJobRepository>()?.List()
                    ?.Where(x => x.AssemblyName.StartsWith("FenbeRio.EPiServer", StringComparison.OrdinalIgnoreCase));
            // A missing repository or list leaves scheduled null, and "null > 0" is false, so both
            // null and zero matching jobs return "No job available".
            if (!(scheduled?.Count() > 0))
            {
                return "No job available";
            }

            var contentLoader = ServiceLocator.Current.GetInstance<IContentRepository>();
            var workspace = contentLoader.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
            // With no workspace the run returns the same text as a completed run, without sending
            // anything.
            if (workspace == null)
            {
                return "Cycle has been run";
            }
            var sourceAccoutProvider = new SourceAccountProvider(workspace.SourceXML);
            var targetAccoutProvider = new TargetAccountProvider(workspace.TargetXML);

            var heartBeat = new HeartBeat();
            heartBeat.setSignature("Version of the Connector ie FenbeRio." + Assembly.GetExecutingAssembly().GetName()
                                .Version.ToString());
            heartBeat.setSessionStartTime(DateTime.Now);
            heartBeat.setHealthState(HealthState.Healthy);
            heartBeat.setCreateDate(DateTime.Now);
            heartBeat.setHostName(Environment.GetEnvironmentVariable("COMPUTERNAME"));

            var addresses = Dns.GetHostAddresses(Dns.GetHostName());

            var ipAddress = string.Empty;
            // Each IPv4 address overwrites the previous one, so the last one listed wins. With no
            // IPv4 address the heartbeat carries an empty string.
            foreach (var ip in addresses.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork))
            {
                ipAddress = ip.ToString();
            }

            heartBeat.setIP(ipAddress);

            // If a provider's get() returns null, the matching account id is sent as null instead
            // of throwing.
            heartBeat.setSourceAccountId(sourceAccoutProvider.get()?.getId());
            heartBeat.setTargetAccountId(targetAccoutProvider.get()?.getId());
            Helpers.GarnoNexHelper.SendHeartBeat(workspace, heartBeat);
            return "Cycle has been run";
        }
    }
}
