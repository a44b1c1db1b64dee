/*
 * Defines a list-column property that adds to InfoItemProperty a write-once id and group, and
 * typed views over the base class's string-keyed extra data, read through GetExtraData,
 * SetExtraData and ExtraDataCloned. Most getters parse one or two extra-data keys into a bool, int
 * or enum and fall back to a default when a key is missing, empty or unparsable. Some getters also
 * write that default or a migrated value back, so later reads find it. Lookup handling is a chain:
 * IdOfListLookingAt and GetIdOfWebLookingAt name the target, GetLookingAtWeb and GetLookingAtList
 * resolve it through the owning property set's info store, and ModifyLookupColumnValues rewrites
 * stored lookup values in the parent list's files and folders. The raw type name, target list id,
 * shown field, web id and display-name flag are cached in fields after their first successful
 * read.
 */
using System;
using System.Collections.Generic;



using System.Xml;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.Common;
using Talnelio.DE2.SPS2003.Utilities;
using System.Linq;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;

namespace Talnelio.DE2.SPS2003.MetaData
{
    /// <summary>
    /// A property whose overrides take their answers from extra-data entries rather than from the
    /// base class's own values.
    /// </summary>
    public class SPS2003InfoItemProperty : InfoItemProperty
    {

        /// <summary>
        /// The shortest constructor: deletable, modifiable and value-changeable. It chains down to
        /// the full constructor with no list, no values, not built in, not hidden and a null
        /// default.
        /// </summary>
        public SPS2003InfoItemProperty(string name, string displayName, string description, Talnelio.DE2.BusinessLogic.PropertyType type)
             : this(name, displayName, description, type, true, true, true)
        {
        }

        public SPS2003InfoItemProperty(string name, string displayName, string description, Talnelio.DE2.BusinessLogic.PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue)
            : this(name, displayName, description, type, canBeDeleted, canBeModified, canChangeValue, false)
        {
        }

        public SPS2003InfoItemProperty(string name, string displayName, string description, Talnelio.DE2.BusinessLogic.PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue, bool builtInProperty)
            : this(name, displayName, description, type, canBeDeleted, canBeModified, canChangeValue, builtInProperty, false)
        {

        }

        /// <summary>
        /// This overload always passes isList false, a null value list, and false for canAddValues
        /// and canBeEmpty, so properties built through it are never choice lists.
        /// </summary>
        public SPS2003InfoItemProperty(string name, string displayName, string description, Talnelio.DE2.BusinessLogic.PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue, bool builtInProperty, bool isHidden)
            : this(name, displayName, description, type, canBeDeleted, canBeModified, canChangeValue, false, null, false, false, builtInProperty, isHidden)
        {


        }

        /// <summary>
        /// A choice property with a fixed list of values (the area listing Type and Status).
        /// </summary>
        public SPS2003InfoItemProperty(string name, string displayName, string description, Talnelio.DE2.BusinessLogic.PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue, bool builtInProperty, List<string> listValues)
            : this(name, displayName, description, type, canBeDeleted, canBeModified, canChangeValue, listValues != null, listValues, false, false, builtInProperty, false)
        {
        }

        public SPS2003InfoItemProperty(string name, string displayName, string description, Talnelio.DE2.BusinessLogic.PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue, bool isList, List<string> listValues, bool canAddValues, bool canBeEmpty, bool builtInProperty, bool isHidden)
            : this(name, displayName, description, type, canBeDeleted, canBeModified, canChangeValue, isList, listValues, canAddValues, canBeEmpty, builtInProperty, isHidden, null)
        {

        }

        /// <summary>
        /// Every other constructor funnels into this one, which alone calls the base constructor.
        /// Callers that skip defaultValue get null.
        /// </summary>
        public SPS2003InfoItemProperty(string name, string displayName, string description, Talnelio.DE2.BusinessLogic.PropertyType type, bool canBeDeleted, bool canBeModified, bool canChangeValue, bool isList, List<string> listValues, bool canAddValues, bool canBeEmpty, bool builtInProperty, bool isHidden, object defaultValue)
            : base(name, displayName, description, type, canBeDeleted, canBeModified, canChangeValue, isList, listValues, canAddValues, canBeEmpty, builtInProperty, isHidden, defaultValue)
        {

        }

        /// <summary>
        /// Cache for IsDisplayNameProperty. Null means not computed yet. Once the getter sets it,
        /// nothing in this class resets it.
        /// </summary>
        private Nullable<bool> _isDisplayNameProperty;

        /// <summary>
        /// Write-once id. It can be assigned while it is null or equals Guid.Empty's string form.
        /// Any other current value makes the setter throw DEUnexpectedException.
        /// </summary>
        public string SPID
        {
            get
            {
                return _spId;
            }
            set
            {
                if (_spId != null && _spId != Guid.Empty.ToString())
                {
                    throw new DEUnexpectedException("property has already spId");

                }
                _spId = value;
                // Raises an Other-kind modification after each accepted assignment, even when the
                // new value equals the old one.
                RaiseModified(InfoItemPropertyModificationType.Other);
            }
        }

        /// <summary>
        /// Write-once group. It can be assigned while it is null or empty. Once it holds any other
        /// text, a second assignment throws DEUnexpectedException.
        /// </summary>
        public string Group
        {
            get
            {
                return _group;
            }
            set
            {
                if (_group != null && !_group.Equals(string.Empty))
                {
                    throw new DEUnexpectedException("property has already group");
                }
                _group = value;
                RaiseModified(InfoItemPropertyModificationType.Other);
            }
        }

        /// <summary>
        /// Forced to true for a property named "ContentType", or when the cached target list id is
        /// "Self".
        /// </summary>
        public override bool CanAddValues
        {
            get
            {
                // This line reads the _idOfListLookingAt field, not the IdOfListLookingAt
                // property. The "Self" case therefore only applies after an earlier
                // IdOfListLookingAt read has filled that cache.
                if (_name == "ContentType" || _idOfListLookingAt == "Self")
                    return true;
                else
                    return base.CanAddValues;
            }

            set
            {
                // Stores into the base class. The getter's two forced-true cases still win over
                // whatever is stored here.
                base.CanAddValues = value;
            }
        }

