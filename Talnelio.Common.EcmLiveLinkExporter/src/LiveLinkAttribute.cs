/*
 * Turns LiveLink attribute metadata, held in LLValue records, into exporter Property definitions:
 * it picks a PropertyType from the LiveLink type and row count, gathers valid values as choices,
 * and converts raw attribute values into .NET objects. The public CreateLiveLinkAttribute
 * overloads pick a path by isSystem. Regular attributes all pass through one core builder, which
 * derives a property name from the property set name plus a key, the numeric ID or the region
 * name. That builder stores each result in a static dictionary, shared by all callers and guarded
 * by a lock, and reuses a cached entry unless the category version has changed. System attributes
 * are read from a different set of metadata keys, are never cached, and convert their values
 * through ConvertSystemAttributeValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.opentext.api;
using Talnelio.Common.EcmExporter;
using Property = Talnelio.Common.EcmExporter.Property;
using PropertyType = Talnelio.Common.EcmExporter.PropertyType;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    /// <summary>
    /// Regular and system attributes share this type. The two private constructors fill different
    /// fields, so TypeId and NumOfRows stay 0 for system attributes.
    /// </summary>
    internal class LiveLinkAttribute : Property
    {
        /// <summary>
        /// Category name used in every log entry written by the regular builder and both value
        /// converters.
        /// </summary>
        protected const string LogName = "LiveLink Exporter";

        /// <summary>
        /// Category version captured when the instance was built (0 without a category, 1 for
        /// system attributes). The regular builder compares it with the caller's category version
        /// to decide whether a cached instance needs its choices refreshed.
        /// </summary>
        public int Version;

        /// <summary>
        /// Holds a string attribute name for system attributes and the integer LiveLink ID for
        /// regular ones, so readers must not assume either type.
        /// </summary>
        public object llId;
        /// <summary>
        /// Type id returned by GetEcmType, which can differ from the raw LiveLink type. For
        /// example, a DATE attribute with more than one row is stored as DATEPOPUP, so its values
        /// convert as a list.
        /// </summary>
        public int TypeId;
        public ArrayList ValidValues;

        /// <summary>
        /// Effective row count: the attribute's MAX_ROWS multiplied by the parent row count passed
        /// to the regular builder.
        /// </summary>
        public int NumOfRows { get; set; }

        /// <summary>
        /// System-attribute constructor. A null or empty choices list reaches the base class as
        /// null rather than an empty array.
        /// </summary>
        private LiveLinkAttribute(string llid, string name, string regionName, PropertyType type, bool required,
            ArrayList choices, int version)
            : base(regionName, name, type, required, (choices == null || choices.Count == 0 ? null : choices.ToArray()))
        {
            llId = llid;
            Version = version;
        }

        /// <summary>
        /// Regular-attribute constructor. It converts choices to null in the same way when they are
        /// empty, and also records the mapped type id and row count.
        /// </summary>
        private LiveLinkAttribute(int llid, string name, string regionName, int typeId, PropertyType ecmType, int numRows,
            bool required, ArrayList choices, int version) : base(regionName, name, ecmType, required,
                (choices == null || choices.Count == 0 ? null : choices.ToArray()))
        {
            llId = llid;
            TypeId = typeId;
            NumOfRows = numRows;
            Version = version;
        }

        /// <summary>
        /// Keyed by the final ECM property name, such as "Cat:12". The dictionary is static, so
        /// every export in the process shares it, and each access takes a lock on the dictionary
        /// itself.
        /// </summary>
        private static Dictionary<string, LiveLinkAttribute> _attributescache = new Dictionary<string, LiveLinkAttribute>();

        /// <summary>
        /// Always takes the regular path with no parent name.
        /// </summary>
        public static LiveLinkAttribute CreateLiveLinkAttribute(LLValue attrInfo,
            string propSetName, bool multiValueAsText, LiveLinkCategory cat)
        {
            return CreateLiveLinkAttribute(attrInfo, propSetName, false, multiValueAsText, cat);
        }

        /// <summary>
        /// Only a false isSystem takes the regular path; system attributes ignore multiValueAsText
        /// and the category.
        /// </summary>
        public static LiveLinkAttribute CreateLiveLinkAttribute(LLValue attrInfo,
            string propSetName, bool isSystem, bool multiValueAsText, LiveLinkCategory cat)
        {
            if (isSystem == false)
                return CreateLiveLinkRegularAttribute(attrInfo, propSetName, multiValueAsText,
                    cat);

            return CreateLiveLinkSystemAttribute(attrInfo, propSetName);
        }


        /// <summary>
        /// On the regular path this uses a parent row count of 1 and no title collection, so the
        /// display name is never renamed for uniqueness.
        /// </summary>
        public static LiveLinkAttribute CreateLiveLinkAttribute(string parentAttributeName, LLValue attrInfo,
            string propSetName, bool isSystem, bool multiValueAsText, LiveLinkCategory cat)
        {
            if (isSystem == false)
                return CreateLiveLinkRegularAttribute(parentAttributeName, attrInfo, propSetName, multiValueAsText,
                    cat);

            return CreateLiveLinkSystemAttribute(attrInfo, propSetName);
        }

        /// <summary>
        /// The key, when not empty, replaces the numeric ID or region name in the property name.
        /// The parent row count scales the attribute's MAX_ROWS. A non-empty collection makes the
        /// display title unique against titles already present.
        /// </summary>
        public static LiveLinkAttribute CreateLiveLinkAttribute(string key, string parentAttributeName, LLValue attrInfo,
            string propSetName, bool isSystem, bool multiValueAsText, int parentRowCount, LiveLinkCategory cat,
            ICollection<LiveLinkAttribute> collection = null)
        {
            if (isSystem == false)
                return CreateLiveLinkRegularAttribute(key, parentAttributeName, attrInfo, propSetName,
                    multiValueAsText, parentRowCount, cat, collection);

            return CreateLiveLinkSystemAttribute(attrInfo, propSetName);
        }

        /// <summary>
        /// Routes to the parent-name overload with an empty parent, so the display name is the
        /// attribute's own DISPLAY_NAME.
        /// </summary>
        private static LiveLinkAttribute CreateLiveLinkRegularAttribute(LLValue attrInfo,
            string propSetName, bool multiValueAsText, LiveLinkCategory cat)
        {
            return CreateLiveLinkRegularAttribute(string.Empty, attrInfo, propSetName, multiValueAsText, cat);
        }

        /// <summary>
        /// Core builder. It computes the title and property name, returns a cached instance when
        /// the category version matches, and otherwise reads Required, FixedRows and ValidValues
        /// from the metadata. It then creates a new instance, or merges new choices into the cached
        /// one, and caches the result. Any exception is logged and rethrown.
        /// </summary>
        private static LiveLinkAttribute CreateLiveLinkRegularAttribute(string attributeID,
            string parentAttributeName, LLValue attrInfo,
            string propSetName, bool multiValueAsText, int parentRowCount, LiveLinkCategory cat,
            ICollection<LiveLinkAttribute> collection = null)
        {
            string llName = null;
            try
            {
                // A nested attribute gets its parent name as a prefix, so parent "Address" and
                // child "Street" produce "Address : Street".
                llName = (string.IsNullOrEmpty(parentAttributeName))
                    ? LLValueUtil.GetValue(attrInfo, LLAttrProperties.DISPLAY_NAME)
                    : parentAttributeName + " : " + LLValueUtil.GetValue(attrInfo, LLAttrProperties.DISPLAY_NAME);

                // Renaming happens before the cache lookup, but the cache key is the property
                // name, so a cached instance keeps whatever title it was first built with.
                if (collection != null && collection.Count > 0) // if there is no collection - we just add the title 
                {
                    llName = GetUniqueTitle(collection, llName);
                }

                int nAttrType = attrInfo.toInteger(LLAttrProperties.TYPE);
                // For example, MAX_ROWS 3 inside a parent with 2 rows gives 6. That count then
                // drives the single-value or multi-value choice in GetEcmType.
                int iMaxRows = attrInfo.toInteger(LLAttrProperties.MAX_ROWS) * parentRowCount;
                int llId = attrInfo.toInteger(LLAttrProperties.ID);
                string ecmName = string.Empty;
                // Key precedence for the property name: an explicit key first. Otherwise the
                // numeric ID, replaced by the region name when that value is a defined string and
                // the attribute is not a set.
                if (!string.IsNullOrEmpty(attributeID))
                {
                    ecmName = propSetName + ":" + attributeID;
                }
                else
                {
                    // For example, property set "Cat" and ID 12 give "Cat:12".
                    ecmName = propSetName + ":" + llId.ToString();
                    // If this is a group header, then we don't take into consideration its region name
                    // since the region name of all group headers is MultiPart (internal upto 8.5)
                    if (nAttrType != (int) ATTR_TYPES.ATTR_TYPE_SET)
                    {
                        var regionNameValue = attrInfo.toValue(LLAttrProperties.REGION_NAME);
                        // The region name is read only after it has been checked as defined and a
                        // string, so a missing or non-string value leaves the ID-based name in
                        // place.
                        if (regionNameValue is not null && regionNameValue.isDefined() &&
                            regionNameValue.isString())
                        {
                            var regionName = attrInfo.toString(LLAttrProperties.REGION_NAME);
                            ecmName = propSetName + ":" + regionName;
                        }
                    }
                }

                // LiveLink used underscore '_' delimerator. The properties file contains ':'
                ecmName = ecmName.Replace('_', '-');

                LiveLinkAttribute attr = null;
                // True only when a cached instance exists but was built for a different category
                // version.
                bool shouldReCheck = false;

                LiveLinkAttribute cachedAttr = null;
                lock (_attributescache)
                {
                    _attributescache.TryGetValue(ecmName, out cachedAttr);
                }

                if (cachedAttr != null)
                {
                    attr = cachedAttr;
                    // Without a category no version comparison is possible, so any cached instance
                    // is returned as it is.
                    if (cat != null && attr.Version != cat.Version) shouldReCheck = true;

                    if (!shouldReCheck)
                        return attr;
                }

                ArrayList choices = new ArrayList();

                bool required = false;
                bool fixedRows = false;

                // Names are enumerated first so that Required and FixedRows are read only when the
                // metadata actually contains them. Missing keys leave both flags false.
                LLNameEnumeration infoEnum = attrInfo.enumerateNames();
                bool retrieveValidValues = false;

                // The mapping uses the scaled row count and may return a different type id, which
                // becomes the instance's TypeId.
                PropertyType ecmType = GetEcmType(attrInfo, iMaxRows, multiValueAsText, out int ecmTypeId);

                while (infoEnum.hasMoreElements())
                {
                    string infoName = infoEnum.nextName();

                    // Valid values are collected only for types that do not map to ShortText,
                    // MultipleChoice or LongText. For example, a multi-row string field mapped to
                    // MultipleChoice gets no choices from here.
                    if (infoName == "ValidValues" &&
                        ecmType != PropertyType.ShortText &&
                        ecmType != PropertyType.MultipleChoice &&
                        ecmType != PropertyType.LongText)
                            retrieveValidValues = true;

                    if (infoName == "Required")
                    {
                        required = attrInfo.toBoolean(LLAttrProperties.REQUIRED);
                    }

                    if (infoName == "FixedRows")
                    {
                        fixedRows = attrInfo.toBoolean(LLAttrProperties.FIXED_ROWS);
                    }
                }

                // Table key lookup attributes never collect valid values, whatever their mapped
                // type.
                if (retrieveValidValues &&
                    nAttrType != (int)ATTR_TYPES.ATTR_TYPE_TABLE_KEY_LOOKUP)
                {
                    LLValue validValues = attrInfo.toValue("ValidValues");
                    if (!validValues.isUndefined() && validValues.isList())
                    {
                        LLValueEnumeration values = validValues.enumerateValues();
                        while (values.hasMoreElements())
                        {
                            // Each valid value is wrapped in a one-element list so that
                            // ConvertAttributeValue can read it at index 0. GetPopupAttributeType
                            // maps INT, REAL and string popups to their scalar types, so each
                            // conversion yields a single value.
                            LLValue valueList = new LLValue().setList();
                            valueList.add(values.nextValue());
                            object value = ConvertAttributeValue(valueList,
                                (int) GetPopupAttributeType((ATTR_TYPES) nAttrType));
                            // Date popups keep the DATEPOPUP type, so the conversion returns an
                            // ArrayList of dates that is flattened into the choices instead of
                            // being added as one object.
                            if (nAttrType == (int) ATTR_TYPES.ATTR_TYPE_DATEPOPUP)
                            {
                                choices.AddRange((ArrayList) value);
                            }
                            else
                            {
                                choices.Add(value);
                            }
                        }
                    }
                }

                // A null choices list gives the new instance no choices and skips the merge into a
                // cached instance.
                if (nAttrType == (int) ATTR_TYPES.ATTR_TYPE_TABLE_KEY_LOOKUP)
                {
                    choices = null;
                }

                // The instance is still null here unless a cached entry with a different version
                // was found. In that case only its choices are updated; title, type, required flag
                // and version stay as first built.
                if (attr == null)
                {
                    attr = new LiveLinkAttribute(llId, llName, ecmName, ecmTypeId, ecmType, iMaxRows, required, choices,
                        cat == null ? 0 : cat.Version);
                    // FixedRows from the metadata becomes the Restricted flag on the property.
                    attr.Restricted = fixedRows;
                    attr.NumOfRows = iMaxRows;
                }
                else if (choices != null)
                {
                    // Merge: a valid value is appended only if the cached choices do not already
                    // contain it, and existing choices are never removed.
                    foreach (object val in choices)
                    {
                        if (attr.Choices.Contains(val) == false)
                        {
                            attr.Choices.Add(val);
                        }
                    }
                }

                // The lookup above and this insert take the lock separately; the second check keeps
                // Add from throwing when two builds of the same name overlap, and the first stored
                // instance stays cached.
                lock (_attributescache)
                {
                    // On the version-mismatch path the key is already present, so nothing is
                    // added; the cached instance was changed in place.
                    if (!_attributescache.ContainsKey(ecmName))
                    {
                        _attributescache.Add(ecmName, attr);
                    }
                }

                return attr;
            }
            catch (Exception ex)
            {
                // The title is logged as "UNKNOWN" when the failure happens before the display
                // name is read. The exception is rethrown, unlike the system builder, which
                // swallows it.
                Log.WriteLine(LogLevel.Error, LogName, "Error creating LiveLink attribute '{0}':\r\n{1}",
                    llName ?? "UNKNOWN", attrInfo, ex);
                throw;
            }
        }

        /// <summary>
        /// Top-level regular attributes: a single parent row and no title collection, so MAX_ROWS
        /// is used unscaled.
        /// </summary>
        private static LiveLinkAttribute CreateLiveLinkRegularAttribute(string parentAttributeName, LLValue attrInfo,
            string propSetName, bool multiValueAsText, LiveLinkCategory cat)
        {
            return CreateLiveLinkRegularAttribute(string.Empty, parentAttributeName, attrInfo, propSetName,
                multiValueAsText, 1, cat);
        }

        /// <summary>
        /// System attribute without a parent name, so the title is just DISP_NAME.
        /// </summary>
        private static LiveLinkAttribute CreateLiveLinkSystemAttribute(LLValue attrInfo, string propSetName)
        {
            return CreateLiveLinkSystemAttribute(string.Empty, attrInfo, propSetName);
        }

        /// <summary>
        /// System builder: it reads DISP_NAME, ATTR_TYPE, DISP_TYPE and ATTR_NAME, never touches
        /// the cache, and always marks the property Restricted with version 1. On failure it logs
        /// the error and returns null, so a caller passing isSystem true can receive null.
        /// </summary>
        private static LiveLinkAttribute CreateLiveLinkSystemAttribute(string parentAttributeName, LLValue attrInfo,
            string propSetName)
        {
            string llName = null;
            const string LOG_NAME = "LiveLink Exporter";
            try
            {
                llName = (string.IsNullOrEmpty(parentAttributeName))
                    ? LLValueUtil.GetValue(attrInfo, LLAttrProperties.DISP_NAME)
                    : parentAttributeName + " : " + LLValueUtil.GetValue(attrInfo, LLAttrProperties.DISP_NAME);
                int nAttrType = attrInfo.toInteger(LLAttrProperties.ATTR_TYPE);
                string displayType = LLValueUtil.GetValue(attrInfo, LLAttrProperties.DISP_TYPE);
                // The row count is fixed at 1, so a Popup display type always maps to Choice here.
                PropertyType ecmType = GetEcmType(attrInfo, displayType, 1);
                string attrName = LLValueUtil.GetValue(attrInfo, LLAttrProperties.ATTR_NAME);
                // The property name uses the attribute name as it is, without the underscore
                // replacement applied to regular attributes.
                string ecmName = propSetName + ":" + attrName;
                ArrayList choices = new ArrayList();
                bool required = false;
                try
                {
                    // Required only when the value is the integer 1. When the key is missing,
                    // reading it throws, and the catch leaves the flag false.
                    required = (attrInfo.toInteger(LLAttrProperties.REQUIRED) == 1) ? true : false;
                }
                catch
                {
                    // Required property not defined for the attribute
                    required = false;
                }

                if (displayType == "Popup")
                {
                    // ValidVals holds a serialized LLValue in a string, which LLValue.crack parses
                    // through Java stream wrappers into a list.
                    LLValue validValues = LLValue.crack(new LLInputStream(new java.io.PushbackInputStream(
                        new java.io.StringBufferInputStream(
                            LLValueUtil.GetValue(attrInfo, "ValidVals")))));

                    if (!validValues.isUndefined() && validValues.isList())
                    {
                        // The cast relies on ConvertSystemAttributeValue returning either an
                        // ArrayList or null, which holds for every branch it has.
                        ArrayList chcs = (ArrayList) ConvertSystemAttributeValue(validValues, nAttrType,
                            attrName);

                        if (chcs != null && chcs.Count > 0)
                            choices.AddRange(chcs);
                    }
                }

                return new LiveLinkAttribute(attrName, llName, ecmName, ecmType, required, choices,
                    1) {Restricted = true};
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LOG_NAME, "Error creating LiveLink attribute '{0}'",
                    llName ?? "UNKNOWN",
                    ex);
            }

            // Reached only after an exception has been logged.
            return null;
        }

        /// <summary>
        /// Maps INT, REAL and string popup types to their scalar types so that a single wrapped
        /// valid value converts to one value. DATEPOPUP maps to itself, and any other type passes
        /// through unchanged.
        /// </summary>
        private static ATTR_TYPES GetPopupAttributeType(ATTR_TYPES popupType)
        {
            switch (popupType)
            {
                case ATTR_TYPES.ATTR_TYPE_DATEPOPUP:
                    return ATTR_TYPES.ATTR_TYPE_DATEPOPUP;
                case ATTR_TYPES.ATTR_TYPE_INTPOPUP:
                    return ATTR_TYPES.ATTR_TYPE_INT;
                case ATTR_TYPES.ATTR_TYPE_REALPOPUP:
                    return ATTR_TYPES.ATTR_TYPE_REAL;
                case ATTR_TYPES.ATTR_TYPE_STRPOPUP:
                    return ATTR_TYPES.ATTR_TYPE_STRFIELD;
            }
            return popupType;
        }

        /// <summary>
        /// GetEcmType - based on MAX_ROWS and DISPLAY_TYPE
        /// </summary>
        private static PropertyType GetEcmType(LLValue llType, string displayType, int numRows)
        {
            // The system ATTR_TYPE key is read as an ATTR_DATATYPE, a different enum from the
            // ATTR_TYPES used by regular attributes.
            ATTR_DATATYPE llATTR_DATATYPE = (ATTR_DATATYPE)llType.toInteger(LLAttrProperties.ATTR_TYPE);

            // A Popup display type takes precedence over the data type: one row gives Choice, any
            // other count gives MultipleChoice.
            if (displayType == "Popup")
                return (numRows == 1) ? PropertyType.Choice : PropertyType.MultipleChoice;

            switch (llATTR_DATATYPE)
            {
                case ATTR_DATATYPE.ATTR_DATATYPE_BOOL:
                    // A boolean not shown as a checkbox is exported as FloatingPoint.
                    return (displayType == "Checkbox") ? PropertyType.Boolean : PropertyType.FloatingPoint;
                case ATTR_DATATYPE.ATTR_DATATYPE_DATE:
                    return PropertyType.DateOnly;
                case ATTR_DATATYPE.ATTR_DATATYPE_LONGTEXT:
                    return PropertyType.LongText;
                case ATTR_DATATYPE.ATTR_DATATYPE_TEXT:
                    return PropertyType.ShortText;
                default:
                    return PropertyType.ShortText;
            }
        }

        /// <summary>
        /// Maps a regular attribute's TYPE and row count to a PropertyType and reports the type id
        /// to use for value conversion. For DATE, INT and STRFIELD with more than one row, the id
        /// is switched to the popup counterpart. For example, INT with 3 rows gives INTPOPUP and
        /// MultipleChoice, or ShortText when multiValueAsText is set. A row count of 0 counts as
        /// single for scalar types (numRows &gt; 1 fails) but as multi-value for popup types
        /// (numRows == 1 fails).
        /// </summary>
        internal static PropertyType GetEcmType(LLValue llType, int numRows, bool multiValueAsText,
            out int newTypeId)
        {
            ATTR_TYPES attributeType = (ATTR_TYPES)llType.toInteger(LLAttrProperties.TYPE);
            newTypeId = (int)attributeType;
            switch (attributeType)
            {
                case ATTR_TYPES.ATTR_TYPE_BOOL:
                    // Multi-row booleans become ShortText whatever multiValueAsText says, and keep
                    // the BOOL type id.
                    if (numRows > 1)
                        return PropertyType.ShortText;
                    return PropertyType.Boolean;
                case ATTR_TYPES.ATTR_TYPE_DATE:
                    if (numRows > 1)
                    {
                        newTypeId = (int)ATTR_TYPES.ATTR_TYPE_DATEPOPUP;
                        return ((multiValueAsText)
                            ? PropertyType.ShortText
                            : PropertyType.MultipleChoice);
                    }

                    // The TimeField value is compared with "true" ignoring case, so only that
                    // string selects DateTime.
                    if (string.Compare(llType.toValue("TimeField").ToString(), "true", true) == 0)
                        return PropertyType.DateTime;
                    return PropertyType.DateOnly;
                case ATTR_TYPES.ATTR_TYPE_DATEPOPUP:
                    if (numRows == 1)
                        return PropertyType.Choice;

                    return (multiValueAsText)
                        ? PropertyType.ShortText : PropertyType.MultipleChoice;
                case ATTR_TYPES.ATTR_TYPE_REAL:
                    return PropertyType.FloatingPoint;
                case ATTR_TYPES.ATTR_TYPE_SET:
                    return PropertyType.LongText;
                case ATTR_TYPES.ATTR_TYPE_INT:
                    if (numRows > 1)
                    {
                        newTypeId = (int)ATTR_TYPES.ATTR_TYPE_INTPOPUP;
                        return ((multiValueAsText)
                            ? PropertyType.ShortText
                            : PropertyType.MultipleChoice);
                    }

                    // Single integers are exported as FloatingPoint.
                    return PropertyType.FloatingPoint;
                case ATTR_TYPES.ATTR_TYPE_INTPOPUP:
                    if (numRows == 1)
                        return PropertyType.Choice;

                    return (multiValueAsText)
                        ? PropertyType.ShortText : PropertyType.MultipleChoice;
                case ATTR_TYPES.ATTR_TYPE_STRMULTI:
                    return PropertyType.LongText;
                case ATTR_TYPES.ATTR_TYPE_REALPOPUP:
                    if (numRows == 1)
                        return PropertyType.Choice;

                    return (multiValueAsText)
                        ? PropertyType.ShortText : PropertyType.MultipleChoice;
                case ATTR_TYPES.ATTR_TYPE_STRFIELD:
                    if (numRows > 1)
                    {
                        newTypeId = (int)ATTR_TYPES.ATTR_TYPE_STRPOPUP;
                        // Both branches give MultipleChoice, so multi-row string fields ignore
                        // multiValueAsText.
                        return ((multiValueAsText)
                            ? PropertyType.MultipleChoice
                            : PropertyType.MultipleChoice);
                    }

                    return PropertyType.ShortText;
                case ATTR_TYPES.ATTR_TYPE_TABLE_KEY_LOOKUP:
                    if (numRows == 1)
                        return PropertyType.Choice;

                    return ((multiValueAsText)
                        ? PropertyType.ShortText
                        : PropertyType.MultipleChoice);

                case ATTR_TYPES.ATTR_TYPE_STRPOPUP:
                    // Cases: 1 row without multiValueAsText gives Choice. More than 1 row with it
                    // gives MultipleChoice. Otherwise multiValueAsText gives ShortText, and
                    // anything else, such as 0 rows or several rows without the flag, falls to
                    // MultipleChoice.
                    if (numRows == 1 && multiValueAsText == false)
                        return PropertyType.Choice;
                    else if (multiValueAsText && numRows > 1)
                        return PropertyType.MultipleChoice;
                    else if (multiValueAsText)
                        return PropertyType.ShortText;
                    return PropertyType.MultipleChoice;
                // One row gives a single-user property. Several rows give UserMulti, or ShortText
                // when multi values are flattened to text.
                case ATTR_TYPES.ATTR_TYPE_USER:
                    if (numRows == 1)
                        return PropertyType.User;
                    return ((multiValueAsText)
                        ? PropertyType.ShortText
                        : PropertyType.UserMulti);
            }

            // Types not listed, including STRMULTI's neighbours not handled above, fall back to
            // ShortText and keep their raw type id.
            return PropertyType.ShortText;
        }

        /// <summary>
        /// Returns null for undefined input, an empty list, SET types, or a scalar type whose first
        /// element is undefined or fails to read. Scalar types read only element 0. Popup, multi,
        /// user and unknown types return an ArrayList of every defined element, which may be empty.
        /// </summary>
        internal static object ConvertAttributeValue(LLValue attrValues, int attrType)
        {
            bool skipValues = false;
            if (attrValues.isUndefined())
                return null;

            try
            {
                // Checking element 0 can throw when the value is not a list. That failure is
                // logged and treated like an undefined first element.
                if (attrValues.toValue(0).isUndefined())
                    skipValues = true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed checking attribute value (1)", ex);
                skipValues = true;
            }

            ATTR_TYPES type = (ATTR_TYPES) attrType;
            object retValue = null;

            LLValueEnumeration values = attrValues.enumerateValues();
            // With no elements, no branch runs and the result stays null.
            if (values.hasMoreElements() != false)
            {
                ArrayList list = new ArrayList();
                switch (type)
                {
                    case ATTR_TYPES.ATTR_TYPE_BOOL:
                        try
                        {
                            // Conversion errors for scalar types are logged and leave the result
                            // null rather than propagating.
                            if (skipValues == false)
                                retValue = attrValues.toBoolean(0);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Failed checking attribute value (2)", ex);
                        }

                        break;
                    case ATTR_TYPES.ATTR_TYPE_DATE:
                        try
                        {
                            if (skipValues == false)
                                retValue = LLUtils.GetDateTime(LLValueUtil.GetValue(attrValues, 0));
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Failed checking attribute value (3)", ex);
                        }

                        break;
                    case ATTR_TYPES.ATTR_TYPE_DATEPOPUP:
                        // List types ignore skipValues: undefined elements are skipped one by one,
                        // so an undefined first element still lets later ones through.
                        while (values.hasMoreElements())
                        {
                            LLValue value = values.nextValue();
                            if (value.isUndefined() == false)
                                list.Add(LLUtils.GetDate(LLValueUtil.GetValue(value).ToString()));
                        }

                        retValue = list;
                        break;
                    case ATTR_TYPES.ATTR_TYPE_INT:
                        try
                        {
                            if (skipValues == false)
                                retValue = attrValues.toInteger(0);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Failed checking attribute value (4)", ex);
                        }

                        break;
                    case ATTR_TYPES.ATTR_TYPE_INTPOPUP:
                        while (values.hasMoreElements())
                        {
                            LLValue value = values.nextValue();
                            if (value.isUndefined() == false)
                                list.Add(value.toInteger());
                        }

                        retValue = list;
                        break;
                    case ATTR_TYPES.ATTR_TYPE_REAL:
                        try
                        {
                            if (skipValues == false)
                                retValue = attrValues.toDouble(0);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Failed checking attribute value (5)", ex);
                        }

                        break;
                    case ATTR_TYPES.ATTR_TYPE_REALPOPUP:
                        while (values.hasMoreElements())
                        {
                            LLValue value = values.nextValue();
                            if (value.isUndefined() == false)
                                list.Add(value.toDouble());
                        }

                        retValue = list;
                        break;
                    case ATTR_TYPES.ATTR_TYPE_STRFIELD:
                    case ATTR_TYPES.ATTR_TYPE_TABLE_KEY_LOOKUP:
                        try
                        {
                            if (skipValues == false)
                                retValue = LLValueUtil.GetValue(attrValues, 0);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Failed checking attribute value (6)", ex);
                        }

                        break;
                    case ATTR_TYPES.ATTR_TYPE_STRPOPUP:
                    case ATTR_TYPES.ATTR_TYPE_STRMULTI:
                        while (values.hasMoreElements())
                        {
                            LLValue value = values.nextValue();
                            if (value.isUndefined() == false)
                                list.Add(LLValueUtil.GetValue(value));
                        }

                        retValue = list;
                        break;
                    case ATTR_TYPES.ATTR_TYPE_USER:
                        while (values.hasMoreElements())
                        {
                            LLValue value = values.nextValue();
                            if (value.isUndefined() == false)
                                list.Add(value.toInteger());
                        }

                        retValue = list;
                        break;
                    case ATTR_TYPES.ATTR_TYPE_SET:
                        // Set values are not converted, so sets always yield null here.
                        break;
                    // Unknown types are read as a list of strings.
                    default:
                        while (values.hasMoreElements())
                        {
                            LLValue value = values.nextValue();
                            if (value.isUndefined() == false)
                                list.Add(LLValueUtil.GetValue(value));
                        }

                        retValue = list;
                        break;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Appends " 1", " 2" and so on until no attribute in the collection has the same Title,
        /// restarting the scan after each rename. For example, with "Name" and "Name 1" present,
        /// "Name" becomes "Name 1" and then "Name 2", which is returned. The base title is used as
        /// a format string, so it passes through TextUtils.EscapeCurlyBraces first.
        /// </summary>
        private static string GetUniqueTitle(ICollection<LiveLinkAttribute> keyCollection,
            string _livelinkAttributetitle)
        {
            string strIncTitle = _livelinkAttributetitle;
            bool isDuplicate = true;
            int startingNumber = 1;
            while (isDuplicate)
            {
                isDuplicate = false;
                foreach (LiveLinkAttribute liveLinkAttribute in keyCollection)
                {
                    if (strIncTitle == liveLinkAttribute.Title)
                    {
                        isDuplicate = true;
                        strIncTitle = String.Format(TextUtils.EscapeCurlyBraces(_livelinkAttributetitle) + " {0}",
                            startingNumber);
                        break;
                    }
                }

                startingNumber++;
            }

            return strIncTitle;
        }

        /// <summary>
        /// System-attribute variant: returns null when the input or its first element is undefined.
        /// Otherwise every branch collects the defined elements into an ArrayList. Unlike
        /// ConvertAttributeValue, a failed first-element check is only logged and conversion
        /// continues.
        /// </summary>
        internal static object ConvertSystemAttributeValue(LLValue attrValues, int attrType, string attrName)
        {
            if (attrValues.isUndefined())
                return null;

            try
            {
                if (attrValues.toValue(0).isUndefined())
                    return null;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed checking attribute value (1)", ex);
            }

            ATTR_DATATYPE type = (ATTR_DATATYPE) attrType;
            object retValue = null;

            LLValueEnumeration values = attrValues.enumerateValues();
            if (values.hasMoreElements() != false)
            {
                ArrayList list = new ArrayList();
                switch (type)
                {
                    case ATTR_DATATYPE.ATTR_DATATYPE_DATE:
                    {
                        // An attribute named exactly "Datepopup" yields short date strings. Other
                        // date attributes yield DateTime values. Both are parsed with
                        // Convert.ToDateTime and the current culture.
                        if (attrName == "Datepopup")
                        {
                            while (values.hasMoreElements())
                            {
                                LLValue value = values.nextValue();
                                if (value.isUndefined() == false)
                                    list.Add(Convert.ToDateTime(value.ToString()).ToShortDateString());
                            }

                            retValue = list;
                        }
                        else
                        {
                            while (values.hasMoreElements())
                            {
                                LLValue value = values.nextValue();
                                if (value.isUndefined() == false)
                                    list.Add(Convert.ToDateTime(value.ToString()));
                            }

                            retValue = list;
                        }
                    }
                        break;

                    // Boolean, text and any other data type all yield the elements' string forms.
                    case ATTR_DATATYPE.ATTR_DATATYPE_BOOL:
                        while (values.hasMoreElements())
                        {
                            LLValue value = values.nextValue();
                            if (value.isUndefined() == false)
                                list.Add(value.ToString());
                        }

                        retValue = list;
                        break;
                    case ATTR_DATATYPE.ATTR_DATATYPE_TEXT:
                        while (values.hasMoreElements())
                        {
                            LLValue value = values.nextValue();
                            if (value.isUndefined() == false)
                                list.Add(value.ToString());
                        }

                        retValue = list;
                        break;
                    default:
                        while (values.hasMoreElements())
                        {
                            LLValue value = values.nextValue();
                            if (value.isUndefined() == false)
                                list.Add(value.ToString());
                        }

                        retValue = list;
                        break;
                }
            }

            return retValue;
        }
    }
}
