/*
 * Scheduled job that drains GarnoNex messages for the first Workspace under the root page and
 * writes their results onto TranslationProject and TranslationProjectAsset content. Install and
 * Uninstall add or remove the job record, which is found by method, type and assembly name.
 * Execute does nothing unless some scheduled job comes from an assembly whose name starts with
 * "FenbeRio.EPiServer". A message whose AssetNativeId names a project carries a whole project XML,
 * which is split into per-asset XML. Other messages target a single asset by AssetId and are
 * handled by message type. Once any message has been read, UpdateProjects rolls asset progress up
 * into projects with Created status, and statistics are started.
 */
namespace Garveno.Translate
{
    using EPiServer.Core;

    using System;
using FenbeRio.Optimizely.Workspace.Helpers;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Serialization;

    using GarnoNex;
    using GarnoNex.Model;

    using Helpers;        
    using EPiServer.DataAbstraction;
    using EPiServer;
    using EPiServer.DataAccess;
    using EPiServer.PlugIn;
    using EPiServer.Security;
    using EPiServer.ServiceLocation;

    using FenbeRio.Workspace.Helpers;

    /// <summary>
    /// The attribute lists the class as a scheduled plug-in. Install separately stores a
    /// ScheduledJob record that points at the static Execute method by type and assembly name.
    /// </summary>
    [ScheduledPlugIn(DisplayName = "CT Translation projects updater", Description = "Updates Garnonex translation projects")]
    public class GarnoNexTranslationProjectsJob
    {
        /// <summary>
        /// Written with slashes. GetInstalledJob also tries the dotted form, so a record stored
        /// under either spelling is found.
        /// </summary>
        private static readonly string _typeName = "Garveno/Translate/GarnoNexTranslationProjectsJob";
        private static string _assemblyName = null;

        /// <summary>
        /// Reads the executing assembly's name on first use and caches it for later calls.
        /// </summary>
        private static string AssemblyName
        {
            get
            {
                return string.IsNullOrEmpty(_assemblyName) ? 
                    (_assemblyName = Assembly.GetExecutingAssembly().GetName().Name) : 
                    _assemblyName;
            }
        }

        private const string FormatDate = "dd/MM/yyyy HH:mm";

        /// <summary>
        /// Deletes the record found by GetInstalledJob; if no record exists, it does nothing.
        /// </summary>
        public static void Uninstall()
        {
            var scheduledJobRepository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            var job = GetInstalledJob(scheduledJobRepository);
            if (job != null)
            {
                scheduledJobRepository.Delete(job.ID);
            }
        }

        /// <summary>
        /// Calling this repeatedly is harmless, because an existing record makes it return without
        /// saving.
        /// </summary>
        public static void Install()
        {
            var scheduledJobRepository = ServiceLocator.Current.GetInstance<IScheduledJobRepository>();
            if (GetInstalledJob(scheduledJobRepository) != null)
            {
                return;
            }

            // The new record calls the static Execute method, is first due at midnight today and
            // then repeats every 10 weeks.
            var job = new ScheduledJob()
            {
                Name = "CT Translation projects updater",
                MethodName = "Execute",
                TypeName = _typeName,
                AssemblyName = AssemblyName,
                IsStaticMethod = true,
                NextExecution = DateTime.Today,
                IntervalType = ScheduledIntervalType.Weeks,
                IntervalLength = 10,
                IsEnabled = true,
            };
            scheduledJobRepository.Save(job);
        }

        /// <summary>
        /// Gathers the IncludedBlocks of each item and, by recursing over the gathered list, the
        /// blocks nested inside them. Items whose IncludedBlocks is null or empty add nothing.
        /// </summary>
        private static List<Garveno.Translate.Xml.IAssetDtoType> ExtractIncludedBlocks(List<Garveno.Translate.Xml.IAssetDtoType> list)
        {
            var included = new List<Garveno.Translate.Xml.IAssetDtoType>();
            foreach (var item in list)
            {
                
                if (item.IncludedBlocks != null && item.IncludedBlocks.Any())
                {
                    included.AddRange(item.IncludedBlocks);
                    included.AddRange(ExtractIncludedBlocks(included));
                }
            }

            return included;
        }

