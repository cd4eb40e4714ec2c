/*
 * Two edit-mode dropdown sources. AlowProviderSelectionFactory lists translation providers from
 * the first Workspace under the root page. It prefers the workspace's stored LionProviders and
 * otherwise fetches the providers through ConnectorHelper. AutoPublishSelectionFactory offers two
 * fixed choices, and each choice's text is also its stored value.
 */
using FenbeRio.Optimizely.Workspace.Helpers;
using EPiServer.Core;
using EPiServer.Framework.Blobs;
using System.Collections.Generic;
using System.Linq;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using ExtendedMetadata = EPiServer.Shell.ObjectEditing.ExtendedMetadata;
using System.ComponentModel.DataAnnotations;
using EPiServer;
using EPiServer.Logging.Compatibility;
using FenbeRio.Optimizely.ContentApi.Models;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;
using FenbeRio.EPiServer.Workspace.Models.Enum;
using FenbeRio.Workspace.Helpers;
using Exception = System.Exception;
using Microsoft.Extensions.Logging;

namespace Garveno.Translate
{
	public class AlowProviderSelectionFactory : ISelectionFactory
	{
		/// <summary>
		/// Static, so every instance shares one lazily resolved logger.
		/// </summary>
		private static readonly Injected<ILogger<AlowProviderSelectionFactory>> _logger;

		public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
		{
			// This lookup runs outside the try block, so any exception it raises reaches the
			// caller instead of the catch.
			var workSpaceRoot = ServiceLocator.Current.GetInstance<IContentRepository>()
				   .GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();
			var providerList = new List<SelectItem>();
			try
			{
				if (workSpaceRoot?.LionProviders != null && workSpaceRoot.LionProviders.Any())
				{
					foreach (var provider in workSpaceRoot.LionProviders)
					{
						// Entries are deduplicated by ProviderId, so if two entries share "p1",
						// only the first is kept. The label is OtherName, or Fullname when
						// OtherName is empty.
						if (!providerList.Any(p => (string)p.Value == provider.ProviderId))
							providerList.Add(new SelectItem
							{
								Text = string.IsNullOrEmpty(provider.OtherName) ? provider.Fullname : provider.OtherName,
								Value = provider.ProviderId
							});
					}

					return providerList;
				}

				// The asynchronous call blocks until it completes. This path runs only when no
				// stored providers exist, and workSpaceRoot may be null here.
				var providers = ConnectorHelper.GetTranslationProviders(workSpaceRoot).GetAwaiter().GetResult();
				foreach (var provider in providers)
				{
					providerList.Add(new SelectItem
					{
						Text = provider.ProviderName,
						Value = provider.ProviderId
					});
				}

				return providerList;
			}
			catch (Exception ex)
			{
				// Any failure is logged, and the items gathered so far are returned, so the
				// dropdown shows a partial or empty list.
				_logger.Service.LogError(ex, "Failed to load translation providers.");
				return providerList;
			}
		}
	}

	public class AutoPublishSelectionFactory : ISelectionFactory
	{
		public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
		{
			return new List<SelectItem>
			{
				new SelectItem{ Text = "When any language is imported", Value = "When any language is imported"},
				new SelectItem{ Text = "When all languages are imported", Value = "When all languages are imported"},
			};
		}
	}
}
