/*
 * Supplies an editor selection list of two storage options, each labelled with the text from
 * GetEnumDescription and valued by the enum's integer as a string.
 */
using System.Collections.Generic;
using EPiServer.Shell.ObjectEditing;
using FenbeRio.EPiServer.Workspace.Helpers;

namespace Garveno.Translate
{
	public class TranslationStorageSelectionFactory : ISelectionFactory
	{
		public IEnumerable<ISelectItem> GetSelections(ExtendedMetadata metadata)
		{
			// Builds a new array on every call, always in the same order: TusClient first, then
			// FmsUpload.
			return new ISelectItem[]
			{
				new SelectItem
				{
					Text = StorageSetting.TusClient.GetEnumDescription(),
					Value = ((int)StorageSetting.TusClient).ToString()
				},
				new SelectItem
				{
					Text = StorageSetting.FmsUpload.GetEnumDescription(),
					Value = ((int)StorageSetting.FmsUpload).ToString()
				}
			};
		}
	}
}