        /// <summary>
        /// Returns a summary string, which the scheduler shows as the run result.
        /// </summary>
        public static string Execute()
        {
            // Guard: the run stops unless the job list holds an entry from a "FenbeRio.EPiServer"
            // assembly.
            var isInstalled = ServiceLocator.Current.GetInstance<IScheduledJobRepository>().List()?.Where(x => x.AssemblyName.StartsWith("FenbeRio.EPiServer", StringComparison.OrdinalIgnoreCase))?.Count() > 0;
            if (!isInstalled)
            {
                return "No job available";
            }

            var logger = LogHelper.GetLogger();
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();
            // Only the master-language version of the first Workspace is used.
            var workspace = repository.GetChildren<Workspace>(ContentReference.RootPage, LanguageSelector.MasterLanguage()).FirstOrDefault();
            var helper = new GarnoNexHelper(workspace);
            int readMessages = 0, downloads = 0, unwrapped = 0, messagesNotHandled = 0;

            if (workspace == null)
                return "No workspace configured";

            string localizationMapping = workspace.LanguageMappingXML;
            // Each message is deleted once handled and the next one read. Paths that leave an
            // iteration early with continue must delete and read themselves, because continue
            // skips the read at the end of the loop.
            var message = helper.ReadNextMessage();
            var projectsToUpdate = new List<int>();

            var assetsFinderService = new Garveno.Translate.AssetsFinderService(repository, workspace.ContentLink);
            while (message != null)
            {
                try
                {
                    bool updatedPercentage = false;
                    readMessages++;
                    bool deliveryByTranslationServices = false;
                    // A non-null result means the message concerns a whole project. Otherwise the
                    // message is treated as addressing a single asset.
                    var parentProject = assetsFinderService.ProjectExists(message.AssetNativeId);
                    if (parentProject != null)
                    {
                        string xml = message.XML;

                        // A non-numeric AssetNativeId throws here, and the catch below counts the
                        // message as not handled.
                        int projectId = Convert.ToInt32(message.AssetNativeId);

                        // Deferred query: writable clones are created only when one of the loops
                        // below enumerates it.
                        var assetChildren = repository.GetChildren<TranslationProjectAsset>(parentProject.ContentLink).Select(a => a.CreateWritableClone() as TranslationProjectAsset);

                        // A FreewayID is copied onto the project only while the project has none,
                        // so the first received value is kept.
                        if (!string.IsNullOrEmpty(message.FreewayID) && string.IsNullOrEmpty(parentProject.FreewayID))
                        {
                            var p = parentProject.CreateWritableClone() as TranslationProject;
                            if (p != null)
                            {
                                p.FreewayID = message.FreewayID;
                                repository.Save(p, SaveAction.Publish, AccessLevel.NoAccess);
                            }
                        }

                        string targetLanguageEpi = string.Empty;
                        if (!string.IsNullOrEmpty(message.TargetLanguageCode))
                        {
                            // The mapped CMS language code is used only for logging. Asset
                            // filtering compares TargetLanguage with the raw message code.
                            targetLanguageEpi = LanguageMapping.GetEpiCode(message.TargetLanguageCode, localizationMapping);
                            assetChildren = assetChildren.Where(ta => ta.TargetLanguage == message.TargetLanguageCode);
                        }

                        // A message without XML is a progress update. Math.Max keeps percentages
                        // from dropping: stored 60 and message 40 leaves 60.
                        if (string.IsNullOrEmpty(xml))
                        {
                            foreach (var asset in assetChildren)
                            {
                                asset.PercentageComplete = Math.Max(message.TranslationPercentage, asset.PercentageComplete);
                                repository.Save(asset, SaveAction.Publish, AccessLevel.NoAccess);
                            }

                            helper.DeleteMesssage(message);
                            message = helper.ReadNextMessage();
                            continue;
                        }

                        // Strips a leading byte order mark (U+FEFF), which XmlReader would reject
                        // before the root element. The XML is known to be non-empty here, so
                        // xml[0] exists.
                        if (xml[0] == 65279) xml = xml.Substring(1);
                        logger.LogInfo("Received message for : " + targetLanguageEpi);
                        logger.LogInfo(xml);
                        // The project serializer reads the incoming message. The page, commerce
                        // node and block serializers write each matched asset back out as its own
                        // XML.
                        var serializerProject = new System.Xml.Serialization.XmlSerializer(typeof(Garveno.Translate.Xml.TranslationProject));
                        var serializerPage = new System.Xml.Serialization.XmlSerializer(typeof(Garveno.Translate.Xml.Page));
                        var serializerCommerceNode = new System.Xml.Serialization.XmlSerializer(typeof(Garveno.Translate.Xml.CommerceNode));
                        var serializerBlock = new System.Xml.Serialization.XmlSerializer(typeof(Garveno.Translate.Xml.Block));
                        Garveno.Translate.Xml.TranslationProject translationProject = null;
                        using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(xml)))
                        {
                            translationProject = (Garveno.Translate.Xml.TranslationProject)serializerProject.Deserialize(reader);
                        }

                        // One flat list of all delivered assets, including nested blocks, so that
                        // each asset child can be matched by Id against ItemRef.ID.
                        var assets = new List<Translate.Xml.IAssetDtoType>();
                        assets.AddRange(translationProject.PageAssets);
                        assets.AddRange(translationProject.CommerceNodeAssets);
                        assets.AddRange(translationProject.BlockAssets);
                        assets.AddRange(ExtractIncludedBlocks(assets));
                        downloads++;

                        // An empty prefix and namespace pair stops the serializer from adding its
                        // default xsi and xsd namespace declarations to each asset XML.
                        var namespaceXml = new XmlSerializerNamespaces();
                        namespaceXml.Add(string.Empty, string.Empty);
                        foreach (var asset in assetChildren)
                        {
                            var xmlAsset = assets.FirstOrDefault(x => x.Id == asset.ItemRef.ID);
                            if (xmlAsset != null)
                            {
                                Utf8StringWriter textWriter = new Utf8StringWriter();
                                // An asset of any other type leaves the writer empty, so
                                // DownloadedXML is set to an empty string.
                                if (xmlAsset is Garveno.Translate.Xml.Page)
                                {
                                    serializerPage.Serialize(textWriter, xmlAsset, namespaceXml);
                                }
                                else if (xmlAsset is Garveno.Translate.Xml.CommerceNode)
                                {
                                    serializerCommerceNode.Serialize(textWriter, xmlAsset, namespaceXml);
                                }
                                else if (xmlAsset is Garveno.Translate.Xml.Block)
                                {
                                    serializerBlock.Serialize(textWriter, xmlAsset, namespaceXml);
                                }

                                // XML already stored on the asset marks this as a repeat delivery,
                                // which changes the project status below.
                                if (!string.IsNullOrEmpty(asset.DownloadedXML))
                                {
                                    deliveryByTranslationServices = true;
                                }

                                // Marks the asset as fully translated and ready for import, and
                                // clears the import and publish dates of any earlier delivery.
                                asset.DownloadedXML = textWriter.ToString();
                                asset.PercentageComplete = 100;
                                asset.ImportedDate = null;
                                asset.PublishedDate = null;
                                asset.AssetStatus = AssetEnum.ReadyForImport;
                                unwrapped++;
                                updatedPercentage = true;
                                repository.Save(asset, SaveAction.Publish, AccessLevel.NoAccess);
                            }
                        }

                        if (updatedPercentage && !projectsToUpdate.Contains(projectId))
                        {
                            projectsToUpdate.Add(projectId);
                        }

                        if (deliveryByTranslationServices)
                        {
                            // The project is looked up again, because parentProject was fetched
                            // before the FreewayID save above.
                            var clonedProject = assetsFinderService.ProjectExists(message.AssetNativeId).CreateWritableClone() as TranslationProject;
                            if (clonedProject != null)
                            {
                                clonedProject.Status = (int)EnumGarnoNexStatus.DeliveryByTranslationServices;
                                // Replaces any earlier Log text with a UTC timestamp in dd/MM/yyyy
                                // HH:mm form.
                                clonedProject.Log = DateTime.UtcNow.ToString(FormatDate) + ": Delivery by translation services";
                                logger.LogInfo("The job is Delivery by translation services");
                                repository.Save(clonedProject, SaveAction.Publish, AccessLevel.NoAccess);
                            }
                        }
                    }
                    else
                    {
                        // Asset-level message: the asset is found by AssetId, not by project.
                        var taskAssetNativeId = message.AssetId;
                        var taskAsset = assetsFinderService.GetByAssetId(taskAssetNativeId);

                        // An unknown asset is logged, counted as not handled and deleted, so it is
                        // not read again.
                        if (taskAsset == null)
                        {
                            logger.LogError($"Failed to load translation asset/assetTask: {message.AssetId}/{message.AssetTaskId}\nMessage is marked as downloaded and ignored.");
                            ++messagesNotHandled;
                            helper.DeleteMesssage(message);
                            message = helper.ReadNextMessage();
                            continue;
                        }

                        taskAsset = taskAsset.CreateWritableClone() as TranslationProjectAsset;

                        // Status only raises the percentage, the same way as the project path
                        // does. Download stores the message XML unchanged and marks the asset
                        // ready for import. Any other type changes nothing, is still deleted at
                        // the end, and the asset is not saved.
                        switch (message.Type)
                        {
                            case ProjectMessageModelType.Status:
                                taskAsset.PercentageComplete = Math.Max(message.TranslationPercentage, taskAsset.PercentageComplete);
                                updatedPercentage = true;
                                break;
                            case ProjectMessageModelType.Download:
                                if (!string.IsNullOrEmpty(taskAsset.DownloadedXML))
                                {
                                    deliveryByTranslationServices = true;
                                }

                                taskAsset.DownloadedXML = message.XML;
                                taskAsset.PercentageComplete = 100;
                                taskAsset.AssetStatus = AssetEnum.ReadyForImport;
                                taskAsset.ImportedDate = null;
                                taskAsset.PublishedDate = null;

                                ++downloads;
                                updatedPercentage = true;
                                break;
                            default:
                                logger.LogInfo($"Not handled message type: {message.Type} messageid garnonexId/AssetId :{message.GarnoNexId}/{message.AssetId}\nMessage is marked as downloaded and ignored.");
                                break;
                        }

                        if (!string.IsNullOrEmpty(message.FreewayID))
                        {
                            // The asset's parent content ID is used as the project key to look up
                            // the owning project.
                            var originalProjectExist = assetsFinderService.ProjectExists(taskAsset.ParentLink.ID.ToString());
                            if (originalProjectExist != null && string.IsNullOrEmpty(originalProjectExist.FreewayID))
                            {
                                var p = originalProjectExist.CreateWritableClone() as TranslationProject;
                                if (p != null)
                                {
                                    p.FreewayID = message.FreewayID;
                                    repository.Save(p, SaveAction.Publish, AccessLevel.NoAccess);
                                }
                            }
                        }

                        if (deliveryByTranslationServices)
                        {
                            var clonedProject = assetsFinderService.ProjectExists(taskAsset.ParentLink.ID.ToString()).CreateWritableClone() as TranslationProject;
                            if (clonedProject != null)
                            {
                                clonedProject.Status = (int)EnumGarnoNexStatus.DeliveryByTranslationServices;
                                clonedProject.Log = DateTime.UtcNow.ToString(FormatDate) + ": Delivery by translation services";
                                logger.LogInfo("The job is Delivery by translation services");
                                repository.Save(clonedProject, SaveAction.Publish, AccessLevel.NoAccess);
                            }
                        }

                        // The asset is saved only when the Status or Download branch changed it.
                        if (updatedPercentage)
                        {
                            if (!projectsToUpdate.Contains(taskAsset.ParentLink.ID))
                            {
                                projectsToUpdate.Add(taskAsset.ParentLink.ID);
                            }

                            repository.Save(taskAsset, SaveAction.Publish, AccessLevel.NoAccess);
                        }
                    }

                    // Deletion happens only after successful handling; an exception skips it.
                    helper.DeleteMesssage(message);

                }
                catch (Exception ex)
                {
                    // The failure is logged and counted, and the loop goes on with the next read.
                    logger.LogError($"Failed to handle message with asset/assetTask: {message.AssetId}/{message.AssetTaskId}", ex);
                    messagesNotHandled++;
                }

