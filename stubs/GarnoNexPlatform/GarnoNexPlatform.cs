/*
 * Stand-in for the GarnoNex translation platform, a server that can't be had here. It reads the
 * events a connector puts on the platform's queue (the target account's queue), takes the asset
 * files from the connector's bucket, and answers on the connector's queue (the source account's):
 * for each asset and target language of a submitted project it stores a target file made from the
 * source file (the text of what the file marks Translate="true" gets "[language] " in front), sends UpdatedAssetTaskState and ReviewAssetTask, then CompletedProject; an asset
 * that is not XML gets a ProcessingError. Cancel, approval and heartbeat events are recorded.
 *
 * Run: dotnet run --project stubs/GarnoNexPlatform -- source-account.xml target-account.xml
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using com.garnonex.model;
using com.garnonex.model.Event;
using com.garnonex.model.Event.platform;
using com.garnonex.model.Event.producer;
using com.garnonex.provider;
using com.garnonex.queue.model;
using com.garnonex.queue.service.sqs;
using com.garnonex.storage.service.s3;
using com.garnonex.util;

namespace GarnoNexPlatform
{
    public class Platform
    {
        private readonly QueueSubscriberServiceSQS inbox = new QueueSubscriberServiceSQS();
        private readonly QueuePublisherServiceSQS outbox = new QueuePublisherServiceSQS();
        private readonly StorageClientServiceS3 storage = new StorageClientServiceS3();
        private readonly Dictionary<string, List<(CreateAsset asset, byte[] file)>> projects = new Dictionary<string, List<(CreateAsset, byte[])>>();

        public List<string> Cancelled { get; } = new List<string>();
        public List<string> Approved { get; } = new List<string>();
        public List<HeartBeat> HeartBeats { get; } = new List<HeartBeat>();

        public Platform(string sourceXml, string targetXml)
        {
            Account source = new SourceAccountProvider(sourceXml).get();
            Account target = new TargetAccountProvider(targetXml).get();
            inbox.setPublicKey(target.getPublicKey());
            inbox.setPrivateKey(target.getPrivateKey());
            inbox.setEndpoint(target.getQueueEndpoint());
            outbox.setPublicKey(target.getPublicKey());
            outbox.setPrivateKey(target.getPrivateKey());
            outbox.setEndpoint(source.getQueueEndpoint());
            storage.setPublicKey(source.getPublicKey());
            storage.setPrivateKey(source.getPrivateKey());
            storage.setStorageBucket(source.getStorageBucket());
        }

        /// <summary>Handles every event waiting on the platform's queue; returns how many.</summary>
        public int processPending()
        {
            int count = 0;
            for (Message message = inbox.receiveMessage(); message != null; message = inbox.receiveMessage(), count++)
            {
                inbox.deleteMessage(message);
                switch (AbsEvent.fromXml(message.getBody()))
                {
                    case CreateAsset asset:
                        if (!projects.ContainsKey(asset.getProjectId())) projects[asset.getProjectId()] = new List<(CreateAsset, byte[])>();
                        projects[asset.getProjectId()].Add((asset, storage.downloadAsset_Bytes(asset.getAssetId(), asset.getFileExt())));
                        break;
                    case SubmitProject submit:
                        translate(submit.getProjectId());
                        break;
                    case CancelProject cancel:
                        projects.Remove(cancel.getProjectId());
                        Cancelled.Add(cancel.getProjectId());
                        break;
                    case ApproveAssetTask approve:
                        Approved.Add(approve.getAssetTaskId());
                        break;
                    case HeartBeat heartBeat:
                        HeartBeats.Add(heartBeat);
                        break;
                }
            }
            return count;
        }

        private void translate(string projectId)
        {
            if (!projects.Remove(projectId, out var assets)) return;
            foreach (var (asset, file) in assets)
            {
                XDocument source;
                try
                {
                    source = XDocument.Parse(new UTF8Encoding(false).GetString(file));
                }
                catch (Exception ex)
                {
                    var error = new ProcessingError();
                    error.setProjectId(projectId);
                    error.setAssetId(asset.getAssetId());
                    error.setErrorMessage("Asset " + asset.getAssetId() + " can't be read: " + ex.Message);
                    send(error);
                    continue;
                }
                foreach (string language in asset.getTargetLanguageCodes() ?? new string[0])
                {
                    var target = new XDocument(source);
                    foreach (XText text in target.DescendantNodes().OfType<XText>().Where(t => t.Value.Trim().Length > 0
                        && (string)t.Parent.AncestorsAndSelf().Attributes("Translate").FirstOrDefault() == "true"))
                        text.Value = "[" + language + "] " + text.Value;
                    string assetTaskId = IdGenerator.createId();
                    storage.uploadAssetTaskVersion(assetTaskId, asset.getFileExt(), new UTF8Encoding(false).GetBytes(target.ToString()));

                    var state = new UpdatedAssetTaskState();
                    state.setTranslationPercentage(100);
                    state.setNativeState("Completed");
                    send(describe(state, projectId, asset, assetTaskId, language));
                    send(describe(new ReviewAssetTask(), projectId, asset, assetTaskId, language));
                }
            }
            var completed = new CompletedProject();
            completed.setProjectId(projectId);
            send(completed);
        }

        private static AbsAssetTaskEvent describe(AbsAssetTaskEvent task, string projectId, CreateAsset asset, string assetTaskId, string language)
        {
            task.setProjectId(projectId);
            task.setAssetId(asset.getAssetId());
            task.setAssetNativeId(asset.getAssetNativeId());
            task.setAssetTaskId(assetTaskId);
            task.setTargetLanguageCode(language);
            task.setFileExt(asset.getFileExt());
            return task;
        }

        private void send(AbsEvent platformEvent)
        {
            platformEvent.setEventId(IdGenerator.createId());
            platformEvent.setCreateDate(DateTime.Now);
            var message = new Message();
            message.setBody(platformEvent.toXml());
            outbox.sendMessage(message);
        }

        public static void Main(string[] args)
        {
            var platform = new Platform(System.IO.File.ReadAllText(args[0]), System.IO.File.ReadAllText(args[1]));
            Console.WriteLine("GarnoNex platform stand-in reading its queue; Ctrl+C stops it.");
            while (true)
            {
                int handled = platform.processPending();
                if (handled > 0) Console.WriteLine(DateTime.Now + ": handled " + handled + " event(s)");
                Thread.Sleep(2000);
            }
        }
    }
}