        /// <summary>
        /// Resolution order: the "PropertyAllowMultipleValues" entry, then a migrated copy of
        /// "Mult", then false. The chosen text is written back before it is parsed. Example: with
        /// only {"Mult":"True"}, the getter writes PropertyAllowMultipleValues="True" and returns
        /// true, and later reads take the first branch.
        /// </summary>
        public override bool AllowMultipleValues
        {
            get
            {
                Dictionary<string, string> extraData = ExtraDataCloned;

                // With no extra data at all, the getter seeds the entry with "False" and returns
                // the parsed result, so a fresh property reports single-valued.
                if (extraData == null || extraData.Count == 0)
                {
                    try
                    {
                        SetExtraData("PropertyAllowMultipleValues", (false).ToString(), false);
                        return bool.Parse(GetExtraData("PropertyAllowMultipleValues"));
                    }
                    catch (Exception)
                    {
                    }
                }
                if (extraData.ContainsKey("PropertyAllowMultipleValues"))
                {
                    // bool.Parse accepts only "True" or "False", in any case, with surrounding
                    // whitespace. Anything else throws FormatException to the caller, because this
                    // branch has no catch.
                    return bool.Parse(GetExtraData("PropertyAllowMultipleValues"));
                }
                if (extraData.ContainsKey("Mult"))
                {
                    if (!String.IsNullOrEmpty(GetExtraData("Mult")))
                    {
                        // Mult is copied verbatim, so its text is what the final bool.Parse on the
                        // last line sees.
                        SetExtraData("PropertyAllowMultipleValues", GetExtraData("Mult"), false);
                    }
                    else
                    {
                        SetExtraData("PropertyAllowMultipleValues", false.ToString(), false);
                    }
                }
                else
                {
                    SetExtraData("PropertyAllowMultipleValues", false.ToString(), false);

                }
                return bool.Parse(GetExtraData("PropertyAllowMultipleValues"));

            }
            set
            {
                // The setter stores the bool's string form, "True" or "False", which the getter's
                // first branch parses back.
                SetExtraData("PropertyAllowMultipleValues", value.ToString());
            }
        }

