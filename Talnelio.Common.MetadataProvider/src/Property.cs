/*
 * Describes one file property by name, display name, value kind and source. Property is the key
 * type of the providers' property dictionaries, and since it does not override Equals, keys match
 * by reference.
 */
using System;

namespace Talnelio.Common.MetadataProvider
{
	[System.Diagnostics.DebuggerDisplay("{Name} ({Type})")]
	public class Property
	{
		#region Members
		private PropertyType _type;
		private string _name;
		private string _displayName;
		private string _source;
		#endregion

		/// <summary>
		/// Strings start empty rather than null, and Type keeps its default, Bool, which is the
		/// enum's first member.
		/// </summary>
		public Property()
		{
			_name = string.Empty;
			_displayName = string.Empty;
			_source = string.Empty;
		}

		public Property(string name, string displayName, PropertyType type, string source)
		{
			_type = type;
			_name = name;
			_displayName = displayName;
			_source = source;
		}

		#region Properties
		public PropertyType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string DisplayName
		{
			get { return _displayName; }
			set { _displayName = value; }
		}

		public string Source
		{
			get { return _source; }
			set { _source = value; }
		}
		#endregion
	}
}
