/*
 * Connects the program to the platform's storage and message queue and exposes project operations
 * over them. Connect must run first: it builds one ProducerSender from the account parsed out of
 * the source XML, a queue subscriber and, on request, a GarnoNexReceiver that shares that sender
 * and storage client. SendProject and CancelProject publish producer events through the sender.
 * ReadProjectMessage, DeleteMessage and ReadProject pull queue messages, pass each parsed event
 * through the receiver, and read IDs and progress from the raw XML. SendHeartbeat is static and
 * builds its own connection.
 */
using com.garnonex.model;
using com.garnonex.model.Event;
using com.garnonex.model.Event.metadata.custom.Freeway;
using com.garnonex.provider;
using com.garnonex.queue.model;
using com.garnonex.queue.service.sqs;
using com.garnonex.service.Event;
using com.garnonex.storage.service.s3;
using com.garnonex.util;
using GarnoNex.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace GarnoNex
{
    public class GarnoNexService : IGarnoNexService
    {
        /// <summary>
        /// Removes whitespace between a '&gt;' and the next '&lt;', then trims both ends; text
        /// inside elements is kept. For example, a line break and indent between &lt;a&gt; and
        /// &lt;b&gt; are dropped, while the space in &lt;b&gt;x y&lt;/b&gt; stays.
        /// </summary>
        private static string RemoveWhitespace(string xml)
        {
            var regex = new Regex(">\\s*<");
            xml = regex.Replace(xml, "><");
            return xml.Trim();
        }

        /// <summary>
        /// Every Connect call sets _sender and _queueSubscriberService. It sets _receiver only when
        /// alsoCreateReceiver is true, and the read methods check for that.
        /// </summary>
        private ProducerSender _sender;
        private GarnoNexReceiver _receiver;
        private QueueSubscriberServiceSQS _queueSubscriberService;
        private readonly IMyLogger _mylog;


        public GarnoNexService(IMyLogger mylog)
        {
            _mylog = mylog;
        }

        /// <summary>
        /// Each call builds fresh clients and replaces the fields. Storage, publishing and
        /// subscribing all use only the source account's keys, bucket and queue endpoint. The
        /// target XML only feeds the TargetAccountProvider handed to the sender.
        /// </summary>
        public void Connect(string sourceXml, string targetXml, bool alsoCreateReceiver = false)
        {
            ConnectionContext context = new ConnectionContext(false);
            context.load();

            // Whitespace between tags is stripped before the account providers parse the XML.
            sourceXml = RemoveWhitespace(sourceXml);
            targetXml = RemoveWhitespace(targetXml);

            SourceAccountProvider sourceAccount = new SourceAccountProvider(sourceXml);
            TargetAccountProvider targetAccount = new TargetAccountProvider(targetXml);

            Account account = sourceAccount.get();
            StorageClientServiceS3 storageClientService = new StorageClientServiceS3();
            storageClientService.setPublicKey(account.getPublicKey());
            storageClientService.setPrivateKey(account.getPrivateKey());
            storageClientService.setStorageBucket(account.getStorageBucket());

            QueuePublisherServiceSQS queuePublisherService = new QueuePublisherServiceSQS();
            queuePublisherService.setPublicKey(account.getPublicKey());
            queuePublisherService.setPrivateKey(account.getPrivateKey());
            queuePublisherService.setEndpoint(account.getQueueEndpoint());

            // The subscriber is kept in a field because the read methods poll it later; the
            // publisher lives only inside the sender.
            _queueSubscriberService = new QueueSubscriberServiceSQS();
            _queueSubscriberService.setPublicKey(account.getPublicKey());
            _queueSubscriberService.setPrivateKey(account.getPrivateKey());
            _queueSubscriberService.setEndpoint(account.getQueueEndpoint());

            _sender = new ProducerSender(context, sourceAccount, targetAccount, queuePublisherService, storageClientService);

            // Without a receiver, ReadProjectMessage and DeleteMessage throw, while SendProject
            // and CancelProject still work.
            if (alsoCreateReceiver)
            {
                _receiver = new GarnoNexReceiver(context, storageClientService, _sender, _mylog);
            }
        }

        /// <summary>
        /// Sends a CancelProject event for the given platform project ID and logs its XML. The ID
        /// is not checked before sending.
        /// </summary>
        public void CancelProject(string clayTabledProjectId)
        {
			if (_sender == null)
				throw new Exception("Use Connect() before calling CancelProject");

			com.garnonex.model.Event.producer.CancelProject pProject = new com.garnonex.model.Event.producer.CancelProject();
			pProject.setProjectId(clayTabledProjectId);

			_sender.sendEvent(pProject);
			_mylog.LogInfo(string.Format("Project {0}, Sent the project, Body:\n{1}", clayTabledProjectId, com.garnonex.model.Event.producer.CancelProject.RanderToXML(pProject)));
        }

        /// <summary>
        /// Publishes one CreateAsset event per asset, all sharing the same job metadata object, and
        /// then one SubmitProject event. The project ID is generated here and returned; callers
        /// need it to match later queue messages in ReadProject. If any send fails, the error is
        /// logged and rethrown, and nothing here withdraws assets already sent.
        /// </summary>
        public string SendProject(SendProjectModel model)
        {
			if (_sender == null)
				throw new Exception("Use Connect() before calling SendProject");

			string projectId = IdGenerator.createId();

			var jobMetadata = com.garnonex.model.Event.metadata.MetadataFactory.newJobMetadata();
			jobMetadata.setPoReference(model.PoReference);

			var projectMeta = new FreewayMetadataGroup();
			projectMeta.setSpecialInstruction(model.SpecialInstruction);

			// Add project analysis codes.
			if (model.AnalysisCodes != null && model.AnalysisCodes.Count > 0)
			{
				int i = 1; // Needed for analysis code field order (1,2,3).

				// Codes fill numbered slots in list order; with three codes, the first goes to
				// slot 1 and the last to slot 3.
				foreach (AnalysisCode analysisCode in model.AnalysisCodes)
				{
                    projectMeta.setAnalysisCodeValue(i, analysisCode.Name, analysisCode.Value);
					i++;
				}
			}

			jobMetadata.addMetadataGroup(projectMeta);

			jobMetadata.setJobId(projectId);
			jobMetadata.setJobName(model.JobName);
			jobMetadata.setProducerId(model.JobProducerId);
			jobMetadata.setDescription(model.JobDescription);
			jobMetadata.setClient(model.JobClient);
			jobMetadata.setCreator(model.JobCreator);
			jobMetadata.setCreatorContact(model.JobCreatorContactEmail);
			// Dates are written as strings in SendProjectModel.DateFormat, while SubmitProject
			// below receives the same DateTime values unformatted.
			jobMetadata.setStartDate(model.JobStartDate.ToString(SendProjectModel.DateFormat));
			jobMetadata.setDueDate(model.JobDueDate.ToString(SendProjectModel.DateFormat));

			try
			{
				List<string> targets = new List<string>();

				// A null TargetLanguages throws here, inside the try, so it is logged and rethrown
				// like a send failure.
				foreach (string lang in model.TargetLanguages)
				{
					targets.Add(lang);
				}

				jobMetadata.setAssetTaskCount(model.AssetTaskCount);

				// Each asset is sent as XML with its own bytes and target languages. The source
				// language comes from the model; the tags, content type and file type are fixed.
				foreach (SendProjectAssetModel asset in model.Assets)
				{
					var assetModel = new com.garnonex.model.Event.producer.CreateAsset();
					assetModel.setAssetId(asset.AssetID);
					assetModel.setProjectId(projectId);
					assetModel.setAssetNativeId(asset.EPiServerPageID);
					assetModel.setName(asset.Name);
					assetModel.setTags("first, asset");
					assetModel.setContentType(com.garnonex.model.enm.ContentType.text);
					assetModel.setFileType(com.garnonex.model.enm.FileType.x_ASCII);
					assetModel.setFileExt("xml");
					assetModel.setSourceLanguageCode(model.SourceLanguage);
					assetModel.setTargetLanguageCodes(asset.TargetLanguages);
					assetModel.setJobMetadata(jobMetadata);

					_sender.sendEvent(assetModel, "xml", asset.FileBytes);
					_mylog.LogInfo(string.Format("Project {0}, Sent an asset ({1}/{2}), Body:\n{3}", projectId, asset.AssetID, asset.EPiServerPageID, com.garnonex.model.Event.producer.CreateAsset.RanderToXML(assetModel)));
					_mylog.LogInfo(string.Format("Asset content:\n{0}", (new UTF8Encoding(false)).GetString(asset.FileBytes)));
				}

				// The project submission goes out only after every asset has been sent, under the
				// same project ID the assets carry.
				var pProject = new com.garnonex.model.Event.producer.SubmitProject();
				pProject.setProjectId(projectId);
				pProject.setProjectNativeId(model.EPiServerTranslationProjectID);
				pProject.setName(model.ProjectName);
				pProject.setTags(model.ProjectTags);
				pProject.setDescription(model.ProjectDescription);
				pProject.setDeadline(model.JobDueDate);
				pProject.setCreateDate(model.JobStartDate);

				_sender.sendEvent(pProject);
				_mylog.LogInfo(string.Format("Project {0}, Sent the project, Body:\n{1}", projectId, com.garnonex.model.Event.producer.SubmitProject.RanderToXML(pProject)));
			}
			catch (Exception ex)
			{
				_mylog.LogError("Error sending project: " + model.ProjectName + " (" + model.EPiServerTranslationProjectID + ")", ex);
				throw;
			}

			return projectId;
        }

        /// <summary>
        /// Takes at most one message from the subscriber and converts it, returning null when none
        /// arrives. Apart from error events, the message is not deleted here; callers delete it by
        /// passing the result to DeleteMessage.
        /// </summary>
        public ProjectMessageModel ReadProjectMessage()
        {
			if (_sender == null || _receiver == null)
				throw new Exception("Use Connect(true) before calling SendProject");

			Message receivedMsg = _queueSubscriberService.receiveMessage();

			if (receivedMsg == null)
				return null;

			return ConvertGarnoNexMessageToModel(receivedMsg);
        }

        public void DeleteMessage(ProjectMessageModel message)
        {
			if (_sender == null || _receiver == null)
				throw new Exception("Use Connect(true) before calling SendProject");

			// Deletes using the original queue message kept in Source, so the model passed in must
			// come from ReadProjectMessage.
			_queueSubscriberService.deleteMessage(message.Source);
		}

		/// <summary>
		/// Builds a ProjectMessageModel from one queue message. The body is parsed twice: once into
		/// an event for the receiver and once as XML for field lookups. Each field takes the first
		/// element of that name anywhere in the document, matching names without a namespace only.
		/// Absent elements leave the strings null and TranslationPercentage at -1.
		/// </summary>
		private ProjectMessageModel ConvertGarnoNexMessageToModel(Message message)
		{
			ProjectMessageModel returnMessage = new ProjectMessageModel();
			returnMessage.Source = message;

			AbsEvent receivedEvent = AbsEvent.fromXml(message.getBody());

			// Error events are logged and deleted from the queue at once, but conversion continues
			// and still returns a model for them.
			if (receivedEvent.GetType() == typeof(com.garnonex.model.Event.platform.ProcessingError) || receivedEvent.GetType() == typeof(com.garnonex.model.Event.platform.AssetTaskProcessingError))
			{
				_mylog.LogError(((com.garnonex.model.Event.platform.ProcessingError)receivedEvent).getErrorMessage());
				_queueSubscriberService.deleteMessage(message);
			}

			string xml = message.getBody();

			// Depending on the event type, the receiver may download files and send replies as a
			// side effect.
			HandleResult handleResult = _receiver.ReceiveEvent(receivedEvent);
			XDocument parsedMessage = XDocument.Parse(xml);

			_mylog.LogInfo("Event is of type: " + handleResult.Type);
			_mylog.LogInfo("Received an message, Body:\n" + message.getBody());

			var es = parsedMessage.Descendants("projectId");
			var projectId = from c in es select c;
			XElement element2 = projectId.FirstOrDefault();

			if (element2 != null)
			{
				returnMessage.GarnoNexId = element2.Value;
			}

			var es2 = parsedMessage.Descendants("assetId");
			var assetId = from c in es2 select c;
			XElement element3 = assetId.FirstOrDefault();

			if (element3 != null)
			{
				returnMessage.AssetId = element3.Value;
			}

			var es3 = parsedMessage.Descendants("assetNativeId");
			var assetNativeId = from c in es3 select c;
			XElement element4 = assetNativeId.FirstOrDefault();

			if (element4 != null)
			{
				returnMessage.AssetNativeId = element4.Value;
			}

			var es4 = parsedMessage.Descendants("assetTaskId");
			var assetTaskId = from c in es4 select c;
			XElement element5 = assetTaskId.FirstOrDefault();

			if (element5 != null)
			{
				returnMessage.AssetTaskId = element5.Value;
			}

			var es5 = parsedMessage.Descendants("targetLanguageCode");
			var targetLanguageCode = from c in es5 select c;
			XElement element6 = targetLanguageCode.FirstOrDefault();

			if (element6 != null)
			{
				returnMessage.TargetLanguageCode = element6.Value;
			}

			var es6 = parsedMessage.Descendants("translationPercentage");
			var assetPercent = from c in es6 select c;
			XElement element7 = assetPercent.FirstOrDefault();

			if (element7 != null)
			{
				// int.Parse throws on an empty or non-numeric value, which ends the conversion.
				returnMessage.TranslationPercentage = int.Parse(element7.Value);
			}

			returnMessage.XML = handleResult.XML;

			// Classification compares the full type-name strings the receiver stored. Any other
			// event type, errors included, becomes None.
			if (handleResult.Type == typeof(com.garnonex.model.Event.platform.ReviewAssetTask).ToString())
			{
				returnMessage.Type = ProjectMessageModelType.ReadyForReview;
			}
			else if (handleResult.Type == typeof(com.garnonex.model.Event.platform.CompletedProject).ToString())
			{
				returnMessage.Type = ProjectMessageModelType.Completion;
				var es7 = parsedMessage.Descendants("nativeState");
				var assetStatus = from c in es7 select c;
				XElement element8 = assetStatus.FirstOrDefault();
			}
			else if (handleResult.Type == typeof(com.garnonex.model.Event.platform.UpdatedAssetTaskState).ToString())
			{
				returnMessage.Type = ProjectMessageModelType.Update;
				var es7 = parsedMessage.Descendants("notes");
				var comment = from c in es7 select c;
				XElement element8 = comment.FirstOrDefault();

				if (element8 != null)
				{
					string note = element8.Value;						// PBV-3456 Segmentori hitaasti
					// Group 1 captures the digits after the first "PBV-" in the notes; for "PBV-12
					// done" it is "12". Notes without that pattern leave the ID null.
					string pattern = @"PBV-(\d+)";

					if (!String.IsNullOrEmpty(note))
					{
						Match match = Regex.Match(note, pattern);

						if (match.Success && match.Groups.Count > 1)
						{
							returnMessage.FreewayID = match.Groups[1].Value;
						}
					}
				}
			}
			else
			{
				returnMessage.Type = ProjectMessageModelType.None;
			}

			return returnMessage;
		}

		/// <summary>
		/// Drains the queue, receiving until receiveMessage returns null, and runs every message
		/// through the receiver. Only results whose projectId matches id are kept. Matching state
		/// updates set Updated, Status and PercentDone, and a later one overwrites an earlier one.
		/// No message is deleted in this loop; CanDeleteMessage only triggers a log line. An
		/// exception is logged and rethrown, which ends the drain early.
		/// </summary>
		public ReadProjectModel ReadProject(string id)
		{
			if (_sender == null)
				throw new Exception("Use Connect(true) before calling SendProject");

			ReadProjectModel projectModel = new ReadProjectModel();

			_mylog.LogInfo("Check SQS message for Translated Item. Start at " + DateTime.Now.ToString() +  "\t");
			Message receivedMsg = _queueSubscriberService.receiveMessage();

			while (receivedMsg != null)
			{
				try
				{
					AbsEvent receivedEvent = AbsEvent.fromXml(receivedMsg.getBody());
					string xml = receivedMsg.getBody();

					// Messages from other projects also pass through the receiver, so their review
					// events trigger downloads and replies here too.
					HandleResult handleResult = _receiver.ReceiveEvent(receivedEvent);
					XDocument parsedMessage = XDocument.Parse(xml);

					if (matchesThisProject(parsedMessage, id))
					{
						projectModel.HandleResults.Add(handleResult);
						handleResult.CanDeleteMessage = true;		// Delete when message belongs to this project
					}

					_mylog.LogInfo("Event is of type: " + handleResult.Type);
					_mylog.LogInfo("Received an message, Body:\n" + receivedMsg.getBody());

					if (handleResult.Type == typeof(com.garnonex.model.Event.platform.CompletedProject).ToString())
					{
					}
					else if (handleResult.Type == typeof(com.garnonex.model.Event.platform.UpdatedAssetTaskState).ToString())
					{
						if (matchesThisProject(parsedMessage, id))
						{
							projectModel.Updated = true;
							var es = parsedMessage.Descendants("nativeState");
							var assetStatus = from c in es select c;
							XElement element = assetStatus.FirstOrDefault();
							var es2 = parsedMessage.Descendants("translationPercentage");
							var assetPercent = from c in es2 select c;
							XElement element2 = assetPercent.FirstOrDefault();

							if (element != null)
							{
								projectModel.Status = element.Value;
							}

							if (element2 != null)
							{
								projectModel.PercentDone = int.Parse(element2.Value);
							}
						}
					}

					if (handleResult.CanDeleteMessage)
					{
						_mylog.LogInfo("Message handled, so it can be deleted from queue.");
					}

					if (!handleResult.Success)
					{
						_mylog.LogInfo("Event handling error.\nError Message:" + handleResult.ErrorMessage);
					}
				}
				catch (Exception ex)
				{
					_mylog.LogError("ReadProject failed", ex);
					throw;
				}

				receivedMsg = _queueSubscriberService.receiveMessage();
			}

			return projectModel;
		}

		/// <summary>
		/// Returns true only when the first projectId element is non-empty and equal to projectId
		/// after ToLower on both sides, so "AbC1" matches "abc1". A missing or empty element gives
		/// false.
		/// </summary>
		private bool matchesThisProject(XDocument xdoc, string projectId)
		{
			var es = xdoc.Descendants("projectId");
			var queryProjectId = from c in es select c;
			XElement foundProjectId = queryProjectId.FirstOrDefault();

			if (foundProjectId != null && !String.IsNullOrEmpty(foundProjectId.Value) && foundProjectId.Value.ToLower() == projectId.ToLower())
			{
				return true;
			}

			return false;
		}

		// Heartbeat
		public static void SendHeartbeat(string sourceXml, string targetXml, HeartBeat heartBeat)
		{
			// Repeats Connect's setup for a sender created on each call and shares no instance
			// fields, so it runs without Connect. Only the publisher is built, since nothing is
			// read.
			ConnectionContext context = new ConnectionContext(false);
			context.load();

			sourceXml = RemoveWhitespace(sourceXml);
			targetXml = RemoveWhitespace(targetXml);

			SourceAccountProvider sourceAccount = new SourceAccountProvider(sourceXml);
			TargetAccountProvider targetAccount = new TargetAccountProvider(targetXml);

			Account account = sourceAccount.get();
			StorageClientServiceS3 storageClientService = new StorageClientServiceS3();
			storageClientService.setPublicKey(account.getPublicKey());
			storageClientService.setPrivateKey(account.getPrivateKey());
			storageClientService.setStorageBucket(account.getStorageBucket());

			QueuePublisherServiceSQS queuePublisherService = new QueuePublisherServiceSQS();
			queuePublisherService.setPublicKey(account.getPublicKey());
			queuePublisherService.setPrivateKey(account.getPrivateKey());
			queuePublisherService.setEndpoint(account.getQueueEndpoint());

			new ProducerSender(context, sourceAccount, targetAccount, queuePublisherService, storageClientService).sendEvent(heartBeat);
		}
	}
}
