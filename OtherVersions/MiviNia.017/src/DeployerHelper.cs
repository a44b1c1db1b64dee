/*
 * Turns SharePoint list items and item versions into dictionaries keyed by field internal name,
 * whose values are plain strings, string arrays, UTC dates or simple built-in types. It also
 * offers small helpers for site users, webs and custom list templates. The item and version
 * overloads gather the non-null value of every field whose type is neither Invalid nor
 * PageSeparator, then hand them to the shared dictionary converter. Item overloads pass false for
 * the UTC flag and version overloads pass true, so only item dates are shifted out of the web's
 * regional time zone. The converter relies on EnumTryParse to recover a field type from its type
 * definition, and on IsBuiltInContract to decide which values can stay as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace MiviNia
{
    /// <summary>
    /// Holds no state: every member is static and internal, so it is reached only from inside this
    /// assembly.
    /// </summary>
    class DeployerHelper
    {

        #region "ResolveOrAddUserFromLoginName"

        /// <summary>
        /// Returns the first site user whose login matches case-insensitively under the invariant
        /// culture; if none matches, it adds the login as a site user and reads that user back.
        /// </summary>
        internal static SPUser ResolveOrAddUserFromLoginName(SPWeb spWeb, String loginName)
        {
            // A null or empty login returns null before the web is touched, so callers must allow
            // a null user.
            if (string.IsNullOrEmpty(loginName))
            {
                return null;
            }

            foreach (SPUser spUser in spWeb.SiteUsers)
            {
                if (string.Compare(spUser.LoginName, loginName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    return spUser;
                }
            }

            // The email, display name and notes are passed as null, so only the login name is
            // registered; a later call with the same login then finds the user in the loop instead
            // of adding it again.
            spWeb.SiteUsers.Add(loginName, null, null, null);
            // Retrieve it to avoid missing info
            SPUser tempUser = spWeb.SiteUsers[loginName];
            if (tempUser == null)
            {
                // Should never happen
                throw new NullReferenceException("SPUser");
            }
            return tempUser;
        }

        #endregion

        #region ResolveOrAddUserFromID

        /// <summary>
        /// Parses the text as a 32-bit integer and returns the site user with that ID; no user is
        /// ever added here.
        /// </summary>
        internal static SPUser ResolveOrAddUserFromID(SPWeb spWeb, String userID)
        {
            if (string.IsNullOrEmpty(userID))
            {
                return null;
            }
            int userId = 0;
            // Null, empty or non-numeric text such as "12a" returns null, while "12" looks up user
            // 12 through GetByID.
            if (!int.TryParse(userID, out userId))
            {
                // not a number: return null
                return null;

            }
            else
            {


                return spWeb.SiteUsers.GetByID(userId);
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the web when it isn't null and swallows any exception the dispose raises, so a
        /// cleanup call never throws from here.
        /// </summary>
        internal static void DisposeWeb(SPWeb web)
        {
            try
            {
                if (web != null)
                {
                    web.Dispose();
                }
            }
            catch
            {
                //FXCop ignore
            }
        }

        #endregion

        #region

        #region IsBuiltInContract

        /// <summary>
        /// Determines whether [is built in contract] [the specified type].
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// 	<c>true</c> if [is built in contract] [the specified type]; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsBuiltInContract(Type type)
        {
            // Enums are rejected first because Type.GetTypeCode reports an enum's underlying
            // integer code, which the switch would otherwise accept; for example, an int-backed
            // enum gives TypeCode.Int32.
            if (type.IsEnum)
            {
                return false;
            }

            // Numbers, Boolean, Char, Decimal, DateTime and String have type codes of their own
            // and are accepted at once; every other type, including Guid, TimeSpan, arrays and
            // object, falls to the default branch and is matched there by exact type.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                case TypeCode.Char:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                case TypeCode.DateTime:
                case TypeCode.String:
                    return true;
                // The checks compare exact types, so derived types and other array types such as
                // int[] return false, and Enum and ValueType are accepted only when passed as
                // those base types themselves.
                default:

                    if (type == typeof(byte[]))
                    {
                        return true;
                    }
                    if (type == typeof(object))
                    {
                        return false;
                    }
                    if (type == typeof(Uri))
                    {
                        return true;
                    }
                    if (type == typeof(XmlQualifiedName))
                    {
                        return true;
                    }
                    if (type == typeof(TimeSpan))
                    {
                        return true;
                    }
                    if (type == typeof(System.Guid))
                    {
                        // workaround for guid trying to be serialized to xml
                        return true;
                    }
                    if (type == typeof(Enum) || type == typeof(ValueType))
                    {
                        return true;
                    }
                    if (type == typeof(Array))
                    {
                        return false;
                    }
                    if (type == typeof(XmlElement) || type == typeof(XmlNode[]))
                    {
                        return true;
                    }
                    return false;
            }
        }

        #endregion

        #region ConvertSPFieldValuesForDeployer

        /// <summary>
        /// Converts the SP field values for deployer.
        /// </summary>
        /// <param name="spItem">The sp item.</param>
        /// <returns></returns>
        internal static Dictionary<string, object> ConvertSPFieldValuesForDeployer(SPListItem spItem)
        {
            // Collects the item's values keyed by the SPField object and converts them with
            // isDateTimeInUtc false, so DateTime values are treated as web-local times and shifted
            // to UTC.
            var spFields = new Dictionary<SPField, object>();

            // Fields are read by index and values by internal name; Invalid and PageSeparator
            // fields and null values are dropped here, so the converter's Invalid-type branch and
            // null handling are never reached from this path.
            for (int i = 0; i < spItem.Fields.Count; i++)
            {
                if (spItem.Fields[i].Type == SPFieldType.Invalid ||
               spItem.Fields[i].Type == SPFieldType.PageSeparator)
                    continue;

                object value = spItem[spItem.Fields[i].InternalName];
                if (value == null) continue;

                spFields.Add(spItem.Fields[i], value);
            }
            return ConvertSPFieldValuesForDeployer(spFields, false);
        }

     
        /// <summary>
        /// Converts the SP field values for deployer when NTLM Auth is false.
        /// </summary>
        /// <param name="spItem">The sp item.</param>
        /// <returns></returns>
        internal static Dictionary<string, object> ConvertSPFieldValuesForDeployerWhenNTLMAuthIsFalse (SPListItem spItem)
        {
           
            // Applies the same filters as the SPListItem overload and also converts with
            // isDateTimeInUtc false, so for the same item it yields the same dictionary.
            var spFields = new Dictionary<SPField, object>();

            for (int i = 0; i < spItem.Fields.Count; i++)
            {
                if (spItem.Fields[i].Type == SPFieldType.Invalid ||
                    spItem.Fields[i].Type == SPFieldType.PageSeparator)
                    continue;
               object value = spItem[spItem.Fields[i].InternalName];
               if (value == null) continue;
               
                    spFields.Add(spItem.Fields[i], value);
             }
            return ConvertSPFieldValuesForDeployer(spFields, false);
        }

        /// <summary>
        /// Converts the SP field values for deployer.
        /// </summary>
        /// <param name="spItem">The sp item.</param>
        /// <returns></returns>
        internal static Dictionary<string, object> ConvertSPFieldValuesForDeployer(SPListItemVersion spItem)
        {
            // Version values are converted with isDateTimeInUtc true: DateTime values are only
            // stamped with DateTimeKind.Utc and are not shifted by the web's time zone.
            var spFields = new Dictionary<SPField, object>();

            for (int i = 0; i < spItem.Fields.Count; i++)
            {
                if (spItem.Fields[i].Type == SPFieldType.Invalid ||
                    spItem.Fields[i].Type == SPFieldType.PageSeparator)
                    continue;
                object value = spItem[spItem.Fields[i].InternalName];
                if (value == null) continue;
              
                    spFields.Add(spItem.Fields[i], value);
               
            }
            return ConvertSPFieldValuesForDeployer(spFields, true);
        }

   
        /// <summary>
        /// Converts the SP field values for deployer when NTLM Auth is false.
        /// </summary>
        /// <param name="spItem">The sp item.</param>
        /// <returns></returns>
        internal static Dictionary<string, object> ConvertSPFieldValuesForDeployerWhenNTLMAuthIsFalse(SPListItemVersion spItem)
        {
            // Builds the same map as the version overload above, and with the same UTC flag, so
            // its output matches that overload for the same version.
            var spFields = new Dictionary<SPField, object>();

            for (int i = 0; i < spItem.Fields.Count; i++)
            {
                if (spItem.Fields[i].Type == SPFieldType.Invalid ||
                    spItem.Fields[i].Type == SPFieldType.PageSeparator)
                    continue;
                object value = spItem[spItem.Fields[i].InternalName];
                if (value == null) continue;
              
                    spFields.Add(spItem.Fields[i], value);
               

            }
            return ConvertSPFieldValuesForDeployer(spFields, true);
        }

   
        /// <summary>
        /// Converts the SP field values for deployer.
        /// </summary>
        /// <param name="spFieldToValueCollection">The sp field to value collection.</param>
        /// <returns></returns>
        internal static Dictionary<string, object> ConvertSPFieldValuesForDeployer
            (Dictionary<SPField, object> spFieldToValueCollection, bool isDateTimeInUtc)
        {
            // Result keys are field internal names, and values are reshaped according to the field
            // type chosen below.
            var output = new Dictionary<string, object>();

            foreach (var spFieldWithValuePair in spFieldToValueCollection)
            {
                // Extract the field and value.
                SPField spField = spFieldWithValuePair.Key;
                object value = spFieldWithValuePair.Value;

                // A pair with a null value is skipped unless the field is the built-in
                // FileSizeDisplay field; the item and version overloads never pass null values.
                if (value != null || spField.Id == SPBuiltInFieldId.FileSizeDisplay)
                {
                    SPFieldType spFieldType = spField.Type;

                    // A field that reports Invalid gets a second chance: its type definition's
                    // base rendering type name is parsed as an SPFieldType, so a custom field
                    // rendered as "Text" is then handled as SPFieldType.Text.
                    if (spFieldType == SPFieldType.Invalid)
                    {
                        if (spField.FieldTypeDefinition != null && !string.IsNullOrEmpty(spField.FieldTypeDefinition.BaseRenderingTypeName))
                        {
                            // The explicit reset is needed for the listed field ID, because a
                            // successful parse will already have overwritten spFieldType; a failed
                            // parse leaves it unchanged.
                            if (!DeployerHelper.EnumTryParse(spField.FieldTypeDefinition.BaseRenderingTypeName, ref spFieldType) ||//bug in 2010 for field Feedback notification
                                string.Compare(spField.Id.ToString(), "8e069e34-1cbf-4522-a60d-4831525b8436", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                            {
                                spFieldType = SPFieldType.Invalid;
                            }

                        }
                        //add support for multistate enterprise fields (status etc)
                        if (spFieldType == SPFieldType.Invalid && spField.FieldValueType == typeof(SPFieldMultiChoiceValue))
                            spFieldType = SPFieldType.MultiChoice;
                    }

                    // The order of the cases has no effect: default comes before Calculated but
                    // runs only for types that have no case of their own.
                    switch (spFieldType)
                    {
                        // User values are parsed from their text; any exception during parsing
                        // leaves the raw value unchanged.
                        case SPFieldType.User:
                            if (spField is SPFieldUser)
                            {
                                try
                                {
                                    var usrField = (SPFieldUser)spField;
                                    object fieldValue = usrField.GetFieldValue(value.ToString());

                                    if (!usrField.AllowMultipleValues && fieldValue is SPFieldUserValue)
                                    {
                                        SPUser linkedUser = ((SPFieldUserValue)fieldValue).User;
                                        // A single-value field becomes the linked user's login
                                        // name, or the lookup text when no SPUser can be resolved.
                                        value = (linkedUser != null) ? linkedUser.LoginName : ((SPFieldUserValue)fieldValue).LookupValue;
                                    }
                                    else if (fieldValue is SPFieldUserValueCollection)
                                    {
                                        var usrCol = (SPFieldUserValueCollection)fieldValue;
                                        var loginNames = new List<string>(usrCol.Count);
                                        foreach (SPFieldUserValue usr in usrCol)
                                        {
                                            if (usr.User != null)
                                            {
                                                loginNames.Add((usr.User).LoginName);
                                            }
                                            else
                                            {
                                                string lookupValue = usr.LookupValue;
                                                if (!string.IsNullOrEmpty(lookupValue))
                                                {
                                                    loginNames.Add(lookupValue);
                                                }
                                            }

                                        }
                                        // A multi-value field becomes an array holding the login
                                        // name for each resolved user and the non-empty lookup
                                        // text for each unresolved one, so entries with neither
                                        // are dropped.
                                        value = loginNames.ToArray();
                                    }
                                }
                                catch (Exception) { }
                            }
                            else
                            {
                                // A field typed User that isn't an SPFieldUser instance falls back
                                // to its display text.
                                value = spField.GetFieldValueAsText(value);
                            }
                            break;

                        case SPFieldType.DateTime:
                            if (value is DateTime)
                            {
                                // Item dates are shifted from the web's regional time zone to UTC,
                                // while version dates are taken as UTC already; for example, 09:00
                                // in a UTC+2 web becomes 07:00 Utc for an item but stays 09:00 Utc
                                // for a version.
                                if (!isDateTimeInUtc) value = spField.ParentList.ParentWeb.RegionalSettings.TimeZone.LocalTimeToUTC((DateTime)value);
                                value = System.DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);

                            }

                            break;

                        // The value's text is parsed into a multi-choice value and copied into a
                        // string array, so ";#Red;#Blue;#" gives ["Red", "Blue"]; any cast or
                        // parse failure is swallowed and the raw value is kept.
                        case SPFieldType.MultiChoice:

                            try
                            {
                                var choiceField = (SPFieldMultiChoice)spField;

                                //if this is a multi state field the enterprise value is: SPMultiChoiceValue             

                                var choices = (SPFieldMultiChoiceValue)choiceField.GetFieldValue(value.ToString());
                                if (choices != null)
                                {
                                    var listOfChoices = new List<string>(choices.Count);
                                    for (int i = 0; i < choices.Count; i++)
                                    {
                                        listOfChoices.Add(choices[i]);
                                    }

                                    value = listOfChoices.ToArray();
                                }
                            }
                            catch (Exception) { }
                            break;

                        case SPFieldType.ModStat:
                            {
                                try
                                {
                                    // The stored moderation number is paired with its text in a
                                    // "number;#text" form; if that lookup throws, the raw value is
                                    // kept.
                                    value = value + ";#" + SPFieldModStat.TextFieldValueFromValue(value);
                                }
                                catch (Exception) { }
                                break;
                            }

                        // Lookups that don't come from a base type keep their lookup form, while
                        // base-type lookups become either a UTC date or display text; any
                        // exception here ends in display text.
                        case SPFieldType.Lookup:
                            {
                                try
                                {
                                    if (!spField.FromBaseType)
                                    {
                                        // support for multiselect lookup fields
                                        var lookupField = (SPFieldLookup)spField;
                                        object fieldValue = value;

                                        if (value is string)//a string value is validated against the field;
                                        //an exception falls back to the text representation
                                        {
                                            // The string is parsed into a field value, so a bad
                                            // string throws and falls to the
                                            // text conversion in the catch.
                                            fieldValue = lookupField.GetFieldValue(value.ToString());
                                        }
                                        // SPFieldLookupValue.ToString gives the "id;#text" form,
                                        // so each selected entry such as "3;#Paris" keeps both its
                                        // ID and its text.
                                        if (lookupField.AllowMultipleValues &&
                                            fieldValue is SPFieldLookupValueCollection)
                                        {
                                            var luCol = (SPFieldLookupValueCollection)fieldValue;
                                            var lkpList = new List<string>(luCol.Count);
                                            foreach (SPFieldLookupValue lkp in luCol)
                                            {
                                                lkpList.Add(lkp.ToString());
                                            }

                                            value = lkpList.ToArray();
                                        }
                                        else if (lookupField.AllowMultipleValues && fieldValue is System.Collections.IList)
                                        {
                                            //more generic support for lookup fields should also work for Map People field

                                            var luCol = (System.Collections.IList)fieldValue;
                                            var lkpList = new List<string>(luCol.Count);
                                            foreach (object lookup in luCol)
                                            {
                                                lkpList.Add(lookup.ToString());
                                            }

                                            value = lkpList.ToArray(); ;
                                        }
                                        else
                                        {
                                            // Single-value lookups, and multi-value ones whose
                                            // value is neither kind of list, become their plain
                                            // string.
                                            value = value.ToString();
                                        }
                                    }
                                    else if (spField.InternalName == "Last_x0020_Modified" || spField.InternalName == "Created_x0020_Date")//for calculated fields of autodate
                                    {
                                        // These two base-type fields carry an XML-format date
                                        // string, which is parsed and then normalized exactly as
                                        // DateTime fields are; a value that can't be read as a
                                        // date ends in the catch.
                                        value = SPUtility.CreateSystemDateTimeFromXmlDataDateTimeFormat(value as string); ;
                                        if (!isDateTimeInUtc) value = spField.ParentList.ParentWeb.RegionalSettings.TimeZone.LocalTimeToUTC((DateTime)value);
                                        value = System.DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                                    }
                                    else
                                    {
                                        value = spField.GetFieldValueAsText(value);
                                    }
                                }
                                catch (Exception)
                                {
                                    //if exception => we should convert
                                    value = spField.GetFieldValueAsText(value);
                                }
                            }
                            break;

                        case SPFieldType.URL:
                            if (value == null) break;
                            // URL values are always replaced by the field's display text.
                            value = spField.GetFieldValueAsText(value);
                            break;

                        default:
                            // Values whose runtime type passes IsBuiltInContract stay as they are
                            // (for example an Int32, a Double or a Guid); any other object type is
                            // replaced by display text.
                            if (value != null && !IsBuiltInContract(value.GetType()))
                            {
                                value = spField.GetFieldValueAsText(value);
                            }
                            break;

                        case SPFieldType.Calculated:
                            var calcField = (SPFieldCalculated)spField;
                            if (value == null) break;
                            // The text after the first ";#" is kept, so a stored "float;#12.5"
                            // gives "12.5", while text without ";#" is left whole.
                            int lkIndex = value.ToString().IndexOf(";#");
                            if (lkIndex != -1)
                            {
                                value = value.ToString().Substring(lkIndex + 2);
                            }

                            // Date-output calculated fields then parse that text as an XML-format
                            // date and normalize it to UTC like DateTime fields; a parse failure
                            // leaves the stripped text.
                            if (calcField.OutputType == SPFieldType.DateTime)
                            {
                                try
                                {
                                    value = SPUtility.CreateSystemDateTimeFromXmlDataDateTimeFormat(value.ToString());
                                    if (!isDateTimeInUtc) value = spField.ParentList.ParentWeb.RegionalSettings.TimeZone.LocalTimeToUTC((DateTime)value);
                                    value = System.DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                                }
                                catch (Exception) { }
                            }
                            break;

                    }

                    // Only the first value for each internal name is kept, so a later field with
                    // the same internal name is ignored instead of making Add throw.
                    if (!output.ContainsKey(spField.InternalName))
                    {
                        output.Add(spField.InternalName, value);
                    }
                }
            }
            return output;
        }

        #endregion

        #region  Added for list template support

        /// <summary>
        ///  Creates a list from a custom list template of the site.
        /// </summary>
        /// <param name="spWeb"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="templateName"></param>
        /// <returns></returns>
        internal static Guid CreateListFromTemplate(SPWeb spWeb, string title, string description, string templateName)
        {
            // Searches only the site's custom list templates available to this web, comparing
            // names case-insensitively under the invariant culture.
            SPListTemplateCollection spListTemplateCollection = spWeb.Site.GetCustomListTemplates(spWeb);


            foreach (SPListTemplate template in spListTemplateCollection)
            {
                if (string.Compare(template.Name, templateName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    // The first matching template creates the list and its new ID is returned;
                    // when nothing matches, no list is created and Guid.Empty is returned, which
                    // callers can test for.
                    Guid newListId = spWeb.Lists.Add(title, description, template);

                    return newListId;
                }
            }
            // Template does not exist: return empty since orphans should be supported
            return Guid.Empty;
        }

        /// <summary>
        /// Enums the try parse.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value">The value.</param>
        /// <param name="output">The output.</param>
        /// <returns></returns>
        internal static bool EnumTryParse<T>(string value, ref T output)
        {
            // Wraps Enum.Parse, which here is case-sensitive and also accepts numeric text; for
            // example, "2" parses to the member whose value is 2.
            try
            {
                if (value == null) return false;
                // Output is assigned only after a successful parse, so a null value, a non-enum T
                // or a parse exception returns false and leaves output unchanged.
                output = (T)Enum.Parse(typeof(T), value);
            }
            catch
            {
                return false;

            }
            return true;

        }

        #endregion


        #endregion
    }
}