                message = helper.ReadNextMessage();
            }

            // readMessages counts every message read, including failed ones, so a run with only
            // failures still triggers the roll-up.
            if (readMessages > 0)
            {
                UpdateProjects(workspace);
                // Blocks until the async statistics start has completed.
                ServiceHelper.StartStatistics().Wait();
            }

            // Example result: "Read 3 messages, 1 downloads (with 2 assets unwrapped)." The
            // downloads count rises once per project XML message and once per Download-type asset
            // message.
            var notHandledText = messagesNotHandled == 0 ? string.Empty : $"There were {messagesNotHandled} messages that could not be handled. See the Garveno log for details.";
            return $"Cycle has been run. Read {readMessages} messages, {downloads} downloads (with {unwrapped} assets unwrapped). {notHandledText}";
        }

        /// <summary>
        /// Recomputes percentage and status for master-language projects whose Status equals the
        /// Created value. A failure on one project is logged and does not stop the others.
        /// </summary>
        private static void UpdateProjects(Workspace workspace)
        {
            var logger = LogHelper.GetLogger();
            var repository = ServiceLocator.Current.GetInstance<IContentRepository>();

            var projects = repository.GetChildren<TranslationProject>(workspace.ContentLink, LanguageSelector.MasterLanguage())
                .Where(p => p.Status == (int)EnumGarnoNexStatus.Created);
            foreach (var p in projects)
            {
                TranslationProject proyect = p.CreateWritableClone() as TranslationProject;

                if (proyect != null)
                {
                    try
                    {
                        var assets = repository.GetChildren<TranslationProjectAsset>(proyect.ContentLink, LanguageSelector.MasterLanguage()).ToList();
                        // A project with no assets is logged and left unchanged.
                        if (!assets.Any())
                        {
                            logger.LogInfo($"The project {proyect.Name} ({proyect.ContentLink.ID}) is marked as 'Translation in Progress' but it has no assets. Ignoring.");
                            continue;
                        }

                        // Averages the asset percentages. Assets at 20 and 50 give 35, which
                        // exceeds 30 and is stored. Assets at 10 and 40 give 25, which leaves
                        // PercentageCompleted as it was. Convert.ToInt32 rounds halves to even, so
                        // 62.5 becomes 62.
                        int newPercentageComplete = Convert.ToInt32(assets.Average(a => a.PercentageComplete));
                        if (newPercentageComplete > 30)
                        {
                            proyect.PercentageCompleted = newPercentageComplete;
                        }

                        if (assets.Any())
                        {
                            // The lowest AssetEnum value among the assets is cast to int and
                            // becomes the project Status.
                            var status = assets.Min(x => x.AssetStatus);
                            proyect.Status = (int)status;
                        }

                        // ForceNewVersion makes every roll-up save create a new content version.
                        repository.Save(proyect, SaveAction.Publish | SaveAction.ForceNewVersion, AccessLevel.NoAccess);
                    }
                    catch (Exception x)
                    {
                        logger.LogError($"Error occured when updating percentage of project {proyect.Name} ({ proyect.ContentLink.ID})", x);
                    }
                }
            }
        }

        /// <summary>
        /// Writes every job name to the console, then looks the job up by its slashed type name
        /// and, failing that, by the dotted form.
        /// </summary>
        private static ScheduledJob GetInstalledJob(IScheduledJobRepository scheduledJobRepository)
        {
            foreach (var s in scheduledJobRepository.List())
            {
                Console.WriteLine(s.Name);
            }
            return scheduledJobRepository.Get("Execute", _typeName, AssemblyName) ??
                   scheduledJobRepository.Get("Execute", _typeName.Replace("/", "."), AssemblyName);
        }
    }
}
