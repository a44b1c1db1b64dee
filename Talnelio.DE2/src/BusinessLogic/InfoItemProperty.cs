/*
 * Represents one metadata property of an info item: its name and display name, description, type,
 * choice list, default value, permission flags and a string-keyed bag of extra data. Every
 * constructor overload chains into the fullest one. That constructor turns DateOnly into DateTime
 * plus an extra-data marker, records the hidden flag, and converts the default value to the CLR
 * type derived from the property type. Many setters compare against the current value and raise
 * Modified so an owning property set can react. Some setters first consult the owning set's info
 * store for read-only or choice-in-use rules. The class also scores how well two properties match,
 * tests them for similarity, validates values into user-facing error messages, strips GUID
 * suffixes from names, and clones a property detached from its set and its listeners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Linq;

using Talnelio.Common;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.BusinessLogic
{
	[DebuggerDisplay("{Name} ({PropertyType})")]
	public class InfoItemProperty : ICloneable
	{
		protected string _name;
		protected string _displayName;
		protected string _description;
		/// <summary>
		/// Stays -1 until Order is assigned.
		/// </summary>
		protected int _order = -1;
		protected PropertyType _type;
		/// <summary>
		/// This field and the three looking-at fields below are reset to null on every SetExtraData
		/// call, so anything cached in them is invalidated whenever extra data is written.
		/// </summary>
		protected string _propertyTypeFromXML = null;
		protected bool _isList;
		protected List<string> _listValues;
		/// <summary>
		/// Created non-null so GetExtraData and SetExtraData need no null checks. The keys read in
		/// this class are "PropertyDateAndTimeEntry", "Hidden", "PropertyMaxTextLengthEntry",
		/// "PropertyMaxIntegerEntry" and "PropertyMinIntegerEntry".
		/// </summary>
		protected Dictionary<string, string> _extraData = new Dictionary<string, string>();
		protected bool _canAddValues;
		protected bool _canBeEmpty;
		protected bool _canBeDeleted = true;
		protected bool _canBeModified = true;
		protected bool _canChangeValue = true;
		protected InfoItemPropertySet _propertySet;
		/// <summary>
		/// When true, SetName and FallBackToChoiceProperty throw unless the owning set's store is
		/// committing.
		/// </summary>
		protected bool _readOnly = false;
		/// <summary>
		/// Defaults to true; IsUsersOnlyProperty reads and writes it for every property type.
		/// </summary>
		private bool _isUsersOnlyProperty = true;
		protected bool _allowMultipleValues;
		protected bool _builtInProperty;
		protected bool _isNewlyAddedMissingProperty;
		protected int _id = 0;
		protected bool _isHidden;
		protected object _defaultValue;

		protected string _webLookingAt = null;
		protected string _idOfListLookingAt = null;
		protected string _propertyLookingAt = null;

		/// <summary>
		/// The shorter overloads fill in defaults: no display name, and deletable, modifiable and
		/// changeable all true. They also give not built-in, not hidden, not a list, no choices, no
		/// added values, not allowed empty, and no default value.
		/// </summary>
		public InfoItemProperty(string name, string description, PropertyType type)
			: this(name, null, description, type)
		{
		}

		public InfoItemProperty(string name, string description, PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue)
			: this(name, null, description, type, canBeDeleted, canBeModified, canChangeValue)
		{
		}

		public InfoItemProperty(string name, string displayName, string description, PropertyType type)
			: this(name, displayName, description, type, true, true, true)
		{
		}

		public InfoItemProperty(string name, string displayName, string description, PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue)
			: this(name, displayName, description, type, canBeDeleted, canBeModified, canChangeValue, false)
		{
		}

		public InfoItemProperty(string name, string displayName, string description, PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue, bool builtInProperty)
			: this(name, displayName, description, type, canBeDeleted, canBeModified, canChangeValue, builtInProperty, false)
		{
		}

		/// <summary>
		/// Passes false for isList, canAddValues and canBeEmpty. IsList is computed from the type
		/// alone, so the isList argument never affects it.
		/// </summary>
		public InfoItemProperty(string name, string displayName, string description, PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue, bool builtInProperty, bool isHidden)
			: this(name, displayName, description, type, canBeDeleted, canBeModified, canChangeValue, false, null, false, false, builtInProperty, isHidden)
		{
		}

		public InfoItemProperty(string name, string displayName, string description, PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue, bool isList,
			List<string> listValues, bool canAddValues, bool canBeEmpty, bool builtInProperty, bool isHidden)
			: this(name, displayName, description, type, canBeDeleted, canBeModified, canChangeValue, isList, listValues, canAddValues, canBeEmpty, builtInProperty, isHidden, null)
		{
		}

		public InfoItemProperty(string name, string displayName, string description, PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue, bool isList,
			List<string> listValues, bool canAddValues, bool canBeEmpty, bool builtInProperty, bool isHidden, object defaultValue)
		{
			// Runs before any property set is attached, so the read-only guard cannot fire. No
			// Modified subscribers exist yet, so the raised event reaches nobody.
			this.SetName(name);
			// Without a display name, DisplayName falls back to the name. A whitespace-only
			// display name throws ArgumentException from SetDisplayName.
			if (displayName != null)
				this.SetDisplayName(displayName);
			this._description = description == null ? null : description.Trim();
			this._type = type;
			this._isList = isList;
			// An empty list is stored as null, so "no choices" has a single representation.
			// IsLegalValue then returns false, and IsValidValue skips its choice check.
			if (listValues != null && listValues.Count == 0)
				this._listValues = null;
			else
				this._listValues = listValues;
			this._canAddValues = canAddValues;
			this._canBeEmpty = canBeEmpty;
			this._canBeDeleted = canBeDeleted;
			this._canBeModified = canBeModified; ;
			this._canChangeValue = canChangeValue; ;
			this._builtInProperty = builtInProperty;
			this._isHidden = isHidden;
			// After construction, Type never reports DateOnly. Such a property becomes DateTime
			// and carries the "PropertyDateAndTimeEntry" extra-data entry instead.
			if (_type == PropertyType.DateOnly)
			{
				SetExtraData("PropertyDateAndTimeEntry", PropertyDateAndTime.DateOnly.ToString());
				_type = PropertyType.DateTime;
			}
			if (isHidden)
				SetExtraData("Hidden", bool.TrueString);

			// Null, DBNull and empty-string defaults all leave _defaultValue null.
			if (defaultValue != null && defaultValue != DBNull.Value)
			{
				if (!(defaultValue is string) || !string.IsNullOrEmpty((string)defaultValue))
				{
					try
					{
						// Read inside the try because SystemType throws DEUnexpectedException for
						// unmapped types. That failure is logged like a conversion error instead
						// of escaping the constructor.
						Type systemType = this.SystemType;
						if (systemType == typeof(DateTime) && defaultValue is string)
							//Convert from Zulu time to local time.
							defaultValue = ((string)defaultValue).TrimEnd(StringSplits.ZuluTime);
						// For Choice defaults, only the text after the first ";#" is kept; for
						// example, "3;#Red" becomes "Red".
						if (_type == PropertyType.Choice && defaultValue.ToString().Contains(";#"))
							defaultValue = defaultValue.ToString().Substring(defaultValue.ToString().IndexOf(";#") + 2);
						this._defaultValue = Utils.Convert(defaultValue, systemType);
					}
					catch (Exception exception)
					{
						// A failed conversion leaves no default value rather than failing
						// construction.
						Log.WriteLine(LogLevel.WARNING, this, "Constructor failed converting default value '{0}' to type {1}: {2}", defaultValue, this._type, exception);
						this._defaultValue = null;
					}
				}
			}
		}
		#region Extra Data Methods
		/// <summary>
		/// Links this property to its owner. The owner's InfoStore is then consulted by SetName,
		/// FallBackToChoiceProperty, SetListValues, MatchesProperty and the hyperlink check in
		/// IsValidValue.
		/// </summary>
		internal void SetPropertySet(InfoItemPropertySet propertySet)
		{
			_propertySet = propertySet;
		}
		public void SetName(string name)
		{
			// The guard applies only when the property is read-only, attached to a set that has a
			// store, and that store is not committing. A committing store can still rename.
			if (this._readOnly && _propertySet != null && _propertySet.InfoStore != null && !_propertySet.InfoStore.IsCommitting)
				throw new DEUnexpectedException("Cannot set name of property in a read only property set.");
			if (name == null)
				throw new ArgumentNullException("name");
			// Re-setting the current name returns without raising Modified. On the first call
			// _name is null, the comparison is non-zero, and assignment proceeds.
			if (string.Compare(this._name, name) == 0)
				return;
			if (name.Trim().Length == 0)
				throw new ArgumentException("Property name cannot be an empty string.", "name");
			// Stored as given. Only the trimmed form is checked for emptiness, so surrounding
			// whitespace is kept.
			this._name = name;
			RaiseModified(InfoItemPropertyModificationType.Other);
		}

		/// <summary>
		/// Lookup becomes Choice and LookUpMulti becomes MultipleChoice. Any other type throws, so
		/// this is the only public way to change the type.
		/// </summary>
		public void FallBackToChoiceProperty()
		{
			if (this._readOnly && _propertySet != null && _propertySet.InfoStore != null && !_propertySet.InfoStore.IsCommitting)
				throw new DEUnexpectedException("Cannot set PropertyType of property in a read only property set.");
			if (_type != PropertyType.Lookup && _type != PropertyType.LookUpMulti)
				throw new Talnelio.DE2.Common.DEUnexpectedException("PropertyType cannot be modified, except for Lookup and LookUpMulti in case of fallback.");
			if (_type == PropertyType.LookUpMulti)
				this._type = PropertyType.MultipleChoice;
			else
				this._type = PropertyType.Choice;
			if (Modified != null)
				this.Modified(this, new InfoItemPropertyEventArgs(this));
		}

		/// <summary>
		/// Replaces the contents of the existing list in place, through the virtual ListValues. It
		/// does nothing when there is no list. It does not run the in-use check and raises no
		/// Modified event.
		/// </summary>
		public void SetListValues(string[] choices)
		{
			if (ListValues != null)
			{
				ListValues.Clear();
				ListValues.AddRange(choices);
			}
		}

		/// <summary>
		/// Sets the property's display name.
		/// </summary>
		/// <param name="displayName">The display name.</param>
		/// <exception cref="System.ArgumentNullException">
		/// If <paramref name="displayName"/> is null.
		/// </exception>
		internal void SetDisplayName(string displayName)
		{
			if (displayName == null)
				throw new ArgumentNullException("displayName");
			// The value is trimmed before storing, unlike SetName.
			displayName = displayName.Trim();
			if (displayName.Length == 0)
				throw new ArgumentException("Property display name cannot be an empty string.", "displayName");
			this._displayName = displayName;
			if (Modified != null)
				Modified(this, new InfoItemPropertyEventArgs(this));
		}

		/// <summary>
		/// Null is stored as an empty string and the text is not trimmed. The Description setter
		/// does the opposite: it trims and keeps null.
		/// </summary>
		internal void SetDescription(string description)
		{
			if (description == null)
				description = "";
			this._description = description;
			if (Modified != null)
				Modified(this, new InfoItemPropertyEventArgs(this));
		}

		/// <summary>
		/// An empty string becomes null before conversion to SystemType. Modified is raised even
		/// when the value did not change.
		/// </summary>
		internal void SetDefaultValue(object value)
		{
			if (value is string && ((string)value).Length == 0)
				value = null;
			this._defaultValue = Talnelio.Common.Utils.Convert(value, this.SystemType);
			if (Modified != null)
				Modified(this, new InfoItemPropertyEventArgs(this));
		}

		/// <summary>
		/// Works only for types that IsList accepts. Adding an existing choice returns silently.
		/// Otherwise a copy with the new value goes through the List overload of SetListValues,
		/// which raises a ListValues modification.
		/// </summary>
		public void AddListValue(string value)
		{
			if (!this.IsList)
				throw new InvalidOperationException("Cannot add a choice to a non-list property");
			if (value == null)
				throw new ArgumentNullException("value");
			if (this._listValues != null && this._listValues.Contains(value))
				return;
			List<string> listValues;
			if (this._listValues != null)
				listValues = new List<string>(this._listValues);
			else
				listValues = new List<string>();
			if (listValues.Contains(value))
				throw new ArgumentException("Property already has added value.", "value");
			listValues.Add(value);
			this.SetListValues(listValues);
		}

		/// <summary>
		/// The value must already be a choice, or ArgumentException is thrown. The removal edits
		/// the current list object itself before it is passed to SetListValues.
		/// </summary>
		public void RemoveListValue(string value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			if (!_listValues.Contains(value))
				throw new ArgumentException("Provided value is not part of the choices", "value");
			List<string> listValues = new List<string>();
			if (_listValues != null)
				listValues = this._listValues;
			listValues.Remove(value);
			SetListValues(listValues);
		}

		internal void SetListValues(List<string> listValues)
		{
			// The choice-in-use check needs an owning set with a store.
			var infoStore = _propertySet == null ? null : _propertySet.InfoStore;
			if (infoStore != null)
			{
				List<string> newListValues = ListValues == null ? new List<string>() : new List<string>(ListValues);
				// Skipped while the store is reading or loading. Otherwise, each choice in
				// _listValues that is missing from the copy of ListValues is checked with
				// HasItemsUsingChoice, and any choice in use throws InvalidOperationException
				// before anything is assigned.
				if (_listValues != null && !infoStore.IsReading && !infoStore.IsLoading) // Flag set from reader.
				{
					foreach (string choice in _listValues)
						if (!newListValues.Contains(choice) && infoStore.HasItemsUsingChoice(this, choice))
							throw new InvalidOperationException("Cannot remove property choice that is in use.");
				}
			}
			this._listValues = listValues;
			RaiseModified(InfoItemPropertyModificationType.ListValues);
		}

		/// <summary>
		/// Raises Modified only on an actual change. The same holds for SetCanBeEmpty below.
		/// </summary>
		public void SetCanAddValues(bool canAddValues)
		{
			if (this._canAddValues != canAddValues)
			{
				this._canAddValues = canAddValues;
				if (Modified != null)
					Modified(this, new InfoItemPropertyEventArgs(this));
			}
		}

		public void SetCanBeEmpty(bool canBeEmpty)
		{
			if (this._canBeEmpty != canBeEmpty)
			{
				this._canBeEmpty = canBeEmpty;
				if (Modified != null)
					Modified(this, new InfoItemPropertyEventArgs(this));
			}
		}

		public InfoItemPropertySet InfoItemPropertySet
		{
			get
			{
				return this._propertySet;
			}
		}

		#endregion

		/// <summary>
		/// Display lists therefore show the display name, or the name when no display name is set.
		/// </summary>
		public override string ToString()
		{
			return this.DisplayName;
		}

		#region ICloneable Members

		/// <summary>
		/// MemberwiseClone copies every field. The clone then drops event subscribers so its edits
		/// don't notify the original's listeners, detaches from the property set, and resets Id to
		/// 0.
		/// </summary>
		object ICloneable.Clone()
		{
			var clone = (InfoItemProperty)MemberwiseClone();
			clone.Modified = null;
			clone._propertySet = null;
			clone.Id = 0;
			// The list and extra data get their own copies so edits on the clone don't leak back.
			// The SetExtraData calls raise nothing because the clone's Modified was just cleared.
			if (_listValues != null)
				clone._listValues = new List<string>(_listValues);
			if (_extraData != null)
			{
				clone._extraData = new Dictionary<string, string>();
				foreach (var pair in this.ExtraDataCloned)
					clone.SetExtraData(pair.Key, pair.Value);
			}
			return clone;
		}

		public InfoItemProperty Clone()
		{
			return ((ICloneable)this).Clone() as InfoItemProperty;
		}

		/// <summary>
		/// Assigns _name directly, bypassing SetName's null, empty and read-only checks and its
		/// Modified event.
		/// </summary>
		public InfoItemProperty Clone(string newName)
		{
			InfoItemProperty newProperty = Clone();
			newProperty._name = newName;
			return newProperty;
		}

		#endregion

		/// <summary>
		/// Computes how well property p matches this property.
		/// </summary>
		/// <param name="property"></param>
		/// <returns>
		/// 7: Name matches and display name matches.
		/// 6: Property display names match.
		/// 5: Property names match and one of the properties isn't hidden.
		/// 3: Only display names match.
		/// -1: Not even a partial match.
		/// </returns>
		public int MatchesProperty(InfoItemProperty property)
		{
			// Both comparisons here are exact and case-sensitive.
			if (this.Name == property.Name && this.DisplayName == property.DisplayName)
				return 7;
			try
			{
				// StripGuidPart removes at most one trailing GUID-like segment. For example,
				// "Status_<guid>" and "Status" both reduce to "Status" and are compared as equal
				// names.
				String nameToMatch = StripGuidPart(this.Name);
				String propertyToMatchName = StripGuidPart(property.Name);
				if (nameToMatch == propertyToMatchName)
				{
					if (this.DisplayName == property.DisplayName)
						return 6;
					try
					{
						// This display name is used as a regex pattern and can match anywhere in
						// the other display name: "Owner" matches "Owner2" and also "Co-Owner". A
						// display name with unbalanced regex syntax throws, and the empty catch
						// lets scoring continue.
						if (Regex.IsMatch(property.DisplayName, this.DisplayName + @"\d*"))
							return 6;
					}
					catch { }
				}
			}
			catch { }
			// This call is outside the try blocks, so the other property must belong to a set with
			// a store. If the store's best-match type for this property equals the other's type, a
			// case-insensitive name or display-name match scores 6.
			int type;
			// Try going by type for list lookup column, due to changes in doc set column names between v2 and v3. 
			if (
				property.InfoItemPropertySet.InfoStore.GetBestMatchPropertyType(null,
					this, out type) == property.PropertyType)
			{
				if (String.Compare(this.Name, property.Name, true) == 0)
					return 6;
				if (String.Compare(this.DisplayName, property.DisplayName, true) == 0)
					return 6;
			}
			// Requires both properties to be visible.
			if (!this.IsHidden && !property.IsHidden && String.Compare(this.Name, property.Name, true) == 0)
				return 5;
			if (String.Compare(this.DisplayName, property.DisplayName, true) == 0)
				return 3;
			return -1;
		}

		/// <summary>
		/// Repeatedly removes a trailing 36-character segment that is preceded by '_' and accepted
		/// by Utils.IsGuid. For example, "A_" plus a GUID is 38 characters: ret[1] is '_', so ret
		/// becomes "A_", then "A" after the underscore trim. The Length &gt; 36 test keeps index
		/// Length - 37 in range.
		/// </summary>
		public static string StripGuids(string s)
		{
			string ret = s;
			while (ret.Length > 36)
			{
				string guid = ret.Substring(ret.Length - 36, 36);
				if (ret[ret.Length - 37] != '_' || !Utils.IsGuid(guid))
					break;
				ret = ret.Substring(0, ret.Length - 36);
				ret = ret.TrimEnd(StringSplits.Underscore);
			}
			return ret;
		}

		/// <summary>
		/// The loop body runs at most once, because first becomes true after the first pass. Only
		/// the last '_'-separated segment can be removed.
		/// </summary>
		public static string StripGuidPart(string s)
		{
			string ret = s;
			for (bool first = false; ret.Length > 0 && !first; first = true)
			{
				int n = ret.LastIndexOf('_');
				if (n < 0 || !Utils.IsGuidOrPartOfGuid(ret.Substring(n + 1)))
					break;
				ret = ret.Substring(0, n);
				ret = ret.TrimEnd(StringSplits.Underscore);
			}
			// If stripping would leave nothing, for example "_" plus a GUID, the input comes back
			// unchanged. An empty input also comes back unchanged.
			if (string.IsNullOrEmpty(ret))
				return s;
			return ret;
		}

		/// <summary>
		/// This is the CLR type used for default-value conversion.
		/// </summary>
		private Type GetSystemTypeFromPropertyType()
		{
			switch (_type)
			{
				case PropertyType.Boolean:
				case PropertyType.EntityAttachment:
					return typeof(bool);
				case PropertyType.Choice:
				case PropertyType.OutcomeChoice:
					return typeof(string);
				case PropertyType.DateTime:
				case PropertyType.DateOnly:
					return typeof(DateTime);
				case PropertyType.FloatingPoint:
					return typeof(double);
				case PropertyType.HyperLink:
					return typeof(string);
				case PropertyType.Integer:
					return typeof(long);
				case PropertyType.LongText:
					return typeof(string);
				case PropertyType.MultipleChoice:
					return typeof(string[]);
				case PropertyType.LookUpMulti:
					return typeof(string[]);
				case PropertyType.ShortText:
					return typeof(string);
				case PropertyType.Counter:
					return typeof(long);
				case PropertyType.Computed:
					return typeof(string);
				case PropertyType.Text:
					return typeof(string);
				case PropertyType.Note:
					return typeof(string);
				case PropertyType.File:
					return typeof(string);
				case PropertyType.PageSeparator:
					return typeof(string);
				case PropertyType.Lookup:
					return typeof(string);
				case PropertyType.Number:
					return typeof(double);
				case PropertyType.Currency:
					return typeof(double);
				case PropertyType.User:
				case PropertyType.UserMulti:
					// Whether a User or UserMulti property is an array depends only on
					// AllowMultipleValues. A UserMulti property with that flag false maps to
					// string.
					return AllowMultipleValues ? typeof(string[]) : typeof(string); 
				case PropertyType.ModStat:
					return typeof(string);
				case PropertyType.Size:
					return typeof(long);
				case PropertyType.Guid:
					return typeof(Guid);
				case PropertyType.Recurrence:
					return typeof(bool);
				case PropertyType.RecurrenceData:
					return typeof(string);
				// Unmapped types throw, so SystemType, SetDefaultValue and the DefaultValue setter
				// throw for them as well.
				default:
					throw new DEUnexpectedException("propertyType was not found");
			}
		}

		/// <summary>
		/// Besides identical types, this accepts long into double, any pair with int as type1, and
		/// bool, DateTime, long, double or Guid into string. Other combinations return false.
		/// </summary>
		public static bool SystemTypesCanBeMapped(Type type1, Type type2)
		{
			if (type1 != type2)
			{
				if ((type2 == typeof(double) && type1 == typeof(long)) || type1 == typeof(int))
					return true;
				if (type2 == typeof(string))
				{
					if (type1 == typeof(bool) || type1 == typeof(DateTime) || type1 == typeof(long) || type1 == typeof(double) || type1 == typeof(Guid))
						return true;
				}
				return false;
			}
			return true;
		}

		public virtual bool IsSimilar(InfoItemProperty otherProperty)
		{
			// The extra-data count is compared here. Together with IsSimilarExtraData checking
			// every entry of this property, equal counts mean the same set of keys.
			if (this.Name == otherProperty.Name &&
				this.PropertyType == otherProperty.PropertyType &&
				this.DisplayName == otherProperty.DisplayName &&
				this.CanBeDeleted == otherProperty.CanBeDeleted &&
				this.CanBeModified == otherProperty.CanBeModified &&
				this.CanChangeValue == otherProperty.CanChangeValue &&
				this.CanBeEmpty == otherProperty.CanBeEmpty &&
				this.CanAddValues == otherProperty.CanAddValues &&
				this.ExtraDataCloned.Count == otherProperty.ExtraDataCloned.Count)
			{
				// Array defaults are compared element by element with Equals. If only one default
				// is an array, the object.Equals branch below returns false.
				if (this.DefaultValue is Array && otherProperty.DefaultValue is Array)
				{
					if (((Array)otherProperty.DefaultValue).Length != ((Array)this.DefaultValue).Length)
					{
						return false;
					}
					else
					{
						for (int i = 0; i < ((Array)this.DefaultValue).Length; i++)
						{
							if (!Equals(((Array)otherProperty.DefaultValue).GetValue(i), ((Array)this.DefaultValue).GetValue(i)))
								return false;
						}
					}
				}
				else if (!object.Equals(this.DefaultValue, otherProperty.DefaultValue))
				{
					//We might get a GUID for lookup properties
					if (this.DefaultValue is string && otherProperty.DefaultValue is string)
					{
						// Differing string defaults still count as similar when their first
						// segments, after splitting on StringSplits.LookupSplitter, are equal. If
						// either side yields no segments, they are not similar.
						string[] thisDefValue = ((string)this.DefaultValue).Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);
						string[] otherDefValue = ((string)otherProperty.DefaultValue).Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);
						if (thisDefValue.Length != 0 && otherDefValue.Length != 0)
						{
							if (thisDefValue[0] != otherDefValue[0])
								return false;
						}
						else
							return false;
					}
					else
						return false;
				}
				if (!this.IsSimilarExtraData(otherProperty))
					return false;
				List<string> listValues = ListValues;
				List<string> otherListValues = otherProperty.ListValues;
				// Choices are compared only by null-ness and count. Lists ["A","B"] and ["C","D"]
				// count as similar.
				if (listValues == null && otherListValues == null)
					return true;
				else if (listValues != null && otherListValues == null)
					return false;
				else if (listValues == null && otherListValues != null)
					return false;
				else
				{
					if (listValues.Count != otherListValues.Count)
						return false;
				}
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Subclasses can override this to pass an ignore list to the XML comparison.
		/// </summary>
		protected virtual bool IsSimilarExtraData(InfoItemProperty otherProperty)
		{
			return this.IsSimilarExtraData(otherProperty, Talnelio.Common.Collection.EmptyArray<string>.Instance);
		}

		protected bool IsSimilarExtraData(InfoItemProperty otherProperty, string[] ignoreList)
		{
			// Iterates this property's entries only. A key missing on the other side reads as an
			// empty string and so differs from any non-empty value.
			foreach (KeyValuePair<string, string> pair in this.ExtraDataCloned)
			{
				if (otherProperty.GetExtraData(pair.Key) != pair.Value)
				{
					// Values that differ as text but both parse as XML are compared with
					// XmlUtils.CompareXmlAttributes using the ignore list. A match lets the loop
					// continue.
					if (XmlUtils.TryParse(otherProperty.GetExtraData(pair.Key)) && XmlUtils.TryParse(pair.Value))
					{
						if (XmlUtils.CompareXmlAttributes(otherProperty.GetExtraData(pair.Key), pair.Value, new List<string>(ignoreList)))
							continue;
					}
					return false;
				}
			}
			return true;
		}

		public void SetExtraData(string entry, string value)
		{
			this.SetExtraData(entry, value, true);
		}

		public void SetExtraData(string entry, string value, bool raiseModified)
		{
			// The cached fields are cleared before the equality check, so even a write of an
			// unchanged value clears them.
			this._propertyTypeFromXML = null;
			this._propertyLookingAt = null;
			this._idOfListLookingAt = null;
			this._webLookingAt = null;
			string oldValue;
			if (_extraData.TryGetValue(entry, out oldValue))
			{
				// Writing the same value is a no-op and raises no event. A null value matches an
				// existing null.
				if (String.Compare(value, oldValue) == 0)
					return;
			}
			_extraData[entry] = value;
			if (raiseModified)
				RaiseModified(InfoItemPropertyModificationType.Other);
		}

		public string GetExtraData(string entry)
		{
			string ret;
			if (_extraData.TryGetValue(entry, out ret))
				return ret;
			// Missing keys read as an empty string. Callers that test with IsNullOrEmpty therefore
			// treat missing and empty entries alike.
			return String.Empty;
		}

		public void RemoveExtraData(string entry)
		{
			_extraData.Remove(entry);
			// Modified is raised even when the key was absent.
			this.RaiseModified(InfoItemPropertyModificationType.Other);
		}

		#region Properties

		/// <summary>
		/// Value indicating whether an item can be changed after changing its name.
		/// </summary>
		public virtual bool IsReadOnly
		{
			get
			{
				// The base class reports read-only and sealed. Subclasses override these to relax
				// the rules.
				return true;
			}
		}

		/// <summary>
		/// Value indicating whether an item can be changed by itself, regardless from being in read only table. (BuiltIn)
		/// </summary>
		public virtual bool IsSealed
		{
			get
			{
				return true;
			}
		}

		public static bool IsLegalValue(InfoItemProperty property, object value)
		{
			List<string> listValues = property.ListValues;
			// Without a choice list, no value is legal.
			if (listValues == null)
				return false;
			// Open lists accept any value.
			if (property.CanAddValues)
				return true;
			else
			{
				object[] arr;
				// An array value is cast to object[], so arrays of reference types such as
				// string[] are checked element by element.
				if (value is System.Array)
					arr = (object[])value;
				else
					arr = new object[] { value };
				// First check if value is a list outcome (e.g. Digital Sign)
				if (arr.All(val => listValues.Contains(val.ToString())))
					return true;
				// Else check if value is full string (may not check if outcome). 
				if (arr.All(val => listValues.Contains(val.ToString().Split(',')[0])))
					return true;
			}
			return false;
		}

		public virtual bool IsValidValue(object value, out IEnumerable<string> errors, bool isDefaultCTField)
		{
			List<string> outErrors = new List<string>();

			//Check for emptyness first.
			if (value == null || string.IsNullOrEmpty(value.ToString().Trim()))
			{
				// Reports emptiness only for default content-type fields, when the property cannot
				// be empty and Options.OptionEnableMetaDataWarning is on.
				if (isDefaultCTField && !CanBeEmpty && Options.OptionEnableMetaDataWarning)
				{
					outErrors.Add(string.Format("'{0}' cannot be empty.", DisplayName));
				}
			}
			else
			{
				//For Lookup and UserMulti we shouldn't check other property types.
				if (this.ListValues != null && !CanAddValues)
				{
					List<string> realValue = new List<string>();
					if (value is string)
						realValue.Add(value.ToString());
					else if (value is string[])
						realValue.AddRange((string[])value);
					IList<string> intersection = Utils.Intersect(ListValues, realValue);
					// An error is added when not every supplied value is among the choices.
					if (realValue.Count != 0 && (intersection == null || intersection.Count == 0) || (intersection.Count != realValue.Count))
					{
						string revisedErrMsg = "Value";
						if (realValue.Count - intersection.Count > 1)
							revisedErrMsg = "Values";
						int resultCount = 1;
						StringBuilder builder = new StringBuilder();
						// The error lists the rejected values. For example, with choices
						// ["Red","Green"] and value ["Red","Blue","Pink"], the intersection is
						// ["Red"] and 3 - 1 = 2 gives "Values". Red only bumps resultCount to 2.
						// Blue gets ", " because 2 < 3. Pink gets none because 3 < 3 fails. The
						// message lists 'Blue, Pink'.
						foreach (string listValue in realValue)
						{

							if (intersection.Contains(listValue))
								resultCount++;
							else
							{
								string andsep = string.Empty;
								if (realValue.Count > 1 && resultCount < realValue.Count)
									andsep = ", ";
								builder.Append(listValue + andsep);
								resultCount++;
							}
						}
						outErrors.Add(string.Format("{0} '{1}' of property '{2}' was not found in the list of choices.", revisedErrMsg, builder, DisplayName));
					}
				}

				if (this.PropertyType == PropertyType.ShortText)
				{
					string maxTextLengthString = this.GetExtraData("PropertyMaxTextLengthEntry");
					if (!string.IsNullOrEmpty(maxTextLengthString))
					{
						try
						{
							// A limit that int.Parse rejects is logged, not reported to the user.
							// With a limit of 10, a 12-character value adds an error.
							int maxTextLength = int.Parse(maxTextLengthString);
							if (value.ToString().Length > maxTextLength)
								outErrors.Add(string.Format("'{0}' is longer than {1}.", DisplayName, maxTextLength));
						}
						catch (Exception ex)
						{
							Log.WriteLine(LogLevel.WARNING, this, "Failed validating value of Property '{0}' of type {1}", this.Name, this.PropertyType, ex);
						}
					}
				}

				if (!CanBeEmpty)
				{
					if (this.PropertyType == PropertyType.User || this.PropertyType == PropertyType.UserMulti)
					{
						// An empty string[] reaches this point because its ToString is the type
						// name, not blank text, so the emptiness check above does not catch it.
						if (value == null || (value is string[] && ((string[])value).Length == 0))
							outErrors.Add(string.Format("'{0}' cannot be empty.", DisplayName));
					}
				}


				if (this.PropertyType == PropertyType.Integer || this.PropertyType == PropertyType.Number ||
					this.PropertyType == PropertyType.Currency)
				{
					string maxIntegerString = this.GetExtraData("PropertyMaxIntegerEntry");
					if (!string.IsNullOrEmpty(maxIntegerString))
					{
						try
						{
							double maxInteger;
							double actualValue;
							// The limit and the value are both parsed as double. If either fails
							// to parse, the check is skipped silently.
							if (double.TryParse(maxIntegerString, out maxInteger) &&
								double.TryParse(value.ToString(), out actualValue))
							{
								if (actualValue > maxInteger)
									outErrors.Add(string.Format("'{0}' can not be greater than max value ({1}).", DisplayName,
										((PropertyType.Integer == this.PropertyType || PropertyType.Number == this.PropertyType) && this.IsPercentage) ? maxInteger * 100 : maxInteger));
							}
						}
						catch (Exception ex)
						{
							Log.WriteLine(LogLevel.WARNING, this, "Failed validating maximum value of Property '{0}' of type {1}", this.Name, this.PropertyType, ex);
						}
					}
					string minIntegerString = this.GetExtraData("PropertyMinIntegerEntry");
					if (!string.IsNullOrEmpty(minIntegerString))
					{
						try
						{
							double minInteger;
							double actualValue;
							if (double.TryParse(minIntegerString, out minInteger) &&
								double.TryParse(value.ToString(), out actualValue))
							{
								if (actualValue < minInteger)
									outErrors.Add(string.Format("'{0}' can not be less than min value ({1}).", DisplayName,
										((PropertyType.Integer == this.PropertyType || PropertyType.Number == this.PropertyType) && this.IsPercentage) ? minInteger * 100 : minInteger));
							}
						}
						catch (Exception ex)
						{
							Log.WriteLine(LogLevel.WARNING, this, "Failed validating minimum value of Property '{0}' of type {1}", this.Name, this.PropertyType, ex);
						}
					}
				}



				if (this.PropertyType == PropertyType.DateTime)
				{
					// Text that is not a date is reported as an error.
					DateTime val = DateTime.MinValue;
					bool isDate = true;
					try
					{
						// Only FormatException becomes a validation error.
						val = System.Convert.ToDateTime(value);
					}
					catch (FormatException)
					{
						isDate = false;
						outErrors.Add(String.Format("'{0}' must be a valid date.", this.DisplayName));
					}
					// The year range applies only to Created, Modified, or properties that cannot
					// be empty. The Utils.DateTimeTodayValueIndication sentinel is exempt.
					if (isDate && (Name == "Created" || Name == "Modified" || !CanBeEmpty))
					{
						if (val != Utils.DateTimeTodayValueIndication)
						{
							if (val.Year < 1900 || val.Year > 8900)
								outErrors.Add(String.Format("'{0}' must be a valid date within the range of 1/1/1900 and 12/31/8900.", this.DisplayName));
						}
					}
				}

				if (this.PropertyType == PropertyType.HyperLink)
				{
					// Needs an owning set with a store. A null protocol list disables the check.
					IEnumerable<string> validHyperlinkProtocols = this.InfoItemPropertySet.InfoStore.ValidHyperLinkProtocols;
					if (validHyperlinkProtocols != null)
					{
						string valueLowerCase = ((string)value).ToLower();
						if (!validHyperlinkProtocols.AsParallel().Any(valueLowerCase.StartsWith))
							outErrors.Add(string.Format("Invalid URL: '{0}'.", value));
					}
				}
			}
			// The error list is always assigned. The result is true only when no errors were
			// collected.
			errors = outErrors;
			if (outErrors.Count == 0)
				return true;
			else
				return false;
		}

		#endregion

		public event EventHandler<InfoItemPropertyEventArgs> Modified;

		public void RaiseModified(InfoItemPropertyModificationType infoItemPropertyModificationType = InfoItemPropertyModificationType.Other)
		{
			// The event is raised with no subscribers checked. The default kind is Other.
			Modified?.Invoke(this, new InfoItemPropertyEventArgs(this, infoItemPropertyModificationType));
		}

		#region Accessors

		/// <summary>
		/// Value indicating whether the property belongs to users AD. (when hidden users are passed from categories their search may fail.)
		/// </summary>
		public virtual bool IsUsersOnlyProperty
		{
			get
			{
				if (_type == PropertyType.User || _type == PropertyType.UserMulti)
					return _isUsersOnlyProperty;
				return _isUsersOnlyProperty;
			}
			set
			{
				if (_type == PropertyType.User || _type == PropertyType.UserMulti)
					_isUsersOnlyProperty = value;
				else
					_isUsersOnlyProperty = value;
			}
		}

		/// <summary>
		/// Gets the Property System type
		/// </summary>
		public Type SystemType
		{
			get
			{
				// Recomputed from the current type on every read, so it follows
				// FallBackToChoiceProperty and PropertyType changes.
				return GetSystemTypeFromPropertyType();
			}
		}

		/// <summary>
		/// Gets the property type.
		/// </summary>
		public PropertyType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Gets a value indicating whether this property has a list of valid
		/// choices for property values.
		/// </summary>
		/// <value><c>true</c> if this property is a list; otherwise, <c>false</c>.</value>
		public bool IsList
		{
			get
			{
				// Derived only from the type. AddListValue relies on this, not on the
				// constructor's isList argument.
				return (_type == PropertyType.User
					   || _type == PropertyType.UserMulti
					   || _type == PropertyType.Choice
					   || _type == PropertyType.MultipleChoice
					   || _type == PropertyType.OutcomeChoice
					   || _type == PropertyType.ModStat
					   || _type == PropertyType.Lookup
					   || _type == PropertyType.LookUpMulti);
			}

		}

		public virtual List<string> ListValues
		{
			get { return _listValues; }
			// Assigns directly, with no in-use check and no Modified event.
			set { _listValues = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether users can add values to the property list.
		/// </summary>
		/// <value>
		/// <c>true</c> if users can add values to the property list; otherwise, <c>false</c>.
		/// </value>
		public virtual bool CanAddValues
		{
			get { return this._canAddValues; }
			set
			{
				// Raises Modified only on an actual change, as the CanBeEmpty setter below does.
				if (value == this._canAddValues)
					return;
				this._canAddValues = value;
				RaiseModified(InfoItemPropertyModificationType.Other);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the field can be empty (null or all white space).
		/// </summary>
		public bool CanBeEmpty
		{
			get
			{
				return this._canBeEmpty;
			}
			set
			{
				if (value == this._canBeEmpty)
					return;
				this._canBeEmpty = value;
				RaiseModified(InfoItemPropertyModificationType.Other);
			}
		}

		/// <summary>
		/// These capability flags are false in the base class and are meant for subclasses to
		/// override.
		/// </summary>
		public virtual bool IsLookupOrModStatProperty
		{
			get
			{
				return false;
			}
		}
		public virtual bool IsLookupProperty
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsRelatedItemProperty
		{

			get
			{
				return false;
			}
		}

		public virtual bool IsInternalLookupProperty
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Currency, Number, Percentage, Decimal Value (takes decimal grade to use in grid)
		/// </summary>
		public virtual bool IsPercentage
		{
			// IsValidValue uses this to scale the min and max limits it shows.
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Decimal Value (takes decimal grade to use in grid)
		/// </summary>
		public virtual int Decimal
		{
			// The base class uses 2 decimal places.
			get
			{
				return 2;
			}
		}

		public virtual bool IsModStatProperty
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsGridChoiceProperty
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsHTMLProperty
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsManagedMetadataProperty
		{
			get
			{
				return false;
			}
		}

		public virtual bool AllowMultipleValues
		{
			get
			{
				return this._allowMultipleValues;
			}
			set
			{
				// Changes the SystemType of User properties but raises no event.
				this._allowMultipleValues = value;
			}
		}

		public bool CanBeDeleted
		{
			get
			{
				return this._canBeDeleted;
			}
			// CanBeDeleted, CanBeModified, CanChangeValue, IsHidden and Id are plain fields that
			// raise no Modified event. Clones always start with Id 0.
			set
			{
				this._canBeDeleted = value;
			}
		}

		public bool CanBeModified
		{
			get
			{
				return this._canBeModified;
			}
			set
			{
				this._canBeModified = value;
			}
		}

		public bool CanChangeValue
		{
			get
			{
				return this._canChangeValue;
			}
			set
			{
				this._canChangeValue = value;
			}
		}

		public bool IsHidden
		{
			get { return _isHidden; }
			set { _isHidden = value; }
		}

		public int Id
		{
			get
			{
				return this._id;
			}
			set
			{
				this._id = value;
			}
		}

		public bool BuiltInProperty
		{
			get { return this._builtInProperty; }
		}

		public object DefaultValue
		{
			get { return this._defaultValue; }
			// Strings are trimmed and an empty string becomes null before conversion to
			// SystemType.
			internal set
			{
				if (value != null && value is string)
				{
					if (((string)value).Length == 0)
						value = null;
					else
						value = ((string)value).Trim();
				}
				var newValue = Utils.Convert(value, this.SystemType);
				// The comparison is by reference on object. Only null-to-null or the very same
				// object skips the event.
				if (this._defaultValue == newValue)
					return;
				this._defaultValue = newValue;
				RaiseModified(InfoItemPropertyModificationType.Other);
			}
		}

		public Dictionary<string, string> ExtraDataCloned
		{
			get
			{
				// Each read returns a new copy, so edits to it do not change the property; write
				// through SetExtraData instead.
				return new Dictionary<string, string>(this._extraData);
			}
		}

		public int Order
		{
			get { return this._order; }
			set { this._order = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the property is locked or can be changed later.
		/// </summary>
		/// <value><c>true</c> if committed; otherwise, <c>false</c>.</value>
		public virtual bool IsCommitted
		{
			get { return true; }
		}

		public bool IsNewlyAddedMissingProperty
		{
			get { return _isNewlyAddedMissingProperty; }
			set { _isNewlyAddedMissingProperty = value; }
		}

		public string DisplayFullName
		{
			get
			{
				// For example, display name "Status" and name "Status_1" give "Status (Status_1)".
				return DisplayName + " (" + Name + ")";
			}
		}
		/// <summary>
		/// Permanent name of the property. Can not be changed.
		/// </summary>
		public string Name
		{
			// There is no setter; only SetName and Clone(newName) change the name.
			get { return _name; }
		}

		/// <summary>
		/// Display name of the property. Can be changed.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (_displayName != null)
					return _displayName;
				return _name;
			}
			set
			{
				// Null is ignored silently here, whereas SetDisplayName throws. Both trim the
				// value and reject empty text.
				if (value == null)
					return;
				value = value.Trim();
				if (value.Length == 0)
					throw new ArgumentException("Property display name cannot be an empty string.", "value");
				if (String.Compare(_displayName, value) == 0)
					return;
				this._displayName = value;
				RaiseModified(InfoItemPropertyModificationType.Other);
			}
		}

		public string Description
		{
			get { return _description; }
			internal set
			{
				// Trims the value but keeps null; SetDescription instead stores "" and does not
				// trim.
				if (value != null)
					value = value.Trim();
				if (value == _description)
					return;
				_description = value;
				RaiseModified(InfoItemPropertyModificationType.Other);
			}
		}


		public PropertyType PropertyType
		{
			get
			{
				return _type;
			}
			// Unlike FallBackToChoiceProperty, this setter allows any type change and skips the
			// read-only guard.
			internal set
			{
				if (value == _type)
					return;
				_type = value;
				RaiseModified(InfoItemPropertyModificationType.Other);
			}
		}

		/// <summary>
		/// These are name and display-name pairs for well-known properties. The names contain no
		/// '_', so StripGuidPart returns them unchanged.
		/// </summary>
		public static string NamePropertyName = "D996E646-5C05-45b7-B24A-9AFAF5B21503";
		public static string NamePropertyDisplayName = "Name";

		public static string UrlPropertyName = "64452C44-8646-4241-9A30-50EDD23D0AD8";
		public static string UrlPropertyDisplayName = "Item URL";

		public static string VersionPropertyName = "BBE2DB75-EF8C-4dae-BC86-CDD8D1F22A76";
		public static string VersionPropertyDisplayName = "Version";

		public static string UrlForOpenCommandPropertyName = "D9AF6170-5778-48d0-BA10-6107893A7FC5";
		public static string UrlForOpenCommandPropertyDisplayName = "URL For Open Command";
		#endregion
	}
}
