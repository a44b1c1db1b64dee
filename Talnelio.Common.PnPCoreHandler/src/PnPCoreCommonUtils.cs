/*
 * Converts SharePoint list item values between PnP Core field objects and a plain dictionary of
 * strings, arrays and primitives, in both directions. On the read side, GetListItemsProperties
 * opens a context and loads list and web metadata. It pages items in through GetListItems and
 * hands each item to ConvertPnPFieldValuesToDeployerDictionary, which turns users into login
 * names, lookups and taxonomy into text, and dates into UTC. On the write side,
 * ConvertDeployerObjectDictionaryToPnPObjectDictionary walks the target list's fields and builds
 * PnP user, lookup, taxonomy and URL values, and collects values it cannot resolve yet into a
 * recommit dictionary. User and group lookups go through static caches that every call shares for
 * the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using PnP.Core.Auth;
using PnP.Core.Model.SharePoint;
using PnP.Core.QueryModel;
using PnP.Core.Services;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.Net3;
using Talnelio.Common.OnlineCommonUtils;
using Talnelio.Common.SPS2007Handler;
using PnP.Core.Model.Security;

namespace Talnelio.Common.PnPCoreHandler
{
    /// <summary>
    /// Stateless apart from the static caches below; every method works on the PnP objects and
    /// dictionaries handed to it.
    /// </summary>
    public static class PnPCoreCommonUtils 
    {
        /// <summary>
        /// Category name passed to every Log.WriteLine call in this class.
        /// </summary>
        public const string ManagerLog = "PnPCoreHandler";
        /// <summary>
        /// Users already ensured, searched by login name or Id before any server call. EnsureUser
        /// adds entries and nothing here removes them, so a user resolved once is reused by later
        /// calls on any web.
        /// </summary>
        private static List<ISharePointUser> ResolvedUsers;
        /// <summary>
        /// Searched by Id in EnsureGroup before it scans the web's site groups.
        /// </summary>
        private static List<ISharePointGroup> ResolvedGroups;
        /// <summary>
        /// Ids for which the GetUserById fallback in EnsureUser(IWeb, int) has failed; later calls
        /// for these ids skip that fallback and return null.
        /// </summary>
        private static List<int> NonInsuredUsers;
        /// <summary>
        /// Ids of read-only fields that the write conversion still fills, so created and modified
        /// dates and people can carry over.
        /// </summary>
        private static List<Guid> ReadOnlyFieldsToBeModified;
        /// <summary>
        /// Id of the built-in content type field. The read conversion processes this field even
        /// when the item has no value for it, and replaces its value with the content type name.
        /// </summary>
        public static Guid ContentTypeGuid;
        /// <summary>
        /// Field kinds that the write conversion leaves out, unless the field is also in
        /// ReadOnlyFieldsToBeModified.
        /// </summary>
        private static List<FieldType> FieldTypesToIgnore;

        /// <summary>
        /// Empty caches; the content type field is converted from its name; system-computed field
        /// types are not written, except the created/modified dates and people a migration keeps.
        /// </summary>
        static PnPCoreCommonUtils()
        {
            ResolvedUsers = new List<ISharePointUser>();
            ResolvedGroups = new List<ISharePointGroup>();
            NonInsuredUsers = new List<int>();
            ContentTypeGuid = TSPBuiltInFieldId.ContentType;
            FieldTypesToIgnore = new List<FieldType> { FieldType.Counter, FieldType.Computed, FieldType.Calculated, FieldType.File, FieldType.ContentTypeId };
            ReadOnlyFieldsToBeModified = new List<Guid> { TSPBuiltInFieldId.Created, TSPBuiltInFieldId.Modified, TSPBuiltInFieldId.Author, TSPBuiltInFieldId.Editor };
        }

        /// <summary>
        /// Pages through the list with RenderListDataAsStream using one CAML view XML. Each page
        /// loads into parentList.Items, and after the last page the accumulated collection is
        /// returned. Every page blocks on .Result, so a failed request surfaces as an
        /// AggregateException.
        /// </summary>
        public static IEnumerable<IListItem> GetListItems(IList parentList, List<string> parentFields, string folderRelativeUrl, List<CAMLFilterParamter> filters, OnlineCommonUtils.Condition mainCondition = OnlineCommonUtils.Condition.Or, OnlineCommonUtils.ViewScope scope = OnlineCommonUtils.ViewScope.Recursive)
        {
            try
            {
                string next = null;
                // The view XML is built once and reused for every page; only the Paging token
                // changes between requests.
                string query = CAMLFilterParamter.CreateQueryViewXml(parentFields, filters, mainCondition, scope);
                do
                {
                    // FolderServerRelativeUrl narrows the query to that folder, and DatesInUtc
                    // asks for UTC dates, which is what the read conversion expects.
                    var renderOptions = new RenderListDataOptions()
                    {
                        ViewXml = query,
                        RenderOptions = RenderListDataOptionsFlags.ListData,
                        Paging = next,
                        DatesInUtc = true,
                        FolderServerRelativeUrl = folderRelativeUrl,
                        
                    };
                    var data = parentList.LoadListDataAsStreamAsync(renderOptions).Result;
                    // The loop stops when a response has no NextHref, or when the remaining token
                    // is empty.
                    if (data.ContainsKey("NextHref"))
                    {
                        // Drops the first character of the href and uses the rest as the Paging
                        // value for the next request.
                        next = data["NextHref"].ToString().Substring(1);
                    }
                    else
                    {
                        next = null;
                    }
                } while (!string.IsNullOrEmpty(next));
                // AsRequested enumerates the items already loaded by the page requests above and
                // does not send another query.
                return parentList.Items.AsRequested();
            }
            catch (Exception ex)
            {
                // A bare throw rethrows with the original stack trace.
                throw;
            }
        }


        /// <summary>
        /// Opens a PnP context for the site and loads the list with its fields and content types,
        /// plus the web's language, time zone and site groups. It then converts every matching item
        /// into a dictionary. The context is disposed when the method returns, so callers get only
        /// converted values and no live PnP objects.
        /// </summary>
        public static List<Dictionary<string,object>> GetListItemsProperties(string siteUrl, Guid listId, string folderRelativeUrl, List<CAMLFilterParamter> filters, OnlineCommonUtils.Condition mainCondition, List<string> viewFields)
        {
            // new Uri(siteUrl) throws UriFormatException for a malformed address before any
            // connection is made.
            using (var context =
                   PnPCoreAuthentication.GetPnPCoreClientContext(new Uri(siteUrl).ToString(), true,
                       false).Result)
            {
                // Only the listed properties are requested here; the field and content type
                // collections read below come from this single load.
                IList parentList = context
                    .Web.Lists.GetById(listId, 
                    l => l.EnableModeration, 
                    l => l.TemplateType, 
                    l => l.EnableVersioning, 
                    l => l.Title, 
                    l => l.Fields, 
                    l => l.ContentTypes);
                // The web's Language becomes the culture used to parse date strings in the write
                // conversion.
                var parentWeb= context.Web.GetAsync(s => s.Language).Result;
                // The time zone is needed by UtcToLocalTime in the write conversion; on the read
                // side the same web is used to resolve users.
                parentWeb.RegionalSettings.TimeZone.LoadAsync().Wait();
                // EnsureGroup looks up multi-value user entries by scanning web.SiteGroups by Id,
                // and the Id property is requested here for that.
                parentWeb.SiteGroups.LoadAsync(x=> x.Id);

                // AsRequested reuses the fields already loaded with the list.
                List<IField> listFields = parentList.Fields.AsRequested().ToList();
                // Content types let the read conversion map each item's ContentTypeId to a name.
                List<IContentType> contentTypes = parentList.ContentTypes.ToList();
                List<Dictionary<string, object>> returnList = new List<Dictionary<string, object>>();

                // Traverse the list of items: 

                foreach (var spItem in GetListItems(parentList,viewFields,folderRelativeUrl, filters, mainCondition))
                {
                    // Each dictionary holds an ID entry plus one entry per list field present in
                    // the item's values, and always one for the content type field.
                    Dictionary<string, object> item =
                            ConvertPnPFieldValuesToDeployerDictionary(parentList,parentWeb, spItem, listFields,
                                contentTypes);
                    returnList.Add(item);
                }
                return returnList;
            }
        }

        /// <summary>
        /// Check that a client context can be obtained for the site
        /// </summary>
        /// <param name="targetUrl">site address</param>
        /// <returns>bool value specifying whether a client context was obtained</returns>
        public static bool CheckPermission(string targetUrl)
        {
            var configuration = AzureAppAuthentication.GetAzureConfigurationFromService(); ;
            // Returns true when a context is obtained. A failure inside authentication is not
            // turned into false: it propagates from .Result as an AggregateException.
            var app = PnPCoreAuthentication.GetPnPCoreClientContext(targetUrl.ToString(), true, false).Result;
            if (app == null)
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Convernt the property value collection to the PnP object dictionary
        /// </summary>
        public static Dictionary<string, object> ConvertDeployerObjectDictionaryToPnPObjectDictionary(IList parentList,IWeb parentWeb, List<IField> listFields,
            Dictionary<string, object> propertyValueCollection, string siteUrl,bool useLinkResolverService, Dictionary<string, object> propertiesToRecommit, ref bool recommitProperties)
        {
            // Holds the output of HtmlFixer.TryFixHtml for rich text fields when the link resolver
            // service is used.
            string resolvedContent = null;
            bool isChecked;
            // Only fields that should be written end up here. A field skipped with continue is
            // absent, which is different from being present with a null value.
            Dictionary<string, object> props = new Dictionary<string, object>();
            try
            {
                Log.WriteLine(ManagerLog, "Preparing properties based on PnP model...");
                String spListUrl = siteUrl.TrimEnd('/') + "/Lists/" + parentList.Title;
                // Culture from the web's LCID, used only to parse date strings. The second
                // argument lets the user's overrides of that culture apply.
                IFormatProvider spCulture = new CultureInfo(parentWeb.Language, true);

                // Passed into every GetSourceEcmTypeAndUrl call and replaced by its result, so
                // each field starts from the value the previous field produced.
                string sourceEcmType = string.Empty;
                string bodySourceInfoXml = null;
                // Raw MetaInfo value, passed to HtmlFixer to work out the source type and URL used
                // in link fixing.
                if (propertyValueCollection.ContainsKey("MetaInfo"))
                {
                    bodySourceInfoXml = propertyValueCollection["MetaInfo"].ToString();
                }
                // Declared outside the loop so the per-field catch can log it; TryGetValue resets
                // it for each field.
                object val = null;
                foreach (IField currentField in listFields)
                {
                    // Set when the field's internal name is not a key in the input, so that the
                    // XML-decoded name is tried. For example, "Created_x0020_By" decodes to
                    // "Created By".
                    var fieldInternalNameInvariantName = false;
                    // The MetaInfo field skips this presence check because its value comes from a
                    // separate key in the Lookup case. Any other field missing under both names is
                    // left out.
                    if (!propertyValueCollection.ContainsKey(currentField.InternalName)
                        && string.Compare(currentField.InternalName, "MetaInfo", true, CultureInfo.InvariantCulture) != 0)
                    {
                        fieldInternalNameInvariantName = true;
                        var alternateKeyName = XmlConvert.DecodeName(currentField.InternalName);
                        if (!propertyValueCollection.ContainsKey(alternateKeyName))
                            continue;
                    }

                    try
                    {
                        //Check ignorable field types
                        if ((FieldTypesToIgnore.Contains(currentField.FieldTypeKind) || currentField.ReadOnlyField) &&
                            !ReadOnlyFieldsToBeModified.Contains(currentField.Id))
                            continue;
                        string propName = currentField.InternalName;
                        
                        // TryGetValue sets val to null when the key is missing, so no value leaks
                        // in from the previous field.
                        propertyValueCollection.TryGetValue(currentField.InternalName, out val);
                        // The decoded name is tried only when the direct key gave null and the
                        // field was flagged above.
                        if (val == null && fieldInternalNameInvariantName)
                        {
                            var alternateKeyName = XmlConvert.DecodeName(currentField.InternalName);
                            propertyValueCollection.TryGetValue(alternateKeyName, out val);
                        }

                        switch (currentField.FieldTypeKind)
                        {
                            // A non-empty choice is written as-is. An empty one becomes an
                            // explicit null only for an optional field; for a required field it is
                            // left out.
                            case FieldType.Choice:
                                if (!string.IsNullOrEmpty(Convert.ToString(val)))
                                {
                                    props[propName] = val;
                                }
                                else if (!currentField.Required)
                                {
                                    props[propName] = null;
                                }
                                continue;
                            case FieldType.Note:
                                object origSource;
                                // Source information is read from the fixed GUID-named key, and
                                // its SourceInfoStoreType node decides whether Body gets the wiki
                                // link treatment.
                                propertyValueCollection.TryGetValue("{DFC8691F-2432-4741-B780-3CAE3235A612}",
                                    out origSource);
                                var nodeInfoStoreType = XmlUtils.GetNodeText(Convert.ToString(origSource),
                                    "SourceInfoStoreType");
                                // Wiki and canvas fields always take this branch; Body takes it
                                // only when the store type is exactly "Confluence". An empty value
                                // falls through to the rich text or plain handling below.
                                if (currentField.Id == TSPBuiltInFieldId.WikiField ||
                                    currentField.Id == TSPBuiltInFieldId.CanvasContent1 ||
                                    (currentField.Id == TSPBuiltInFieldId.Body && nodeInfoStoreType == "Confluence"))
                                {
                                    // Translate "wiki" links:
                                    if (string.IsNullOrEmpty(val as string) == false)
                                    {
                                        string fieldContent = string.Empty;
                                        // Works out the source type and sets fieldContent, which
                                        // both link fixing calls below use.
                                        sourceEcmType = HtmlFixer.GetSourceEcmTypeAndUrl(bodySourceInfoXml, propertyValueCollection, sourceEcmType, ref fieldContent);
                                        // Starts as the text before the placeholders are replaced.
                                        // In the resolver branch, the out argument of TryFixHtml
                                        // overwrites it whatever TryFixHtml returns.
                                        var modifiedVal = val.ToString();
                                        // {#SITE:URL} becomes the target site URL and {#SPversion}
                                        // becomes "15" before any link processing.
                                        val = val.ToString().Replace("{#SITE:URL}", siteUrl.ToString());
                                        val = val.ToString().Replace("{#SPversion}", "15");
                                        if (useLinkResolverService)
                                        {
                                            HtmlFixer.TryFixHtml(val.ToString(), sourceEcmType, fieldContent, spListUrl, out modifiedVal);
                                            props[propName] = modifiedVal;
                                            continue; ;
                                        }
                                        else
                                        {
                                            // Without the resolver service, HTML links are turned
                                            // into wiki links on the text after placeholder
                                            // replacement.
                                            props[propName] = modifiedVal = HtmlFixer.ConvertHtmlLinkToWikiLink(val.ToString());
                                            continue; ;
                                        }
                                    }
                                }

                                // Rich text here includes wiki fields whose value was empty above;
                                // such a value is written unchanged in the else branch further
                                // down.
                                if (currentField.RichText == true)
                                {
                                    if (string.IsNullOrEmpty(val as string) == false)
                                    {
                                        string fieldContent = string.Empty;
                                        sourceEcmType = HtmlFixer.GetSourceEcmTypeAndUrl(bodySourceInfoXml, propertyValueCollection, sourceEcmType, ref fieldContent);
                                        // Only {#SITE:URL} is replaced for rich text; {#LIST:URL}
                                        // is replaced only in the plain text branch.
                                        val = val.ToString().Replace("{#SITE:URL}", siteUrl);
                                        try
                                        {
                                            object itemId;
                                            // The item ID placeholder, in plain form or in its
                                            // HTML-entity form, is replaced only when the input
                                            // has a non-empty ID other than "0". Otherwise the
                                            // text, with the placeholder still in it, is stored in
                                            // propertiesToRecommit under the field name.
                                            if (propertyValueCollection.TryGetValue("ID", out itemId) && itemId != null && itemId.ToString() != "0" && itemId.ToString() != "")
                                            {
                                                val = val.ToString().Replace("{#ITEM:ID}", itemId.ToString()).Replace("&#123;#ITEM&#58;ID&#125;", itemId.ToString());
                                            }
                                            else
                                            {
                                                propertiesToRecommit[propName] = val.ToString();
                                            }
                                        }
                                        catch (Exception) { }
                                        if (useLinkResolverService)
                                        {
                                            // Escaped anchors are resolved through
                                            // ResolvePublishingPageUrlContent first, then
                                            // TryFixHtml runs on the result. A false return only
                                            // raises recommitProperties; resolvedContent is still
                                            // written.
                                            val = ResolvePublishingPageUrlContent(val as string, sourceEcmType.ToString());
                                            if (HtmlFixer.TryFixHtml(val.ToString(), sourceEcmType, fieldContent, spListUrl, out resolvedContent) == false)
                                            {
                                                // This method only ever sets the flag to true and
                                                // never clears it, so the caller's value accumulates
                                                // across fields.
                                                if (recommitProperties == false)
                                                    recommitProperties = true;
                                            }
                                            props[propName] = resolvedContent;
                                            continue;
                                        }
                                        else
                                        {
                                            // Without the resolver service, the rich text is
                                            // written after placeholder and ID replacement only.
                                            props[propName] = val.ToString();
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // Rich text that is null or empty is written unchanged.
                                        props[propName] = val;
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(val as string) == false)
                                    {
                                        if (val is string == false)
                                        {
                                            props[propName] = val;
                                            continue;
                                        }
                                        // Plain multi-line text gets site, list and item
                                        // placeholders replaced, but no link fixing.
                                        string t = val as string;
                                        t = t.Replace(@"{#SITE:URL}", siteUrl.ToString());
                                        t = t.Replace("{#LIST:URL}", spListUrl);
                                        // Discussion board items keep {#ITEM:ID} untouched and
                                        // never go to propertiesToRecommit from this branch.
                                        if (parentList.TemplateType != ListTemplateType.DiscussionBoard) //Do not change link to inner page
                                        {
                                            try
                                            {
                                                object itemId;
                                                if (propertyValueCollection.TryGetValue("ID", out itemId) && itemId != null && itemId.ToString() != "0" && itemId.ToString() != "")
                                                {
                                                    t = t.ToString().Replace("{#ITEM:ID}", itemId.ToString()).Replace("&#123;#ITEM&#58;ID&#125;", itemId.ToString());
                                                }
                                                else
                                                {
                                                    propertiesToRecommit[propName] = t.ToString();
                                                }
                                            }
                                            catch (Exception) { }
                                        }
                                        props[propName] = t;
                                        continue;
                                    }
                                    else
                                    {
                                        // An empty plain note is written for visible fields and
                                        // left out for hidden ones.
                                        if (currentField.Hidden == false)
                                        {
                                            props[propName] = val;
                                            continue;
                                        }
                                        continue;
                                    }
                                }
                            // A string array becomes a list. Any other value is cast to string and
                            // wrapped, so a single choice becomes a one-element list and null
                            // becomes a list holding null. Any other type throws, and the
                            // per-field catch logs it and leaves the field out.
                            case FieldType.MultiChoice:
                                List<string> multiChoiceValue = new List<string>();
                                if (val is string[])
                                {
                                    multiChoiceValue = (val as string[]).ToList();
                                }
                                else
                                {
                                    multiChoiceValue = new List<string>() { (string)val };
                                }
                                props[propName] = multiChoiceValue;
                                continue;
                            case FieldType.User:
                                IFieldUserValue fieldUserValue = null;
                                // A single user value is accepted in several forms: an
                                // IFieldUserValue as-is, an int id, or a string holding an id or a
                                // login name. A value of any other type leaves the user null.
                                if (currentField.AllowMultipleValues == false)
                                {
                                    if (val is IFieldUserValue)
                                        fieldUserValue = val as IFieldUserValue;
                                    else if (val is int)
                                        fieldUserValue = GetFieldUserPropFromId(currentField, parentWeb, (int)val).Result;
                                    else if (string.IsNullOrEmpty(val as string) == false)
                                    {
                                        var userStringValue = val as string;
                                        // The system account string, compared in lower case, is
                                        // never written.
                                        if (userStringValue.ToLower() == @"sharepoint\system")
                                            continue;
                                        // Only the part before ";#" is used to test for a numeric
                                        // id. For example, "7;#Some Name" gives "7", which is
                                        // resolved by id.
                                        var indexOfWssIdSplitter = userStringValue.IndexOf(";#");
                                        if (indexOfWssIdSplitter >= 0)
                                            userStringValue = userStringValue.Substring(0, indexOfWssIdSplitter);
                                        int numericValue;
                                        if (int.TryParse(userStringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out numericValue))
                                        {
                                            try
                                            {
                                                // Resolution failures are logged as warnings and
                                                // leave fieldUserValue null.
                                                fieldUserValue = GetFieldUserPropFromId(currentField, parentWeb, numericValue).Result;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(LogLevel.WARN, ManagerLog,
                                                    string.Format("Failed to asign User/Group: {0} of field: {1}.", val,
                                                        currentField.InternalName), ex);
                                            }
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // The login name path receives the full original
                                                // string, not the part cut at ";#".
                                                fieldUserValue = GetFieldUserPropFromLoginName(currentField, parentWeb, val.ToString()).Result;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(LogLevel.WARN, ManagerLog,
                                                    string.Format("Failed to asign User/Group: {0} of field: {1}.", val,
                                                        currentField.InternalName), ex);
                                            }
                                        }
                                    }
                                    // The resolved author's login name is copied into
                                    // Created_x0020_By in both the output and the caller's input
                                    // dictionary, so a later recommit reads it from there.
                                    // Modified_x0020_By is handled the same way for Editor just
                                    // below.
                                    if (propName == "Author" && listFields.Any(d => d.InternalName == "Created_x0020_By"))
                                    {
                                        //Set extracted author in column Created_x0020_By in order to keep for recommit
                                        props["Created_x0020_By"] = fieldUserValue.Principal.LoginName;
                                        propertyValueCollection["Created_x0020_By"] = fieldUserValue.Principal.LoginName;
                                    }
                                    if (propName == "Editor" && listFields.Any(d => d.InternalName == "Modified_x0020_By"))
                                    {
                                        //Set extracted editor in column Modified_x0020_By in order to keep for recommit
                                        props["Modified_x0020_By"] = fieldUserValue.Principal.LoginName;
                                        propertyValueCollection["Modified_x0020_By"] = fieldUserValue.Principal.LoginName;
                                    }

                                    // Written even when no user was resolved, in which case the
                                    // value is null.
                                    props[propName] = fieldUserValue;
                                    continue;
                                }
                                else
                                {
                                    // A multi-user value starts as an empty collection from the
                                    // field. One entry is added for a non-empty string, and one
                                    // per element for a string array.
                                    var publishToCol = currentField.NewFieldValueCollection();

                                    if (val is string && val.ToString() != string.Empty)
                                    {
                                        try
                                        {
                                            publishToCol.Values.Add(GetFieldUserPropFromLoginName(currentField, parentWeb,
                                                (string)val).Result);
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.WriteLine(LogLevel.WARN, ManagerLog,
                                                string.Format("Failed to asign User/Group: {0} of field: {1}.", val,
                                                    currentField.InternalName),
                                                ex);
                                        }
                                    }
                                    else if (val is string[])
                                    {
                                        foreach (string s in (val as string[]))
                                        {
                                            try
                                            {
                                                publishToCol.Values.Add(GetFieldUserPropFromLoginName(currentField, parentWeb, s).Result);
                                            }
                                            catch (Exception ex)
                                            {
                                                // A principal that fails to resolve is logged and
                                                // skipped, and the others are still added.
                                                Log.WriteLine(LogLevel.WARN, ManagerLog,
                                                    "Failed to asign User/Group: " + s + " of field: " +
                                                    currentField.InternalName + ".",
                                                    ex);
                                            }
                                        }
                                    }
                                    // The collection is written even when nothing was added, for
                                    // example when val is null or of another type.
                                    props[propName] = publishToCol;
                                    continue;
                                }
                            case FieldType.DateTime:
                                // The order of checks matters. An event end date that is not a
                                // DateTime becomes MaxValue; null or MinValue becomes null;
                                // strings are parsed with the web culture; a DateTime is shifted
                                // from UTC to the web's local time.
                                DateTime? newDateTime = null;
                                // Applies only to lists on the Events template, when ContentType
                                // is "Event" (case-insensitive) and the field is EndDate.
                                if (((parentList.TemplateType == ListTemplateType.Events))
                                    && propertyValueCollection.ContainsKey("ContentType") &&
                                    String.Compare(propertyValueCollection["ContentType"].ToString(), "Event", true) == 0
                                    && String.Compare(propName, "EndDate", true) == 0 && !(val is DateTime))
                                {
                                    newDateTime = DateTime.MaxValue;
                                }
                                else if ((val == null) || ((val is DateTime) && (DateTime)val == DateTime.MinValue))
                                {
                                    newDateTime = null;
                                }
                                else if (val is string)
                                {
                                    if (string.IsNullOrEmpty(val as string))
                                    {
                                        newDateTime = null;
                                    }
                                    else
                                    {
                                        DateTime tmp;
                                        // Parsed with the web's culture, so the day and month
                                        // order follows the web language. A string that does not
                                        // parse leaves the value null.
                                        if (DateTime.TryParse(val as string, spCulture, DateTimeStyles.None, out tmp))
                                        {
                                            newDateTime = tmp;
                                        }
                                    }
                                }
                                else
                                {
                                    newDateTime = (DateTime?)val;
                                    // The shift is skipped only for EventDate or EndDate when
                                    // fAllDayEvent parses as true. For example, EventDate with
                                    // "True" stays as given, EventDate with "False" is shifted,
                                    // and Modified is always shifted.
                                    if (!(string.Compare(propName, "EventDate", true) == 0 || string.Compare(propName, "EndDate", true) == 0) ||
                                        !(propertyValueCollection.ContainsKey("fAllDayEvent") && propertyValueCollection["fAllDayEvent"] != null &&
                                          bool.TryParse(Convert.ToString(propertyValueCollection["fAllDayEvent"]), out isChecked) &&
                                          isChecked))
                                    {
                                        // UtcToLocalTime uses the time zone the caller loaded on
                                        // the web; the read side emits UTC, which is what this
                                        // shift starts from.
                                        newDateTime = parentWeb.RegionalSettings.TimeZone.UtcToLocalTime(newDateTime.Value);
                                    }
                                }
                                props[propName] = newDateTime;
                                // A required date that ends up null is filled with DateTime.Now,
                                // the local clock of the running machine.
                                if (newDateTime == null && currentField.Required)
                                {
                                    props[propName] = DateTime.Now;
                                }
                                continue;
                            case FieldType.Lookup:

                                // LookupList holds either "Self" or a list id, which may be
                                // wrapped in braces.
                                string lookupSource = currentField.LookupList;
                                string lookupListId = "";
                                if (lookupSource.Contains('{') & lookupSource.Contains('}'))
                                {
                                    // Splitting "{id}" on both brace characters gives an empty
                                    // string, the id and an empty string, so index 1 is the bare
                                    // id.
                                    lookupListId = lookupSource.Split('{', '}')[1];
                                }
                                else
                                {
                                    lookupListId = lookupSource.ToString();
                                }
                                // Treated as self-referencing when the source is "Self" or the
                                // lookup list id equals this list's id.
                                bool lookupField = lookupSource == "Self" || lookupListId == parentList.Id.ToString();

                                // Managed metadata fields are handled here before any lookup
                                // resolution and never reach the lookup code.
                                if (currentField.IsManagedMetadata())
                                {
                                    // Taxonomy field
                                    SetTaxenomyFieldValue(parentList, siteUrl, props, val, currentField, propName);
                                    continue;
                                }
                                if (string.Compare(currentField.InternalName, "MetaInfo", true, CultureInfo.InvariantCulture) == 0)
                                {
                                    // The MetaInfo value is taken from the fixed GUID-named key,
                                    // normalized by FixItemMetaInfo, and put only into
                                    // propertiesToRecommit, never into props. If that key is
                                    // absent, the field is skipped.
                                    if (!propertyValueCollection.TryGetValue("{DFC8691F-2432-4741-B780-3CAE3235A612}",
                                            out val))
                                        continue;

                                    var strVal = val as string;

                                    // fix all resource id upper case letter             
                                    strVal = PropertyBagUtils.FixItemMetaInfo(strVal);

                                    propertiesToRecommit[propName] = strVal;
                                    continue;
                                }

                                if (!currentField.AllowMultipleValues)
                                {
                                    if (lookupField)
                                    {
                                        // A self lookup is resolved against the bare list id
                                        // instead of the word "Self".
                                        lookupSource = lookupListId;
                                    }

                                    // The resolver returns text shaped as "id;#value". An empty
                                    // result means the target item was not found.
                                    string resolvedLookupVal = LookUpUtils.GetResolvedLookupValue(parentList.PnPContext, lookupSource, val.ToString());
                                    if (!string.IsNullOrEmpty(resolvedLookupVal))
                                    {
                                        // Only the number before ";#" is used. For example,
                                        // "15;#Budget" gives lookup id 15.
                                        int parsedId = Convert.ToInt32(resolvedLookupVal.Split(new string[] { ";#" }, StringSplitOptions.None)[0]);
                                        props[propName] = currentField.NewFieldLookupValue(parsedId);
                                        continue;
                                    }
                                    else
                                    {
                                        recommitProperties = true; // Force recommit!!!
                                        Log.WriteLine(ManagerLog,
                                            "Could not resolve the lookup value '{0}' of property '{1},. Adding to recommit.", val, currentField.InternalName);
                                        // An unresolved value is queued for recommit with ";*"
                                        // separators turned into ";#". Because Add is used, a key
                                        // already present for this field throws, and the per-field
                                        // catch logs it.
                                        propertiesToRecommit.Add(propName, val.ToString().Replace(";*", ";#"));
                                    }
                                    continue;
                                }
                                else
                                {
                                    // A multi-value lookup accepts only a string array; any other
                                    // value leaves the field out.
                                    if (!(val is string[]))
                                    {
                                        continue;
                                    }
                                    IFieldValueCollection lookupMultiValueCollection = currentField.NewFieldValueCollection();
                                    string[] multipleValues = (val as string[]);
                                    if (lookupField)
                                    {
                                        lookupSource = lookupListId;
                                    }
                                    // Each entry is resolved separately. For example, with
                                    // ["1;#A", "9;#Z"] where only the first resolves, the
                                    // collection holds id 1 and the whole array is queued for
                                    // recommit.
                                    for (int count = 0; count < multipleValues.Length; count++)
                                    {
                                        string resolvedLookupVal = LookUpUtils.GetResolvedLookupValue(parentList.PnPContext, lookupSource, multipleValues[count]);

                                        if (!string.IsNullOrEmpty(resolvedLookupVal))
                                        {
                                            lookupMultiValueCollection.Values.Add(currentField.NewFieldLookupValue(Convert.ToInt32(resolvedLookupVal.Split(new string[] { ";#" }, StringSplitOptions.None)[0])));
                                        }
                                        else
                                        {
                                            recommitProperties = true; // Force recommit!!!
                                            Log.WriteLine(ManagerLog,
                                                "Could not resolve the lookup value '{0}' of property '{1}' of item. Adding to recommit",
                                                multipleValues[count],
                                                currentField.InternalName);

                                            propertiesToRecommit[propName] = multipleValues;
                                        }
                                    }
                                    props[propName] = lookupMultiValueCollection;
                                    continue;
                                }
                            // Moderation status arrives as text like "0;#Approved", as a bare
                            // number, or as an int, and is written as a number.
                            case FieldType.ModStat:
                                if (val is string)
                                {
                                    var strVal = val as string;
                                    // Default passed by ref to EnumTryParse; it is only written
                                    // when parsing succeeds.
                                    TSPModerationStatusType moderationStatus = TSPModerationStatusType.Approved;

                                    //Backup solution
                                    if (strVal.Length > 1)
                                    {
                                        // Text after ";#" is parsed as a member name. For example,
                                        // "0;#Approved" leaves "Approved", which is written as the
                                        // int of that member.
                                        if (strVal.Contains(";#"))
                                            strVal = strVal.Substring(strVal.IndexOf(";#") + 2);

                                        if (!EnumHandler.EnumTryParse(strVal, ref moderationStatus))
                                        {
                                            Log.WriteLine(ManagerLog, "Failed to parse ModerationStatus value: '{0}'", strVal ?? "<NULL>");
                                            // An unparseable name is logged and the field left
                                            // out.
                                            continue;
                                        }
                                        props[propName] = (int)moderationStatus;
                                        continue;
                                    }

                                    int number;
                                    // A one-character string is written unchanged only when it is
                                    // an integer, for example "2". Anything else is left out, as
                                    // is a value that is neither string nor int.
                                    if (!int.TryParse(strVal, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                                        continue;
                                    props[propName] = val;
                                    continue;
                                }
                                if (val is int)
                                {
                                    props[propName] = val;
                                    continue;
                                }
                                continue;
                            case FieldType.URL:
                                {
                                    string fieldContent = string.Empty;
                                    // Refreshes the source type and fieldContent for link
                                    // resolution of this URL field.
                                    sourceEcmType = HtmlFixer.GetSourceEcmTypeAndUrl(bodySourceInfoXml, propertyValueCollection, sourceEcmType, ref fieldContent);
                                    string hyperlinkUrl = val.ToString();
                                    string description = string.Empty;
                                    if (hyperlinkUrl.Contains(", "))//The target URL might contain commas
                                    {
                                        var indexOfComa = hyperlinkUrl.IndexOf(", ");
                                        description = hyperlinkUrl.Substring(indexOfComa + 2);
                                        hyperlinkUrl = hyperlinkUrl.Substring(0, indexOfComa);
                                    }
                                    if (useLinkResolverService)
                                    {
                                        if (!string.IsNullOrEmpty(hyperlinkUrl))
                                        {
                                            var resolverValue = LRSHelperForCommit.ResolveLinkPropertyValue(hyperlinkUrl, sourceEcmType, fieldContent).ToString();
                                            // The resolver returning the same URL counts as
                                            // unresolved and raises the recommit flag; otherwise
                                            // the resolved URL replaces the original.
                                            if (resolverValue == hyperlinkUrl)
                                            {
                                                recommitProperties = true;
                                            }
                                            else
                                            {
                                                hyperlinkUrl = resolverValue;
                                            }
                                        }

                                        // A leading {#SITE:URL} is expanded only when the resolver
                                        // service is on.
                                        if (hyperlinkUrl.StartsWith(@"{#SITE:URL}"))
                                        {
                                            hyperlinkUrl = hyperlinkUrl.Replace(@"{#SITE:URL}", siteUrl.ToString());
                                        }
                                    }
                                    // Only spaces are percent-encoded; all other characters are
                                    // passed through unchanged.
                                    if (hyperlinkUrl != string.Empty && hyperlinkUrl.Contains(" "))
                                    {
                                        hyperlinkUrl = hyperlinkUrl.Replace(" ", "%20");
                                    }
                                    IFieldUrlValue urlHyperlink = currentField.NewFieldUrlValue(
                                        hyperlinkUrl,
                                        description
                                    );
                                    props[propName] = urlHyperlink;
                                    continue;
                                }
                            case FieldType.Text:
                                // A required text field with a null or empty value is left out; an
                                // optional one is written even when empty.
                                if (currentField.Required && (val == null || val.ToString() == ""))
                                {
                                    continue;
                                }
                                props[propName] = val;
                                continue;
                        }

                        // Field kinds without a case above, such as numbers and booleans, reach
                        // this point. Geolocation and CorrectBodyToShow are left out when empty.
                        if (propName == "Geolocation" || propName == "CorrectBodyToShow")
                        {
                            if (val == null || val.ToString() == string.Empty)
                            {
                                continue;
                            }
                        }

                        // Taxonomy fields of a kind other than Lookup are also routed to
                        // SetTaxenomyFieldValue here.
                        if (currentField.IsManagedMetadata())
                        {
                            // Taxonomy field
                            SetTaxenomyFieldValue(parentList, siteUrl, props, val, currentField, propName);
                        }
                        else
                        {
                            props[propName] = val;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in one field is logged and that field is left out; the loop
                        // carries on with the next field.
                        Log.WriteLine(LogLevel.ERROR, ManagerLog, "Failed to set item property: {0} with value: {1}", currentField.InternalName, val, ex);
                    }
                }
                return props;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Convernt the PnP values to the deployer object dictionary
        /// </summary>
        internal static Dictionary<string, object> ConvertPnPFieldValuesToDeployerDictionary(IList spList, IWeb parentWeb, IListItem spItem, List<IField> listFields, List<IContentType> contentTypes)
        {
            try
            {
                Dictionary<string, object> propertyValues = new Dictionary<string, object>();
                // The item id is always stored under "ID"; the write side uses it to replace
                // {#ITEM:ID} placeholders.
                propertyValues["ID"] = spItem.Id;
                // Fields in this list are processed even when the item has no value for them; only
                // the content type field is in it.
                List<Guid> specialFieldsToConvert = new List<Guid>() { ContentTypeGuid };
                string cTypeName = string.Empty;
                object contentTypeIdValue;
                // The content type name comes from the first loaded content type whose Id string
                // equals the item's ContentTypeId. If none matches, First throws, the error is
                // logged and the name stays empty.
                if (spItem.Values.TryGetValue("ContentTypeId", out contentTypeIdValue))
                {
                    try
                    {
                        string cTypeId = contentTypeIdValue.ToString();
                        cTypeName = contentTypes.First(d=>d.Id == cTypeId).Name;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.ERROR, ManagerLog, "Failed to retrieve Content Type of item '{0}' of list ", spItem.Title, ex);
                    }
                }
                // Copy other fields: 
                foreach (IField currentField in listFields)
                {
                    object val = null;

                    try
                    {
                        // Fields the item has no value for are left out, except the special fields
                        // above.
                        if (!(spItem.Values.ContainsKey(currentField.InternalName) || specialFieldsToConvert.Contains(currentField.Id)))
                            continue;

                        spItem.Values.TryGetValue(currentField.InternalName, out val);

                        switch (currentField.FieldTypeKind)
                        {
                            case FieldType.User:
                                if (val != null)
                                {
                                    // A single value, or a lone IFieldUserValue on a multi-user
                                    // field, is reduced to a login name. A LookupId of -1 becomes
                                    // null.
                                    if (!currentField.AllowMultipleValues ||
                                        (currentField.AllowMultipleValues && val is IFieldUserValue))
                                    {
                                        //Get Logins from Ids
                                        if ((val as IFieldUserValue).LookupId == -1)
                                        {
                                            val = null;
                                        }
                                        else
                                        {
                                            // Resolves through the static user cache, so an id
                                            // seen before costs no server call. A user that cannot
                                            // be resolved yields null.
                                            var user = EnsureUser(parentWeb, (val as IFieldUserValue).LookupId).Result;
                                            val = user?.LoginName;
                                        }
                                    }
                                    else if (val is IFieldValueCollection)
                                    {
                                        var spColl = (val as IFieldValueCollection);
                                        // Multi-user collections are mapped to login names. An id
                                        // that is not resolved as a user is looked up as a site
                                        // group, including when user resolution throws.
                                        var valuesColl = spColl.Values.Select(d => (d as IFieldUserValue).LookupId).ToList();
                                        List<string> LoginNames = new List<string>();
                                        if (valuesColl.Count > 0)
                                        {
                                            valuesColl.ForEach(x =>
                                            {
                                                try
                                                {
                                                    var user = EnsureUser(parentWeb, x).Result;
                                                    if (user == null)
                                                    {
                                                        var group = EnsureGroup(parentWeb, x);
                                                        LoginNames.Add(group?.LoginName);
                                                    }
                                                    else
                                                    {
                                                        LoginNames.Add(user.LoginName);
                                                    }
                                                }
                                                catch
                                                {
                                                    var group = EnsureGroup(parentWeb, x);
                                                    if (group != null)
                                                    {
                                                        LoginNames.Add(group?.LoginName);
                                                    }
                                                }

                                            });
                                            // Null names, such as ids that match neither a user
                                            // nor a group, are dropped. An empty collection
                                            // becomes null instead of an empty array.
                                            val = LoginNames.Where(d=>d!=null).ToArray();
                                        }
                                        else
                                        {
                                            val = null;
                                        }
                                    }
                                }
                                break;
                            case FieldType.MultiChoice:
                                if (val != null && !(val is string[]))
                                {
                                    // A multi-choice value of the wrong type is only logged and
                                    // passed through unchanged.
                                    Log.WriteLine(LogLevel.WARN, ManagerLog, "The expected value type for multichoice is string[] - We got: {0}", val.GetType());
                                }
                                break;
                            case FieldType.Lookup:
                                try
                                {
                                    var valUnboxed = val;
                                    DateTime dt;

                                    // A lookup string is first tried as a date. If the whole
                                    // string parses, it is used; otherwise, if the part after the
                                    // first "#" parses, for example "1;#" followed by a date, that
                                    // is used. Both become UTC.
                                    if (val is string)
                                    {
                                        if (DateTime.TryParse(val.ToString(), out dt))
                                        {
                                            val = dt.ToUniversalTime();
                                            break;
                                        }
                                        else if (val.ToString().Contains("#") &&
                                                 (DateTime.TryParse(val.ToString().Split('#')[1], out dt)))
                                        {
                                            val = dt.ToUniversalTime();
                                            break;
                                        }
                                        else if (currentField.InternalName == "Last_x0020_Modified" || currentField.InternalName == "Created_x0020_Date")
                                        {
                                            val = DateUtils.CreateSystemDateTimeFromXmlDataDateTimeFormat(val as string, false);
                                            val = ((DateTime)val).ToUniversalTime();
                                            break;
                                        }
                                    }

                                    // Multi-value lookups become string arrays of ToString2
                                    // values. Elements of a plain list that are not lookup values
                                    // fall back to ToString.
                                    if (currentField.AllowMultipleValues && valUnboxed is IFieldValueCollection)
                                    {
                                        val = (valUnboxed as IFieldValueCollection).Values.Select(lookupVal => (lookupVal as IFieldLookupValue).ToString2()).ToArray();
                                    }
                                    else if (currentField.AllowMultipleValues && valUnboxed is System.Collections.IList)
                                    {
                                        var valUnboxedList = (System.Collections.IList)valUnboxed;
                                        var valStringMulitple = new List<string>(valUnboxedList.Count);

                                        foreach (var lookupVal in valUnboxedList)
                                        {
                                            if (lookupVal is IFieldLookupValue)
                                                valStringMulitple.Add((lookupVal as IFieldLookupValue).ToString2());
                                            else//Fallback - can result in empty string!
                                                valStringMulitple.Add(lookupVal.ToString());
                                        }
                                        val = valStringMulitple.ToArray();
                                    }
                                    else if (val is IFieldLookupValue)
                                    {
                                        val = (val as IFieldLookupValue).ToString2();
                                    }
                                    else
                                    {
                                        // Any other value goes through GetFieldValueAsText, which
                                        // turns a positive integer into "5;#"-style text for
                                        // Lookup fields.
                                        val = GetFieldValueAsText(currentField, val);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLine(LogLevel.ERROR, ManagerLog, "Error in converting Lookup property", ex);
                                    // On a conversion error the text form is used instead, so the
                                    // field is still emitted.
                                    val = GetFieldValueAsText(currentField, val);
                                }
                                break;
                            case FieldType.ModStat:
                                try
                                {
                                    // The numeric status is paired with its enum member name. For
                                    // example, 2 becomes "2;#" followed by the name of member 2,
                                    // which the write side splits again at ";#".
                                    var modStatStr = Enum.GetName(typeof(TSPModerationStatusType), Convert.ToInt32(val));
                                    val = val + ";#" + modStatStr;
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLine(LogLevel.ERROR, ManagerLog, "Error setting Moderation status of item. Value: {0}", val, ex);
                                }
                                break;
                            case FieldType.DateTime:
                                // ToUniversalTime treats Local and Unspecified values as local
                                // time and leaves Utc values unchanged.
                                if (val != null && val is DateTime)
                                {
                                    DateTime tmpDtU = (DateTime)val;
                                    val = tmpDtU.ToUniversalTime();
                                }
                                else if (val != null && val.ToString() != "")
                                {
                                    // Values that are neither DateTime nor empty are logged and
                                    // passed through unchanged.
                                    Log.WriteLine(LogLevel.ERROR, ManagerLog, "Date time field not in valid format.Internal Name: {0} Value: {1}", currentField.InternalName, val);
                                }
                                break;
                            case FieldType.Calculated:
                                if (val != null)
                                {
                                    // Drops a type prefix ending in ";#". For example, "float;#12"
                                    // becomes "12".
                                    int wssIdIndex = val.ToString().IndexOf(";#");
                                    if (wssIdIndex != -1)
                                        val = val.ToString().Substring(wssIdIndex + 2);

                                    // A calculated field whose output is a date is parsed from XML
                                    // date text into a DateTime.
                                    if (currentField.OutputType == FieldType.DateTime)
                                    {
                                        val = DateUtils.
                                            CreateSystemDateTimeFromXmlDataDateTimeFormat(val.ToString(), false);
                                    }
                                }
                                break;
                            case FieldType.Computed:
                                // The content type field's raw value is replaced by the name found
                                // above, which is empty when the lookup failed.
                                if (currentField.Id == ContentTypeGuid)
                                    val = cTypeName;

                                // Values of types that SystemDefinedProperty does not accept are
                                // replaced with their text form.
                                if (val != null && !SystemDefinedProperty.IsBuiltInContract(val.GetType()))
                                {
                                    Log.WriteLine(ManagerLog, "Could not pass value for property {0}, is not serializable", currentField.InternalName);
                                    val = GetFieldValueAsText(currentField, val);
                                }
                                break;
                            case FieldType.URL:
                                if (val is IFieldUrlValue)
                                {
                                    // URL values become their ToString2 text.
                                    val = (val as IFieldUrlValue).ToString2();
                                    if (currentField.InternalName == "PublishingPageLayout")
                                    {
                                        string publishingLayoutVal = val.ToString();
                                        if (!string.IsNullOrEmpty(publishingLayoutVal))
                                        {
                                            publishingLayoutVal = publishingLayoutVal.Split(',')[0];
                                            val = publishingLayoutVal.LastIndexOf('/') != -1 ? publishingLayoutVal.Substring(publishingLayoutVal.LastIndexOf('/') + 1) : publishingLayoutVal;
                                        }
                                    }
                                }
                                else
                                {
                                    if (val != null)
                                    {
                                        val = currentField.ToString();
                                    }
                                    if (currentField.Id == Net3.Constants.PublishingPageLayoutFieldId && val is IFieldUrlValue)
                                    {
                                        val = (val as IFieldUrlValue).Url;
                                    }
                                }
                                break;
                            case FieldType.Number:
                                // Number values that arrive as PnP field value objects are
                                // converted to strings.
                                if (val is IFieldValue)
                                {
                                    val = val.ToString();
                                }
                                break;
                            case FieldType.Attachments:
                                bool boolVal;
                                // Any text other than "true" or "false" (case-insensitive) gives
                                // false.
                                bool.TryParse(val.ToString(), out boolVal);
                                val = boolVal;
                                break;

                            default:

                                // Types that SystemDefinedProperty does not accept are logged and
                                // turned into text: taxonomy fields as "Label|TermGuid" pairs,
                                // anything else through ToString.
                                if (val != null && !SystemDefinedProperty.IsBuiltInContract(val.GetType()))
                                {
                                    Log.WriteLine(LogLevel.WARN, ManagerLog, "Could not pass value for property {0}, is not serializable",
                                        currentField.InternalName);
                                    string taxonomyFieldValue = null;
                                    if (val != null)
                                    {

                                        if (currentField.TypeAsString.Equals("TaxonomyFieldType") ||
                                            currentField.TypeAsString.Equals("TaxonomyFieldTypeMulti"))
                                        {
                                            taxonomyFieldValue = GetTaxonomyFieldValueAsText(val);
                                        }
                                        else
                                        {
                                            taxonomyFieldValue = val.ToString();
                                        }
                                    }
                                    val = taxonomyFieldValue;
                                }
                                break;
                        }
                        // Add is used, so each internal name appears at most once; a duplicate
                        // throws and is caught below.
                        propertyValues.Add(currentField.InternalName, val);
                    }
                    catch (Exception e)
                    {
                        // A field that fails to convert is logged and left out, while the other
                        // fields are still returned.
                        Log.WriteLine(LogLevel.ERROR, ManagerLog, "Unable to convert field to deployer object {0}, value : {1}", currentField.InternalName, val != null ? val.ToString() : null, e);
                    }
                }
                return propertyValues;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Expects "Label" and "TermGuid" joined by the StringSplits.Pipe separator, the shape
        /// GetTaxonomyFieldValueAsText produces. The term is resolved to its WSS id on the site,
        /// then a taxonomy value is built from the label, GUID and WSS id. A missing or malformed
        /// GUID part makes new Guid throw, which ends up in the caller's per-field catch.
        /// </summary>
        private static void SetTaxenomyFieldValue(IList parentList, string siteUrl, Dictionary<string, object> spItem, object val, IField currentField, string propName)
        {
            if (currentField.AllowMultipleValues)
            {
                var taxonomyCol = currentField.NewFieldValueCollection();
                // A string array on a multi-value field becomes a collection. A single string on a
                // multi-value field becomes one taxonomy value rather than a collection.
                if (val is string[])
                {
                    string[] termValues = val as string[];
                    for (int i = 0; i < termValues.Length; i++)
                    {
                        var idSplitted = termValues[i].Split(StringSplits.Pipe, StringSplitOptions.RemoveEmptyEntries);
                        String taxonomyFieldVal = TaxonomyUtils.GetResolvedTaxonomyFieldValue(parentList.PnPContext, termValues[i], siteUrl);
                        // When a term cannot be resolved and the field's default value contains
                        // "|" after its first character, the default's text is used for the WSS
                        // id. The label and GUID still come from the input term.
                        if (taxonomyFieldVal.Equals(string.Empty) && currentField.DefaultValue != null && currentField.DefaultValue.ToString().IndexOf('|') > 0)
                        {
                            taxonomyFieldVal = currentField.DefaultValue.ToString();
                        }
                        if (!string.IsNullOrEmpty(taxonomyFieldVal))
                        {
                            // The WSS id is the number before ";#" in the resolved text.
                            int wssId = Convert.ToInt32(taxonomyFieldVal.Split(new string[] { ";#" }, StringSplitOptions.None)[0]);
                            taxonomyCol.Values.Add(currentField.NewFieldTaxonomyValue(new Guid(idSplitted[1]), idSplitted[0], wssId));
                        }
                        else
                        {
                            // A term that cannot be resolved is logged and left out of the
                            // collection.
                            Log.WriteLine(ManagerLog, "Could not resolve the wssid of the taxonomy field value '{0}' of property '{1}' of list '{2}'.", termValues[i], currentField.InternalName, parentList.Title);
                        }
                    }
                    // The collection is written even if every term failed to resolve.
                    spItem[propName] = taxonomyCol;
                }
                else
                {
                    var valString = (val as string);
                    if (!string.IsNullOrEmpty(valString))
                    {
                        var idSplitted = valString.Split(StringSplits.Pipe, StringSplitOptions.RemoveEmptyEntries);
                        String taxonomyFieldVal = TaxonomyUtils.GetResolvedTaxonomyFieldValue(parentList.PnPContext, val.ToString(), siteUrl);
                        if (!string.IsNullOrEmpty(taxonomyFieldVal))
                        {
                            int wssId = Convert.ToInt32(taxonomyFieldVal.Split(new string[] { ";#" }, StringSplitOptions.None)[0]);
                            var label = idSplitted[0];
                            // A single term that cannot be resolved is only logged; the property
                            // is not written at all.
                            spItem[propName] = currentField.NewFieldTaxonomyValue(new Guid(idSplitted[1]), label, wssId);
                        }
                        else
                        {
                            Log.WriteLine(ManagerLog, "Could not resolve the wssid of the taxonomy field value '{0}' of property '{1}' of list '{2}'.", valString, currentField.InternalName, parentList.Title);
                        }
                    }
                }
            }
            else
            {
                // Single-value taxonomy fields accept only a non-empty string; any other value
                // writes nothing.
                var valString = (val as string);
                if (!string.IsNullOrEmpty(valString))
                {

                    var idSplitted = valString.Split(StringSplits.Pipe, StringSplitOptions.RemoveEmptyEntries);
                    String taxonomyFieldVal = TaxonomyUtils.GetResolvedTaxonomyFieldValue(parentList.PnPContext, val.ToString(), siteUrl);
                    if (!string.IsNullOrEmpty(taxonomyFieldVal))
                    {
                        int wssId = Convert.ToInt32(taxonomyFieldVal.Split(new string[] { ";#" }, StringSplitOptions.None)[0]);
                        var label = idSplitted[0];
                        spItem[propName] = currentField.NewFieldTaxonomyValue(new Guid(idSplitted[1]), label, wssId);
                    }
                    else
                    {
                        Log.WriteLine(ManagerLog, "Could not resolve the wssid of the taxonomy field value '{0}' of property '{1}' of list '{2}'.", valString, currentField.InternalName, parentList.Title);
                    }
                }
            }
        }

        /// <summary>
        /// Flattens a taxonomy value into "Label|TermGuid" text, with pairs from a collection
        /// joined by the SemiColon separator. It accepts PnP taxonomy objects or a raw dictionary.
        /// The trailing separator is trimmed, so two terms give "A|guidA;B|guidB". A value that is
        /// none of these types makes the dictionary cast throw.
        /// </summary>
        public static string GetTaxonomyFieldValueAsText(object value)
        {
            var taxonomyText = new StringBuilder();
            if (value is IFieldValueCollection)
            {
                foreach (IFieldTaxonomyValue tfv in (value as IFieldValueCollection).Values)
                {
                    taxonomyText.Append(tfv.Label + StringSplits.Pipe[0] + tfv.TermId.ToString() + StringSplits.SemiColon[0]);
                }
            }
            else if (value is IFieldTaxonomyValue)
            {
                IFieldTaxonomyValue tfv = (value as IFieldTaxonomyValue);
                taxonomyText.Append((tfv.Label + StringSplits.Pipe[0] + tfv.TermId.ToString()));
            }
            else
            {
                // The raw form is a dictionary, either holding a "_Child_Items_" array of term
                // dictionaries or being a single term dictionary itself.
                var val = (Dictionary<string, object>)value;
                if (val.ContainsKey("_Child_Items_"))
                {
                    foreach (var v in (object[])val["_Child_Items_"])
                    {
                        foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)v)
                        {

                            // Label and TermGuid are appended in the dictionary's enumeration
                            // order, so the text is well-formed only when Label comes before
                            // TermGuid.
                            if (kvp.Key.Equals("Label"))
                            {
                                taxonomyText.Append(kvp.Value?.ToString() + StringSplits.Pipe[0]);
                            }
                            if (kvp.Key.Equals("TermGuid"))
                            {
                                taxonomyText.Append(kvp.Value);
                                taxonomyText.Append(StringSplits.SemiColon[0]);
                            }
                        }
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, object> kvp in val)
                    {
                        if (kvp.Key.Equals("Label"))
                        {
                            taxonomyText.Append(kvp.Value?.ToString() + StringSplits.Pipe[0]);
                        }
                        if (kvp.Key.Equals("TermGuid"))
                        {
                            // A single raw term gets no trailing separator, unlike child items.
                            taxonomyText.Append(kvp.Value);
                        }
                    }
                }
            }
            
            return taxonomyText.ToString().TrimEnd(StringSplits.SemiColon);
        }

        /// <summary>
        /// Text fallback for values that cannot be passed on as-is. Null or empty becomes null,
        /// taxonomy fields get the "Label|TermGuid" form, and a positive integer on a Lookup field
        /// becomes "id;#". For example, 5 becomes "5;#", while 0 or non-numeric text is returned as
        /// its plain string.
        /// </summary>
        private static string GetFieldValueAsText(IField field, object val)
        {
            if (val == null || val.ToString() == string.Empty)
                return null;

            if (field.TypeAsString.Equals("TaxonomyFieldType") ||
                field.TypeAsString.Equals("TaxonomyFieldTypeMulti"))
            {
                return GetTaxonomyFieldValueAsText(val);
            }
            if (field.TypeAsString.Equals("Lookup"))
            {
                int id;
                if (int.TryParse(val.ToString(), out id) && id > 0)
                {
                    return id + ";#";
                }
                return val.ToString();
            }
            return val.ToString();
        }

        /// <summary>
        /// Finds anchors whose markup is HTML-escaped, asks the resolver for the source type to map
        /// each href to a target URL, and substitutes the result. Replace works on the whole
        /// document, so every occurrence of a matched href is rewritten, including ones outside
        /// anchors.
        /// </summary>
        public static string ResolvePublishingPageUrlContent(string pageContents, string sourceEcmType)
        {
            ILinkResolver iLinkResolver = LinkResolverFactory.GetLinkResolver(sourceEcmType);
            var fixedDocument = pageContents;
            // The lazy group captures the href up to the first escaped quote after it.
            var regex1Pattern = "&lt;a href=&quot;(?<targetlink>.*?)&quot;&gt;";

            MatchCollection matches = Regex.Matches(fixedDocument, regex1Pattern, RegexOptions.Compiled);

            foreach (Match item in matches)
            {
                var targetItem = item.Groups["targetlink"].Value;
                // The out argument overwrites targetItem, and whatever it holds is substituted for
                // the matched link.
                iLinkResolver.TryGetMatchingTargetItemUrl(item.Groups["targetlink"].Value, out targetItem);
                fixedDocument = fixedDocument.Replace(item.Groups["targetlink"].Value, targetItem);
            }
            return fixedDocument;
        }
        /// <summary>
        /// Ensures user exists in target environment
        /// </summary>
        /// <param name="web">target web</param>
        /// <param name="loginName">login name of the user</param>
        /// <returns>the ensured user</returns>
        public static async Task<ISharePointUser> EnsureUser(IWeb web, string loginName)
        {
            try
            {
                var user = ResolvedUsers.FirstOrDefault(d => d.LoginName == loginName);
                if (user != null)
                {
                    return user;
                }

                var ensuredUser = await web.EnsureUserAsync(loginName);
                ResolvedUsers.Add(ensuredUser);
                return ensuredUser;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Tries three ways in order: the cache by Id, EnsureUserAsync on a claims name built from
        /// GetIdOfADGroup(id), and GetUserById followed by ensuring the login name. Any failure of
        /// the second way is swallowed; a failure of the third records the id in NonInsuredUsers.
        /// Returns null when nothing succeeds.
        /// </summary>
        public static async Task<ISharePointUser> EnsureUser(IWeb web, int id)
        {
            ISharePointUser user;
            try
            {
                user = ResolvedUsers.FirstOrDefault(d => d.Id == id);
                if (user != null)
                {
                    return user;
                }
                else
                {
                    // Built as "i:0#.w|" followed by the result of GetIdOfADGroup for this id; a
                    // successful result is cached.
                    user = await web.EnsureUserAsync("i:0#.w|" + web.GetIdOfADGroup(id));
                    ResolvedUsers.Add(user);
                    return user;
                }
            }
            catch (Exception ex)
            {
            }
            // The GetUserById fallback runs at most until it fails once for an id; after that the
            // method returns null once the earlier attempts fail.
            if (!NonInsuredUsers.Contains(id))
            {
                try
                {
                    user = ResolvedUsers.FirstOrDefault(d => d.Id == id);
                    if (user != null)
                    {
                        return user;
                    }
                    else
                    {
                        user = web.GetUserById(id);
                        var ensereduser = await EnsureUser(web, user.LoginName);
                        // The object from GetUserById is what gets cached and returned for this
                        // id.
                        ResolvedUsers.Add(user);
                        return user;
                    }
                }
                catch (Exception ex)
                {
                    NonInsuredUsers.Add(id);
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the group cache, then scans the web's already-loaded SiteGroups for a matching
        /// Id. Any exception, and no match, both give null.
        /// </summary>
        public static ISharePointGroup EnsureGroup(IWeb web, int id)
        {
            try
            {
                ISharePointGroup group = ResolvedGroups.FirstOrDefault(d => d.Id == id);
                if (group != null)
                {
                    return group;
                }
                foreach (var x in web.SiteGroups)
                {
                    if (x.Id == id)
                        return x;
                }
            }
            catch { }

            return null;
        }
        /// <summary>
        /// Ensures the user by login name, through the cache, and wraps it as a value of the given
        /// user field. Failures propagate to the caller, which logs them as warnings.
        /// </summary>
        public static async Task<IFieldUserValue> GetFieldUserPropFromLoginName(IField itemUserField, IWeb web, string loginName)
        {
            try
            {
                var user = await EnsureUser(web, loginName);
                return(itemUserField.NewFieldUserValue(user));
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Same as the login-name overload, but resolves by id through EnsureUser(IWeb, int), which
        /// gives null instead of throwing when no user is found.
        /// </summary>
        public static async Task<IFieldUserValue> GetFieldUserPropFromId(IField itemUserField, IWeb web, int id)
        {
            try
            {
                ISharePointUser user = await EnsureUser(web, id);
                return (itemUserField.NewFieldUserValue(user));
            }
            catch (Exception ex)
            {
                throw;
            }
        }

    }
}
