/*
 * Six custom property list types are registered with the CMS, one for each commerce asset kind:
 * catalog, generic node, product, package, bundle and variant. Each derives from PropertyList<T>,
 * and its element type carries a single PropertyName that editors pick from a dropdown. The
 * dropdown for each element type is filled by a matching selection factory in
 * DdsPropertySelectionQuery.cs. Every constructor resolves a JSON serializer from the injected
 * ObjectSerializerFactory and keeps it in a readonly field.
 */
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.Framework.Serialization;
using EPiServer.Framework.Serialization.Internal;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;

namespace Garveno.Translate
{
	/// <summary>
	/// The list stores CatalogRestrictionProperties entries, so each row's PropertyName choices
	/// come from CatalogPropertySelectionFactory.
	/// </summary>
	[PropertyDefinitionTypePlugIn(DisplayName = "Commerce catalog restriction properties List")]
	public class CatalogRestrictionListProperty : PropertyList<CatalogRestrictionProperties>
	{
		/// <summary>
		/// Set once in the constructor and not reassigned afterwards, because the field is
		/// readonly.
		/// </summary>
		private readonly IObjectSerializer _objectSerializer;
		/// <summary>
		/// Injected&lt;T&gt; resolves the factory from the service locator when .Service is first
		/// read, so the class needs no constructor parameters.
		/// </summary>
		private Injected<ObjectSerializerFactory> _objectSerializerFactory;

		public CatalogRestrictionListProperty()
		{
			// The serializer is looked up by the "application/json" MIME type. The other five list
			// classes repeat this same step.
			_objectSerializer = _objectSerializerFactory.Service.GetSerializer("application/json");
		}
	}

	[PropertyDefinitionTypePlugIn(DisplayName = "Commerce Generic node restriction properties List")]
	public class GenericNodeRestrictionListProperty : PropertyList<GenericNodeRestrictionProperties>
	{
		private readonly IObjectSerializer _objectSerializer;
		private Injected<ObjectSerializerFactory> _objectSerializerFactory;

		public GenericNodeRestrictionListProperty()
		{
			_objectSerializer = _objectSerializerFactory.Service.GetSerializer("application/json");
		}
	}

	[PropertyDefinitionTypePlugIn(DisplayName = "Commerce product restriction properties List")]
	public class ProductRestrictionListProperty : PropertyList<ProductRestrictionProperties>
	{
		private readonly IObjectSerializer _objectSerializer;
		private Injected<ObjectSerializerFactory> _objectSerializerFactory;

		public ProductRestrictionListProperty()
		{
			_objectSerializer = _objectSerializerFactory.Service.GetSerializer("application/json");
		}
	}

	[PropertyDefinitionTypePlugIn(DisplayName = "Commerce catalog restriction properties List")]
	public class PackageRestrictionListProperty : PropertyList<PackageRestrictionProperties>
	{
		private readonly IObjectSerializer _objectSerializer;
		private Injected<ObjectSerializerFactory> _objectSerializerFactory;

		public PackageRestrictionListProperty()
		{
			_objectSerializer = _objectSerializerFactory.Service.GetSerializer("application/json");
		}
	}

	[PropertyDefinitionTypePlugIn(DisplayName = "Commerce catalog restriction properties List")]
	public class BundleRestrictionListProperty : PropertyList<BundleRestrictionProperties>
	{
		private readonly IObjectSerializer _objectSerializer;
		private Injected<ObjectSerializerFactory> _objectSerializerFactory;

		public BundleRestrictionListProperty()
		{
			_objectSerializer = _objectSerializerFactory.Service.GetSerializer("application/json");
		}
	}

	[PropertyDefinitionTypePlugIn(DisplayName = "Commerce catalog restriction properties List")]
	public class VariantRestrictionListProperty : PropertyList<VariantRestrictionProperties>
	{
		private readonly IObjectSerializer _objectSerializer;
		private Injected<ObjectSerializerFactory> _objectSerializerFactory;

		public VariantRestrictionListProperty()
		{
			_objectSerializer = _objectSerializerFactory.Service.GetSerializer("application/json");
		}
	}
}