        /// <summary>
        /// Only Integer and Number properties can be percentages. Every other type returns false
        /// without touching extra data.
        /// </summary>
        public override bool IsPercentage
        {
            get
            {
                switch (PropertyType)
                {
                    case PropertyType.Integer:
                        break;
                    case PropertyType.Number:
                        break;
                    default:
                        return false;
                }

                Dictionary<string, string> extraData = ExtraDataCloned;
                if (extraData == null)
                {
                    return false;
                }
                // A missing or empty "Percentage" entry gives false. An unparsable entry such as
                // "yes" also gives false, because the parse exception is swallowed.
                try
                {
                    if (extraData.ContainsKey("Percentage"))
                    {
                        if (String.IsNullOrEmpty(GetExtraData("Percentage")))
                        {
                            return false;
                        }
                        return bool.Parse(GetExtraData("Percentage"));
                    }


                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        /// <summary>
        /// The decimal count defaults to 2 when there is no extra data, no "Decimals" key, an empty
        /// value or unparsable text. Example: "3" gives 3 and "two" gives 2. A parsed value is
        /// returned without any range check.
        /// </summary>
        public override int Decimal
        {
            get
            {
                Dictionary<string, string> extraData = ExtraDataCloned;
                if (extraData == null)
                {
                    return 2;
                }
                try
                {
                    if (extraData.ContainsKey("Decimals"))
                    {
                        if (String.IsNullOrEmpty(GetExtraData("Decimals")))
                        {
                            return 2;
                        }
                        return int.Parse(GetExtraData("Decimals"));
                    }


                }
                catch (Exception)
                {
                }
                return 2;
            }
        }

        /// <summary>
        /// Resolution order: the "PropertyUserSelectionModeEntry" entry, then a migrated copy of
        /// "UserSelectionMode", then PeopleOnly. Each path except a straight read of an existing
        /// entry writes its choice back into the extra data.
        /// </summary>
        public UserSelectionMode UserSelectionMode
        {
            get
            {
                switch (this._type)
                {
                    case PropertyType.User:
                        break;
                    default:
                        break;
                }

                Dictionary<string, string> extraData = ExtraDataCloned;
                UserSelectionMode propertyUserSelectionMode;
                try
                {
                    // Empty or missing extra data seeds PeopleOnly, so a fresh property defaults
                    // to single users, not groups.
                    if (extraData == null || extraData.Count == 0)
                    {
                        SetExtraData("PropertyUserSelectionModeEntry", UserSelectionMode.PeopleOnly.ToString(), false);
                        propertyUserSelectionMode = (UserSelectionMode)Enum.Parse(typeof(UserSelectionMode), GetExtraData("PropertyUserSelectionModeEntry"));
                    }
                    else if (extraData.ContainsKey("PropertyUserSelectionModeEntry"))
                    {
                        propertyUserSelectionMode = (UserSelectionMode)Enum.Parse(typeof(UserSelectionMode), GetExtraData("PropertyUserSelectionModeEntry"));
                    }
                    else if (extraData.ContainsKey("UserSelectionMode"))
                    {
                        if (!String.IsNullOrEmpty(GetExtraData("UserSelectionMode")))
                        {
                            SetExtraData("PropertyUserSelectionModeEntry", GetExtraData("UserSelectionMode"), false);
                        }
                        else
                        {
                            SetExtraData("PropertyUserSelectionModeEntry", UserSelectionMode.PeopleOnly.ToString(), false);
                        }
                        propertyUserSelectionMode = (UserSelectionMode)Enum.Parse(typeof(UserSelectionMode), GetExtraData("PropertyUserSelectionModeEntry"));
                    }
                    else
                    {
                        SetExtraData("PropertyUserSelectionModeEntry", UserSelectionMode.PeopleOnly.ToString(), false);
                        propertyUserSelectionMode = (UserSelectionMode)Enum.Parse(typeof(UserSelectionMode), GetExtraData("PropertyUserSelectionModeEntry"));
                    }

                }
                catch (Exception)
                {
                    // If any step above throws, for example because the stored text is not a
                    // UserSelectionMode name, the entry is overwritten with PeopleOnly before the
                    // final parse.
                    SetExtraData("PropertyUserSelectionModeEntry", UserSelectionMode.PeopleOnly.ToString(), false);
                }

                // The result comes from re-parsing the stored entry, not from the local variable,
                // so it reflects whatever the extra data holds after the steps above.
                return (UserSelectionMode)Enum.Parse(typeof(UserSelectionMode), GetExtraData("PropertyUserSelectionModeEntry"));

            }
            set
            {
                // Writes the enum name, which Enum.Parse in the getter reads back.
                SetExtraData("PropertyUserSelectionModeEntry", value.ToString());
            }
        }

        /// <summary>
        /// This property returns if the Property is users only(as in a single actual user and not a group)
        /// regardless of whether it is single or multiple value property
        /// </summary>
        public override bool IsUsersOnlyProperty
        {
            get
            {
                switch (_type)
                {
                    case PropertyType.User:
                        break;

                    case PropertyType.UserMulti:
                        break;

                    default:
                        break;
                }

                // Only PeopleOnly counts as users-only. Reading this goes through
                // UserSelectionMode, so it can write the default entry as a side effect.
                if (UserSelectionMode == UserSelectionMode.PeopleOnly)
                {
                    return true;
                }
                else
                {
                    return false;

                }
            }
            set
            {
                switch (_type)
                {
                    case PropertyType.User:
                        break;

                    case PropertyType.UserMulti:
                        break;

                    default:
                        break;
                }
                // true maps to PeopleOnly and false to PeopleAndGroups. No other mode can be set
                // through this property.
                if (value == true)
                    UserSelectionMode = UserSelectionMode.PeopleOnly;
                else
                    UserSelectionMode = UserSelectionMode.PeopleAndGroups;
            }

        }


        /// <summary>
        /// returns if the property is Lookup property or ModStat property
        /// </summary>
        public override bool IsLookupOrModStatProperty
        {
            get
            {
                // True when either the declared type is a lookup type or the raw type name is
                // ModStat.
                return IsLookupProperty || IsModStatProperty;
            }
        }


        /// <summary>
        /// Returns if the property is GridChoice property
        /// </summary>
        public override bool IsGridChoiceProperty
        {
            // The cached raw type name, once set, answers directly. Otherwise the "Type" entry is
            // read, cached and compared case-insensitively. The cache is shared with
            // IsHTMLProperty, IsModStatProperty and PropertyTypeFromXml, so whichever runs first
            // fills it for all of them.
            get
            {
                if (!string.IsNullOrEmpty(this._propertyTypeFromXML))
                {
                    if (string.Compare(this._propertyTypeFromXML, "GridChoice", true) == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                string extraData = GetExtraData("Type");
                bool retValue = false;
                if (!string.IsNullOrEmpty(extraData))
                {
                    try
                    {
                        this._propertyTypeFromXML = extraData;
                        if (string.Compare(this._propertyTypeFromXML, "GridChoice", true) == 0)
                        {
                            retValue = true;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
                return retValue;
            }
        }

        /// <summary>
        /// Same cache-then-"Type" lookup as IsGridChoiceProperty, matching "HTML"
        /// case-insensitively. Example: a Type of "html" returns true.
        /// </summary>
        public override bool IsHTMLProperty
        {
            get
            {
                if (!string.IsNullOrEmpty(this._propertyTypeFromXML))
                {
                    if (string.Compare(this._propertyTypeFromXML, "HTML", true) == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                string extraData = GetExtraData("Type");
                bool retValue = false;
                if (!string.IsNullOrEmpty(extraData))
                {
                    try
                    {
                        this._propertyTypeFromXML = extraData;
                        if (string.Compare(this._propertyTypeFromXML, "HTML", true) == 0)
                        {
                            retValue = true;
                        }

                    }
                    catch
                    {
                        return false;
                    }
                }
                return retValue;
            }
        }

        /// <summary>
        /// Returns if the property is managed meta data property
        /// </summary>
        public override bool IsManagedMetadataProperty
        {
            // True when "PropertyManagedMetadata" equals the taxonomy field class name exactly,
            // using an ordinal, case-sensitive comparison. Otherwise the answer falls back to the
            // "PropertyKeywordNode" entry, read with Convert.ToBoolean.
            get
            {
                string strValue = GetExtraData("PropertyManagedMetadata");
                if (!String.IsNullOrEmpty(strValue))
                {
                    try
                    {
                        if (String.Compare(strValue, @"Microsoft.SharePoint.Taxonomy.TaxonomyField") == 0)
                        {
                            return true;
                        }

                        strValue = GetExtraData("PropertyKeywordNode");
                        if ((strValue) != null)
                        {
                            // In this branch, unparsable keyword text, including an empty string,
                            // throws inside the try and returns false through the catch.
                            return Convert.ToBoolean(strValue);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }


                }
                else
                {
                    // This branch has no try. Empty text returns false, but other text that
                    // Convert.ToBoolean cannot read, such as "1", throws to the caller.
                    strValue = GetExtraData("PropertyKeywordNode");
                    if (!String.IsNullOrEmpty(strValue))
                    {
                        return Convert.ToBoolean(strValue);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }


        /// <summary>
        /// Returns if the property is lookup property
        /// </summary>
        public override bool IsLookupProperty
        {
            get
            {
                // Uses the declared type only, covering both single and multiple lookup types. Raw
                // type names that PropertyTypeFromXml maps to lookups do not count here.
                return (_type == PropertyType.Lookup_SP2003 || _type == PropertyType.MultipleLookup_SP2003);
            }
        }

        /// <summary>
        /// Related item property in 2003 is a list with Doc entry , that then behaves like a Lookup Property
        /// in respect to opperation they require
        /// </summary>
        public override bool IsRelatedItemProperty
        {
            get
            {
                // Reads "Type" on every call and does not use or fill the shared raw-type cache.
                string list = GetExtraData("Type");
                return (!string.IsNullOrEmpty(list) && string.Compare(list, "RelatedItems", StringComparison.OrdinalIgnoreCase) == 0);
            }
        }

        /// <summary>
        /// Returns if the property is ModStat property
        /// </summary>
        public override bool IsModStatProperty
        {
            get
            {
                // Same caching scheme as IsGridChoiceProperty. The name compared is the enum
                // member's name, ModStat, case-insensitively.
                if (!string.IsNullOrEmpty(this._propertyTypeFromXML))
                {
                    if (string.Compare(this._propertyTypeFromXML, PropertyType.ModStat.ToString(), true) == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                string type = GetExtraData("Type");
                bool retValue = false;
                if (!string.IsNullOrEmpty(type))
                {
                    try
                    {
                        this._propertyTypeFromXML = type;
                        if (string.Compare(this._propertyTypeFromXML, PropertyType.ModStat.ToString(), true) == 0)
                        {
                            retValue = true;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
                return retValue;
            }
        }

        public override bool IsReadOnly
        {
            // Missing or empty "ReadOnly" gives false. bool.TryParse is case-insensitive, so
            // "TRUE" reads as true, while "1" or "yes" fail to parse and give false.
            get
            {
                if (GetExtraData("ReadOnly") != string.Empty)
                {
                    bool isRO;
                    if (bool.TryParse(GetExtraData("ReadOnly"), out isRO))
                    {
                        return isRO;
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        public override bool IsSealed
        {
            // Same parsing rules as IsReadOnly, applied to the "Sealed" entry.
            get
            {
                if (GetExtraData("Sealed") != string.Empty)
                {
                    bool isSealed;
                    if (bool.TryParse(GetExtraData("Sealed"), out isSealed))
                    {
                        return isSealed;
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        public override bool IsInternalLookupProperty
        {
            get
            {
                // Goes through IdOfListLookingAt, so properties whose raw type is not a lookup get
                // an empty id here and report false.
                string strList = this.IdOfListLookingAt;
                if (!string.IsNullOrEmpty(strList) && string.Compare(strList, "Docs", true) == 0)
                {
                    return true;
                }
                return false;
            }
        }
        public bool EnableLookup
        {
            // TryParse leaves false in place when the "EnableLookup" text does not parse, so bad
            // data reads as disabled.
            get
            {
                bool enableLookup = false;
                if (GetExtraData("EnableLookup") != string.Empty)
                {
                    bool.TryParse(GetExtraData("EnableLookup"), out enableLookup);

                    return enableLookup;
                }
                return enableLookup;
            }
        }


        public bool IsHiddenField
        {
            // Parsed from the "Hidden" extra-data entry. It is false when the entry is absent or
            // unparsable.
            get
            {
                bool isHidden = false;
                if (GetExtraData("Hidden") != string.Empty)
                {
                    bool.TryParse(GetExtraData("Hidden"), out isHidden);
                    return isHidden;
                }
                return isHidden;

            }
        }

        /// <summary>
        /// The type of the <c>SPSPropertyDefinition</c> object
        /// </summary>
        public Talnelio.DE2.BusinessLogic.PropertyType PropertyTypeFromXml
        {
            // Maps the raw type name to a PropertyType, filling the shared cache from "Type" when
            // it is empty. Some names are forced: several rating, taxonomy and related-item names
            // map to Text, the two scheduling date names map to DateTime, and the two named
            // lookup-plus types map to Lookup_SP2013. Other names are parsed case-insensitively
            // into the handler's enum and converted by SPSReader. Unknown names, no type or any
            // exception give Text.
            get
            {
                if (string.IsNullOrEmpty(this._propertyTypeFromXML))
                {
                    string type = GetExtraData("Type");
                    if (!string.IsNullOrEmpty(type))
                    {
                        this._propertyTypeFromXML = type;
                    }
                }
                if (!string.IsNullOrEmpty(this._propertyTypeFromXML))
                {
                    if (string.Compare(_propertyTypeFromXML, "TaxonomyFieldType", true) == 0 || string.Compare(_propertyTypeFromXML, "Facilities", true) == 0
                        || string.Compare(_propertyTypeFromXML, "TaxonomyFieldTypeMulti", true) == 0 || string.Compare(_propertyTypeFromXML, "RelatedItems", true) == 0
                        || string.Compare(_propertyTypeFromXML, "AverageRating", true) == 0 || string.Compare(_propertyTypeFromXML, "Likes", true) == 0
                        || string.Compare(_propertyTypeFromXML, "RatingCount", true) == 0)
                    {
                        return PropertyType.Text;
                    }
                    if (string.Compare(_propertyTypeFromXML, "PublishingScheduleStartDateFieldType", true) == 0
                        || string.Compare(_propertyTypeFromXML, "PublishingScheduleEndDateFieldType", true) == 0)
                    {
                        return PropertyType.DateTime;
                    }
                    if (string.Compare(_propertyTypeFromXML, "BambooLookupPlus", true) == 0 || string.Compare(_propertyTypeFromXML, "BambooLookupPlusMulti", true) == 0)
                    {
                        return PropertyType.Lookup_SP2013;
                    }
                    try
                    {
                        Talnelio.Common.SPS2003Handler.PropertyType spPropertyType;
                        // The enum parse ignores case, so "lookup" and "Lookup" resolve to the
                        // same handler value.
                        if (!Enum.TryParse<Talnelio.Common.SPS2003Handler.PropertyType>(this._propertyTypeFromXML, true, out spPropertyType))
                        {
                            return PropertyType.Text;
                        }
                        return SPSReader.SpsPropertyTypeToInfoItemPropertyType(spPropertyType);
                    }
                    catch
                    {
                    }
                }

                return PropertyType.Text;
            }
        }

        public string AuthoringInfo
        {
            // Never returns null. A missing or empty "AuthoringInfo" entry yields string.Empty.
            get
            {
                string retExtraData = GetExtraData("AuthoringInfo");
                if (!string.IsNullOrEmpty(retExtraData))
                {
                    return retExtraData;
                }
                return string.Empty;
            }
        }

        public bool CountRelated
        {
            get
            {
                // Only the exact strings "TRUE" and "-1" count as true. The check is
                // case-sensitive, so "True" or "1" give false.
                string retExtraData = GetExtraData("CountRelated");
                if (!string.IsNullOrEmpty(retExtraData))
                {
                    if (retExtraData != "TRUE" && retExtraData != "-1")
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns if the property is a DisplayNameProperty
        /// </summary>
        public Nullable<bool> IsDisplayNameProperty
        {
            // Computed once, then served from _isDisplayNameProperty as a fresh copy. Every path
            // stores a value, so the result is never null.
            get
            {
                if (_isDisplayNameProperty != null)
                {
                    return new Nullable<bool>(_isDisplayNameProperty.Value);
                }
                // Hidden properties are never treated as the display-name column and skip the XML
                // parse entirely.
                if (IsHidden)
                {
                    _isDisplayNameProperty = new Nullable<bool>(false);
                    return _isDisplayNameProperty;
                }
                bool start = false;
                bool end = false;
                string dataEntry = GetExtraData("PropertyExtraAttributesEntry");
                if (!string.IsNullOrEmpty(dataEntry))
                {
                    XmlDocument doc = new XmlDocument();
                    // The "PropertyExtraAttributesEntry" text must be well-formed XML. LoadXml
                    // throws XmlException otherwise, and nothing here catches it.
                    doc.LoadXml(dataEntry);
                    // The "//" path searches the whole document, so FieldRef elements at any depth
                    // are examined.
                    XmlNodeList nDataEntries = doc.DocumentElement.SelectNodes("//FieldRef");
                    if ((nDataEntries != null))
                    {
                        for (int i = 0; i < nDataEntries.Count; i++)
                        {
                            XmlNode xNode = nDataEntries[i];
                            // Each FieldRef must carry a Name attribute, or .Value is read on
                            // null. Either start marker sets start, comparing case-insensitively.
                            if (String.Compare(xNode.Attributes["Name"].Value, "_EditMenuTableStart", true) == 0 || String.Compare(xNode.Attributes["Name"].Value, "_EditMenuTableStart2", true) == 0)
                            {
                                start = true;
                            }
                            if (String.Compare(xNode.Attributes["Name"].Value, "_EditMenuTableEnd", true) == 0)
                            {
                                end = true;
                            }
                        }
                    }
                }
                // Both a start and an end marker are needed, in any order. Example: only
                // "_EditMenuTableStart2" present caches false.
                if (end && start)
                {
                    _isDisplayNameProperty = new Nullable<bool>(true);
                    return _isDisplayNameProperty;
                }
                _isDisplayNameProperty = new Nullable<bool>(false);
                return _isDisplayNameProperty;
            }
        }

        /// <summary>
        /// An explicit "PropertyDateAndTimeEntry", written by the setter, takes precedence. It is
        /// parsed outside the try, so a name that is not a DateFormatEnum member throws to the
        /// caller.
        /// </summary>
        public DateFormatEnum DateTimeFormat
        {
            get
            {
                Dictionary<string, string> extraData = ExtraDataCloned;
                if (extraData == null)
                {
                    return DateFormatEnum.DateOnly;
                }
                string clearedData = GetExtraData("PropertyDateAndTimeEntry");
                if (!string.IsNullOrEmpty(clearedData))
                {
                    return (DateFormatEnum)Enum.Parse(typeof(DateFormatEnum), clearedData);
                }
                try
                {

                    // "PropertyFormat" is consulted only when "PropertyExtraAttributesEntry"
                    // exists. It must be a DateFormatEnum name, since Enum.IsDefined on a string
                    // is case-sensitive. DateTime properties that look at the "Docs" list are
                    // forced to DateOnly. Every other case falls back to DateOnly.
                    if (extraData.ContainsKey("PropertyExtraAttributesEntry"))
                    {
                        if (!extraData.ContainsKey("PropertyFormat") || String.IsNullOrEmpty(GetExtraData("PropertyFormat")))
                        {
                            return DateFormatEnum.DateOnly;
                        }
                        if (!Enum.IsDefined(typeof(DateFormatEnum), GetExtraData("PropertyFormat")))
                        {
                            return DateFormatEnum.DateOnly;
                        }
                        if (PropertyType == PropertyType.DateTime && IsInternalLookupProperty == true)
                        {
                            return DateFormatEnum.DateOnly;
                        }
                        return (DateFormatEnum)Enum.Parse(typeof(DateFormatEnum), GetExtraData("PropertyFormat"));
                    }
                    return DateFormatEnum.DateOnly;
                }
                catch (Exception)
                {
                }
                return DateFormatEnum.DateOnly;
            }
            set
            {
                SetExtraData("PropertyDateAndTimeEntry", value.ToString());
            }
        }

        /// <summary>
        /// Empty or missing extra data seeds "PropertyNoteTextType" with PlainText. A stored entry
        /// is parsed outside any try, so an invalid name throws. When other keys exist but this one
        /// does not, PlainText is returned without being written.
        /// </summary>
        public NoteTextTypeEnum NoteTextType
        {
            get
            {
                Dictionary<string, string> extraData = ExtraDataCloned;

                if (extraData == null || extraData.Count == 0)
                {
                    try
                    {
                        SetExtraData("PropertyNoteTextType", NoteTextTypeEnum.PlainText.ToString(), false);
                        return (NoteTextTypeEnum)Enum.Parse(typeof(NoteTextTypeEnum), GetExtraData("PropertyNoteTextType"));
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (extraData.ContainsKey("PropertyNoteTextType"))
                {
                    return (NoteTextTypeEnum)Enum.Parse(typeof(NoteTextTypeEnum), GetExtraData("PropertyNoteTextType"));
                }

                return NoteTextTypeEnum.PlainText;
            }

            set
            {
                SetExtraData("PropertyNoteTextType", value.ToString());
            }
        }
        /// <summary>
        /// Reads the "PropertyIsSuveryQuestion" key, which the setter writes under the same
        /// spelling, so a rename must change both. Missing, null data or unparsable text gives
        /// false.
        /// </summary>
        public bool IsSurveyQuestion
        {
            get
            {
                Dictionary<string, string> extraData = ExtraDataCloned;
                if (extraData == null)
                {
                    return false;
                }
                try
                {
                    if (extraData.ContainsKey("PropertyIsSuveryQuestion"))
                    {
                        return bool.Parse(GetExtraData("PropertyIsSuveryQuestion"));
                    }
                    return false;


                }
                catch (Exception)
                {
                }
                return false;
            }
            set
            {
                SetExtraData("PropertyIsSuveryQuestion", value.ToString());
            }
        }
        public string IdOfListLookingAt
        {
            get
            {

                // Only raw types that map to one of the four lookup types have a target list. This
                // uses PropertyTypeFromXml, unlike IsLookupProperty, which uses the declared type.
                // Reading it can fill the shared raw-type cache.
                if (this.PropertyTypeFromXml != PropertyType.Lookup_SP2003 && this.PropertyTypeFromXml != PropertyType.MultipleLookup_SP2003
                && this.PropertyTypeFromXml != PropertyType.Lookup_SP2013 && this.PropertyTypeFromXml != PropertyType.MultipleLookup_SP2013)
                {
                    return string.Empty;
                }
                // A cached id is returned without re-reading "List". An empty "List" entry is not
                // cached, so later calls read the extra data again.
                if (!string.IsNullOrEmpty(this._idOfListLookingAt))
                {
                    return this._idOfListLookingAt;
                }
                string str = GetExtraData("List");
                if (!string.IsNullOrEmpty(str))
                {
                    this._idOfListLookingAt = str;
                    return this._idOfListLookingAt;
                }
                return string.Empty;
            }

            set
            {
                // Writes the "List" extra-data entry that the getter falls back to when its cache
                // is empty.
                SetExtraData("List", value, false);
            }
        }
        /// <summary>
        /// Returns the target column name only for lookups, caching "ShowField" on first read; the
        /// setter, like every extra-data write, clears the cached value.
        /// </summary>
        public string PropertyLookingAt
        {
            get
            {
                // Gated on the declared lookup type, so a property with a non-lookup declared type
                // always reports no target column.
                if (!IsLookupProperty)
                {
                    return string.Empty;
                }
                if (!string.IsNullOrEmpty(this._propertyLookingAt))
                {
                    return this._propertyLookingAt;
                }
                string showField = GetExtraData("ShowField");
                if (!string.IsNullOrEmpty(showField))
                {
                    this._propertyLookingAt = showField;
                    return this._propertyLookingAt;
                }

                return string.Empty;
            }

            set
            {
                SetExtraData("ShowField", value, false);
            }
        }

        public override List<string> ListValues
        {
            get
            {
                // Pure pass-through to the base class in both directions.
                return base.ListValues;
            }
            set
            {
                base.ListValues = value;
            }
        }

        /// <summary>
        /// Finds the owning list as the first composite that uses this property's set, returning
        /// null if the set, store or list is absent. A "Self" target or no web id resolves to the
        /// owning list's parent site. Otherwise the walk climbs to the first root site. If the root
        /// site's WebID matches, it is returned; if not, LookupUtils searches from that root.
        /// </summary>
        public SPS2003Site GetLookingAtWeb()
        {
            if (this._propertySet == null || this._propertySet.InfoStore == null)
            {
                return null;
            }
            IEnumerable<CompositeInfoItem> currentLists = this._propertySet.InfoStore.GetCompositesUsingChildrenPropertySet(this._propertySet);
            if (currentLists == null)
            {
                return null;
            }
            CompositeInfoItem currentList = currentLists.FirstOrDefault();
            if (currentList == null)
            {
                return null;
            }
            string strIdOfWebLookingAt = GetIdOfWebLookingAt();
            string listIdLookingAt = this.IdOfListLookingAt;
            if (string.Compare(listIdLookingAt, "Self", true) == 0 || (string.IsNullOrEmpty(strIdOfWebLookingAt)))
            {
                // The owning list must be an SPS2003BaseList, or this cast throws
                // InvalidCastException.
                return ((SPS2003BaseList)currentList).GetParentSite();
            }
            // A web id that is not a GUID becomes Guid.Empty. It then reaches the WebID comparison
            // and the LookupUtils search with that value.
            Guid webLooingAtId = Utils.IsGuid(strIdOfWebLookingAt) ? new Guid(strIdOfWebLookingAt) : Guid.Empty;
            if (string.IsNullOrEmpty(strIdOfWebLookingAt))
            {
                return ((SPS2003BaseList)currentList).GetParentSite();
            }

            InfoItem parent = currentList;
            while (parent != null)
            {
                // The web id is non-empty at this point, so only an SPS2003Wss that is also an
                // ISPS2003RootSite stops the walk.
                if (parent is SPS2003Wss && ((string.IsNullOrEmpty(strIdOfWebLookingAt)) || parent is ISPS2003RootSite))
                {
                    break;
                }
                parent = parent.Parent;
            }
            if (parent == null || !(parent is SPS2003Wss))
            {
                return null;
            }
            // An "as" cast is used, so a root that is an SPS2003Wss but not an SPS2003Site yields
            // null instead of throwing.
            if (((SPS2003Wss)parent).WebID == webLooingAtId)
                return parent as SPS2003Site;
            else if (!string.IsNullOrEmpty(strIdOfWebLookingAt))
            {
                return LookupUtils.GetMatchingWebLookingAt((SPS2003RootWss)parent,webLooingAtId, listIdLookingAt);
            }
            return null;
        }


        /// <summary>
        /// Resolves the list this lookup reads from. A "Self" target is the owning list itself. Any
        /// other non-empty id is searched for in the resolved target web, or in the owning list's
        /// parent site when no web resolves. An empty id gives null.
        /// </summary>
        public SPS2003BaseList GetLookingAtList()
        {
            if (this._propertySet == null || this._propertySet.InfoStore == null)
            {
                return null;
            }
            IEnumerable<CompositeInfoItem> currentLists = this._propertySet.InfoStore.GetCompositesUsingChildrenPropertySet(this._propertySet);
            if (currentLists == null)
            {
                return null;
            }
            CompositeInfoItem currentList = currentLists.FirstOrDefault();
            if (currentList == null)
            {
                return null;
            }

            // if it is a property based on data from the current list
            if (string.Compare(this.IdOfListLookingAt, "Self", true) == 0)
            {
                return currentList as SPS2003BaseList;
            }

            SPS2003Site lookingAtWeb = GetLookingAtWeb();
            if (!string.IsNullOrEmpty(this.IdOfListLookingAt))
            {
                // Falls back to the owning list's parent site, so a target web that cannot be
                // resolved still lets the list search run somewhere.
                SPS2003Site upLookingAtWeb = (lookingAtWeb == null) ? ((SPS2003BaseList)currentList).GetParentSite() : lookingAtWeb;
                // find to which list this property may relate
                return LookupUtils.GetMatchingListLookingAt(upLookingAtWeb, this.IdOfListLookingAt);
            }
            return null;
        }
        /// <summary>
        /// Scans the list's properties of this class in order; the first match that yields a
        /// non-empty name wins. A StaticName match returns the "DisplayName" entry. A
        /// case-insensitive DisplayName match, where the static name differs, returns the searched
        /// name itself. A "PropertyOrigNameEntry" match returns the static name. On failure the out
        /// value holds the last scanned StaticName, not null.
        /// </summary>
        private static bool TryGetLookupPropertyDisplayName(SPS2003BaseList currentList, string propertyLookingAtName, out string propertyDisplayName)
        {
            propertyDisplayName = null;
            foreach (InfoItemProperty lookupProperty in currentList.ChildrenPropertySet.Properties)
            {
                if (lookupProperty is SPS2003InfoItemProperty)
                {
                    string staticName = lookupProperty.GetExtraData("StaticName");
                    propertyDisplayName = staticName;

                    // the compare name here can be the static name
                    if (staticName != null && staticName == propertyLookingAtName)
                    {
                        propertyDisplayName = lookupProperty.GetExtraData("DisplayName");
                        if (!string.IsNullOrEmpty(propertyDisplayName))
                        {
                            return true;
                        }
                    }

                    // or under rare conditions this may be the display name
                    else if (string.Compare(lookupProperty.DisplayName, propertyLookingAtName, true) == 0
                        && string.Compare(propertyDisplayName, propertyLookingAtName, true) != 0)
                    {
                        propertyDisplayName = propertyLookingAtName;
                        if (!string.IsNullOrEmpty(propertyDisplayName))
                        {
                            return true;
                        }
                    }
                    else if (lookupProperty.GetExtraData("PropertyOrigNameEntry") == propertyLookingAtName)
                    {
                        propertyDisplayName = staticName;
                        if (!string.IsNullOrEmpty(propertyDisplayName))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the web id if lookup property and an empty string if not
        /// </summary>
        /// <returns></returns>
        internal string GetIdOfWebLookingAt()
        {
            // Non-lookup declared types get string.Empty. For lookups, the first non-empty "WebId"
            // entry is cached and returned on later calls.
            if (!IsLookupProperty)
            {
                return string.Empty;
            }

            if (!string.IsNullOrEmpty(this._webLookingAt))
            {
                return this._webLookingAt;
            }

            string webId = GetExtraData("WebId");
            if (!string.IsNullOrEmpty(webId))
            {
                this._webLookingAt = webId;
            }
            // When "WebId" is empty, the field is returned unchanged, whatever it holds, and the
            // entry is read again next time.
            return this._webLookingAt;
        }

        /// <summary>
        /// Call with the previous shown-column name after PropertyLookingAt changes. It returns
        /// early when the new column is empty, the property is not a lookup, the name is unchanged
        /// ignoring case, or the target list or its values are missing. Otherwise it rewrites every
        /// version of each file and folder in the parent list with the target's value from the new
        /// column.
        /// </summary>
        public void ModifyLookupColumnValues(string oldPropertyLookingAt)
        {
            string propLookingAt = this.PropertyLookingAt;
            if (string.IsNullOrEmpty(propLookingAt))
                return;

            if (!this.IsLookupProperty || string.Compare(oldPropertyLookingAt, propLookingAt, true) == 0)
                return;

            // The store must be an SPS2003InfoStore for this cast. The parent list found here is
            // the one whose items hold the lookup values being rewritten.
            SPS2003BaseList parentList = ((SPS2003InfoStore)this.InfoItemPropertySet.InfoStore).GetListUsingPropertySet(this.InfoItemPropertySet, true);
            SPS2003BaseList targetList = GetLookingAtList();
            if (targetList == null)
                return;

            // Maps each target item's id to its value in the new shown column. The map is built
            // once and reused for every item and version below.
            Dictionary<string, string> lookupColumnValues = GetLookupColumnValues(this.PropertyLookingAt, targetList);
            if (lookupColumnValues.Count == 0)
                return;


            if (parentList != null)
            {
                foreach (InfoItem item in parentList.AllDescendants)
                {
                    List<string> values = new List<string>(0);
                    if (item is SPS2003File || item is SPS2003Folder)
                    {
                        // Versions are walked from the oldest through NextVersion, so historical
                        // values are rewritten as well as the current one.
                        InfoItem itemClone = (item).OldestVersion;
                        while (itemClone != null)
                        {
                            values.Clear();
                            // Broken or deleted versions, and versions without a value for this
                            // property, are left as they are.
                            if (!itemClone.IsBroken && !itemClone.IsDeleted && itemClone.Properties[this.Name] != null)
                            {
                                //modify the properties of the item
                                if (itemClone.Properties[this.Name] is String[])
                                {
                                    string[] currentValues = (string[])itemClone.Properties[this.Name];
                                    for (int i = 0; i < currentValues.Length; i++)
                                    {
                                        values.Add(currentValues[i]);
                                    }
                                }
                                else
                                {
                                    values.Add(itemClone.Properties[this.Name].ToString());
                                }
                                List<string> stringsList = new List<string>(values.Count);
                                //item uses this column - iterate values in lookupColumnValues
                                foreach (string value in values)
                                {
                                    // has the form xxx;#yyy, where xxx is target ID and yyy is target value
                                    int index = value.IndexOf(";#");
                                    // Requires at least one character of id before ";#". Example:
                                    // "7;#Alpha" with target item 7 now showing "Beta" becomes
                                    // "7;#Beta". Entries whose id is absent from the map are
                                    // dropped.
                                    if (index > 0)
                                    {
                                        string strTargetId = value.Substring(0, index);
                                        string strTargetValue;
                                        bool valuesFound = lookupColumnValues.TryGetValue(strTargetId, out strTargetValue);
                                        if (valuesFound)
                                        {
                                            strTargetValue = string.Format("{0};#{1}", strTargetId, strTargetValue);
                                            stringsList.Add(strTargetValue);
                                        }

                                    }


                                }
                                // The result is always stored as a string array, even when the
                                // original was a single value. If nothing matched, it is an empty
                                // array.
                                itemClone.Properties[this.Name] = stringsList.ToArray();
                                stringsList.Clear();
                            }
                            itemClone = itemClone.NextVersion;
                        }

                    }
                }
            }
            // Clears the local map once every item has been processed.
            lookupColumnValues.Clear();
        }

        /// <summary>
        /// Builds a map from each target item's id to its value in the given column. Items that
        /// exist on the source side use their own id; others use the id of the item they were
        /// deployed from, and otherwise the empty id. On a duplicate id the first item seen wins,
        /// and an item with no value in the column maps to an empty string.
        /// </summary>
        private Dictionary<string, string> GetLookupColumnValues(string propLookingAt, SPS2003BaseList targetList)
        {
            // Shares the string id space of both item kinds in one dictionary keyed by that id.
            Dictionary<string, string> lookUpColumnValues = new Dictionary<string, string>();
            // Files are added before folders, so when a file and a folder share an id, the file's
            // value is the one kept.
            IEnumerable<SPS2003File> listFilesClone = targetList.AllNonCompositeDescendants.OfType<SPS2003File>();
            foreach (SPS2003File targetFile in listFilesClone)
            {
                string targetFileSpsId = string.Empty;
                if (((SPS2003InfoStore)this._propertySet.InfoStore).ExistsInSPS2003(targetFile))
                {
                    targetFileSpsId = targetFile.SpsId;
                }
                else if (targetFile.DeploySource is SPS2003File)
                {
                    targetFileSpsId = ((SPS2003File)targetFile.DeploySource).SpsId;
                }
                // A null column value on a new id inserts "". The next check then finds that key,
                // so ToString is never called on the null.
                if (targetFile.Properties[propLookingAt] == null && !lookUpColumnValues.ContainsKey(targetFileSpsId))
                {
                    lookUpColumnValues.Add(targetFileSpsId, "");
                }
                if (!lookUpColumnValues.ContainsKey(targetFileSpsId))
                {
                    lookUpColumnValues.Add(targetFileSpsId, targetFile.Properties[propLookingAt].ToString());
                }
            }

            // Folders are included only when the target list supports them. Otherwise only file
            // values can be matched.
            if (targetList.SupportFolders)
            {
                IEnumerable<SPS2003Folder> listFoldersClone = targetList.AllCompositeDescendants.OfType<SPS2003Folder>();
                foreach (SPS2003Folder targetFolder in listFoldersClone)
                {
                    string spsId = string.Empty;
                    if (((SPS2003InfoStore)this._propertySet.InfoStore).ExistsInSPS2003(targetFolder) == true)
                    {
                        spsId = targetFolder.SpsId;
                    }
                    else if (targetFolder.DeploySource is SPS2003Folder)
                    {
                        spsId = ((SPS2003Folder)targetFolder.DeploySource).SpsId;
                    }
                    if (targetFolder.Properties[propLookingAt] == null && !lookUpColumnValues.ContainsKey(spsId))
                    {
                        lookUpColumnValues.Add(spsId, "");
                    }
                    if (!lookUpColumnValues.ContainsKey(spsId))
                    {
                        lookUpColumnValues.Add(spsId, targetFolder.Properties[propLookingAt].ToString());
                    }
                }
            }

            return lookUpColumnValues;
        }


        /// <summary>
        /// Runs the base comparison first, then requires the other property to be this class with
        /// the same display-name flag. Reading that flag on both sides may parse their XML and fill
        /// their caches.
        /// </summary>
        public override bool IsSimilar(InfoItemProperty otherProperty)
        {
            if (!base.IsSimilar(otherProperty))
            {
                return false;
            }
            if (!(otherProperty is SPS2003InfoItemProperty))
            {
                return false;
            }
            SPS2003InfoItemProperty spsOtherProperty = otherProperty as SPS2003InfoItemProperty;
            if (this.IsDisplayNameProperty != spsOtherProperty.IsDisplayNameProperty)
            {
                return false;
            }

            return true;
        }



        protected override bool IsSimilarExtraData(InfoItemProperty otherProperty)
        {
            // These three key names are passed to the base comparison overload along with the
            // other property.
            string[] strList = new string[] { "ID", "SourceID", "WorkflowStatusURL" };
            return base.IsSimilarExtraData(otherProperty, strList);
        }
        public const string HiddenGroupName = @"_Hidden";
        /// <summary>
        /// Backing field for SPID. The setter only allows writing it while it is null or
        /// Guid.Empty's string form.
        /// </summary>
        private string _spId;
        /// <summary>
        /// Backing field for Group. The setter only allows writing it while it is null or empty.
        /// </summary>
        private string _group;
    }
}
