/*
 * Carries the settings of one list or site field as a serializable data contract, so that field
 * metadata can pass between processes as plain values. Every property is a DataMember. The common
 * field properties come first, followed by groups specific to choice, currency and lookup fields.
 */
namespace Talnelio.Common.SPS2007Handler.ContentTypes
{
	using System;
	using System.Collections.Specialized;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;

	/// <summary>
	/// Only members marked DataMember are serialized, and each one uses its property name as its
	/// element name, so renaming a property changes the data exchanged with the other side.
	/// </summary>
	[DataContract]
	public class SPFieldData
	{
		[ DataMember() ]
		public string AggregationFunction { get; set; }
		/// <summary>
		/// Nullable, unlike the other flags, so a missing value can be told apart from false.
		/// </summary>
		[ DataMember() ]
		public bool? AllowDeletion { get; set; }
		[ DataMember() ]
		public string AuthoringInfo { get; set; }
		[ DataMember() ]
		[ SPProperty() ]
		public Boolean CanBeDisplayedInEditForm { get; set; }
		[ DataMember() ]
		public Boolean CanToggleHidden { get; set; }
		[ DataMember() ]
		public string DefaultFormula { get; set; }
		[ DataMember() ]
		public string DefaultValue { get; set; }
		[ DataMember() ]
		public string Description { get; set; }
		[ DataMember() ]
		public string Direction { get; set; }
		[ DataMember() ]
		public string DisplaySize { get; set; }
		[ DataMember() ]
		public string FieldValueType { get; set; }
		[ DataMember() ]
		public Boolean Filterable { get; set; }
		[ DataMember() ]
		public Boolean FilterableNoRecurrence { get; set; }
		[ DataMember() ]
		public Boolean FromBaseType { get; set; }
		[ DataMember() ]
		public string Group { get; set; }
		[ DataMember() ]
		public bool Hidden { get; set; }
		[ DataMember() ]
		public string IMEMode { get; set; }
		[ DataMember() ]
		public Guid Id { get; set; }
		[ DataMember() ]
		public Boolean Indexed { get; set; }
		[ DataMember() ]
		public string InternalName { get; set; }
		[ DataMember() ]
		public string JumpToField { get; set; }
		[ DataMember() ]
		public Boolean NoCrawl { get; set; }
		[ DataMember() ]
		public string PIAttribute { get; set; }
		[ DataMember() ]
		public string PITarget { get; set; }
		[ DataMember() ]
		public string PreviewValueTyped { get; set; }
		[ DataMember() ]
		public string PrimaryPIAttribute { get; set; }
		[ DataMember() ]
		public string PrimaryPITarget { get; set; }
		[ DataMember() ]
		public Boolean PushChangesToLists { get; set; }
		[ DataMember() ]
		public Boolean ReadOnlyField { get; set; }
		[ DataMember() ]
		public string RelatedField { get; set; }
		[ DataMember() ]
		public Boolean Reorderable { get; set; }
		[ DataMember() ]
		public bool Required { get; set; }
		/// <summary>
		/// SchemaXml holds the field definition as a raw XML string, and nothing here parses it.
		/// </summary>
		[ DataMember() ]
		public string SchemaXml { get; set; }
		[ DataMember() ]
		public string Scope { get; set; }
		[ DataMember() ]
		public Boolean Sealed { get; set; }
		[ DataMember() ]
		public Boolean ShowInVersionHistory { get; set; }
		[ DataMember() ]
		public Boolean Sortable { get; set; }
		[ DataMember() ]
		public string SourceId { get; set; }
		[ DataMember() ]
		public string StaticName { get; set; }
		[ DataMember() ]
		public string Title { get; set; }
		[ DataMember() ]
		public string TranslationXml { get; set; }
		[ DataMember() ]
		public string Type { get; set; }
		[ DataMember() ]
		public string TypeAsString { get; set; }
		[ DataMember() ]
		public string TypeDisplayName { get; set; }
		[ DataMember() ]
		public string TypeShortDescription { get; set; }
		[ DataMember() ]
		public Boolean UsedInWebContentTypes { get; set; }
		/// <summary>
		/// Version is a plain int, so an unset value is serialized as 0.
		/// </summary>
		[ DataMember() ]
		public int Version { get; set; }
		[ DataMember() ]
		public string XPath { get; set; }

		#region SPFieldChoice

		/// <summary>
		/// Choices is a StringCollection, so when nothing sets it, it is serialized as null rather
		/// than as an empty list.
		/// </summary>
		[ DataMember() ]
		[ SPProperty() ]
		public StringCollection Choices { get; set; }
		[ DataMember() ]
		[ SPProperty() ]
		public Boolean FillInChoice { get; set; }
		
		#endregion

		#region SPFieldCurrency

		/// <summary>
		/// As a value type, this is sent as 0 when nothing sets it, for example on a field that is
		/// not a currency field.
		/// </summary>
		[ DataMember() ]
		[ SPProperty() ]
		public int CurrencyLocaleId { get; set; }
		
		#endregion

		#region SPFieldLookup

		/// <summary>
		/// LookupList is a string, while the web that holds the list is identified by the Guid in
		/// LookupWebId.
		/// </summary>
		[ DataMember() ]
		[ SPProperty() ]
		public string LookupList { get; set; }
		[ DataMember() ]
		[ SPProperty() ]
		public string LookupField { get; set; }
		[ DataMember() ]
		[ SPProperty() ]
		public Guid LookupWebId { get; set; }
		
		#endregion

	}
}
