/*
 * Helpers for a deployment routine that runs against SharePoint: they resolve or create site
 * users, dispose webs without raising errors, pick out values a serializer can pass as they are,
 * and turn the field values of a list item or item version into a dictionary keyed by internal
 * field name. Each item overload gathers its non-null field values and hands them to the shared
 * converter. The converter rewrites each value by field type: dates become UTC, users become login
 * names, lookups and multi-choice values become strings or string arrays, and anything
 * unrecognized becomes display text. The converter's flag says whether stored dates are already
 * UTC; version overloads pass true and live-item overloads pass false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace MiviNia
{
    internal class DeployerHelper
    {
        #region User extraction

        internal static SPUser ResolveOrAddUserFromLoginName(SPWeb spWeb, string loginName)
        {
            if (string.IsNullOrEmpty(loginName))
                return null;

            foreach (SPUser user in spWeb.SiteUsers)
                if (string.Compare(user.LoginName, loginName, true, CultureInfo.InvariantCulture) == 0)
                    return user;

            // The email, display name and notes are passed as null, so a newly added user has only
            // its login name set here.
            spWeb.SiteUsers.Add(loginName, null, null, null);
            var addedUser = spWeb.SiteUsers[loginName];
            if (addedUser == null)
            {
                throw new NullReferenceException("SPUser");
            }
            
            return addedUser;
        }

        /// <summary>
        /// Only looks up; nothing is added. Returns null when the ID is null, empty or not an
        /// integer; for example "12a" gives null and "12" looks up user 12.
        /// </summary>
        internal static SPUser ResolveOrAddUserFromID(SPWeb spWeb, string userID)
        {
            if (string.IsNullOrEmpty(userID))
                return null;

            int nUserID;

            if (!int.TryParse(userID, out nUserID))
                return null;

            return spWeb.SiteUsers.GetByID(nUserID);
        }
        #endregion

        #region Dispose Helpers
        /// <summary>
        /// A null web is skipped, and any exception from Dispose is caught and dropped, so this
        /// call never throws to its caller.
        /// </summary>
        internal static void DisposeWeb(SPWeb web)
        {
            try
            {
                if (web != null) web.Dispose();
            }
            catch
            {

            }
        }
        #endregion

        #region Type and value extraction

        /// <summary>
        /// Reports whether a runtime type is passed through the converter without being turned into
        /// text. Enums are checked first and always give false, even though the Enum and ValueType
        /// base types give true further down.
        /// </summary>
        internal static bool IsBuiltInContract(Type type)
        {
            if (type.IsEnum)
            {
                return false;
            }

            // Types with a primitive TypeCode, plus DateTime and String, return true in the
            // switch; everything else, including DBNull and TypeCode.Object, falls through to the
            // explicit type checks.
            var typeCode = Type.GetTypeCode(type);

            switch (typeCode)
            {
                case TypeCode.Boolean:
                    return true;
                case TypeCode.Char:
                    return true;
                case TypeCode.SByte:
                    return true;
                case TypeCode.Byte:
                    return true;
                case TypeCode.Int16:
                    return true;
                case TypeCode.UInt16:
                    return true;
                case TypeCode.Int32:
                    return true;
                case TypeCode.UInt32:
                    return true;
                case TypeCode.Int64:
                    return true;
                case TypeCode.UInt64:
                    return true;
                case TypeCode.Single:
                    return true;
                case TypeCode.Double:
                    return true;
                case TypeCode.Decimal:
                    return true;
                case TypeCode.DateTime:
                    return true;
                case TypeCode.String:
                    return true;
            }

            if (type == typeof(byte[])) return true;
            // Object and Array give false even though byte[] and XmlNode[] give true; any type not
            // listed here also gives false.
            if (type == typeof(object)) return false;
            if (type == typeof(Uri)) return true;
            if (type == typeof(XmlQualifiedName)) return true;
            if (type == typeof(TimeSpan)) return true;
            if (type == typeof(Guid)) return true;
            if (type == typeof(Enum) || type == typeof(ValueType)) return true;
            if (type == typeof(Array)) return false;
            if (type == typeof(XmlElement) || type == typeof(XmlNode[])) return true;

            return false;
        }

        /// <summary>
        /// Skips Invalid and PageSeparator fields and null values, keyed by the SPField object,
        /// then converts with dates treated as local web time. Only non-null values reach the
        /// converter.
        /// </summary>
        internal static Dictionary<string, object> ConvertSPFieldValuesForDeployer(SPListItem spItem)
        {
            var spFieldToValueCollection = new Dictionary<SPField, object>();
            for (int i = 0; i < spItem.Fields.Count; i++)
            {
                if (spItem.Fields[i].Type == SPFieldType.Invalid || spItem.Fields[i].Type == SPFieldType.PageSeparator)
                    continue;

                var value = spItem[spItem.Fields[i].InternalName];
                if (value != null) spFieldToValueCollection.Add(spItem.Fields[i], value);
            }

            return ConvertSPFieldValuesForDeployer(spFieldToValueCollection, false);
        }

        /// <summary>
        /// Applies the same filtering as the indexed overload but enumerates the fields with
        /// foreach instead of by index.
        /// </summary>
        internal static Dictionary<string, object> ConvertSPFieldValuesForDeployerWhenNTLMAuthIsFalse(SPListItem spItem)
        {
            var spFieldToValueCollection = new Dictionary<SPField, object>();
            foreach (SPField spField in spItem.Fields)
            {
                if (spField.Type == SPFieldType.Invalid || spField.Type == SPFieldType.PageSeparator)
                    continue;

                var value = spItem[spField.InternalName];
                if (value != null) spFieldToValueCollection.Add(spField, value);
            }

            return ConvertSPFieldValuesForDeployer(spFieldToValueCollection, false);
        }

        /// <summary>
        /// Same gathering as for a live item, but passes true so that version dates are taken as
        /// already UTC and are only marked with Utc kind, not shifted.
        /// </summary>
        internal static Dictionary<string, object> ConvertSPFieldValuesForDeployer(SPListItemVersion spItem)
        {
            var spFieldToValueCollection = new Dictionary<SPField, object>();
            for (int i = 0; i < spItem.Fields.Count; i++)
            {
                if (spItem.Fields[i].Type == SPFieldType.Invalid || spItem.Fields[i].Type == SPFieldType.PageSeparator)
                    continue;

                var value = spItem[spItem.Fields[i].InternalName];
                if (value != null) spFieldToValueCollection.Add(spItem.Fields[i], value);
            }

            return ConvertSPFieldValuesForDeployer(spFieldToValueCollection, true);
        }

        internal static Dictionary<string, object> ConvertSPFieldValuesForDeployerWhenNTLMAuthIsFalse(SPListItemVersion spItem)
        {
            var spFieldToValueCollection = new Dictionary<SPField, object>();
            foreach (SPField spField in spItem.Fields)
            {
                if (spField.Type == SPFieldType.Invalid || spField.Type == SPFieldType.PageSeparator)
                    continue;

                var value = spItem[spField.InternalName];
                if (value != null) spFieldToValueCollection.Add(spField, value);
            }

            return ConvertSPFieldValuesForDeployer(spFieldToValueCollection, true);
        }

        /// <summary>
        /// Fills the result in the order the input dictionary is enumerated. When two fields share
        /// an internal name, the first value kept wins and later ones are dropped by the
        /// ContainsKey check at the end.
        /// </summary>
        internal static Dictionary<string, object> ConvertSPFieldValuesForDeployer(
            Dictionary<SPField, object> spFieldToValueCollection, bool isDateTimeInUtc)
        {
            var deployerValueCollection = new Dictionary<string, object>();
            foreach (var spFieldToValue in spFieldToValueCollection)
            {
                SPField spField = spFieldToValue.Key;
                object valueObj = spFieldToValue.Value;

                // A null value is skipped unless the field is FileSizeDisplay. That field goes on
                // to the switch with a null value and, through the default branch, is stored as
                // null.
                if (valueObj == null && spField.Id != SPBuiltInFieldId.FileSizeDisplay) continue;

                var fieldType = spField.Type;
                // A field reported as Invalid gets a second chance. If its type definition names a
                // base rendering type that parses as an SPFieldType, that type is used, except for
                // the one field whose ID is compared here, which stays Invalid.
                if (fieldType == SPFieldType.Invalid && spField.FieldTypeDefinition != null
                    && !string.IsNullOrEmpty(spField.FieldTypeDefinition.BaseRenderingTypeName))
                {
                    // EnumTryParse leaves fieldType unchanged when parsing fails, but this line
                    // also resets it to Invalid in that case.
                    if (!EnumTryParse(spField.FieldTypeDefinition.BaseRenderingTypeName, ref fieldType)
                        || string.Compare(spField.Id.ToString(), "8e069e34-1cbf-4522-a60d-4831525b8436") == 0)
                        fieldType = SPFieldType.Invalid;
                }

                // Invalid fields whose value type is SPFieldMultiChoiceValue are handled by the
                // MultiChoice branch.
                if (fieldType == SPFieldType.Invalid && spField.FieldValueType == typeof(SPFieldMultiChoiceValue))
                    fieldType = SPFieldType.MultiChoice;

                switch (fieldType)
                {
                    case SPFieldType.DateTime:
                        
                        if (valueObj is DateTime)
                        {
                            // Shifts local time to UTC using the parent web's regional time zone,
                            // then marks the result Utc. For example, 10:00 in a UTC+2 web becomes
                            // 08:00 Utc. Values that are not DateTime pass through unchanged.
                            if(!isDateTimeInUtc) valueObj = spField.ParentList.ParentWeb.RegionalSettings.TimeZone.LocalTimeToUTC((DateTime) valueObj);
                            valueObj = DateTime.SpecifyKind((DateTime)valueObj, DateTimeKind.Utc);
                        }

                        break;

                    case SPFieldType.User:
                        if (spField is SPFieldUser)
                        {
                            try
                            {
                                var spUserField = (SPFieldUser)spField;
                                // A single-value field becomes the resolved user's login name, or
                                // the lookup text when no user resolves. A collection becomes a
                                // string array of login names, with empty lookup texts dropped.
                                // Any exception leaves the original raw value.
                                var fieldValueObj = spUserField.GetFieldValue(valueObj.ToString());
                                if (!spUserField.AllowMultipleValues && fieldValueObj is SPFieldUserValue)
                                {
                                    var spUser = ((SPFieldUserValue) fieldValueObj).User;
                                    valueObj = (spUser != null)
                                                   ? spUser.LoginName
                                                   : ((SPFieldUserValue) fieldValueObj).LookupValue;
                                }
                                else if (fieldValueObj is SPFieldUserValueCollection)
                                {
                                    var fieldUsers = (SPFieldUserValueCollection)fieldValueObj;
                                    var users = new List<string>(fieldUsers.Count);
                                    foreach (var userFieldValue in fieldUsers)
                                    {
                                        if (userFieldValue.User != null) users.Add(userFieldValue.User.LoginName);
                                        else
                                        {
                                            var loginName = userFieldValue.LookupValue;
                                            if (!string.IsNullOrEmpty(loginName)) users.Add(loginName);
                                        }
                                    }

                                    valueObj = users.ToArray();
                                }
                            }
                            catch (Exception) { }
                        }
                        else valueObj = spField.GetFieldValueAsText(valueObj);
                        
                        break;

                    case SPFieldType.Lookup:
                        try
                        {
                            // Fields not taken from the base type are parsed as lookups.
                            // Multi-value results become string arrays built from each value's
                            // ToString; a single value becomes the raw value's ToString.
                            if (!spField.FromBaseType)
                            {
                                var spFieldLookup = (SPFieldLookup)spField;
                                object valueObjAsFieldLookupValue = valueObj;
                                if (valueObj is string)
                                    valueObjAsFieldLookupValue = spFieldLookup.GetFieldValue(valueObj.ToString());

                                if (spFieldLookup.AllowMultipleValues &&
                                    valueObjAsFieldLookupValue is SPFieldLookupValueCollection)
                                {
                                    var fieldLookupValueCollection = ((SPFieldLookupValueCollection)valueObjAsFieldLookupValue);
                                    var lookupValues = new List<string>(fieldLookupValueCollection.Count);
                                    foreach (SPFieldLookupValue lvalue in fieldLookupValueCollection)
                                        lookupValues.Add(lvalue.ToString());

                                    valueObj = lookupValues.ToArray();
                                }
                                else if (spFieldLookup.AllowMultipleValues && valueObjAsFieldLookupValue is IList)
                                {
                                    var arrayList = ((IList)valueObjAsFieldLookupValue);
                                    var lookupValues = new List<string>(arrayList.Count);
                                    foreach (var lvalue in arrayList)
                                        lookupValues.Add(lvalue.ToString());

                                    valueObj = lookupValues.ToArray();
                                }
                                else valueObj = valueObj.ToString();
                            }
                            else
                            {
                                // Built-in lookup fields with these two internal names carry a
                                // date string. It is parsed and moved to UTC in the same way as
                                // DateTime fields; other built-in lookups become display text.
                                if (spField.InternalName == "Last_x0020_Modified" || spField.InternalName == "Created_x0020_Date")
                                {
                                    valueObj = SPUtility.CreateSystemDateTimeFromXmlDataDateTimeFormat(valueObj as string);
                                    if (!isDateTimeInUtc) valueObj = spField.ParentList.ParentWeb.RegionalSettings.TimeZone.LocalTimeToUTC((DateTime)valueObj);
                                    valueObj = DateTime.SpecifyKind((DateTime)valueObj, DateTimeKind.Utc);
                                }
                                else valueObj = spField.GetFieldValueAsText(valueObj);
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure in the lookup handling, including a failed cast to
                            // SPFieldLookup, falls back to display text.
                            valueObj = spField.GetFieldValueAsText(valueObj);
                        }
                        break;

                    case SPFieldType.MultiChoice:
                        try
                        {
                            var spFieldMultiChoice = (SPFieldMultiChoice)spField;
                            // Re-parses the raw string into its individual choices and stores them
                            // as a string array. If anything throws, the raw value is kept.
                            var valueObjAsFieldMultiChoiceValue =
                                (SPFieldMultiChoiceValue)spFieldMultiChoice.GetFieldValue(valueObj.ToString());
                            if (valueObjAsFieldMultiChoiceValue != null)
                            {
                                var mcValues = new List<string>(valueObjAsFieldMultiChoiceValue.Count);
                                for (int i = 0; i < valueObjAsFieldMultiChoiceValue.Count; i++)
                                    mcValues.Add(valueObjAsFieldMultiChoiceValue[i]);

                                valueObj = mcValues.ToArray();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;

                    case SPFieldType.ModStat:
                        try
                        {
                            // Appends the text form after a ";#" separator, so a raw 0 becomes
                            // "0;#" followed by its text. On failure the raw value is kept.
                            valueObj = valueObj + ";#" + SPFieldModStat.TextFieldValueFromValue(valueObj);
                        }
                        catch (Exception)
                        {
                        }
                        break;

                    case SPFieldType.Calculated:
                        var spFieldCalculated = (SPFieldCalculated)spField;
                        if (valueObj != null)
                        {
                            // Keeps only the text after the first ";#", so "x;#42" becomes "42"; a
                            // value with no separator is kept whole.
                            int posOfDelim = valueObj.ToString().IndexOf(";#");
                            if (posOfDelim != -1)
                            {
                                valueObj = valueObj.ToString().Substring(posOfDelim + 2);
                            }

                            if (spFieldCalculated.OutputType == SPFieldType.DateTime)
                            {
                                //Sample valueObj : 2011-01-30 05:12:00
                                try
                                {
                                    // Parses the remaining text as a date and moves it to UTC. If
                                    // parsing or conversion throws, the stripped string is kept.
                                    valueObj = SPUtility.CreateSystemDateTimeFromXmlDataDateTimeFormat(valueObj.ToString());

                                    if (!isDateTimeInUtc) valueObj = spField.ParentList.ParentWeb.RegionalSettings.TimeZone.LocalTimeToUTC((DateTime)valueObj);
                                    valueObj = DateTime.SpecifyKind((DateTime)valueObj, DateTimeKind.Utc);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        break;

                    case SPFieldType.URL:
                        if (valueObj != null) valueObj = spField.GetFieldValueAsText(valueObj);
                        break;

                    default:
                        // Values whose runtime type passes IsBuiltInContract, such as int, string
                        // or Guid, are kept as they are; any other value is replaced by the
                        // field's display text.
                        if (valueObj != null && !IsBuiltInContract(valueObj.GetType()))
                        {
                            valueObj = spField.GetFieldValueAsText(valueObj);
                        }
                        break;
                }

                if (!deployerValueCollection.ContainsKey(spField.InternalName))
                    deployerValueCollection.Add(spField.InternalName, valueObj);
            }

            return deployerValueCollection;
        }

        /// <summary>
        /// Searches only the site's custom list templates, comparing names without regard to case.
        /// It creates the list from the first match and returns the new list's ID.
        /// </summary>
        internal static Guid CreateListFromTemplate(SPWeb spWeb, string title, string description, string templateName)
        {
            var templateCollection = spWeb.Site.GetCustomListTemplates(spWeb);
            foreach (SPListTemplate template in templateCollection)
            {
                if (string.Compare(template.Name, templateName, true, CultureInfo.InvariantCulture) == 0)
                {
                    return spWeb.Lists.Add(title, description, template);
                }
            }
             

            // Reached when no template name matches; no list is created.
            return Guid.Empty;
        }

        /// <summary>
        /// Try to parse a string to an enum value
        /// </summary>
        /// <typeparam name="T">Generic enum type</typeparam>
        /// <param name="value">string value to parse</param>
        /// <param name="output">enum value as output</param>
        /// <returns>boolean value specifying if the string was successfully parsed to the enum</returns>
        internal static bool EnumTryParse<T>(string value, ref T output)
        {
            try
            {
                // T is not constrained to an enum. A non-enum T makes Enum.Parse throw, which
                // gives false, as does a failed parse; in both cases output keeps its earlier
                // value. This overload compares names with case sensitivity.
                if (value == null) return false;

                output = (T)Enum.Parse(typeof(T), value);
            }
            catch
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
