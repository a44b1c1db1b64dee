/*
 * Describes how a web part of one type and assembly maps to another, with per-property entries, a
 * fixer name, and string suggestions, and supports copying.
 */
using System;
using System.Runtime.Serialization;
using Talnelio.Common.Collection;

namespace Talnelio.Common.SPS2007Handler
{
	[Serializable]
	[DataContract(Name = "WebPartMappingEntry", Namespace = "http://schemas.datacontract.org/2004/07/Talnelio.Common.SPS2007Handler")]
	public class WebPartMappingEntry : ICloneable
	{
		public WebPartMappingEntry()
		{
		}
		/// <summary>
		/// This constructor always starts with an empty Suggestions dictionary and leaves System
		/// and Fixer null.
		/// </summary>
		public WebPartMappingEntry(bool autoPopulate, string sourceType, string targetType, string sourceAssembly, string targetAssembly, PropertyEntry[] properties)
		{
			AutoPopulate = autoPopulate;
			SourceType = sourceType;
			TargetType = targetType;
			SourceAssembly = sourceAssembly;
			TargetAssembly = targetAssembly;
			Properties = properties;

			Suggestions = new SerializableDictionary<string, string>();
		}

		[DataMember]
		public string System { get; set; }

		[DataMember]
		public string SourceType { get; set; }

		[DataMember]
		public string TargetType { get; set; }

		[DataMember]
		public string SourceAssembly { get; set; }

		[DataMember]
		public string TargetAssembly { get; set; }

		[DataMember]
		public string Fixer { get; set; }

		[DataMember]
		public bool AutoPopulate { get; set; }

		[DataMember]
		public PropertyEntry[] Properties { get; set; }

		[DataMember]
		public SerializableDictionary<string, string> Suggestions { get; set; }

		public object Clone()
		{
			// System is not passed on, so the clone's System is null.
			WebPartMappingEntry clone = new WebPartMappingEntry(AutoPopulate, SourceType, TargetType, SourceAssembly, TargetAssembly,
			                                                    new PropertyEntry[Properties.Length]);
			// The clone gets its own array but holds the same PropertyEntry instances, so changing
			// an entry through one mapping is seen through the other.
			for (int i = 0; i < Properties.Length; ++i)
			{
				clone.Properties[i] = Properties[i];
			}
			clone.Fixer = Fixer;
			// Copies key by key into the clone's own dictionary, so later adds or removals on
			// either side do not affect the other.
			foreach (var suggestion in Suggestions)
			{
				clone.Suggestions[suggestion.Key] = suggestion.Value;
			}
			return clone;
		}
	}

	/// <summary>
	/// Maps one source property to a target property, with a handling string and a value mapping
	/// file name.
	/// </summary>
	[Serializable]
	public class PropertyEntry : ICloneable
	{
		public string SourceProperty { get; set; }
		public string TargetProperty { get; set; }
		public string Handling { get; set; }
		public string ValueMappingFile { get; set; }

		/// <summary>
		/// Copies all four strings; because strings are immutable, the copy is fully independent.
		/// </summary>
		public object Clone()
		{
			return new PropertyEntry{
				SourceProperty = SourceProperty,
				TargetProperty = TargetProperty,
				Handling = Handling,
				ValueMappingFile = ValueMappingFile
			};
		}

	}
}
