using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.Linq;
using Talnelio.Common.Collection;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SPS2003Handler
{
    [Serializable]
    [DebuggerDisplay("Name: {Name} - DisplayName: {DisplayName} - Value: {Value}")]
    public class Property : ICloneable
    {
        #region Private fielkds

        /// <summary>
        /// The default is an empty Field element, so XML readers work before a schema is assigned.
        /// </summary>
        private string _extraAttributes = "<Field></Field>";         //XML with additional attributes for the XmlField

        private string _listLookingAt;
        private string _propertyLookingAt;
        private UserSelectionMode _userPropertyType = UserSelectionMode.Unknown;
        private NoteTextTypeEnum _noteTextType = NoteTextTypeEnum.Unknown;

        public string DisplayName;
        public string Description;
        public string AuthoringInfo;
        public PropertyType Type;
        public bool ReadOnly;
        public bool Hidden;
        public bool Required;
        public bool FromBaseType;
        public string[] Choices;
        public ChoiceFormatsEnum ChoiceFormat;
        public bool FillInChoice;
        public bool BuiltIn;
        public bool Sealed;
        public string MaxLength;
        public string MinValue;
        public string MaxValue;
        public string IsPercentage;
        public string DecimalPlaces;
        public string ColName;
        public Guid Id;

        public DateFormatEnum DateFormat;

        //string name limited to 31 chars for SPS 2003 or 63 chars for MOSS or Online 2007,
        // so we need to save the original name (maybe mapped to lookup-1 +78aa")

        private static readonly Dictionary<string, Dictionary<string, string>> _ListId2PropertySet = new Dictionary<string, Dictionary<string, string>>();
        private string _name;
        private string _origName;

        //hold and hide under the hood direct value which would be returned by from the user
        private object _val;
        private int _order;
        private object _defaultValue;
        private bool _defaultView;                  // Set or not the property to default view
        private string _format;
        private string _propertyTypeFromXML;
        private bool? _allowMultipleValues = null;

        #endregion Private fielkds

        #region C'tors

        static Property()
        {
        }

        public Property() :
            this(null, null, null, null, PropertyType.Undefined, false, false, false, null, null, null, ChoiceFormatsEnum.Checkboxes, false, false, false)
        {
            Sealed = false;
        }

        /// <summary>Constructs a new Property with the given name, display name and type (no description)</summary>
        /// <param name="name">The name of the new Column</param>
        /// <param name="displayName">The display name of the new Column</param>
        /// <param name="type">The type of the new Column</param>
        public Property(string name, string displayName, PropertyType type, object propVal) :
            this(name, name, displayName, string.Empty, type, false, false, false, null, propVal, null, ChoiceFormatsEnum.Checkboxes, false, false)
        {
        }

        public Property(String name, String origName, String displayName, String description,
                        PropertyType type, bool readOnly, bool hidden, bool required,
                        object defaultValue, object propVal, String[] choices, ChoiceFormatsEnum choiceFormat,
                        bool fillInChoice, bool builtIn, string xml) :
            this(name, origName, displayName, description, type, readOnly, hidden, required, defaultValue, propVal, choices,
                 choiceFormat, fillInChoice, builtIn, false, xml)
        {
        }

        internal Property(String name, String origName, String displayName, String description,
                        PropertyType type, bool readOnly, bool hidden, bool required,
                        object defaultValue, object propVal, String[] choices, ChoiceFormatsEnum choiceFormat,
                        bool fillInChoice, bool builtIn) :
            this(name, origName, displayName, description, type, readOnly, hidden, required, defaultValue, propVal, choices,
                 choiceFormat, fillInChoice, builtIn, false)
        {
        }

        /// <summary>
        /// Constructs a property fro givven raw data
        /// </summary>
        /// <param name="name">The name of the new Column</param>
        /// <param name="origName">encoded name  of column </param>
        /// <param name="displayName">The display name of the new Column</param>
        /// <param name="fillInChoice">Does it display fill in choice. Exists as well as in the column choice</param>
        /// <param name="propSealed">Shall list settings make this property readonly</param>
        public Property(String name, String origName, String displayName, String description,
              PropertyType type, bool readOnly, bool hidden, bool required,
              object defaultValue, object propVal, String[] choices, ChoiceFormatsEnum choiceFormat,
              bool fillInChoice, bool builtIn, bool propSealed)
            : this(name, origName, displayName, description, type, readOnly, hidden, required, defaultValue, propVal, choices, choiceFormat,
                   fillInChoice, builtIn, propSealed, null)
        {
        }

        /// <summary>
        /// Constructs a property fro givven raw data
        /// </summary>
        /// <param name="name">The name of the new Column</param>
        /// <param name="origName">encoded name  of column </param>
        /// <param name="displayName">The display name of the new Column</param>
        /// <param name="fillInChoice">Does it display fill in choice. Exists as well as in the column choice</param>
        /// <param name="propSealed">Shall list settings make this property readonly</param>
        public Property(String name, String origName, String displayName, String description,
                     PropertyType type, bool readOnly, bool hidden, bool required,
                     object defaultValue, object propVal, String[] choices, ChoiceFormatsEnum choiceFormat,
                     bool fillInChoice, bool builtIn, bool propSealed, string xml)
        {
            this.Name = name;
            this.OrigName = origName;
            this.DisplayName = displayName;
            this.Description = description;
            this.Type = type;
            this.ReadOnly = readOnly;
            this.Hidden = hidden;
            this.Required = required;
            this._defaultValue = defaultValue;

            this._val = propVal;

            this.Choices = choices;
            this.ChoiceFormat = choiceFormat;
            this.FillInChoice = fillInChoice;
            this.BuiltIn = builtIn;
            this.Sealed = propSealed;

            // Format is assigned after Type is set because its setter reads Type; for DateTime it
            // stores DateFormat, which is still at its default at this point.
            this.Format = choiceFormat.ToString();
            this.FromBaseType = false;

            this.MaxLength = null;

            // Flags found in the schema XML override the readOnly, hidden and propSealed
            // arguments; a missing attribute is read as false. Malformed XML throws out of the
            // constructor.
            if (!string.IsNullOrEmpty(xml))
            {
                //read properties from xml
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                if (doc.DocumentElement != null && doc.DocumentElement.Attributes != null)
                {
                    this.ReadOnly = SPSUtils.GetNodeAttrBool(doc.DocumentElement, "ReadOnly");
                    this.Hidden = SPSUtils.GetNodeAttrBool(doc.DocumentElement, "Hidden");
                    this.FromBaseType = SPSUtils.GetNodeAttrBool(doc.DocumentElement, "FromBaseType");
                    this.Sealed = SPSUtils.GetNodeAttrBool(doc.DocumentElement, "Sealed");
                }
            }
        }

        /// <summary>
        /// Determines whether this property is a lookup field pointing to the Managed Metadata services
        /// </summary>
        /// <value><c>true</c> if this property is a ManagedMetadata property; otherwise, <c>false</c>.</value>
        public bool IsManagedMetadata
        {
            get
            {
                if (!string.IsNullOrEmpty(_propertyTypeFromXML))
                {
                    // A cached type, even one cached by IsLookup or IsModStat, decides the answer
                    // without parsing again; this check ignores case, while the parsing path below
                    // is case-sensitive.
                    if (string.Compare(_propertyTypeFromXML, "TaxonomyFieldType", true) == 0) return true;
                    if (string.Compare(_propertyTypeFromXML, "TaxonomyFieldTypeMulti", true) == 0) return true;
                    return false;
                }

                if (string.IsNullOrEmpty(ExtraAttributes))
                {
                    return false;
                }


                XmlDocument innerDoc = new XmlDocument();
                innerDoc.LoadXml(ExtraAttributes);

                try
                {
                    XmlAttribute attrType = innerDoc.DocumentElement.Attributes["Type"];
                    // The type is cached before the null check; a missing Type attribute throws
                    // here, and the catch returns false.
                    _propertyTypeFromXML = attrType.Value;
                    if (attrType != null &&
                        (attrType.Value.Equals("TaxonomyFieldType") ||
                        attrType.Value.Equals("TaxonomyFieldTypeMulti")))
                    {
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Used to determine whether this column can be moved around in the column designer
        /// </summary>
        public bool Reorderable
        {
            get
            {
                //if read only regardless column type

                if (XPath != null && !Hidden)
                {
                    return true;
                }

                //if read only and calculated
                if (Name != "ContentType" && Type != PropertyType.Attachments && !Hidden)
                {
                    // Read-only columns are fixed in place unless they are calculated.
                    if (ReadOnly && Type != PropertyType.Calculated)
                    {
                        return false;
                    }
                    return true;
                }

                // all other cases 
                return false;
            }
        }

        public bool CountRelated
        {
            get
            {
                if (ExtraAttributes != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(ExtraAttributes);

                    XmlNode node = doc.DocumentElement.Attributes.GetNamedItem("CountRelated");
                    // Only "TRUE" and "-1" count, matched exactly with case.
                    if (node != null && (node.Value == "TRUE" || node.Value == "-1"))
                        return true;
                }
                return false;
            }
        }

        public bool? ShowInListSettings
        {
            get
            {
                string value = null;
                if (ExtraAttributes != null)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(ExtraAttributes);

                        XmlNode node = doc.DocumentElement.Attributes.GetNamedItem("ShowInListSettings");

                        if (node != null)
                            value = node.Value;
                    }
                    catch { }

                    // An attribute that is missing, or has any value other than exact "TRUE" or
                    // "FALSE", gives null.
                    if (value == "TRUE")
                        return true;
                    else if (value == "FALSE")
                        return false;
                }

                return null;
            }
        }

        public string XPath
        {
            get
            {
                if (ExtraAttributes != null)
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(ExtraAttributes);

                        XmlNode node = doc.DocumentElement.Attributes.GetNamedItem("Node");

                        if (node != null)
                            return node.Value;
                    }
                    catch { }
                }
                return null;
            }
        }

        /// <summary>
        /// When this property is placed in an edit form field/control, is it shown to users, or is it just used   on behing the scenes.
        /// For example the ID, ListID and GUID fields aren't shown in edit forms.
        /// </summary>
        public bool ShowInEditForm
        {
            get
            {
                try
                {
                    if (ExtraAttributes != null)
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(ExtraAttributes);
                        // When the attribute is missing, the column is shown by default.
                        return SPSUtils.GetNodeAttrBool(doc.DocumentElement, "ShowInEditForm", true);
                    }
                }
                catch { }
                return true;
            }
        }

        /// <summary>The schema XML of the column without the 'Name', 'StaticName' and 'DisplayName'</summary>
        public string ExtraAttributes
        {
            get
            {
                return _extraAttributes;
            }
            // Valid XML is normalized and the cached type and lookup list are reset so they are
            // read again; invalid text is kept exactly as given, with the caches left as they
            // were.
            set
            {
                try
                {
                    string xml = value;
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);
                    _extraAttributes = doc.OuterXml;
                    _propertyTypeFromXML = null;
                    // _propertyLookingAt is not reset here, so a ShowField value already cached
                    // survives a schema change.
                    _listLookingAt = null;

                }
                catch (Exception)
                {
                    _extraAttributes = value;
                }
            }
        }

        #endregion C'tors

        #region Public Properties

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string OrigName
        {
            get
            {
                return _origName;
            }
            set
            {
                _origName = value;
            }
        }

        public object DirectValue
        {
            get
            {
                return _val;
            }
            set
            {
                _val = value;
            }
        }

        //Interal could be used by list
        internal object Value
        {
            get
            {
                // Reading Value converts the stored value to service text, and writing converts it
                // back; DirectValue skips both conversions.
                return ToSPSValue(_val);
            }
            set
            {
                _val = FromSPSValue(value);
            }
        }

        public int Order
        {
            get
            {
                return _order;
            }
            set
            {
                _order = value;
            }
        }

        /// <summary>Returns the XmlDecoded version of Name value</summary>
        public string NameDecoded
        {
            get
            {
                return XmlConvert.DecodeName(Name);
            }
        }

        internal string DefaultValueSPS
        {
            get
            {
                // Null gives an empty string; a default that converts to null throws here.
                return ToSPSValue(_defaultValue).ToString();
            }
            set
            {
                _defaultValue = FromSPSValue(value);
            }
        }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        /// <value>The default value.</value>
        public object DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                _defaultValue = value;
            }
        }

        //DefaultView
        public bool DefaultView
        {
            get
            {
                return _defaultView;
            }
            set
            {
                _defaultView = value;
            }
        }

        /// <summary>
        /// Gets the format of the property - as in Time Only/ French etc
        /// </summary>
        public string Format
        {
            get
            {
                return _format;
            }

            set
            {
                // For DateTime and MultiChoice the given value is ignored; the format comes from
                // DateFormat or is fixed at Checkboxes.
                switch (Type)
                {
                    case PropertyType.DateTime:
                        this._format = this.DateFormat.ToString();
                        break;
                    case PropertyType.MultiChoice:
                        this._format = ChoiceFormatsEnum.Checkboxes.ToString();
                        break;
                    default:
                        this._format = value;
                        break;

                }
            }
        }

        public int LCID
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(ExtraAttributes))
                    {
                        return 0;
                    }

                    XmlDocument innerDoc = new XmlDocument();
                    innerDoc.LoadXml(ExtraAttributes);


                    if (innerDoc.DocumentElement != null)
                    {
                        XmlAttribute attrLCID = innerDoc.DocumentElement.Attributes["LCID"];
                        if (attrLCID != null && !string.IsNullOrEmpty(attrLCID.Value))
                        {
                            // A value that is not an integer throws, and the catch turns that into
                            // 0.
                            return int.Parse(attrLCID.Value);
                        }
                    }
                }
                catch (Exception)
                {
                }


                return 0;
            }

            set
            {
                // When the schema cannot be parsed, the LCID is silently not stored.
                try
                {
                    XmlDocument innerDoc = new XmlDocument();
                    innerDoc.LoadXml(ExtraAttributes);

                    if (innerDoc.DocumentElement != null)
                    {
                        XmlAttribute attrLCID = innerDoc.DocumentElement.Attributes["LCID"];
                        if (attrLCID != null)
                        {
                            attrLCID.Value = value.ToString();
                        }
                        else
                        {
                            attrLCID = innerDoc.CreateAttribute("LCID");
                            attrLCID.Value = value.ToString();
                            innerDoc.DocumentElement.Attributes.Append(attrLCID);
                        }
                        // Writing back through ExtraAttributes also clears the cached type and
                        // lookup list.
                        this.ExtraAttributes = innerDoc.DocumentElement.OuterXml;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public bool RichText
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(ExtraAttributes))
                    {
                        return false;
                    }

                    XmlDocument innerDoc = new XmlDocument();
                    innerDoc.LoadXml(ExtraAttributes);


                    if (innerDoc.DocumentElement != null)
                    {
                        XmlAttribute attrRichTextVal = innerDoc.DocumentElement.Attributes["RichText"];
                        if (attrRichTextVal != null && !string.IsNullOrEmpty(attrRichTextVal.Value))
                        {
                            // bool.Parse accepts "TRUE" and "True" but throws on "-1", which the
                            // catch maps to false.
                            return bool.Parse(attrRichTextVal.Value);
                        }
                    }
                }
                catch (Exception)
                {
                }


                return false;
            }

            set
            {
                try
                {
                    XmlDocument innerDoc = new XmlDocument();
                    innerDoc.LoadXml(ExtraAttributes);

                    if (innerDoc.DocumentElement != null)
                    {
                        XmlAttribute xaRichText = innerDoc.DocumentElement.Attributes["RichText"];
                        if (xaRichText != null)
                        {
                            // An existing attribute gets .NET bool text such as "True"; a new one
                            // is upper-cased to "TRUE".
                            xaRichText.Value = value.ToString();
                        }
                        else
                        {
                            xaRichText = innerDoc.CreateAttribute("RichText");
                            xaRichText.Value = value.ToString().ToUpper();
                            innerDoc.DocumentElement.Attributes.Append(xaRichText);
                        }

                        // Turning rich text on needs a NoteTextType; EnhancedRichText gives
                        // FullHtml and RichText gives Compatible. Any other type resets RichText
                        // to "FALSE".
                        if (string.Compare(xaRichText.Value, "true", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            XmlAttribute xaRichTextMode = innerDoc.DocumentElement.Attributes["RichTextMode"];

                            if (xaRichTextMode == null)
                            {
                                if (NoteTextType == NoteTextTypeEnum.EnhancedRichText ||
                                    NoteTextType == NoteTextTypeEnum.RichText)
                                {
                                    xaRichTextMode = innerDoc.CreateAttribute("RichTextMode");
                                    innerDoc.DocumentElement.Attributes.Append(xaRichTextMode);
                                }
                            }

                            // When RichTextMode is missing and the type is plain, the mode stays
                            // null but is never used, because this branch goes to the else.
                            if (NoteTextType == NoteTextTypeEnum.EnhancedRichText)
                            {
                                xaRichTextMode.Value = "FullHtml";
                            }
                            else if (NoteTextType == NoteTextTypeEnum.RichText)
                            {
                                xaRichTextMode.Value = "Compatible";
                            }
                            else
                            {
                                xaRichText.Value = "FALSE";
                            }
                        }

                        this.ExtraAttributes = innerDoc.DocumentElement.OuterXml;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public bool IsLookupOrModStat
        {
            get
            {

                return this.IsLookup || this.IsModStat;

            }
        }

        public bool IsLookup
        {
            get
            {
                try
                {
                    //sometimes _propertyTypeFromXML comes not from xml ... it is even unknown what it is
                    if (!string.IsNullOrEmpty(_propertyTypeFromXML))
                    {
                        if (string.Compare(_propertyTypeFromXML, PropertyType.Lookup.ToString(), true/*ignoreCase*/) == 0)
                        {
                            return true;
                        }
                        if (string.Compare(_propertyTypeFromXML, PropertyType.LookupMulti.ToString(), true/*ignoreCase*/) == 0)
                        {
                            return true;
                        }

                        return false;
                    }

                    if (string.IsNullOrEmpty(ExtraAttributes))
                    {
                        return false;
                    }


                    XmlDocument innerDoc = new XmlDocument();
                    innerDoc.LoadXml(ExtraAttributes);


                    if (innerDoc.DocumentElement != null)
                    {
                        XmlAttribute attrType = innerDoc.DocumentElement.Attributes["Type"];
                        if (attrType != null && !string.IsNullOrEmpty(attrType.Value))
                        {
                            _propertyTypeFromXML = attrType.Value;

                            if (string.Compare(_propertyTypeFromXML, PropertyType.Lookup.ToString(), true/*ignoreCase*/) == 0)
                            {
                                return true;
                            }

                            if (string.Compare(_propertyTypeFromXML, PropertyType.LookupMulti.ToString(), true/*ignoreCase*/) == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }


                return false;
            }
        }

        public bool IsModStat
        {
            get
            {
                try
                {
                    //sometimes _propertyTypeFromXML comes not from xml ... it is even unknown what it is
                    if (!string.IsNullOrEmpty(_propertyTypeFromXML))
                    {
                        if (string.Compare(_propertyTypeFromXML, PropertyType.ModStat.ToString(), true/*ignoreCase*/) == 0)
                        {
                            return true;
                        }

                        return false;
                    }

                    if (string.IsNullOrEmpty(ExtraAttributes))
                    {
                        return false;
                    }


                    XmlDocument innerDoc = new XmlDocument();
                    innerDoc.LoadXml(ExtraAttributes);


                    if (innerDoc.DocumentElement != null)
                    {
                        XmlAttribute attrType = innerDoc.DocumentElement.Attributes["Type"];
                        if (attrType != null && !string.IsNullOrEmpty(attrType.Value))
                        {
                            _propertyTypeFromXML = attrType.Value;

                            if (string.Compare(_propertyTypeFromXML, PropertyType.ModStat.ToString(), true/*ignoreCase*/) == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }


                return false;
            }
        }

        public bool IsGridChoice
        {
            get
            {
                try
                {
                    bool val = false;

                    XmlDocument innerDoc = new XmlDocument();
                    innerDoc.LoadXml(ExtraAttributes);

                    XmlNode fieldNode = innerDoc.DocumentElement;

                    if (fieldNode != null && fieldNode.Attributes != null && fieldNode.Attributes["Type"] != null && string.Compare(fieldNode.Attributes["Type"].Value, "GridChoice", true) == 0)
                    {
                        val = true;
                    }

                    return val;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool IsHtml
        {
            get
            {
                try
                {
                    bool val = false;

                    XmlDocument innerDoc = new XmlDocument();
                    innerDoc.LoadXml(ExtraAttributes);

                    XmlNode fieldNode = innerDoc.DocumentElement;

                    if (fieldNode != null && fieldNode.Attributes != null && fieldNode.Attributes["Type"] != null && string.Compare(fieldNode.Attributes["Type"].Value, "HTML", true) == 0)
                    {
                        val = true;
                    }

                    return val;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool AllowMultipleValues
        {
            get
            {
                try
                {
                    // The first answer is cached and kept even after ExtraAttributes changes; a
                    // root without Mult caches false, and anything other than "true" counts as
                    // false.
                    if (_allowMultipleValues.HasValue)
                    {
                        return _allowMultipleValues.Value;
                    }
                    if (string.IsNullOrEmpty(ExtraAttributes))
                    {
                        return false;
                    }

                    XmlDocument innerDoc = new XmlDocument();
                    innerDoc.LoadXml(ExtraAttributes);


                    if (innerDoc.DocumentElement != null)
                    {
                        XmlAttribute attrMult = innerDoc.DocumentElement.Attributes["Mult"];
                        if (attrMult != null && !string.IsNullOrEmpty(attrMult.Value))
                        {
                            if (string.Compare(attrMult.Value, "true", true/*ignoreCase*/) == 0)
                            {
                                _allowMultipleValues = true;
                            }
                            else if (string.Compare(attrMult.Value, "false", true/*ignoreCase*/) == 0)
                            {
                                _allowMultipleValues = false;
                            }
                            else
                            {
                                _allowMultipleValues = false;
                            }
                        }
                        else
                        {
                            _allowMultipleValues = false;
                        }
                    }

                    return _allowMultipleValues.Value;
                }
                catch (Exception)
                {
                }

                return false;
            }
            set
            {
                if (_allowMultipleValues == value)
                {
                    return;
                }
                _allowMultipleValues = value;
            }
        }

        public UserSelectionMode UserSelectionMode
        {
            get
            {
                try
                {
                    // Cached after the first read. A missing attribute or XML that cannot be read
                    // falls back to PeopleAndGroups.
                    if (this._userPropertyType != UserSelectionMode.Unknown)
                    {
                        return this._userPropertyType;
                    }

                    if (string.IsNullOrEmpty(ExtraAttributes))
                    {
                        this._userPropertyType = UserSelectionMode.PeopleAndGroups;
                        return this._userPropertyType;
                    }


                    XmlDocument innerDoc = new XmlDocument();
                    innerDoc.LoadXml(ExtraAttributes);


                    if (innerDoc.DocumentElement != null)
                    {
                        XmlAttribute attrMult = innerDoc.DocumentElement.Attributes["UserSelectionMode"];
                        if (attrMult != null && !string.IsNullOrEmpty(attrMult.Value))
                        {
                            if (string.Compare(attrMult.Value, "PeopleOnly", true/*ignoreCase*/) == 0)
                            {
                                this._userPropertyType = UserSelectionMode.PeopleOnly;
                            }
                            else if (string.Compare(attrMult.Value, "PeopleAndGroups", true/*ignoreCase*/) == 0)
                            {
                                this._userPropertyType = UserSelectionMode.PeopleAndGroups;
                            }
                            else
                            {
                                this._userPropertyType = UserSelectionMode.PeopleAndGroups;
                            }

                            return this._userPropertyType;
                        }
                    }
                }
                catch (Exception)
                {
                }

                this._userPropertyType = UserSelectionMode.PeopleAndGroups;
                return this._userPropertyType;

            }
            set
            {
                if (_userPropertyType == value)
                {
                    return;
                }
                _userPropertyType = value;
            }
        }

        /// <summary>
        /// Compares column settings in ways that depend on the type, then always checks Required,
        /// DisplayName, Description and the default value. A differing Type always means not
        /// similar.
        /// </summary>
        public bool IsSimilar(Property otherProp)
        {
            if (otherProp == null)
                return false;

            bool isSimilar = true;

            if (otherProp.Type != this.Type)
                return false;

            switch (otherProp.Type)
            {
                case PropertyType.DateTime:
                    // A differing date format is forgiven when the other column is sealed.
                    if (otherProp.DateFormat != this.DateFormat && !otherProp.Sealed) isSimilar = false;
                    break;
                case PropertyType.Integer:
                case PropertyType.Number:

                    if (!AreStringsSimilar(otherProp.DecimalPlaces, this.DecimalPlaces) ||
                        !AreStringsSimilar(otherProp.IsPercentage, this.IsPercentage) ||
                        !AreStringsSimilar(otherProp.MaxValue, this.MaxValue) ||
                        !AreStringsSimilar(otherProp.MinValue, this.MinValue) ||
                        !AreStringsSimilar(otherProp.Format, this.Format))
                        isSimilar = false;

                    break;

                case PropertyType.Choice:
                case PropertyType.MultiChoice:
                case PropertyType.Lookup:
                case PropertyType.LookupMulti:

                    if (!HaveSameChoices(otherProp, this) ||
                        otherProp.FillInChoice != this.FillInChoice ||
                        otherProp.AllowMultipleValues != this.AllowMultipleValues
                        )
                        isSimilar = false;

                    // MultiChoice skips the Format check, since its Format setter always stores
                    // Checkboxes.
                    if (otherProp.Type != PropertyType.MultiChoice && !AreStringsSimilar(otherProp.Format, this.Format))
                        isSimilar = false;

                    break;

                case PropertyType.Note:
                    if (otherProp.RichText != this.RichText || !AreStringsSimilar(otherProp.Format, this.Format))
                        isSimilar = false;
                    break;

                case PropertyType.User:
                case PropertyType.UserMulti:
                    if (otherProp.UserSelectionMode != this.UserSelectionMode ||
                        otherProp.AllowMultipleValues != this.AllowMultipleValues ||
                        !AreStringsSimilar(otherProp.Format, this.Format)

                        )
                        isSimilar = false;
                    break;
                case PropertyType.Currency:
                    if (otherProp.LCID != this.LCID || !AreStringsSimilar(otherProp.Format, this.Format))
                        isSimilar = false;
                    break;

                case PropertyType.ModStat:
                case PropertyType.Computed:
                case PropertyType.Calculated:
                case PropertyType.Text:
                case PropertyType.File:
                    //Nothing
                    break;
            }

            if (otherProp.Required != this.Required ||
                !AreStringsSimilar(otherProp.DisplayName, this.DisplayName) ||
                !AreStringsSimilar(otherProp.Description, this.Description) ||
                !AreDefaultValuesSimilar(otherProp, this)
                )
                isSimilar = false;


            return isSimilar;
        }

        private static bool AreStringsSimilar(string str1, string str2)
        {
            // Null and empty count as equal; otherwise the comparison ignores case, so "2" and "2"
            // match and "True" and "TRUE" match.
            if (String.IsNullOrEmpty(str1) && String.IsNullOrEmpty(str2)) return true;

            return string.Compare(str1, str2, true/*ignoreCase*/) == 0;
        }

        private static bool AreDefaultValuesSimilar(Property otherProp, Property property)
        {
            // A null default matches an empty string or another null, but these checks compare
            // references, so an empty string built at run time may not match.
            if ((otherProp.DefaultValue == (object)string.Empty && property.DefaultValue == null) ||
                (property.DefaultValue == null && otherProp.DefaultValue == (object)string.Empty) ||
                (property.DefaultValue == null && otherProp.DefaultValue == null) ||
                (otherProp.DefaultValue == null && property.DefaultValue is string[] && ((string[])property.DefaultValue).Length == 0))
            {
                return true;
            }

            // Arrays are compared by reference here, so two separate string arrays holding the
            // same items are not equal.
            return object.Equals(otherProp.DefaultValue, property.DefaultValue);
        }

        private static bool HaveSameChoices(Property otherProp, Property property)
        {
            // A null choice list never equals an empty array; only both-null counts as the same.
            if ((otherProp.Choices == null && property.Choices != null) ||
                (property.Choices == null && otherProp.Choices != null))
                return false;

            if (otherProp.Choices == null && property.Choices == null)
                return true;

            // When the target column is a lookup column without choices, the compared column may carry
            // a single 0;#(None) choice - prevent target to replace Lookup with 0;#(None)
            if (otherProp.Choices.Length == 0 && property.Choices.Length == 1 && property.IsLookup && string.Compare(property.Choices[0], "0;#(None)", true) == 0)
            {
                return true;
            }


            // Once the counts match, each list is checked for containment in the other; duplicates
            // are not counted, so {"a","a"} and {"a","b"} fail only because "b" is missing from
            // the first.
            if (otherProp.Choices.Length != property.Choices.Length)
                return false;

            bool res = true;

            var property_choices = new List<string>(property.Choices);
            List<string> otherProp_choices = new List<string>(otherProp.Choices);

            foreach (string col in otherProp_choices)
            {
                //choice not found in target
                if (!property_choices.Contains(col))
                {
                    res = false;
                    break;
                }
            }

            if (!res)
            {
                return false;
            }

            foreach (string col in property_choices)
            {
                // choice not found in source
                if (!otherProp_choices.Contains(col))
                {
                    res = false;
                    break;
                }
            }

            return res;
        }

        public string GetXml()
        {
            try
            {
                // Serialization errors give an empty string instead of throwing.
                return Utils.SerializeToXml(this);
            }
            catch { return string.Empty; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// A shallow copy: Choices, DefaultValue, ExtraData and the direct value are shared with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Empties the name maps for all lists; GetOrigName then throws for any list until SetName
        /// fills it again.
        /// </summary>
        public static void ClearPropSetCache()
        {
            lock (Property._ListId2PropertySet)
                _ListId2PropertySet.Clear();
        }

        /// <summary>
        /// Returns the live dictionary from the shared cache, not a copy, so callers that change it
        /// change the cache; returns null when the list has no entry.
        /// </summary>
        public static Dictionary<string, string> GetPropSetFromCache(Guid listId)
        {
            Dictionary<string, string> propSet;

            lock (Property._ListId2PropertySet)
            {
                if (_ListId2PropertySet.TryGetValue(listId.ToString(), out propSet))
                {
                    return propSet;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the name of the original column.
        /// </summary>
        /// <param name="listId"></param>
        /// <returns></returns>
        public string GetOrigName(Guid listId)
        {
            // An explicitly set OrigName always wins over the per-list map.
            if (!String.IsNullOrEmpty(OrigName))
                return OrigName;

            if (ExtraAttributes != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ExtraAttributes);

                if (doc.DocumentElement != null)
                {
                    XmlAttribute nameAttr = doc.DocumentElement.Attributes["Name"];
                    if (nameAttr != null)
                    {
                        string valueOfNameAttr = nameAttr.Value;
                    }
                }
            }

            // This lock is taken on the shared dictionary that SetName locks, so reads here are
            // serialized against writes made through SetName.
            lock (Property._ListId2PropertySet)
            {

                Dictionary<string, string> propSet;
                if (!_ListId2PropertySet.TryGetValue(listId.ToString(), out propSet))
                {
                    throw new SPS2003HandlerException("PropertySet of list '{0}' was not found", listId.ToString());
                }

                string mapRes;
                // A key present with an empty value counts as missing, so lookup falls through to
                // the decoded name and then to a trimmed-key match.
                if (!propSet.TryGetValue(Name, out mapRes) || mapRes == string.Empty)
                {
                    if (!propSet.ContainsKey(NameDecoded) || (propSet[NameDecoded] == string.Empty))
                    {
                        // version of name that may not be called in xmlencoded always -
                        //-specially work with MigratedManagedPath which represents first listGUID but also as others lists

                        foreach (KeyValuePair<string, string> pair in propSet)
                        {
                            // Keys are trimmed before comparing, so a stored name with leading or
                            // trailing spaces still matches its decoded form.
                            if (pair.Key.Trim() == NameDecoded)
                            {
                                return pair.Value;
                            }
                        }

                        // When nothing matches, every stored key and value pair is placed in the
                        // exception text to show what the list actually holds.
                        string dump = "<PropDump>";
                        foreach (KeyValuePair<string, string> pair in propSet)
                        {
                            dump += String.Format("<Name='{0}' DecodedName='{1}'/>", pair.Key, pair.Value);
                        }
                        dump += "</PropDump>";

                        throw new SPS2003HandlerException("PropertySet for list '{0}' was not initialized -- Property with Name '{1}' - decodedName '{2}' was not found --- {3}", listId.ToString(), Name, NameDecoded, dump);
                    }
                    return propSet[NameDecoded];
                }

                return propSet[Name];

            }
        }

        public void SetName(string encodedName, Guid listId)
        {
            this.OrigName = encodedName;
            string decodedName = encodedName;

            // Decodes repeatedly until a pass changes nothing, so a name encoded more than once
            // ends fully decoded, e.g. "_x005F_x0020_" becomes "_x0020_" and then " ".
            do
            {
                decodedName = XmlConvert.DecodeName(decodedName);
            } while (decodedName != XmlConvert.DecodeName(decodedName));

            this.Name = decodedName;

            // The per-list name map is static and shared across instances, so writes lock on the
            // shared dictionary itself rather than on this instance.
            lock (Property._ListId2PropertySet)
            {
                Dictionary<string, string> propSet;
                if (!_ListId2PropertySet.TryGetValue(listId.ToString(), out propSet))
                {
                    propSet = new Dictionary<string, string>();
                    _ListId2PropertySet[listId.ToString()] = propSet;
                }

                // The decoded name is the key and the encoded name the value; a later SetName with
                // the same decoded name on the same list overwrites the earlier mapping.
                propSet[this.Name] = encodedName;
            }

        }

        private object ToSPSValue(object val)
        {
            if (val == null)
            {
                return string.Empty;
            }

            // The two-character text backslash-r, not a carriage return, is treated as empty.
            if (val is string && (string)val == "\\r") val = string.Empty;

            switch (Type)
            {
                case PropertyType.MultiChoice:
                    if (val is string[])
                    {
                        string[] arr = (string[])val;

                        //single values just come with no semicolon

                        if (arr.Length == 1) return arr[0];

                        // Values with more than one item are wrapped with a leading and trailing
                        // ";#", e.g. {"a","b"} becomes ";#a;#b;#"; a single item is returned as it
                        // is, with no separators.
                        StringBuilder sb = new StringBuilder(";#");

                        foreach (string s in arr)
                        {
                            sb.Append(s + ";#");
                        }

                        return sb.ToString();
                    }
                    else
                    {
                        return val.ToString();
                    }

                case PropertyType.DateTime:

                    if (val is DateTime)
                    {

                        // The marker date for "today" is written as the "[today]" token;
                        // DateTime.MinValue is written as empty.
                        if ((DateTime)val == Utils.DateTimeTodayValueIndication)
                        {
                            return "[today]";
                        }
                        else if ((DateTime)val == DateTime.MinValue)
                        {
                            return string.Empty;
                        }

                        // The "u" format ends in "Z"; trimming it leaves, for example, "2020-01-02
                        // 03:04:05".
                        return ((DateTime)val).ToString("u").TrimEnd(StringSplits.ZuluTime);
                    }
                    else if (val is string && Utils.IsDate(val, false))
                    {
                        return DateTime.Parse((string)val).ToString("u").TrimEnd(StringSplits.ZuluTime);
                    }
                    else
                    {
                        return val.ToString();
                    }
                case PropertyType.URL:

                    // A value with no comma is doubled into the "url, description" form, e.g. "x"
                    // becomes "x, x".
                    if (Convert.ToString(val).IndexOf(',') == -1)
                    {
                        val = val + ", " + val;
                    }
                    return val;

                case PropertyType.ModStat:
                    // For ModStat a non-string value gives null here. When the value starts with
                    // an id prefix, only the part before the first ";#" is kept.
                    var mod_stat = val as string;
                    var temp_match_collection = Constants.ValueStartingWithIdRegex.Matches(mod_stat);
                    if (temp_match_collection.Count > 0 && temp_match_collection[0].Index == 0) mod_stat = mod_stat.Substring(0, mod_stat.IndexOf(";#"));
                    return mod_stat;

                case PropertyType.User:
                case PropertyType.UserMulti:
                    if (val is string[])
                    {

                        bool returnAsArray = this.AllowMultipleValues;
                        string[] arr = (string[])val;

                        // An empty array becomes an empty string; unlike MultiChoice, a single
                        // user is returned without separators.
                        if (arr.Length == 0) return string.Empty;
                        if (arr.Length == 1) return arr[0];

                        StringBuilder sb = new StringBuilder(";#");

                        foreach (string s in arr)
                        {
                            sb.Append(s + ";#");
                        }

                        return sb.ToString();
                    }
                    else
                    {

                        return val.ToString();
                    }


                default:
                    return val;
            }
        }

        private object FromSPSValue(object val)
        {
            // This is a known case of '\r'
            if (val is string && (string)val == "\\r") val = string.Empty;

            switch (Type)
            {
                case PropertyType.MultiChoice:
                    XmlDocument doc = new XmlDocument();
                    // This parse has no catch, so ExtraAttributes that is not valid XML throws on
                    // every MultiChoice conversion.
                    doc.LoadXml(ExtraAttributes);

                    PropertyType pt = PropertyType.MultiChoice;

                    if (doc.DocumentElement != null && doc.DocumentElement.Attributes["Type"] != null)
                    {
                        pt = SPSUtils.GetPropertyType(doc.DocumentElement);
                    }

                    // Empty input becomes an empty array, not null, because columns and items with
                    // multiple values cannot be set to null.
                    if (val == null || val.ToString().Length == 0)
                    {
                        return EmptyArray<string>.Instance;
                    }

                    if (val is Array)
                    {
                        return val;
                    }

                    if (pt == PropertyType.LookupMulti)
                    {

                        string[] tmpArr = val.ToString().Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);
                        List<string> tmpList = new List<string>();

                        // Lookup text alternates id and value; pairs are joined again, e.g.
                        // "1;#a;#2;#b" gives {"1;#a","2;#b"}. A trailing id that has no value is
                        // dropped.
                        for (int i = 0; i < tmpArr.Length - 1; i += 2)
                        {
                            tmpList.Add(tmpArr[i] + ";#" + tmpArr[i + 1]);
                        }

                        return tmpList.ToArray();
                    }
                    else if (val is string)
                    {
                        string stringVal = val as string;

                        // Text without ";#" is one choice, even if it holds plain semicolons.
                        if (stringVal.IndexOf(";#") < 0)
                        {
                            return new string[] { stringVal };
                        }

                        List<string> listOfChoices = new List<string>();

                        // Splitting on ";" leaves "#x" pieces that each start a choice; a piece
                        // without "#" was a literal semicolon inside the previous choice and is
                        // joined back on. For example, ";#a;b;#c;#" gives {"a;b","c"}.
                        string[] splitStrings = stringVal.Split(StringSplits.SemiColon);

                        for (int i = 0; i < splitStrings.Length; i++)
                        {
                            string currStr = splitStrings[i];
                            if (currStr.Length > 0 && currStr != "#")
                            {
                                if (currStr.StartsWith("#"))
                                {
                                    listOfChoices.Add(currStr.Substring(1));
                                }
                                else if (i == 0)
                                {
                                    listOfChoices.Add(currStr);
                                }
                                else if (listOfChoices.Count > 0)
                                {
                                    listOfChoices[listOfChoices.Count - 1] += (";" + currStr);
                                }
                            }
                        }
                        return listOfChoices.ToArray();
                    }

                    //List columns and list items with Multiple values cannot be set to NULL
                    return EmptyArray<string>.Instance;

                case PropertyType.UserMulti:
                    {
                        if (val == null || val.ToString().Length == 0)
                        {
                            return EmptyArray<string>.Instance;
                        }

                        if (val is Array)
                        {
                            return val;
                        }

                        string valString = val.ToString();

                        // A single-user column whose text has no separators is kept as the trimmed
                        // name.
                        if (!(this.AllowMultipleValues) && valString.IndexOf(";#") == -1)
                        {
                            return valString.Trim();
                        }

                        if (valString.Length > 0)
                        {
                            string[] tmpArr = val.ToString().Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);
                            List<string> tmpList = new List<string>();

                            // Only the value half of each id and value pair is kept, e.g.
                            // "3;#Ann;#5;#Bob" gives {"Ann","Bob"}.
                            for (int i = 0; i < tmpArr.Length - 1; i += 2)
                            {
                                tmpList.Add(tmpArr[i + 1].Trim());
                            }

                            if (!this.AllowMultipleValues)
                            {
                                // If the text yields no complete pair this indexes an empty list
                                // and throws.
                                return tmpList[0];
                            }

                            return tmpList.ToArray();

                        }

                        return null;


                    }
                case PropertyType.User:
                    {

                        if (val == null || val.ToString().Length == 0)
                        {
                            return string.Empty;
                        }

                        // An array is passed through only when the column allows multiple values;
                        // otherwise its ToString text is parsed below.
                        if (this.AllowMultipleValues && val is Array)
                        {
                            return val;
                        }

                        string valString = val.ToString();

                        if (valString.Length > 0)
                        {
                            List<string> tmpList = new List<string>();

                            if (valString.IndexOf(";#") == -1)
                            {
                                tmpList.Add(valString);
                            }
                            else
                            {
                                string[] tmpArr = val.ToString().Split(StringSplits.LookupSplitter, StringSplitOptions.RemoveEmptyEntries);
                                for (int i = 0; i < tmpArr.Length - 1; i += 2)
                                {
                                    tmpList.Add(tmpArr[i + 1].Trim());
                                }
                            }



                            if (this.AllowMultipleValues)
                            {
                                return tmpList.ToArray();
                            }

                            return tmpList[0];
                        }

                        return null;
                    }

                case PropertyType.DateTime:
                    if (val != null)
                    {
                        // "[today]" is matched ignoring case and becomes the marker date that
                        // ToSPSValue turns back into the token.
                        if (string.Compare(val.ToString(), "[today]", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return Utils.DateTimeTodayValueIndication;
                        }
                        else if (Utils.IsDate(val, false))
                        {
                            if (val is string)
                            {
                                // Removing "Z" from the text makes DateTime.Parse treat the time
                                // as local instead of converting it from UTC, which matches the
                                // trimmed "u" output of ToSPSValue.
                                val = ((string)val).Replace("Z", string.Empty);
                            }

                            return DateTime.Parse(val.ToString());
                        }
                    }

                    return val;
                case PropertyType.Boolean:
                    return Utils.Convert(val, typeof(bool));

                default:
                    return val;
            }

        }

        /// <summary>
        /// Cached after the first success; empty or missing results are looked up again on each
        /// call. Only lookup columns answer.
        /// </summary>
        /// <summary>The column a lookup column shows from its list; empty for other columns.</summary>
        public string PropertyLookingAt
        {
            get { return GetPropertyLookingAt(); }
        }

        internal string GetPropertyLookingAt()
        {
            if (!IsLookup)
            {
                return string.Empty;
            }

            if (!String.IsNullOrEmpty(_propertyLookingAt))
            {
                return _propertyLookingAt;
            }

            string colXml = ExtraAttributes;
            if (!String.IsNullOrEmpty(colXml))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(colXml);
                    if (doc.ChildNodes.Count > 0)
                    {
                        // The first child node is taken as the root, so XML that begins with a
                        // declaration or comment finds no attribute there.
                        XmlAttribute showFieldAttr = doc.ChildNodes[0].Attributes["ShowField"];
                        if (showFieldAttr != null)
                        {
                            _propertyLookingAt = showFieldAttr.Value;
                        }
                    }
                }
                catch
                {
                    return string.Empty;
                }
            }

            return _propertyLookingAt;

        }


        internal string GetIdOfListLookingAt()
        {
            if (!IsLookup)
            {
                return string.Empty;
            }

            if (!String.IsNullOrEmpty(_listLookingAt))
            {
                return _listLookingAt;
            }

            string colXml = ExtraAttributes;
            if (!String.IsNullOrEmpty(colXml))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(colXml);
                    if (doc.ChildNodes.Count > 0)
                    {
                        XmlAttribute listAttr = doc.ChildNodes[0].Attributes["List"];
                        if (listAttr != null)
                        {
                            _listLookingAt = listAttr.Value;
                        }
                    }
                }
                catch
                {
                    return string.Empty;
                }
            }

            return _listLookingAt;
        }

        #endregion Public Methods

        #region Field data the Deployer's SharePoint stores read and write

        /// <summary>
        /// The field's id (the same value as Id).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Guid FieldId
        {
            get { return Id; }
            set { Id = value; }
        }

        /// <summary>
        /// The group the column is listed under among the site columns.
        /// </summary>
        public string Group;

        /// <summary>
        /// Url of the web holding the list a lookup column looks at.
        /// </summary>
        public string UrlOfWebLookingAt;

        private Dictionary<string, string> _extraData;

        /// <summary>
        /// Named values kept with the property and handed back when it is written.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<string, string> ExtraData
        {
            get { return _extraData ?? (_extraData = new Dictionary<string, string>()); }
        }

        public void SetExtraData(string key, string value)
        {
            ExtraData[key] = value;
        }

        /// <summary>
        /// Id of the web holding the list a lookup column looks at: the schema's WebId.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string IdOfWebLookingAt
        {
            get { return GetSchemaAttribute("WebId"); }
            set { SetSchemaAttribute("WebId", value); }
        }

        public string IdOfListLookingAt
        {
            get { return GetIdOfListLookingAt(); }
        }

        public bool IsManagedMetadataProperty
        {
            get { return IsManagedMetadata; }
        }

        /// <summary>
        /// A managed metadata column that lets users add new terms: its schema's "Open" property is true.
        /// </summary>
        public bool AllowFillInChoiceProperty
        {
            get
            {
                if (!IsManagedMetadata) return false;
                try
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(ExtraAttributes);
                    foreach (XmlNode prop in doc.GetElementsByTagName("Property"))
                    {
                        XmlNode name = prop["Name"], value = prop["Value"];
                        if (name != null && name.InnerText == "Open" && value != null)
                            return string.Equals(value.InnerText, "true", StringComparison.OrdinalIgnoreCase);
                    }
                }
                catch (XmlException)
                {
                }
                return false;
            }
        }

        private string GetSchemaAttribute(string name)
        {
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(ExtraAttributes);
                XmlAttribute attr = doc.DocumentElement.Attributes[name];
                return attr == null ? null : attr.Value;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private void SetSchemaAttribute(string name, string value)
        {
            var doc = new XmlDocument();
            doc.LoadXml(string.IsNullOrEmpty(ExtraAttributes) ? "<Field></Field>" : ExtraAttributes);
            if (value == null)
                doc.DocumentElement.RemoveAttribute(name);
            else
                doc.DocumentElement.SetAttribute(name, value);
            ExtraAttributes = doc.OuterXml;
        }

        /// <summary>
        /// The column as a content type's field: its schema with the names and id put back.
        /// </summary>
        public static SPFieldData ToField(Property property)
        {
            string schema = property.ExtraAttributes;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(string.IsNullOrEmpty(schema) ? "<Field></Field>" : schema);
                doc.DocumentElement.SetAttribute("ID", property.FieldId.ToString("B"));
                doc.DocumentElement.SetAttribute("Name", property.Name ?? string.Empty);
                doc.DocumentElement.SetAttribute("StaticName", property.Name ?? string.Empty);
                doc.DocumentElement.SetAttribute("DisplayName", property.DisplayName ?? string.Empty);
                schema = doc.OuterXml;
            }
            catch (XmlException)
            {
            }
            var field = new SPFieldData
            {
                Id = property.FieldId,
                InternalName = property.Name,
                StaticName = property.Name,
                Title = property.DisplayName,
                Description = property.Description,
                AuthoringInfo = property.AuthoringInfo,
                Group = property.Group,
                Hidden = property.Hidden,
                Required = property.Required,
                ReadOnlyField = property.ReadOnly,
                Sealed = property.Sealed,
                FromBaseType = property.FromBaseType,
                DefaultValue = property.DefaultValue == null ? null : property.DefaultValue.ToString(),
                Type = property.Type.ToString(),
                TypeAsString = property.GetSchemaAttribute("Type") ?? property.Type.ToString(),
                SchemaXml = schema
            };
            if (property.Choices != null)
            {
                field.Choices = new System.Collections.Specialized.StringCollection();
                field.Choices.AddRange(property.Choices);
            }
            return field;
        }

        #endregion


        public NoteTextTypeEnum NoteTextType
        {
            get
            {
                try
                {
                    // Cached after the first read. RichText without a recognized RichTextMode
                    // falls back to PlainText.
                    if (this._noteTextType != NoteTextTypeEnum.Unknown)
                    {
                        return this._noteTextType;
                    }

                    if (string.IsNullOrEmpty(ExtraAttributes))
                    {
                        this._noteTextType = NoteTextTypeEnum.PlainText;
                        return this._noteTextType;
                    }


                    XmlDocument innerDoc = new XmlDocument();
                    innerDoc.LoadXml(ExtraAttributes);


                    if (innerDoc.DocumentElement != null)
                    {
                        if (innerDoc.DocumentElement.Attributes["RichText"] == null)
                        {
                            this._noteTextType = NoteTextTypeEnum.PlainText;
                            return this._noteTextType;
                        }
                        string innerDocDocumentElementAttributesvalue = innerDoc.DocumentElement.Attributes["RichText"].Value;
                        if (!string.IsNullOrEmpty(innerDocDocumentElementAttributesvalue))
                        {
                            bool IsRichText;
                            bool.TryParse(innerDocDocumentElementAttributesvalue, out IsRichText);

                            if (IsRichText)
                            {
                                XmlAttribute attrMult = innerDoc.DocumentElement.Attributes["RichTextMode"];
                                if (attrMult != null && !string.IsNullOrEmpty(attrMult.Value))
                                {
                                    // These mode names are compared case-sensitively, unlike most
                                    // checks in this class.
                                    if (string.Compare(attrMult.Value, "Compatible") == 0)
                                    {
                                        this._noteTextType = NoteTextTypeEnum.RichText;
                                    }

                                    if (string.Compare(attrMult.Value, "FullHtml") == 0)
                                    {
                                        this._noteTextType = NoteTextTypeEnum.EnhancedRichText;
                                    }

                                    return this._noteTextType;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                this._noteTextType = NoteTextTypeEnum.PlainText;
                return this._noteTextType;
            }
            set
            {
                if (_noteTextType == value)
                {
                    return;
                }

                _noteTextType = value;
            }
        }

        public bool IsSurveyQuestion
        {
            get;
            set;
        }
    }
}
