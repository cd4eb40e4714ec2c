/*
 * Builds the choices editors use when they restrict content properties, and defines the element
 * types and dropdown factories for the commerce restriction lists. PropertySelectionQuery builds
 * its items once, in its constructor. It walks every page and block content type, keeps only
 * language-specific property definitions, and turns each one into a "name - type" item.
 * GetSelectItems then removes the properties already recorded on the first Workspace under the
 * root page and puts a blank entry first. Each remaining class pair binds a PropertyName dropdown
 * to CommerceHelper.GetSelections for one commerce asset type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ObjectEditing;
using System.ComponentModel.DataAnnotations;
using EPiServer;

namespace Garveno.Translate
{
	/// <summary>
	/// Registered as the ISelectionQuery implementation, which serves search-as-you-type lookups in
	/// edit mode.
	/// </summary>
	[ServiceConfiguration(typeof(ISelectionQuery))]
	public class PropertySelectionQuery : ISelectionQuery
	{
		/// <summary>
		/// Filled once per instance, so content types or workspace restrictions changed after
		/// construction do not show up in this instance.
		/// </summary>
		private readonly List<SelectItem> _items;

		public PropertySelectionQuery()
		{
			_items = GetSelections();
		}

		public IEnumerable<ISelectItem> GetItems(string query)
		{
			// Matches the start of Text without regard to case, so "ti" matches "Title -
			// Ns.MyBlock". An empty query matches every item, including the blank one.
			return _items.Where(i => i.Text.StartsWith(query, StringComparison.OrdinalIgnoreCase));
		}

		public ISelectItem GetItemByValue(string value)
		{
			// The comparison is exact and case-sensitive, and it checks Value, not Text. If
			// nothing matches, the result is null. An empty string returns the blank entry when
			// that entry is present.
			return _items.FirstOrDefault(i => (i.Value).Equals(value));
		}

		private List<SelectItem> GetSelections()
		{
			// Content types whose model does not derive from BlockData or PageData are skipped.
			// Types with no language-specific property drop out before the flattening step. For
			// example, a block Ns.MyBlock with property "Heading" and EditCaption "Title" gives
			// Text "Title - Ns.MyBlock" and Value "Heading - Ns.MyBlock". When EditCaption is
			// null, Name is used for the Text instead.
			var contentTypes = ServiceLocator.Current.GetInstance<IContentTypeRepository>().List()
				.Where(x => (typeof(BlockData).IsAssignableFrom(x.ModelType) || typeof(PageData).IsAssignableFrom(x.ModelType))).ToList()
				.Select(c => new
				{
					c,
					listOfLanguageSpecificProperties = c.PropertyDefinitions.Where(x => x.LanguageSpecific)?.ToList()
				})
				.Where(a => a.listOfLanguageSpecificProperties.Any())
				.SelectMany(a => a.listOfLanguageSpecificProperties, (a, prop) => new { a, prop })
				.Select(a => new { a, displayName = a.prop.EditCaption ?? a.prop.Name })
				.Select(a => new SelectItem
				{
					Text = (a.displayName + " - " + a.a.a.c.ModelType.FullName),
					Value = (a.a.prop.Name + " - " + a.a.a.c.ModelType.FullName)
				});

			// The sequence is materialised into a list before filtering, so the repository query
			// runs only once.
			return GetSelectItems(contentTypes.ToList());
		}

		private static List<SelectItem> GetSelectItems(List<SelectItem> items)
		{
			// The workspace is the first child of the root page of type Workspace. If there is
			// none, restrictionList is null and no filtering happens.
			var workSpaceRoot = ServiceLocator.Current.GetInstance<IContentRepository>()
				.GetChildren<Workspace>(ContentReference.RootPage).FirstOrDefault();

			// Stored restriction names must use the same "Name - FullTypeName" form as Value, or
			// they will not exclude anything.
			var restrictionList = workSpaceRoot?.ContentDataRestrictionPropertyList?.Select(x => x.PropertyName).ToList();
			// The blank entry comes first so an editor can clear the selection.
			var propertyData = new List<SelectItem>
			{
				new SelectItem
				{
					Text = string.Empty,
					Value = string.Empty
				}
			};

			// With no candidate properties, only the blank entry is returned.
			if (items == null || !items.Any())
			{
				return propertyData;
			}
			
			if (restrictionList != null && restrictionList.Any())
			{
				// An item is kept only when its Value equals none of the stored names. For
				// example, if "Heading - Ns.MyBlock" is stored, that item is removed. Kept items
				// are copied into new SelectItem instances.
				propertyData.AddRange((items.Where(p => restrictionList.All(s => s != p.Value.ToString()))
					.Select(item => new SelectItem()
					{
						Text = item.Text,
						Value = item.Value
					})));
				return propertyData;
			}

			// When no restrictions are stored, the original items are returned without the leading
			// blank entry.
			return items;
		}
	}

	/// <summary>
	/// This is the element type of CatalogRestrictionListProperty. SelectOne renders PropertyName
	/// as a single-choice dropdown.
	/// </summary>
	public class CatalogRestrictionProperties
	{
		[SelectOne(SelectionFactoryType = typeof(CatalogPropertySelectionFactory))]
		[Display(Name = "Property Name")]
		public string PropertyName { get; set; }
	}

	/// <summary>
	/// A new CommerceHelper is created on every call and asked for Catalog property choices. The
	/// metadata argument is not used.
	/// </summary>
	public class CatalogPropertySelectionFactory : EPiServer.Shell.ObjectEditing.ISelectionFactory
	{
		public IEnumerable<EPiServer.Shell.ObjectEditing.ISelectItem> GetSelections(ExtendedMetadata metadata)
		{
			return
				new FenbeRio.Workspace.Helpers.CommerceHelper().GetSelections(FenbeRio.EPiServer.Workspace.Models.Enum.CommerceAssetType.Catalog);
		}
	}
	/// <summary>
	/// The generic node pairing of element type and factory. It asks CommerceHelper for NodeContent
	/// choices.
	/// </summary>
	public class GenericNodeRestrictionProperties
	{
		[SelectOne(SelectionFactoryType = typeof(GenericNodePropertySelectionFactory))]
		[Display(Name = "Property Name")]
		public string PropertyName { get; set; }
	}

	public class GenericNodePropertySelectionFactory : EPiServer.Shell.ObjectEditing.ISelectionFactory
	{
		public IEnumerable<EPiServer.Shell.ObjectEditing.ISelectItem> GetSelections(ExtendedMetadata metadata)
		{
			return
				new FenbeRio.Workspace.Helpers.CommerceHelper().GetSelections(FenbeRio.EPiServer.Workspace.Models.Enum.CommerceAssetType.NodeContent);
		}
	}
	/// <summary>
	/// The product pairing, backed by the Product asset type.
	/// </summary>
	public class ProductRestrictionProperties
	{
		[SelectOne(SelectionFactoryType = typeof(ProductPropertySelectionFactory))]
		[Display(Name = "Property Name")]
		public string PropertyName { get; set; }
	}

	public class ProductPropertySelectionFactory : EPiServer.Shell.ObjectEditing.ISelectionFactory
	{
		public IEnumerable<EPiServer.Shell.ObjectEditing.ISelectItem> GetSelections(ExtendedMetadata metadata)
		{
			return
				new FenbeRio.Workspace.Helpers.CommerceHelper().GetSelections(FenbeRio.EPiServer.Workspace.Models.Enum.CommerceAssetType.Product);
		}
	}
	/// <summary>
	/// The package pairing, backed by the Package asset type.
	/// </summary>
	public class PackageRestrictionProperties
	{
		[SelectOne(SelectionFactoryType = typeof(PackagePropertySelectionFactory))]
		[Display(Name = "Property Name")]
		public string PropertyName { get; set; }
	}

	public class PackagePropertySelectionFactory : EPiServer.Shell.ObjectEditing.ISelectionFactory
	{
		public IEnumerable<EPiServer.Shell.ObjectEditing.ISelectItem> GetSelections(ExtendedMetadata metadata)
		{
			return
				new FenbeRio.Workspace.Helpers.CommerceHelper().GetSelections(FenbeRio.EPiServer.Workspace.Models.Enum.CommerceAssetType.Package);
		}
	}
	/// <summary>
	/// The bundle pairing, backed by the Bundle asset type.
	/// </summary>
	public class BundleRestrictionProperties
	{
		[SelectOne(SelectionFactoryType = typeof(BundlePropertySelectionFactory))]
		[Display(Name = "Property Name")]
		public string PropertyName { get; set; }
	}

	public class BundlePropertySelectionFactory : EPiServer.Shell.ObjectEditing.ISelectionFactory
	{
		public IEnumerable<EPiServer.Shell.ObjectEditing.ISelectItem> GetSelections(ExtendedMetadata metadata)
		{
			return
				new FenbeRio.Workspace.Helpers.CommerceHelper().GetSelections(FenbeRio.EPiServer.Workspace.Models.Enum.CommerceAssetType.Bundle);
		}
	}
	/// <summary>
	/// The variant pairing, backed by the Variant asset type.
	/// </summary>
	public class VariantRestrictionProperties
	{
		[SelectOne(SelectionFactoryType = typeof(VariantPropertySelectionFactory))]
		[Display(Name = "Property Name")]
		public string PropertyName { get; set; }
	}

	public class VariantPropertySelectionFactory : EPiServer.Shell.ObjectEditing.ISelectionFactory
	{
		public IEnumerable<EPiServer.Shell.ObjectEditing.ISelectItem> GetSelections(ExtendedMetadata metadata)
		{
			return
				new FenbeRio.Workspace.Helpers.CommerceHelper().GetSelections(FenbeRio.EPiServer.Workspace.Models.Enum.CommerceAssetType.Variant);
		}
	}
}
