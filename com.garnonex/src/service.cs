/*
 * The connection a producer (the connector) keeps with the platform: the accounts read from their
 * XML, and the sender that puts events on the platform's queue and their files in the bucket.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml.Linq;
using com.garnonex.model;
using com.garnonex.model.Event;
using com.garnonex.queue.service.sqs;
using com.garnonex.storage.service.s3;
using com.garnonex.util;

namespace com.garnonex.provider
{
    /// <summary>
    /// Reads an account from its XML (one element per field: id, publicKey, privateKey,
    /// storageBucket, queueEndpoint) on first use.
    /// </summary>
    public abstract class AbsAccountProvider
    {
        private readonly string xml;
        private Account account;

        protected AbsAccountProvider(string xml)
        {
            this.xml = xml;
        }

        public Account get()
        {
            if (account == null && !string.IsNullOrEmpty(xml))
            {
                account = XmlFields.read(XElement.Parse(xml), new Account());
            }
            return account;
        }
    }

    /// <summary>The producer's own account: its bucket and the queue it reads.</summary>
    public class SourceAccountProvider : AbsAccountProvider
    {
        public SourceAccountProvider(string xml) : base(xml) { }
    }

    /// <summary>The platform's account: the queue events are sent to.</summary>
    public class TargetAccountProvider : AbsAccountProvider
    {
        public TargetAccountProvider(string xml) : base(xml) { }
    }
}

namespace com.garnonex.service.Event
{
    using com.garnonex.provider;

    public class ConnectionContext
    {
        private readonly bool platform;
        private string targetDirectory;

        public ConnectionContext(bool platform)
        {
            this.platform = platform;
        }

        /// <summary>
        /// Reads the app setting TargetDirectory; without it, the temp directory is used.
        /// </summary>
        public void load()
        {
            targetDirectory = ConfigurationManager.AppSettings["TargetDirectory"] ?? Path.GetTempPath();
        }

        public string getTargetDirectory() { return targetDirectory; }
    }

    public class ProducerSender
    {
        private readonly ConnectionContext context;
        private readonly SourceAccountProvider sourceAccount;
        private readonly TargetAccountProvider targetAccount;
        private readonly QueuePublisherServiceSQS queuePublisherService;
        private readonly StorageClientServiceS3 storageClientService;

        /// <summary>
        /// Events go to the target account's queue where it names one, else to the publisher's
        /// own endpoint.
        /// </summary>
        public ProducerSender(ConnectionContext context, SourceAccountProvider sourceAccount, TargetAccountProvider targetAccount,
            QueuePublisherServiceSQS queuePublisherService, StorageClientServiceS3 storageClientService)
        {
            this.context = context;
            this.sourceAccount = sourceAccount;
            this.targetAccount = targetAccount;
            this.queuePublisherService = queuePublisherService;
            this.storageClientService = storageClientService;
            string platformQueue = targetAccount.get()?.getQueueEndpoint();
            if (!string.IsNullOrEmpty(platformQueue))
            {
                queuePublisherService.setEndpoint(platformQueue);
            }
        }

        public void sendEvent(IEvent cttEvent)
        {
            sendEvent(cttEvent, null, null);
        }

        public void sendEvent(IEvent cttEvent, string fileExt)
        {
            sendEvent(cttEvent, fileExt, null);
        }

        /// <summary>
        /// Stores the file of an asset (as assetId.fileExt) before the event that announces it.
        /// </summary>
        public void sendEvent(IEvent cttEvent, string fileExt, byte[] data)
        {
            if (data != null && cttEvent is com.garnonex.model.Event.producer.CreateAsset createAsset)
            {
                storageClientService.uploadAsset(createAsset.getAssetId(), fileExt, data);
            }
            queue.model.Message message = new queue.model.Message();
            message.setBody(cttEvent.toXml());
            queuePublisherService.sendMessage(message);
        }
    }
}
