using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic.Security;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// A value mapping for a pair of properties of different types.
    /// </summary>
    public class PropertyValueMapping : IEnumerable
    {
        #region event

        /// <summary>
        /// When something about this value mapping has been modified.
        /// </summary>
        public event EventHandler Modified;

        /// <summary>
        /// Copies nothing, so a handler removed between the null check and the call can still be
        /// invoked. Callers only get the sender and empty event args, never what changed.
        /// </summary>
        private void RaiseModified()
        {
            if (Modified != null)
            {
                Modified(this, EventArgs.Empty);
            }
        }
        #endregion

        #region fields

        private object _defaultValue;
        private object _emptyValue;

        /// <summary>
        /// A mapping to an empty value. This value cannot be changed or set by users.
        /// </summary>
        public const string MappedToEmpty = "{D3A98B62-323C-4130-AA18-2CA791C9E57A}";
        /// <summary>
        /// A mapping to the original value. This value cannot be changed or set by users.
        /// </summary>
        public const string MappedToOriginal = "{D3A98B62-323C-4130-AA18-2CA791C9E57B}";
        /// <summary>
        /// The value of the source item when it does not have a value
        /// </summary>
        public const string EmptySource = "{D3A98B62-323C-4130-AA18-2CA791C9E57C}";
        /// <summary>
        /// The value of the default user
        /// </summary>
        public const string DefaultSource = "{D3A98B62-323C-4130-AA18-2CA791C9E57D}";

        /// <summary>
        /// Returns the target value for the given source value, or null if the target item
        /// should get the same value as the source item.
        /// You can specify a mapping from <see cref="EmptySource"/> or null to specify a value
        /// for source items with no value.
        /// </summary>
        public object this[object sourceValue]
        {
            // Null and EmptySource share one slot, EmptyValue, and never reach the hashtable. An
            // unmapped key returns null, because Hashtable does not throw on a missing key.
            get
            {
                if ((sourceValue == null) || sourceValue.Equals(EmptySource))
                {
                    return EmptyValue;
                }
                return _mapping[sourceValue];
            }
            // Setting a value equal to the current one returns early, so Modified is raised only
            // on a real change.
            set
            {
                if ((sourceValue == null) || sourceValue.Equals(EmptySource))
                {
                    // This is a reference comparison on object, so two equal strings that are
                    // separate instances still count as a change and raise Modified.
                    if (EmptyValue != value)
                    {
                        EmptyValue = value;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // Assigning null through the indexer stores a null entry rather than removing
                    // the key, so Count still includes it. Use RemoveMapping to drop a key.
                    if (_mapping[sourceValue] != value)
                    {
                        _mapping[sourceValue] = value;
                    }
                    else
                    {
                        return;
                    }
                }
                RaiseModified();
            }
        }

        /// <summary>
        /// The target value used when a source value has no mapping of its own.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                // This is a reference comparison, as in the indexer. A boxed value type is always
                // seen as changed.
                if (_defaultValue != value)
                {
                    _defaultValue = value;
                    RaiseModified();
                }
            }
        }

        /// <summary>
        /// The target value used for source items with no value.
        /// </summary>
        public object EmptyValue
        {
            get
            {
                return _emptyValue;
            }
            set
            {
                if (_emptyValue != value)
                {
                    _emptyValue = value;
                    RaiseModified();
                }
            }
        }

        /// <summary>
        /// The number of mapped source values.
        /// </summary>
        public int Count
        {
            get
            {
                return _mapping.Count;
            }
        }

        /// <summary>
        /// Enumerates the mapping entries.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _mapping.GetEnumerator();
        }

        /// <summary>
        /// Removes the mapping of the given source value.
        /// </summary>
        public void RemoveMapping(object sourceValue)
        {
            // Raises Modified only when a key was actually removed. A missing key is a silent
            // no-op.
            if (_mapping.Contains(sourceValue))
            {
                _mapping.Remove(sourceValue);
                RaiseModified();
            }
        }

        /// <summary>
        /// Creates an xml representation of this mapping.
        /// </summary>
        public override string ToString()
        {
            // The output shows only the default value and the hashtable. EmptyValue is not written
            // out.
            return string.Format(
                "<PropertyValueMapping defaultValue='{0}'>\n{1}</PropertyValueMapping>",
                DefaultValue != null ? DefaultValue.ToString() : "null",
                Utils.ShowHash(_mapping));
        }

        /// <summary>
        /// Gets the target value based on the given source value, or null if
        /// the target value is identical.
        /// </summary>
        public object GetTargetValue(
            InfoItemProperty sourceProperty,
            object sourceValue,
            InfoItemProperty targetProperty)
        {
            object targetValue = null;
            if (sourceValue == null)
            {
                // A null source value takes EmptyValue and falls back to DefaultValue. Both
                // special markers turn into null here, so "empty" and "original" end up the same
                // for a missing source value.
                targetValue = EmptyValue ?? DefaultValue;
                if (targetValue != null
                && (targetValue.Equals(MappedToOriginal) || targetValue.Equals(MappedToEmpty)))
                {
                    targetValue = null;
                }
            }
            else
            {
                // A string[] is used as it is. Any other value becomes a single string, so a
                // non-string array would turn into its type name.
                var sourceValueArray = sourceValue is string[]
                    ? (string[])sourceValue
                    : new[] { sourceValue.ToString() };
                if ((targetProperty.PropertyType == PropertyType.MultipleChoice)
                || (targetProperty.PropertyType == PropertyType.LookUpMulti))
                {
                    var targetValues = new ArrayList();

                    foreach (var sourceElementValue in sourceValueArray)
                    {
                        // A null element in a string[] throws here.
                        var sourceElementValueString = sourceElementValue.Trim();

                        // Blank elements are skipped, so they never add a list value or a mapping.
                        if (string.IsNullOrEmpty(sourceElementValueString))
                        {
                            continue;
                        }

                        // This cast throws InvalidCastException if a non-string target value was
                        // stored for this key.
                        var targetElementValue = (string)this[sourceElementValueString];
                        if (targetElementValue == null)
                        {
                            // Falls back to DefaultValue only when this element has no mapping, so
                            // an explicit mapping always takes precedence over the default.
                            targetElementValue = (string)DefaultValue;
                        }
                        if (targetElementValue == MappedToOriginal)
                        {
                            targetElementValue = sourceElementValueString;
                        }

                        // A long-text source going to a lookup-multi target always keeps the
                        // original element and ignores any mapping or default.
                        if (sourceProperty.PropertyType == PropertyType.LongText && targetProperty.PropertyType == PropertyType.LookUpMulti)
                        {
                            targetElementValue = sourceElementValueString;    //we use the original
                        }

                        // With no mapping and no default, a writable target gets the source text
                        // as a new list value, and the mapping is stored so that the next item
                        // reuses it. This fires Modified as a side effect of the lookup. A
                        // read-only target drops the element.
                        if (targetElementValue == null)
                        {
                            if (targetProperty.CanBeModified &&
                                (!targetProperty.InfoItemPropertySet.ReadOnly))
                            {
                                // Avoids adding a duplicate list value. A null ListValues is
                                // treated as empty.
                                if (targetProperty.ListValues == null ||
                                    (!targetProperty.ListValues.Contains(sourceElementValueString)))
                                {
                                    targetProperty.AddListValue(sourceElementValueString);
                                }
                                this[sourceElementValueString] = sourceElementValueString;
                                targetElementValue = sourceElementValueString;
                            }
                        }

                        if (!string.IsNullOrEmpty(targetElementValue)
                        && (targetElementValue != MappedToEmpty))
                        {
                            //support multi line string for Outcome questions
                            if (targetProperty.PropertyType == PropertyType.MultipleChoice && targetElementValue.StartsWith("!<"))
                            {
                                string[] sa = System.Text.RegularExpressions.Regex.Split(targetElementValue.TrimStart('!', '<').TrimEnd('!', '>'), ";#");
                                targetValues.AddRange(sa);
                            }
                            else if (!targetValues.Contains(targetElementValue))
                            {
                                targetValues.Add(targetElementValue);
                            }
                        }
                    }

                    // When every element was dropped the result stays null rather than an empty
                    // array.
                    if (targetValues.Count > 0)
                    {
                        // The ArrayList holds only strings, so the conversion to string[]
                        // succeeds.
                        targetValue = targetValues.ToArray(typeof(string));
                    }
                }
                else if ((targetProperty.PropertyType == PropertyType.User) ||
                    (targetProperty.PropertyType == PropertyType.UserMulti))
                {
                    // Each source element is mapped on its own, and duplicates of the resulting
                    // target names are removed.
                    if (targetProperty.AllowMultipleValues)
                    {
                        var v = new List<string>();
                        foreach (var sv in sourceValueArray)
                        {
                            //To map users and groups (UserMulti)
                            var svOrig = sv;
                            var svLower = sv;
                            // Tries the exact key first, then the trimmed key. Hashtable keys are
                            // case-sensitive, so a lower-case retry follows.
                            targetValue = this[svLower] ?? this[svLower.Trim()];
                            if ((targetProperty.PropertyType == PropertyType.User ||
                                targetProperty.PropertyType == PropertyType.UserMulti) &&
                                targetValue == null)
                            {
                                // This condition is always true in this branch, because the outer
                                // branch already requires a User or UserMulti target.
                                targetValue = this[svLower.ToLower()]; //try with a stripped version of it (only lowcasing)
                                //Sometimes (via JSOM code) we add properties to items, for example 'Created By' as part of the MetadataFixing
                                // the thing is that in this case the displayname may not be ""john smith (global\jsmith)" but
                                // only "jsmith". This version is added to the _sourceNameToDisplayname but may not exist in the
                                // Mappings dictionary. In this case we check displayname only settings and then
                                // also try to map it to the current target name
                                if (targetValue == null)
                                {
                                    var displayName = string.Empty;
                                    // TryGetValue sets displayName to null when the key is
                                    // missing, and the IsNullOrEmpty check covers that.
                                    _sourceNameToDisplayname.TryGetValue(svLower, out displayName);
                                    if (!string.IsNullOrEmpty(displayName))
                                    {
                                        svOrig = displayName;
                                        svLower = displayName.ToLower();
                                        // The mapping keeps a source's display name as the dialog gives it (its keys are case-sensitive).
                                        targetValue = this[svOrig] ?? this[svLower];
                                    }
                                }
                                // A hit is converted from the target display name to the target
                                // account name. A mapped value that is not in the display name
                                // table is kept as it is.
                                if (targetValue != null)
                                {
                                    var targetName = string.Empty;
                                    // Casts to string, so a non-string mapped value throws here.
                                    if (_targetDisplaynameToName.TryGetValue((string)targetValue, out targetName))
                                        targetValue = targetName; //transfer the targetValue to is local username
                                }
                            }
                            // "Original" maps to the source text as given, or to its display name
                            // when the display name lookup succeeded.
                            if (targetValue != null && targetValue.ToString() == MappedToOriginal)
                            {
                                targetValue = svOrig;
                            }
                            if (targetValue == null)
                            {
                                // A default stored as a display name is converted to an account
                                // name. Without a default the element stays unmapped.
                                targetValue = DefaultValue;
                                if (targetProperty.PropertyType == PropertyType.User ||
                                    targetProperty.PropertyType == PropertyType.UserMulti)
                                {
                                    string targetName;
                                    if (DefaultValue != null && _targetDisplaynameToName.TryGetValue((string)DefaultValue, out targetName))
                                    {
                                        targetValue = targetName;
                                    }
                                }
                            }
                            // This drops MappedToEmpty. The inner MappedToOriginal check covers a
                            // default that is set to the original marker.
                            if (targetValue != null && targetValue.ToString() != MappedToEmpty)
                            {
                                //To map users and groups (UserMulti)
                                if (targetValue != null && targetValue.ToString() == MappedToOriginal)
                                {
                                    targetValue = svOrig;
                                }
                                if (!v.Contains(targetValue.ToString()))
                                {
                                    v.Add(targetValue.ToString());
                                }
                            }
                        }
                        // Always returns an array, even an empty one, so a multi-user target with
                        // nothing mapped gets an empty array rather than null.
                        targetValue = v.ToArray();
                    }//END if (targetProperty.AllowMultipleValues)
                    else
                    {
                        // The elements are joined in sorted order with ";", so "john;bob" and
                        // "bob;john" look up the same key. Example: {"john","bob"} gives
                        // "bob;john".
                        var sv = Utils.StringArrayToSortedString(sourceValueArray, ";");
                        //we don't need to check for g;john;bob, since they are alphabetically sorted
                        var sv0 = sv;
                        targetValue = this[sv] ?? this[sv.Trim()];
                        if (targetProperty.PropertyType == PropertyType.User ||
                            targetProperty.PropertyType == PropertyType.UserMulti)
                        {
                            //Sometimes (via JSOM code) we add properties to items, for example 'Created By' as part of the MetadataFixing
                            // the thing is that in this case the displayname may not be "john smith (global\jsmith)" but
                            // only "jsmith". This version is added to the _sourceNameToDisplayname but may not exist in the
                            // Mappings dictionary. In this case we check displayname only settings and then
                            // also try to map it to the current target name
                            if (targetValue == null && _sourceNameToDisplayname.TryGetValue(sv, out sv))
                            {
                                sv0 = sv;
                                sv = sv.ToLower();
                                // The mapping keeps a source's display name as the dialog gives it (its keys are case-sensitive).
                                targetValue = this[sv0] ?? this[sv];
                            }
                            string targetName;
                            // A mapped value that is not in the display name table is kept as it
                            // is.
                            if (targetValue != null && _targetDisplaynameToName.TryGetValue((string)targetValue, out targetName))
                            {
                                targetValue = targetName; //transfer the targetValue to is local username
                            }
                        }
                        if (targetValue != null && targetValue.ToString() == MappedToOriginal)
                        {
                            targetValue = sv0;
                        }
                        if (targetValue == null)
                        {
                            targetValue = DefaultValue;
                            if (targetProperty.PropertyType == PropertyType.User ||
                                targetProperty.PropertyType == PropertyType.UserMulti)
                            {
                                string targetName;
                                if (DefaultValue != null && _targetDisplaynameToName.TryGetValue((string)DefaultValue, out targetName))
                                {
                                    targetValue = targetName;
                                }
                            }
                            //To map users and groups (UserMulti)
                            if (targetValue != null && targetValue.ToString() == MappedToOriginal)
                            {
                                targetValue = sv0;
                            }
                        }
                    }//END else (targetProperty.AllowMultipleValues)
                }
                else
                {
                    var sv = Utils.StringArrayToSortedString(sourceValueArray, ";"); //g;john;bob
                    var sv0 = sv;
                    // Non-user targets use the same sorted, joined key as single users.
                    targetValue = this[sv] ?? this[sv.Trim()];
                    if (targetValue != null && targetValue.ToString() == MappedToOriginal)
                    {
                        targetValue = sv0;
                    }
                    if (targetValue == null)
                    {
                        targetValue = DefaultValue;
                        //To map users and groups (UserMulti)
                        if (targetValue != null && targetValue.ToString() == MappedToOriginal)
                        {
                            targetValue = sv0;
                        }
                        else if (targetValue == null && sourceProperty.PropertyType == PropertyType.ShortText && targetProperty.PropertyType == PropertyType.Lookup)
                        {
                            //Using the source value for the match if no explicit match exists
                            targetValue = sv0;
                        }
                        else if (targetValue != null && sourceProperty.PropertyType == PropertyType.Lookup && targetProperty.PropertyType == PropertyType.Lookup)
                        {
                            //Using the source value for the match if no explicit match exists
                            targetValue = sv0;
                        }
                    }
                }
            }
            if (targetValue != null)
            {
                if ((targetProperty.PropertyType == PropertyType.Text) ||
                    (targetProperty.PropertyType == PropertyType.LongText) ||
                    (targetProperty.PropertyType == PropertyType.ShortText))
                {
                    // Truncates text to the target's maximum length. A missing or unparsable limit
                    // leaves the value unchanged, because the parse error is swallowed. Example: a
                    // limit of "5" turns "abcdefg" into "abcde".
                    var lengths = targetProperty.GetExtraData(
                        "PropertyMaxTextLengthEntry"
                        );
                    if (!string.IsNullOrEmpty(lengths))
                    {
                        try
                        {
                            int i = int.Parse(lengths);
                            if (targetValue.ToString().Length > i)
                            {
                                targetValue = targetValue.ToString().Substring(0, i);
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                if (targetValue is string && targetProperty.PropertyType == PropertyType.HyperLink && Options.OptionAutoFixHyperLinkProtocol
                && !string.IsNullOrEmpty(Options.OptionAutoFixHyperLinkDefaultProtocol))
                {
                    var validProtocols = targetProperty.InfoItemPropertySet.InfoStore.ValidHyperLinkProtocols;
                    if (validProtocols != null)
                    {
                        // The protocol check works on a lower-cased copy, but the rewrite below
                        // uses the original casing.
                        var lowerTargetValue = ((string)targetValue).ToLower();
                        Uri uri = null;
                        var protocolIsInvalid = false;
                        Uri.TryCreate(lowerTargetValue, UriKind.RelativeOrAbsolute, out uri);
                        if (uri is Uri)
                        {
                            if (uri.IsAbsoluteUri)
                            {
                                // An absolute URI must start with one of the valid protocol
                                // prefixes.
                                protocolIsInvalid = !validProtocols.Any(validProtocol => lowerTargetValue.StartsWith(validProtocol));
                            }
                            else
                            {
                                // A relative link is accepted only when it is rooted with "/".
                                protocolIsInvalid = !lowerTargetValue.StartsWith("/");
                            }
                        }
                        else
                        {
                            protocolIsInvalid = !validProtocols.Any(validProtocol => lowerTargetValue.StartsWith(validProtocol));
                        }
                        if (protocolIsInvalid)
                        {
                            targetValue = targetValue.ToString().Remove(0, targetValue.ToString().IndexOf(':') + 1);
                            targetValue = targetValue.ToString().TrimStart(StringSplits.Slashes);
                            targetValue = Options.OptionAutoFixHyperLinkDefaultProtocol + targetValue;
                        }
                    }
                }

                if (targetProperty.PropertyType == PropertyType.Integer || targetProperty.PropertyType == PropertyType.Number)
                {
                    if (Options.OptionAutoFixIntegerValues)
                    {
                        // The clamp parses the source value, not the mapped target value. A
                        // non-integer source, for example a decimal number, throws
                        // FormatException, which is not caught here, unlike the text length case.
                        var intVal = Int32.Parse(sourceValue.ToString());
                        var maxIntegerEntry = targetProperty.GetExtraData(
                        "PropertyMaxIntegerEntry"
                        );
                        var minIntegerEntry = targetProperty.GetExtraData(
                        "PropertyMinIntegerEntry"
                        );
                        if (!string.IsNullOrEmpty(maxIntegerEntry))
                        {
                            var maxInteger = Int32.Parse(maxIntegerEntry);
                            if (intVal > maxInteger)
                            {
                                intVal = maxInteger;
                            }
                        }
                        // The minimum is applied after the maximum, so if the bounds are inverted
                        // the minimum wins.
                        if (!string.IsNullOrEmpty(minIntegerEntry))
                        {
                            var minInteger = Int32.Parse(minIntegerEntry);
                            if (intVal < minInteger)
                            {
                                intVal = minInteger;
                            }
                        }
                        targetValue = intVal;
                    }
                }

                if (targetProperty.PropertyType == PropertyType.DateTime && Options.OptionAutoFixDateTimeValues)
                {
                    // Also converts from the source value. Years after 8900 become 31 Dec 8900 and
                    // years before 1900 become 1 Jan 1900, and the time of day is lost in both
                    // cases.
                    var dtSource = Convert.ToDateTime(sourceValue);
                    if (dtSource.Year > 8900)
                    {
                        dtSource = new DateTime(8900, 12, 31);
                    }
                    else if (dtSource.Year < 1900)
                    {
                        dtSource = new DateTime(1900, 1, 1);
                    }
                    targetValue = dtSource;
                }

            }
            return targetValue;
        }

        /// <summary>
        /// Returns the target account name for a target display name. An empty input gives
        /// string.Empty, and an unknown display name gives null, because TryGetValue clears the out
        /// value.
        /// </summary>
        public string GetTargetValueByDisplayName(string displayName)
        {
            var targetValue = string.Empty;

            if (string.IsNullOrEmpty(displayName))
            {
                return targetValue;
            }

            _targetDisplaynameToName.TryGetValue(displayName, out targetValue);

            return targetValue;
        }

        private readonly Hashtable _mapping = new Hashtable();
        /// <summary>
        /// contains entries of source names as keys and source display names as values. For example:
        /// a short account name maps to the display name followed by the account in parentheses
        /// </summary>
        static readonly Dictionary<string, string> _sourceNameToDisplayname = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// contains entries of target displayname as keys and target name as values. For example:
        /// "Display Name (some\value)" maps to "some\value"
        /// </summary>
        static readonly Dictionary<string, string> _targetDisplaynameToName = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        #endregion

        #region methods

        /// <summary>
        /// Creates dictionaries with the source values and target values for each target property.
        /// Only properties that are mapped from an existing source property, and
        /// that are mapped to other than <see cref="PropertyHasValueMapping"/> types.
        /// </summary>
        public static void CreateSourceTargetValues(
            IEnumerable<PropertyMapping> mappings,
            System.Collections.Hashtable mappingToSourceItems,
            out Dictionary<object, List<string>> targetPropToTargetValues,
            out Dictionary<object, List<string>> targetPropToSourceValues, //added for support of metadata fixing
            out InfoItemProperty usersProperty,
            out InfoItemProperty usersAndGroupsProperty,
            out Dictionary<InfoItemProperty, PropertyPair> targetPropToPair,
            out Dictionary<InfoItemProperty, Dictionary<string, string> > lookupValueMappings,
            CompositeInfoItem targetItem,
            List<string> addedGroups
            )
        {
            if (mappings == null)
            {
                throw new ArgumentNullException("mappings");
            }
            if (mappingToSourceItems == null)
            {
                throw new ArgumentNullException("mappingToSourceItems");
            }
            // Count() enumerates mappings, so a lazy sequence is evaluated an extra time here.
            if (mappings.Count() != mappingToSourceItems.Count)
            {
                throw new ArgumentException("Number of mappings does not match number of entries of source items", "mappingToSourceItems");
            }
            usersProperty = null;
            usersAndGroupsProperty = null;
            targetPropToTargetValues = new Dictionary<object, List<string>>();
            targetPropToSourceValues = new Dictionary<object, List<string>>();
            targetPropToPair = new Dictionary<InfoItemProperty, PropertyPair>();
            lookupValueMappings = new Dictionary<InfoItemProperty, Dictionary<string, string>>();

            var targetPropToTargetValuesTmpHash = new Dictionary<object, HashSet<string>>();
            //List all possible target values and for each source value that is not mapped to a new value, add it to the target values.
            //Also create a hash table of source values and target values for each target property to avoid duplicates and preserve order.
            foreach (var mapping in mappings)
            {
                var targetStore = mapping.TargetSet.InfoStore;
                foreach (var pair in mapping.Pairs)
                {
                    var targetProp = pair.Target;
                    if (PropertyHasValueMapping(targetProp))
                    {
                        var sourceProp = pair.Source;
                        if (PairHasValueMapping(sourceProp, targetProp))
                        {
                            if (sourceProp.IsLookupProperty && targetProp.IsLookupProperty)
                            {
                                // Lookup-to-lookup pairs fill lookupValueMappings with real lookup
                                // values. This happens before the lists are built, so that
                                // SuggestValueMapping can use them.
                                targetStore.GetRealPropValuesForLookupProperty(sourceProp, targetProp, targetItem, lookupValueMappings);
                            }

                            HashSet<string> tmpHashValues;
                            List<string> targetValues;
                            List<string> sourceValues;

                            if (targetProp.PropertyType == PropertyType.User || targetProp.PropertyType == PropertyType.UserMulti)
                            {
                                //Things are (were) not working when mapping from a Properties Library to Users Only - reason, 
                                // the Users Only lists are grouped into 1 grouped only
                                // now we ask if the source item is a only users and if the one we consider as users only is
                                // not so, and is PropertyType.User (and not userMulti) then we treat this field as a normal field
                                //we don't have to do it to the opposite side because if we are in users or groups and the user is only
                                // users -> no problem - we proceed like we know how
                                if (sourceProp.PropertyType == PropertyType.User && (!sourceProp.IsUsersOnlyProperty) && targetProp.IsUsersOnlyProperty)
                                {
                                    // This changes the target property itself, so the change
                                    // persists after this call and affects every later use of it.
                                    targetProp.IsUsersOnlyProperty = false;
                                }

                                if (targetProp.IsUsersOnlyProperty)
                                {
                                    if (usersProperty == null)
                                    {
                                        usersProperty = targetProp;
                                    }
                                    if (!targetPropToTargetValues.ContainsKey(PropertyType.User))
                                    {
                                        targetValues = new List<string>();
                                        targetPropToTargetValues[PropertyType.User] = targetValues;
                                        tmpHashValues = new HashSet<string>();
                                        targetPropToTargetValuesTmpHash[PropertyType.User] = tmpHashValues;
                                    }
                                    else
                                    {
                                        targetValues = targetPropToTargetValues[PropertyType.User];
                                        tmpHashValues = targetPropToTargetValuesTmpHash[PropertyType.User];
                                        // The hash set is refilled from the list on each reuse, so
                                        // it stays in step with the shared list.
                                        foreach (var targetValue in targetValues)
                                        {
                                            tmpHashValues.Add(targetValue);
                                        }
                                    }
                                    
                                    if (!targetPropToSourceValues.ContainsKey(PropertyType.User))
                                    {
                                        sourceValues = new List<string>();
                                        targetPropToSourceValues[PropertyType.User] = sourceValues;
                                    }
                                    else
                                    {
                                        sourceValues = targetPropToSourceValues[PropertyType.User];
                                    }
                                }
                                else //UsersAndGroups
                                {
                                    if (usersAndGroupsProperty == null)
                                    {
                                        usersAndGroupsProperty = targetProp;
                                    }
                                    if (!targetPropToTargetValues.ContainsKey("Users and groups property"))
                                    {
                                        targetValues = new List<string>();
                                        targetPropToTargetValues["Users and groups property"] = targetValues;
                                        tmpHashValues = new HashSet<string>();
                                        targetPropToTargetValuesTmpHash["Users and groups property"] = tmpHashValues;
                                    }
                                    else
                                    {
                                        targetValues = targetPropToTargetValues["Users and groups property"];
                                        tmpHashValues = targetPropToTargetValuesTmpHash["Users and groups property"];
                                        foreach (var targetValue in targetValues)
                                        {
                                            tmpHashValues.Add(targetValue);
                                        }
                                    }

                                    if (!targetPropToSourceValues.ContainsKey("Users and groups property"))
                                    {
                                        sourceValues = new List<string>();
                                        targetPropToSourceValues["Users and groups property"] = sourceValues;
                                    }
                                    else
                                    {
                                        sourceValues = targetPropToSourceValues["Users and groups property"];
                                    }
                                }
                            }
                            else
                            {
                                // Only non-user targets are recorded in targetPropToPair. User
                                // targets are looked up through the shared keys instead.
                                targetPropToPair[targetProp] = pair;
                                if (!targetPropToTargetValues.ContainsKey(targetProp))
                                {
                                    targetValues = new List<string>();
                                    targetPropToTargetValues[targetProp] = targetValues;
                                }
                                else
                                {
                                    targetValues = targetPropToTargetValues[targetProp];
                                }

                                if (!targetPropToSourceValues.ContainsKey(targetProp))
                                {
                                    sourceValues = new List<string>();
                                    targetPropToSourceValues[targetProp] = sourceValues;
                                }
                                else
                                {
                                    sourceValues = targetPropToSourceValues[targetProp];
                                }
                            }

                            // Selects the shared hash set again, because the user branch above set
                            // tmpHashValues but the non-user branch did not.
                            if (targetProp.PropertyType == PropertyType.User || targetProp.PropertyType == PropertyType.UserMulti) 
                            {
                                if (targetProp.IsUsersOnlyProperty)
                                {
                                    tmpHashValues = targetPropToTargetValuesTmpHash[PropertyType.User];
                                }
                                else
                                {
                                    tmpHashValues = targetPropToTargetValuesTmpHash["Users and groups property"];
                                }
                                //List all users on the target site and add them inside mappings.
                                if (targetValues.Count == 0)
                                {
                                    IEnumerable<Talnelio.Common.Security.SecurityEntity> entities;

                                    if (targetProp.IsUsersOnlyProperty)
                                    {
                                        entities = targetStore.InfoStoreSecurity.Entities;
                                    }
                                    else
                                    {
                                        entities = targetStore.InfoStoreSecurity.GetAllEntities(targetItem, false);
                                    }

                                    foreach (var entity in entities)
                                    {
                                        if (!targetStore.InfoStoreSecurity.DeletedUsers.Contains(entity.Name) &&
                                            !targetStore.InfoStoreSecurity.DummyUsers.Contains(entity.Name))
                                        {
                                            // The shown value is "DisplayName (Name)". It is just
                                            // the display name when the two are equal or the name
                                            // is empty. This string is the key in
                                            // _targetDisplaynameToName.
                                            var tv = entity.DisplayName == entity.Name || string.IsNullOrEmpty(entity.Name) ? entity.DisplayName : entity.DisplayName + " (" + entity.Name + ")";
                                            if (!tmpHashValues.Contains(tv))
                                            {
                                                tmpHashValues.Add(tv);
                                                targetValues.Add(tv);
                                                _targetDisplaynameToName[tv] = entity.Name;
                                            }
                                        }
                                    }
                                }
                                // addedGroups is enumerated without a null check, so a null value
                                // throws for users-and-groups targets.
                                if (!targetProp.IsUsersOnlyProperty)
                                {
                                    //always list all managed metadata groups as well 
                                    foreach (var ag in addedGroups)
                                    {
                                        if (!tmpHashValues.Contains(ag))
                                        {
                                            tmpHashValues.Add(ag);
                                            targetValues.Add(ag);
                                        }
                                    }
                                }
                            }
                            else if (targetProp.PropertyType == PropertyType.Boolean)
                            {
                                //support for bool (Yes/No) fields always need values in the mapping UI, or update will fail due the new AutoFix of fields feature
                                if (!targetValues.Contains("False"))
                                {
                                    targetValues.Add("False");
                                }
                                if (!targetValues.Contains("True"))
                                {
                                    targetValues.Add("True");
                                }
                            }
                            else if (targetProp.ListValues != null)
                            {
                                //We also let the users change the mappings in the UI if there exist a lookup with they say "lookup only"
                                //  earlier we did not accept that the user could change things because the extra save attempt that would
                                //  break the transaction - but asking the user first avoid this problem!
                                foreach (var tv in targetProp.ListValues)
                                {
                                    if (!String.IsNullOrEmpty(tv) && !targetValues.Contains(tv))
                                    {
                                        targetValues.Add(tv);
                                    }
                                }
                            }

                            //List the source values and store them in mappings.
                            if (sourceProp.PropertyType == PropertyType.Choice ||
                                sourceProp.PropertyType == PropertyType.MultipleChoice ||
                                sourceProp.PropertyType == PropertyType.OutcomeChoice ||
                                sourceProp.PropertyType == PropertyType.Lookup ||
                                sourceProp.PropertyType == PropertyType.LookUpMulti)
                            {
                                //We now have the opportunity to only include the source values we really need
                                //  and disregard the target bits and pieces - depending on the option. Regardless
                                //  the value is cleared out at the end if it comes of as empty.
                                if (!Options.OptionShowOnlyRelevantValues)
                                {
                                    if (sourceProp.ListValues != null)
                                    {
                                        foreach (var tv in sourceProp.ListValues)
                                        {
                                            if (!String.IsNullOrEmpty(tv) && !sourceValues.Contains(tv))
                                            {
                                                sourceValues.Add(tv);
                                            }
                                        }
                                    }
                                    //if we are not allowed to add any values to the lookup, then we're done!
                                    if (!sourceProp.CanAddValues)
                                    {
                                        continue; //move to the next PropertyPair
                                    }
                                }
                            }
                            // Casts the entry to InfoItemCollection. A mapping that has no entry
                            // gives null and throws when the loop begins.
                            foreach (InfoItem item in (InfoItemCollection)mappingToSourceItems[mapping])
                            {
                                // Walks every version of the item, oldest first, so values that
                                // only exist in older versions are also offered for mapping.
                                for (
                                    InfoItem iter = item.OldestVersion;
                                    iter != null;
                                    iter = iter.NextVersion)
                                {
                                    var sourceValue = iter.Properties[sourceProp];
                                    if (sourceValue is Array)
                                    {
                                        // Each element is cast to string, so a non-string array
                                        // throws InvalidCastException.
                                        foreach (string si in (Array)sourceValue)
                                        {
                                            if (si != null)
                                            {
                                                var sourceValueString = si.Trim();
                                                if (sourceValueString.Length > 0)
                                                {
                                                    if (sourceProp.PropertyType == PropertyType.User || sourceProp.PropertyType == PropertyType.UserMulti)
                                                    {
                                                        var se = item.InfoStore.InfoStoreSecurity.GetEntityByName(sourceValueString);
                                                        if (se != null)
                                                        {
                                                            sourceValueString = se.DisplayName == se.Name || string.IsNullOrEmpty(se.Name) ? se.DisplayName : se.DisplayName + " (" + se.Name + ")";
                                                        }
                                                    }
                                                    if (!sourceValues.Contains(sourceValueString))
                                                    {
                                                        sourceValues.Add(sourceValueString);
                                                        // The stored key is the trimmed account name, and
                                                        // the value is the formatted display name that
                                                        // GetTargetValue looks up later.
                                                        _sourceNameToDisplayname[si.Trim()] = sourceValueString;
                                                    }
                                                }
                                            }
                                        }
                                        continue;
                                    }
                                    //The empty value is a new item always included in the mapping
                                    if (sourceValue == null || sourceValue.ToString().Trim().Length == 0)
                                    {
                                        // The empty marker is added only once, and only when the
                                        // target accepts an empty value.
                                        if (!sourceValues.Contains(EmptySource) && targetProp.CanBeEmpty)
                                        {
                                            sourceValues.Add(EmptySource);
                                        }
                                        continue;
                                    }
                                    if (sourceValue != null && sourceValue.ToString().Trim().Length > 0)
                                    {
                                        var sourceValueString = sourceValue.ToString().Trim();
                                        if (sourceProp.PropertyType == PropertyType.User || sourceProp.PropertyType == PropertyType.UserMulti)
                                        {
                                            // The lookup uses the untrimmed value, while the
                                            // dictionary key below is trimmed.
                                            var se = item.InfoStore.InfoStoreSecurity.GetEntityByName(sourceValue.ToString());
                                            if (se != null)
                                            {
                                                sourceValue = se.DisplayName == se.Name || string.IsNullOrEmpty(se.Name) ? se.DisplayName : se.DisplayName + " (" + se.Name + ")";
                                            }
                                        }
                                        // Checks the trimmed form but adds the untrimmed form, so
                                        // a padded value can be added once for each spelling.
                                        if (!sourceValues.Contains(sourceValue.ToString().Trim()))
                                        {
                                            sourceValues.Add(sourceValue.ToString());
                                            _sourceNameToDisplayname[sourceValueString] = sourceValue.ToString();
                                        }
                                    }
                                } //END for (InfoItem iter = item.OldestVersion; iter != null; iter = iter.NextVersion)
                            } //END foreach (InfoItem item in (InfoItemCollection)mappingToSourceItems[mapping])
                        } //END if (PairHasValueMapping(sourceProp, targetProp))
                    } //END if (PropertyHasValueMapping(targetProp))
                } //END foreach (PropertyPair pair in mapping.Pairs)
            } //END foreach (PropertyMapping mapping in mappings)
            // Only the local helper is cleared. The static name tables keep their entries.
            targetPropToTargetValuesTmpHash.Clear();
        }

        //convenience method
        private static bool PairHasValueMapping(InfoItemProperty sourceProp, InfoItemProperty targetProp)
        {
            //approval dialog can be suppressed by this option
            if (targetProp.IsModStatProperty && sourceProp.IsModStatProperty && !Options.OptionDeployShowApprovalStatusMappingDialogs)
            {
                return false;
            }
            return true;
        }

        //convenience method
        private static bool PropertyHasValueMapping(InfoItemProperty targetProp)
        {
            if ((targetProp.PropertyType != PropertyType.User) &&
               (targetProp.PropertyType != PropertyType.UserMulti) &&
               (targetProp.PropertyType != PropertyType.Choice) &&
               (targetProp.PropertyType != PropertyType.MultipleChoice) &&
               (targetProp.PropertyType != PropertyType.OutcomeChoice) &&
               (targetProp.PropertyType != PropertyType.Lookup) &&
               (targetProp.PropertyType != PropertyType.LookUpMulti) &&
               (targetProp.PropertyType != PropertyType.ModStat) &&
               (!targetProp.IsManagedMetadataProperty)
                )
            {
                //new bit - we support bool fields
                if (targetProp.PropertyType == PropertyType.Boolean)
                {
                    // This reduces to "option off, or the property is built in".
                    if (!Options.OptionDeployShowBoolMappingDialog || (Options.OptionDeployShowBoolMappingDialog && targetProp.BuiltInProperty == true) )
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Suggests a target value for each of the given source values, based on existing,
        /// external and lookup mappings, matching values and the security entity mapping.
        /// </summary>
        /// <param name="targetProp"></param>
        /// <param name="sourceValues"></param>
        /// <param name="targetValues"></param>
        /// <returns></returns>
        public static IDictionary<string, string> SuggestValueMapping(
            InfoItemProperty targetProp,
            IEnumerable<string> sourceValues,
            List<string> targetValues,
            Talnelio.DE2.BusinessLogic.Security.SecurityEntityMapping entitiesMapping,
            Dictionary<string, string> externalValueMappings,
            Dictionary<string, string> lookupValueMappings)
        {
            if (targetProp == null)
            {
                throw new ArgumentNullException("targetProp");
            }
            if (sourceValues == null)
            {
                throw new ArgumentNullException("sourceValues");
            }
            if (targetValues == null)
            {
                throw new ArgumentNullException("targetValues");
            }
            var mapping = new Dictionary<string, string>();
            // The store's existing mapping is changed on purpose: any entry whose target is no
            // longer offered is removed from it, which raises Modified.
            var existingMapping = targetProp.InfoItemPropertySet.InfoStore.GetPropertyValueMapping(targetProp);
            var toRemove = new List<DictionaryEntry>();

            // Replaces the fullwidth ampersand with "&" so that targets compare equal to source
            // text.
            targetValues = targetValues.Select(x => x.Replace("＆", "&")).ToList<string>();

            // limit the existing values
            foreach (DictionaryEntry entry in existingMapping)
            {
                if (!targetValues.Contains(entry.Value as string))
                {
                    toRemove.Add(entry);
                }
            }
            // remove the unwanted values
            foreach (DictionaryEntry entry in toRemove)
            {
                existingMapping.RemoveMapping(entry.Key);
            }
            int countTarVal = targetValues.Count;
            int countNames = 0;
            if (entitiesMapping != null)
                countNames = entitiesMapping.Count;
            /***** Create hashtables for quick search (performance improvement)*****/
            //key: target value (without Guids)
            var targetValueWithoutGuidToValue = new Dictionary<string, string>(countTarVal,
                StringComparer.InvariantCultureIgnoreCase);
            //key: target value (in lower case)
            var lowerCaseTargetValueToTargetValue = new Dictionary<string, string>(countTarVal,
                StringComparer.InvariantCultureIgnoreCase);
            //key: values for users or groups e.g. "en\jsmith" (in lower case)
            var lowerCaseValueToTargetValue = new Dictionary<string, string>(countTarVal);
            //key: source user or group e.g. "IN SOMETHING, US"
            var sourceNamesToTargetsHashTable = new Dictionary<string, Security.SecurityEntityPair>(countNames);
            //key: target value (without considering prefixes)
            var trimmedTargetValueToTargetValue = new Dictionary<string, string>(countTarVal);
            //key: possible values of users(e.g. \sp_1 [Design Manager] for user inside group)
            var possibleValueToTargetValue = new Dictionary<string, string>(countTarVal,
                StringComparer.InvariantCultureIgnoreCase);
            var isUser = targetProp.PropertyType == PropertyType.User || targetProp.PropertyType == PropertyType.UserMulti;
            var isManagedMetadataProperty = targetProp.IsManagedMetadataProperty;
            for (var i = 0; i < countTarVal; i++)
            {
                var val = targetValues[i].Trim();
                // The dictionary ignores case, so the key is just the trimmed value. When two
                // values differ only in case, the last one wins.
                lowerCaseTargetValueToTargetValue[val] = val;

                var valueWithoutPrefix = GetValueWithoutPrefix(targetValues[i]).Trim(); //very similar to GetValueWithoutGuid
                if (String.Compare(val, valueWithoutPrefix, true) != 0)
                {
                    // Only stored when removing the prefix changed the value.
                    trimmedTargetValueToTargetValue[valueWithoutPrefix] = val;
                }
                //the issue about intermediate guids being part of the value
                if (isManagedMetadataProperty)
                {
                    var v = GetValueWithoutGuid(targetValues[i]).Trim();
                    if (!String.IsNullOrEmpty(v) && (String.Compare(val, v, true) != 0))
                    {
                        targetValueWithoutGuidToValue[v] = val;
                    }
                }
                // Takes the part between "|membership|" and "@" as an email key, then indexes the
                // last segment of the value after a slash, in lower case, as "\name".
                if (isUser)
                {
                    //add target user to the mapping if target value is from user - regular expression
                    var re = new System.Text.RegularExpressions.Regex(@"\|membership\|(.*?)@");
                    var m = re.Match(val);
                    string targetEmail = m.Groups[1].Value;
                    if (!string.IsNullOrEmpty(targetEmail))
                    {
                        possibleValueToTargetValue[targetEmail] = val;
                    }
                    //END

                    lowerCaseValueToTargetValue["\\" + val.Split(new[] { " (" }, StringSplitOptions.None)[0].ToLower()] = targetValues[i]; // "john smith (dom\jsmith)" also as "\john smith"
                    var sa = val.Split(Talnelio.Common.StringSplits.Slashes);
                    // Example: "dom\jsmith" is indexed as "\jsmith", and a plain "jsmith" is
                    // indexed as "\jsmith" too.
                    val = "\\" + sa[sa.Length - 1].ToLower(); //doing it in two steps to support more mangled user names
                    lowerCaseValueToTargetValue[val] = targetValues[i];
                }

            }
            if (entitiesMapping != null)
            {
                if (isUser)
                {
                    // Entity pairs are keyed by the source entity's ToString(). This key is
                    // case-sensitive, unlike the other tables.
                    foreach (SecurityEntityPair pair in entitiesMapping)
                    {
                        sourceNamesToTargetsHashTable[pair.SourceEntity.ToString()] = (pair);
                    }
                }
            }

            foreach (var sourceValue in sourceValues)
            {
                object targetValue = null;
                var sourceValueString = sourceValue.Trim();
                if (isUser && sourceValueString != EmptySource && sourceValueString != DefaultSource)
                {
                    // Lower-cases the untrimmed value, which replaces the trim done above for
                    // users. The marker constants are kept exact so that they still match.
                    sourceValueString = sourceValue.ToLower(); //isUser will always be true here
                }

                //1) Original value + prefix from a dictionary from preexisting mappings in the INI file
                if (externalValueMappings != null && externalValueMappings.Count > 0)
                {
                    string key;
                    if (externalValueMappings.TryGetValue(sourceValueString, out key))
                    {
                        if (!targetValues.Contains(key))
                        {
                            // An external mapping to a target that is not offered skips this
                            // source entirely, so no later matching is tried.
                            continue;
                        }
                        targetValue = key;
                    }
                }
                else //i.e. external mapping is empty - no need to repeat the operation
                {
                    // Existing mappings are consulted only when there are no external mappings.
                    targetValue = existingMapping[sourceValueString];
                }

                //mapping lookups inside managed metadata properties
                string stringTarget;
                // lookupValueMappings must not be null, because Count is read before anything
                // else.
                if (targetValue == null && lookupValueMappings.Count > 0 && lookupValueMappings.TryGetValue(sourceValue, out stringTarget))
                {
                    targetValue = stringTarget;
                }

                //1) Original value + prefix from preexisting one-2-one mapping with identical options
                string s2count;
                // Uses the raw sourceValue. The table ignores case but the key is not trimmed, so
                // padded sources miss this step.
                if (targetValue == null && lowerCaseTargetValueToTargetValue.TryGetValue(sourceValue, out s2count))
                {
                    targetValue = s2count;
                }
                if (targetValue == null && sourceValueString == EmptySource)
                {
                    if (targetProp.CanBeEmpty)
                        targetValue = MappedToEmpty;
                }
                //2) USER matching
                if (targetValue == null)
                {
                    if (isUser)
                    {
                        SecurityEntityPair pair;
                        if (entitiesMapping != null && sourceNamesToTargetsHashTable.TryGetValue(sourceValue, out pair))
                        {
                            if (pair != null && targetValues.Contains(pair.TargetEntity.ToString()))
                                targetValue = (pair.TargetEntity.ToString());
                        }
                        if (targetValue == null)
                        {
                            sourceValueString = sourceValue.Trim();
                            var sa = sourceValueString.Split(Talnelio.Common.StringSplits.Slashes);
                            sourceValueString = sa[sa.Length - 1].ToLower(); ////doing it in two steps to support more mangled user names
                            var sTemp = "\\" + sourceValueString;
                            string t;
                            if (lowerCaseValueToTargetValue.TryGetValue(sTemp, out t))
                            {
                                targetValue = t;
                            }
                        }
                        if (targetValue == null)
                        {
                            // match possible value to targetset user
                            var re = new System.Text.RegularExpressions.Regex(@"\((.*?)\)");
                            string emailOrLoginName = re.Match(sourceValue).Groups[1].Value;
                            if (possibleValueToTargetValue.TryGetValue(emailOrLoginName, out s2count))
                            {
                                targetValue = s2count;
                            }
                        }
                    }
                    else
                    {
                        // strip prefixes so that the more fuzzy matching below works
                        var sourceValueNoPrefix = GetValueWithoutPrefix(sourceValue);
                        if (trimmedTargetValueToTargetValue.TryGetValue(sourceValueNoPrefix, out s2count))
                        {
                            targetValue = s2count;
                        }
                        else if (targetValueWithoutGuidToValue.TryGetValue(sourceValueNoPrefix, out s2count))
                        {
                            targetValue = s2count;
                        }
                    }
                }
                //finally as a last resort we take care of the scenarios where a user is moved from a regular group to a managed metadata group
                SecurityEntityPair entityPair;
                // A group-to-group entity pair always overrides earlier matches, unless the names
                // are already equal when case is ignored.
                if (isUser && sourceNamesToTargetsHashTable.TryGetValue(sourceValue, out entityPair) && entityPair.TargetEntity is Group && entityPair.SourceEntity is Group)
                {
                    if (targetValue == null || !String.Equals(entityPair.TargetEntity.Name, targetValue.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        targetValue = entityPair.TargetEntity.Name;
                    }
                }
                if (targetValue != null)
                {
                    // Only matched sources appear in the result. Later duplicates of the same
                    // source overwrite earlier ones.
                    mapping[sourceValue] = targetValue.ToString();
                }
            } //END foreach (string sourceValue in sourceValues)

            if (targetProp.PropertyType == PropertyType.User || targetProp.PropertyType == PropertyType.UserMulti)
            {
                //add DefaultSource mapping if the mapping has a default user
                SecurityEntityPair pair;
                //we should also check that we can still find the default user!
                if (sourceNamesToTargetsHashTable.TryGetValue(InfoStoreSecurity.DefaultUser.Name, out pair))
                {
                    mapping[DefaultSource] = pair.TargetEntity.Name;
                }
            }

            //cleaning up
            trimmedTargetValueToTargetValue.Clear();
            targetValueWithoutGuidToValue.Clear();
            lowerCaseTargetValueToTargetValue.Clear();
            lowerCaseValueToTargetValue.Clear();
            sourceNamesToTargetsHashTable.Clear();
            return mapping;
        }

        /// <summary>
        /// Keeps only the part after the last ';' and then strips a trailing "|&lt;guid&gt;" when
        /// it parses as a Guid. Example: "a;#Tag|&lt;guid&gt;" becomes "Tag". If the '|' is at
        /// index 0 the result is empty, and text after '|' that is not a Guid is returned
        /// unchanged.
        /// </summary>
        private static string GetValueWithoutGuid(string targetValue)
        {
            // defensive - because apparently "john;#" exists (for another targetValue) where the left part is the only solid value
            // and the right value does not contain any | - even the guid is missing - also we get this case john;#03FA03B1-494D-4979-82C1-889335D26679
            if (targetValue.IndexOf(';') > 0)
            {
                String[] targetValueParts = targetValue.Split(Talnelio.Common.StringSplits.SemiColon);
                var lastToken = targetValueParts.Length;
                targetValue = targetValueParts[lastToken - 1];
            }
            var indexOf = targetValue.LastIndexOf('|');
            if (indexOf < 0)
            {
                return targetValue;
            }
            Guid guid;
            if (Guid.TryParse(targetValue.Substring(indexOf + 1), out guid))
            {
                if (indexOf == 0)
                {
                    return String.Empty;
                }
                return targetValue.Substring(0, indexOf);
            }
            return targetValue;
        }

        /// <summary>
        /// Cuts everything up to and including the first ";#", then everything up to and including
        /// the first ";*" in what is left. Example: "12;#Red" becomes "Red", and "Red" without a
        /// prefix is returned unchanged.
        /// </summary>
        private static string GetValueWithoutPrefix(string value)
        {
            try
            {
                var resultString = value;
                var indexOf = resultString.IndexOf(";#");
                if (indexOf != -1)
                {
                    resultString = resultString.Substring(indexOf + 2);
                }
                indexOf = resultString.IndexOf(";*");
                if (indexOf != -1)
                {
                    resultString = resultString.Substring(indexOf + 2);
                }
                return resultString;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
