/*
 * Reconciles the fields of a list content type after it has been created on a SharePoint Online
 * target. The source field schemas are compared with the fields on the new content type to build
 * two lists: internal names to remove and field names to add. Both lists are then adjusted for
 * user-added columns (matched by title and by a column-to-content-type mapping), cleared of
 * duplicate-titled additions, and passed to AddRemoveContentTypeFields. The file also creates a
 * list content type from a parent resolved through the web's available content types, and climbs
 * parent webs looking for a matching content type id. It can also delete named fields from a
 * list's first content type. Each remote call uses a ClientContext from
 * Admin.GetAuthenticatedClientContext and runs through ExecuteQueryWithIncrementalRetry.
 */
using System.Xml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Policy;
using System.ServiceModel;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Talnelio.Common;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.SP2013Online.Utils;
using Logging = Talnelio.SP2013Online.Utils.Logging;
using Talnelio.Common.SPS2003Handler;
using SPList = Talnelio.Common.SPS2003Handler.SPList;
using System.Web;
using File = Microsoft.SharePoint.Client.File;
using Microsoft.SharePoint.Client.Publishing;
using Microsoft.SharePoint.Client.Publishing.Navigation;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Xml.Linq;
using System.Collections;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using CalneNia;
using HtmlAgilityPack;
using Talnelio.O365.SandboxedContracts;
using SPFieldData = Talnelio.Common.SPS2007Handler.ContentTypes.SPFieldData;
using ContentTypeWebReference = Talnelio.Common.SPS2007Handler.ContentTypeWebReference;


namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager
    {
        #region Private functions

        /// <summary>
        /// Sends the field data to 'AddRemoveContentTypeFields'
        /// </summary>
        private void AddRemoveListContentTypeFields(SPList listToCreate, SPContentTypeData newlyCreatedContentTypeInfo, List<SPFieldData> listFields, Dictionary<string, string> addedProperty, Dictionary<string, string> columnContentTypesMappingDictionary)
        {
            // Internal names of fields on the new content type that are queued for removal from
            // it.
            var extractedFieldsNotInList = new List<string>();
            // Starts with every source field name and shrinks to the names the new content type
            // lacks, so at the end it holds the fields to add.
            var fieldsNotInList = new List<string>();
            // Internal name to title for each field on the new content type, used for the title
            // lookups below.
            var fields = new Dictionary<string, string>();
            // Source Name attribute to title, used to check whether the source list has a field
            // with a given title.
            var listFieldsDict = new Dictionary<string, string>();


            for (int loopFieldSource = 0; loopFieldSource < listFields.Count; loopFieldSource++)
            {
                var fieldSchemaSource = new XmlDocument();
                // LoadXml throws XmlException on a malformed schema, which ends the whole method.
                fieldSchemaSource.LoadXml(listFields[loopFieldSource].SchemaXml);
                if (fieldSchemaSource.DocumentElement == null)
                    continue;

                fieldsNotInList.Add(fieldSchemaSource.DocumentElement.GetAttribute("Name"));
                // Dictionary.Add throws ArgumentException if two source schemas carry the same
                // Name attribute.
                listFieldsDict.Add(fieldSchemaSource.DocumentElement.GetAttribute("Name"), listFields[loopFieldSource].Title);
            }

            // Example: with source names [A, B] and new fields [B, C], C ends up queued for
            // removal and only A is left to add.
            foreach (var spField in newlyCreatedContentTypeInfo.Fields)
            {
                // A repeated internal name on the new content type throws here.
                fields.Add(spField.InternalName, spField.Title);

                if (!fieldsNotInList.Contains(spField.InternalName))
                {
                    extractedFieldsNotInList.Add(spField.InternalName);
                }
                else
                    fieldsNotInList.Remove(spField.InternalName);
            }

            // Keys of addedProperty are treated as field names and values as titles; each entry
            // can shift names between the removal and addition lists.
            if (addedProperty != null && addedProperty.Count > 0)
            {
                foreach (var keyValue in addedProperty)
                {
                    // This branch runs when the new content type already carries a field with the
                    // added column's title.
                    if (fields.ContainsValue(keyValue.Value))
                    {
                        string contentType;
                        // The mapping value is split by StringSplits.Tilda, and the column applies
                        // only if one of the pieces equals the new content type's name.
                        if (columnContentTypesMappingDictionary.TryGetValue(keyValue.Key, out contentType))
                        {
                            //Check the content type matches the one we need to add
                            if (contentType.Split(StringSplits.Tilda)
                            .Any(ctName => ctName.Equals(newlyCreatedContentTypeInfo.Name)))
                            {
                                // Any same-titled field whose internal name differs from the title
                                // string is queued for removal, so the added column can replace
                                // it.
                                var fieldList = FindDictionaryKeyByValue(fields, keyValue.Value);
                                if (fieldList != null && fieldList.Count > 0)
                                {
                                    foreach (string field in fieldList)
                                    {
                                        if (!field.Equals(keyValue.Value))
                                        {
                                            if (!extractedFieldsNotInList.Contains(field))
                                            {
                                                extractedFieldsNotInList.Add(field);
                                            }
                                        }
                                    }
                                }
                                // The added column itself is queued for addition.
                                if (!fieldsNotInList.Contains(keyValue.Key))
                                {
                                    fieldsNotInList.Add(keyValue.Key);
                                }
                                // A name that is queued both for removal and for addition cancels
                                // out, so the field stays as it is.
                                if (extractedFieldsNotInList.Contains(keyValue.Key) && fieldsNotInList.Contains(keyValue.Key))
                                {
                                    fieldsNotInList.Remove(keyValue.Key);
                                    extractedFieldsNotInList.Remove(keyValue.Key);
                                }
                            }
                        }
                        else
                        {
                            // For an unmapped column, same-titled fields not named after the title
                            // are queued for removal whether or not the source list has them,
                            // because both inner branches add the field.
                            var fieldList = FindDictionaryKeyByValue(fields, keyValue.Value);
                            if (fieldList != null && fieldList.Count > 0)
                            {
                                foreach (string field in fieldList)
                                {
                                    if (!field.Equals(keyValue.Value))
                                    {
                                        if (!extractedFieldsNotInList.Contains(field))
                                        {
                                            if (!listFieldsDict.ContainsKey(field))
                                            {
                                                extractedFieldsNotInList.Add(field);
                                            }
                                            else if (!field.Equals(keyValue.Value))
                                            {
                                                extractedFieldsNotInList.Add(field);
                                            }
                                        }
                                    }
                                }
                                // The column is queued for addition only when the first
                                // same-titled field has an internal name different from the title
                                // and the source list also has a field with that title.
                                if (!fieldsNotInList.Contains(keyValue.Key) && !fieldList[0].Equals(keyValue.Value) && listFieldsDict.ContainsValue(keyValue.Value))
                                {
                                    fieldsNotInList.Add(keyValue.Key);
                                }
                            }
                        }
                    }
                    else
                    {
                        // No field on the new content type has this title; a mapped column can
                        // still take the place of a pending source field.
                        string contentType;
                        if (columnContentTypesMappingDictionary.TryGetValue(keyValue.Key, out contentType))
                        {
                            //Check the content type matches the one we need to add
                            if (contentType.Split(StringSplits.Tilda)
                            .Any(ctName => ctName.Equals(newlyCreatedContentTypeInfo.Name)) && listFieldsDict.ContainsValue(keyValue.Value))
                            {
                                // The first source name with this title is swapped for the added
                                // column's key, but only while it is still pending addition, so
                                // the column is added under its own name instead.
                                var fieldList = FindDictionaryKeyByValue(listFieldsDict, keyValue.Value);
                                if (fieldList != null && fieldList.Count > 0)
                                {
                                    if (fieldsNotInList.Contains(fieldList[0]))
                                    {
                                        fieldsNotInList.Remove(fieldList[0]);
                                        if (!fieldsNotInList.Contains(keyValue.Key))
                                        {
                                            fieldsNotInList.Add(keyValue.Key);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The remote update is skipped entirely when neither list has entries.
            if (extractedFieldsNotInList.Count > 0 || fieldsNotInList.Count > 0)
            {
                // Added columns that would duplicate the title of another pending addition are
                // dropped before the update.
                var duplicateTitleField = GetDuplicateTitleListFields(listFieldsDict, fieldsNotInList, addedProperty);
                if (duplicateTitleField != null && duplicateTitleField.Count > 0)
                {
                    fieldsNotInList = fieldsNotInList.Except(duplicateTitleField).ToList();
                }

                AddRemoveContentTypeFields(listToCreate.ParentSite.Url, listToCreate.Guid.ToString(), newlyCreatedContentTypeInfo.Name, extractedFieldsNotInList, fieldsNotInList, listFields, false);
            }
        }

        /// <summary>
        /// Returns the first content type, searching from listParentUrl upward, whose name matches
        /// and whose id either matches exactly or shares the prefix before the first "00" with the
        /// parent id. Each level recurses with a fresh context, and an empty result comes back when
        /// nothing matches or an error is logged.
        /// </summary>
        public ContentTypeWebReference GetContentTypeIdFromParentSites(string listParentUrl, SPContentTypeData spContentTypeData)
        {
            var contentTypeResult = new ContentTypeWebReference();

            Web web = null;
            try
            {
                ClientContext clientContext = Admin.GetAuthenticatedClientContext(listParentUrl);
                web = clientContext.Web;
                // Only the URL is loaded; it fills the result and drives the recursion.
                clientContext.Load(web, webCM => webCM.Url);
                clientContext.ExecuteQueryWithIncrementalRetry();

                if (web == null) throw new InvalidOperationException(string.Format("Web '{0}' was not found", listParentUrl));

                ContentTypeCollection listContentTypes = clientContext.Web.ContentTypes;
                clientContext.Load(listContentTypes);
                clientContext.ExecuteQueryWithIncrementalRetry();

                // Example: a parent id of 0x01010012 has its first "00" at index 6, giving the
                // prefix 0x0101; an id without "00" is used whole.
                int firstIndexOf00 = spContentTypeData.ParentContentTypeId.IndexOf("00");
                if (firstIndexOf00 == -1) firstIndexOf00 = spContentTypeData.ParentContentTypeId.Length;
                string parentContentTypeIdStart = spContentTypeData.ParentContentTypeId.Substring(0, firstIndexOf00);

                foreach (Microsoft.SharePoint.Client.ContentType spcontentType in listContentTypes)
                {
                    string spcontentTypeId = spcontentType.Id.ToString();
                    int firstIndexOfSourceId00 = spcontentTypeId.IndexOf("00");
                    if (firstIndexOfSourceId00 == -1) firstIndexOfSourceId00 = spcontentTypeId.Length;
                    string spContentTypeIdStart = spcontentTypeId.Substring(0, firstIndexOfSourceId00);

                    // The name must match exactly, in addition to either the full id or the shared
                    // prefix.
                    if (spContentTypeData.Name.Equals(spcontentType.Name) && (spContentTypeData.Id == spcontentType.Id.ToString() || spContentTypeIdStart.Equals(parentContentTypeIdStart)))
                    {
                        contentTypeResult.ContentTypeId = spcontentType.Id.ToString();
                        contentTypeResult.ContentTypePresentWebUrl = web.Url;
                        // The first match in collection order wins.
                        break;
                    }
                }

                // Parent resolution has its own try, so any failure here just ends the climb (web
                // becomes null) instead of reaching the outer log.
                try
                {
                    clientContext.Load(web, wo => wo.ParentWeb.Id);
                    clientContext.ExecuteQueryWithIncrementalRetry();
                    web = clientContext.Site.OpenWebById(web.ParentWeb.Id);
                    if (web != null)
                    {
                        clientContext.Load(web, webCM => webCM.Url);
                        clientContext.ExecuteQueryWithIncrementalRetry();
                    }
                }
                catch (Exception)
                {
                    web = null;
                }

                // The climb continues only while nothing has matched and a parent web was opened.
                if (web != null && string.IsNullOrEmpty(contentTypeResult.ContentTypeId))
                {
                    contentTypeResult = GetContentTypeIdFromParentSites(web.Url, spContentTypeData);
                }
            }
            catch (Exception ex)
            {
                // Reading web.Url can throw if that property was never loaded, so the inner catch
                // logs with listParentUrl instead.
                if (web != null)
                {
                    try
                    {
                        Logging.LogWriteLine("Failed to retrieve Content Type collection in web '{0}'", web.Url, ex);
                    }
                    catch (Exception x)
                    {
                        Logging.LogWriteLine("Failed to retrieve Content Type collection in web '{0}'", listParentUrl, x);
                    }
                }
                else
                {
                    Logging.LogWriteLine("Failed to retrieve Content Type collection in Url '{0}'", listParentUrl, ex);
                }
            }

            // Callers receive an object with an empty ContentTypeId when no match was found or the
            // lookup failed.
            return contentTypeResult;
        }

        /// <summary>
        /// Sends the field data to 'AddRemoveContentTypeFields'
        /// </summary>
        private void AddRemoveMissingContentTypeFields(SPList listToCreate, List<SPFieldData> originalFields, IEnumerable<SPFieldData> newlyCreatedFields,
        string contentTypeName, Dictionary<string, string> addedProperty, Dictionary<string, string> columnContentTypesMappingDictionary)
        {
            // Names on the new content type to remove, as in AddRemoveListContentTypeFields.
            var extractedFieldsNotInList = new List<string>();
            // Starts with every source field name; matched names are removed, leaving the fields
            // to add.
            var fieldsNotInList = new List<string>();
            // Internal name to title for the newly created fields.
            var fields = new Dictionary<string, string>();
            // Source field name to title; the name comes from the schema's Name attribute.
            var listFields = new Dictionary<string, string>();

            // Map fields that are in the content type to xmldocument and fill out the object lists
            foreach (SPFieldData listField in originalFields)
            {
                var XmlSourceContentTypeField = new XmlDocument();
                XmlSourceContentTypeField.LoadXml(listField.SchemaXml);
                var field = XmlSourceContentTypeField.DocumentElement;
                if (field != null)
                {
                    // An empty Name attribute falls back to the field's InternalName, so every
                    // source field gets a key.
                    string listName = field.GetAttribute("Name");
                    if (listName.Equals(string.Empty))
                        listName = listField.InternalName;

                    fieldsNotInList.Add(listName);
                    listFields.Add(listName, listField.Title);
                }
            }

            foreach (var field in newlyCreatedFields)
            {
                fields.Add(field.InternalName, field.Title);
                // A matching internal name means the field already exists and its name leaves the
                // addition list; otherwise the static name is tried, raw or XML-encoded.
                if (!fieldsNotInList.Contains(field.InternalName))
                {
                    // XmlConvert.EncodeName turns, for example, "My Field" into "My_x0020_Field",
                    // so a source name with spaces can match an encoded static name.
                    var encodedFieldsNotInList = fieldsNotInList.Select(x => XmlConvert.EncodeName(x));
                    // A field that matches by neither internal nor static name is queued for
                    // removal.
                    if (!fieldsNotInList.Contains(field.StaticName) && !encodedFieldsNotInList.Contains(field.StaticName))
                        extractedFieldsNotInList.Add(field.InternalName);
                    else
                    {
                        string listFieldValue;
                        bool isContainKey = false;
                        bool encodedOrDecodedKeyFound = false;
                        var decodedName = XmlConvert.DecodeName(field.StaticName);

                        // The title is looked up by static name first and then by its decoded
                        // form, and encodedOrDecodedKeyFound records which key matched.
                        isContainKey = listFields.TryGetValue(field.StaticName, out listFieldValue);
                        if (listFieldValue == null && !isContainKey)
                        {
                            isContainKey = listFields.TryGetValue(decodedName, out listFieldValue);
                            if (isContainKey)
                            {
                                encodedOrDecodedKeyFound = true;
                            }
                        }

                        // A name match with a different title still queues the new field for
                        // removal, which leaves the source field pending addition.
                        if (isContainKey && !field.Title.Equals(listFieldValue))
                            extractedFieldsNotInList.Add(field.InternalName);
                        else
                        {
                            // IndexOf returns -1 when the chosen name is absent, in which case
                            // RemoveAt throws ArgumentOutOfRangeException.
                            fieldsNotInList.RemoveAt(fieldsNotInList.IndexOf(encodedOrDecodedKeyFound ? decodedName : field.StaticName));
                        }
                    }
                }
                else
                    fieldsNotInList.RemoveAt(fieldsNotInList.IndexOf(field.InternalName));
            }

            if (addedProperty != null && addedProperty.Count > 0)
            {
                var originalCTName = new List<string>();
                // Values of _renamedCT are current content type names; when this content type
                // appears among them, the mapping is checked against the keys that map to it.
                if (_renamedCT != null && _renamedCT.Count > 0 && _renamedCT.ContainsValue(contentTypeName))
                {
                    originalCTName = FindDictionaryKeyByValue(_renamedCT, contentTypeName);
                }

                foreach (var keyValue in addedProperty)
                {
                    if (fields.ContainsValue(keyValue.Value))
                    {
                        // check if the column is in the mapping
                        string contentType;
                        if (columnContentTypesMappingDictionary.TryGetValue(keyValue.Key, out contentType))
                        {
                            //Check the content type matches the one we need to add
                            bool matchingContentType;
                            var ctNamesList = contentType.Split(StringSplits.Tilda);
                            if (originalCTName.Count > 0)
                            {
                                // Only the first key found for the renamed content type is
                                // compared.
                                matchingContentType = ctNamesList.Any(ctName => ctName.Equals(originalCTName[0]));
                            }
                            else
                            {
                                matchingContentType = ctNamesList.Any(ctName => ctName.Equals(contentTypeName));
                            }

                            if (matchingContentType)
                            {
                                // Unlike the list variant, same-titled fields are kept here when
                                // their internal name equals the column key, not the title.
                                var fieldList = FindDictionaryKeyByValue(fields, keyValue.Value);
                                if (fieldList != null && fieldList.Count > 0)
                                {
                                    foreach (string field in fieldList)
                                    {
                                        if (!field.Equals(keyValue.Key))
                                        {
                                            if (!extractedFieldsNotInList.Contains(field))
                                            {
                                                extractedFieldsNotInList.Add(field);
                                            }
                                        }
                                    }

                                }
                                // There is no cancel-out step here, so a name can sit in both
                                // lists at once.
                                if (!fieldsNotInList.Contains(keyValue.Key))
                                {
                                    fieldsNotInList.Add(keyValue.Key);
                                }
                            }
                        }
                        else
                        {
                            // For an unmapped column, same-titled fields missing from the source
                            // are queued for removal.
                            var fieldList = FindDictionaryKeyByValue(fields, keyValue.Value);
                            if (fieldList != null && fieldList.Count > 0)
                            {
                                for (int i = 0; i < fieldList.Count; i++)
                                {
                                    if (!fieldList[i].Equals(keyValue.Value))
                                    {
                                        if (!extractedFieldsNotInList.Contains(fieldList[i]))
                                        {
                                            if (!listFields.ContainsKey(fieldList[i]))
                                            {
                                                extractedFieldsNotInList.Add(fieldList[i]);
                                            }
                                            else if (!addedProperty.ContainsValue(keyValue.Value) && !fieldList[i].Equals(keyValue.Value))
                                            {
                                                extractedFieldsNotInList.Add(fieldList[i]);
                                            }
                                        }
                                    }
                                }

                                // The column is added only if the first same-titled field's name
                                // differs from the title and the source has a field with that
                                // title.
                                if (!fieldsNotInList.Contains(keyValue.Key) && !fieldList[0].Equals(keyValue.Value) && listFields.ContainsValue(keyValue.Value))
                                {
                                    fieldsNotInList.Add(keyValue.Key);
                                }
                            }
                        }
                    }
                }
            }

            if (extractedFieldsNotInList.Count > 0 || fieldsNotInList.Count > 0)
            {
                //Check duplicated Title fields
                var duplicateTitleField = GetDuplicateTitleListFields(listFields, fieldsNotInList, addedProperty);
                // Removing duplicates builds a new list, so fieldsNotInList is reassigned rather
                // than changed in place.
                if (duplicateTitleField != null &&  duplicateTitleField.Count > 0)
                {
                    fieldsNotInList = fieldsNotInList.Except(duplicateTitleField).ToList();
                }
                // The untouched originalFields are passed along with both name lists.
                AddRemoveContentTypeFields(listToCreate.ParentSite.Url, listToCreate.Guid.ToString(), contentTypeName, extractedFieldsNotInList, fieldsNotInList, originalFields, false);
            }
        }

        /// <summary>
        /// Timplement a function that will find the key in a dictionary by value. This is useful when the mapping has multiple keys with the same value.
        /// </summary>
        /// <param name="dictionary">The dictionary to search as the target. This needs to include KVP's that will need to be split up in order to compare values</param>
        /// <param name="val">The value we are looking for</param>
        /// <returns>list of the matching keys</returns>
        private List<string> FindDictionaryKeyByValue(Dictionary<string, string> dictionary, string val)
        {
            // A linear scan with ordinal equality that returns the keys in dictionary enumeration
            // order, or an empty list (never null) when no value matches.
            return dictionary.Where(kvp => kvp.Value == val).Select(kvp => kvp.Key).ToList();
        }

        // this will return list of fields that needs to be removed from the FieldsNotInList
        private List<string> GetDuplicateTitleListFields(Dictionary<string, string> sourceFields, List<string> fieldsToAdd, Dictionary<string, string> addedProperty)
        {
            // Collects added columns to drop from the addition list because another pending added
            // column has the same title.
            var duplicateTitle = new List<string>();
            try{
                foreach (var logicalName in fieldsToAdd)
                {
                    bool thereAreNoEncoding = false;
                    // A pending name may be XML-encoded while the source key is not, so the
                    // decoded form is tried as a fallback.
                    string decodedName = XmlConvert.DecodeName(logicalName);

                    // Names with no source entry in either form are skipped.
                    if (!sourceFields.ContainsKey(logicalName))
                    {
                        if (!sourceFields.ContainsKey(decodedName))
                        {
                            continue;
                        }

                        thereAreNoEncoding = true;
                    }

                    // thereAreNoEncoding is true when only the decoded name was found in
                    // sourceFields.
                    var title = sourceFields[thereAreNoEncoding ? decodedName : logicalName];

                    if (addedProperty.ContainsValue(title))
                    {
                        var columnNamesList = FindDictionaryKeyByValue(addedProperty, title);
                        if (columnNamesList != null && columnNamesList.Count > 0)
                        {
                            for (int i = 0; i < columnNamesList.Count; i++)
                            {
                                // Example: addedProperty {ColA: Status, ColB: Status} with both
                                // pending and ColA in sourceFields marks ColB; if ColB is also in
                                // sourceFields, ColA is marked as well.
                                if (!logicalName.Equals(columnNamesList[i]) && fieldsToAdd.Contains(columnNamesList[i]))
                                {
                                    if (addedProperty.ContainsKey(logicalName))
                                    {
                                        duplicateTitle.Add(columnNamesList[i]);
                                    }
                                }
                            }
                        }
                    }
                }
                return duplicateTitle;
            }catch(Exception){
                return duplicateTitle;
            }
        }

        #endregion

        /// <summary>
        /// Adds a content type named contentTypeName to the list, inheriting from spContentTypeId
        /// as resolved among the web's available content types. It returns the data built for the
        /// new content type, returns null when that lookup throws, and wraps other failures in a
        /// FaultException.
        /// </summary>
        public SPContentTypeData CreateContentTypesInList(string contentTypeName, string listParentUrl, Guid listId, string spContentTypeId)
        {
            List list = null;
            Microsoft.SharePoint.Client.ContentType spContentType = null;

            try
            {
                // The exception thrown here is caught below, logged, and rethrown as a
                // FaultException.
                if (string.IsNullOrEmpty(listParentUrl)) throw new ArgumentNullException("listParentUrl");

                ClientContext clientContext = Admin.GetAuthenticatedClientContext(listParentUrl);

                if (clientContext.Web == null) throw new InvalidOperationException(string.Format("Web '{0}' was not found", listParentUrl));

                var web = clientContext.Web;

                list = clientContext.Web.Lists.GetById(listId);
                Microsoft.SharePoint.Client.ContentType sourceContentType = null;
                try
                {
                    // AvailableContentTypes also includes content types inherited from parent
                    // webs, not only those defined on this web.
                    sourceContentType = web.AvailableContentTypes.GetById(spContentTypeId);
                }
                catch (Exception ex)
                {
                    Logging.LogWriteLine("Failed to create ContentType in List (ContentType ID: '{0}' ContentType Name: '{1}')", spContentTypeId.ToString(), contentTypeName, ex);
                    return null;
                }
                // Only the parent and the name are set; the server assigns the new content type's
                // id.
                var ctCreationInfo = new ContentTypeCreationInformation {ParentContentType = sourceContentType, Name = contentTypeName};
                var newContentType = list.ContentTypes.Add(ctCreationInfo);
                // The add and the list update are sent together in one query before the new
                // content type is loaded.
                list.Update();
                clientContext.ExecuteQueryWithIncrementalRetry();

                // The content type is loaded after creation so that the conversion below sees its
                // server-assigned id and fields.
                clientContext.Load(newContentType);
                clientContext.ExecuteQueryWithIncrementalRetry();

                try
                {
                    // A conversion failure is logged here, then logged again by the outer catch
                    // and wrapped as a fault.
                    return SPSContentTypeUtils.CreateSPContentTypeDataFromSPContentType(clientContext, newContentType);
                }
                catch (Exception ex2)
                {
                    Logging.LogWriteLine("Failed to update ContentType data object.", ex2);
                    throw;
                }
            }
            catch (Exception ex3)
            {
                // list stays null only when the failure happened before the list handle was
                // obtained.
                if (list == null)
                {
                    Logging.LogWriteLine("Failed to create ContentType in List (Id: '{0}')", listId.ToString(), ex3);
                }
                else if (spContentType == null)
                {
                    Logging.LogWriteLine("Failed to create ContentType in List '{0}'", listId.ToString(), ex3);
                }
                else
                {
                    Logging.LogWriteLine("Failed to create ContentType in list '{0}'", listParentUrl, ex3);
                }
                // Callers receive a FaultException of ExceptionDetail carrying the original
                // message.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex3), ex3.Message);
            }
        }

        /// <summary>
        /// Deletes the named visible fields from the list's first content type, skipping lookup
        /// fields; strListName must hold a list GUID.
        /// </summary>
        public void RemoveContentTypeFieldsIfOnDefaultContentType(string siteUrl, string strListName, List<string> deleteFieldListName)
        {
            using (var clientContext = Admin.GetAuthenticatedClientContext(siteUrl))
            {
                // new Guid throws FormatException when strListName is not a GUID, before any field
                // is touched.
                List spList = clientContext.Web.Lists.GetById(new Guid(strListName));
                ContentTypeCollection contentTypes = spList.ContentTypes;
                clientContext.Load(contentTypes);
                clientContext.ExecuteQueryWithIncrementalRetry();

                if (contentTypes == null)
                {
                    return;
                }

                // Index 0 is the first content type in the list's order, the one whose fields are
                // removed.
                Microsoft.SharePoint.Client.ContentType contentTypeToFieldsFrom = contentTypes[0];
                FieldCollection fields = contentTypeToFieldsFrom.Fields;
                clientContext.Load(fields);
                clientContext.ExecuteQueryWithIncrementalRetry();

                foreach (string fieldname in deleteFieldListName)
                {
                    try
                    {
                        // Matching accepts the raw, XML-encoded or decoded name, so "My Field"
                        // also finds "My_x0020_Field".
                        string encodedName = XmlConvert.EncodeName(fieldname);
                        string decodedName = XmlConvert.DecodeName(fieldname);
                        // Hidden fields are never matched, so they are left alone.
                        Microsoft.SharePoint.Client.Field field = fields.FirstOrDefault(x => (x.InternalName == fieldname || x.InternalName == encodedName ||
                        x.InternalName == decodedName) && x.Hidden == false);
                        
                        if (field == null) continue;
                        
                        // The content type is unsealed before deleting, and this also happens for
                        // lookup fields that are then skipped.
                        if (contentTypeToFieldsFrom.Sealed || contentTypeToFieldsFrom.ReadOnly)
                        {
                            contentTypeToFieldsFrom.Sealed = false;
                            contentTypeToFieldsFrom.ReadOnly = false;
                            // Update(false) saves the change on this content type only, without
                            // pushing it to child content types.
                            contentTypeToFieldsFrom.Update(false);
                            clientContext.ExecuteQueryWithIncrementalRetry();
                        }
                        //Trying to avoid error code: -2147467259, error text: Can't perform this operation on this column because it's referenced by one or more hub sites.
                        bool transformToHidden = false;
                        // Lookup and LookupMulti fields are left in place instead of being
                        // deleted.
                        if (field.TypeAsString.Equals("Lookup") || field.TypeAsString.Equals("LookupMulti"))
                        {
                            transformToHidden = true;
                        }

                        // Each deletion is sent as its own query, so earlier deletions stand even
                        // if a later one fails.
                        if (!transformToHidden)
                        {
                            field.DeleteObject();
                            clientContext.ExecuteQueryWithIncrementalRetry();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one field is logged and the loop moves on to the next name.
                        Logging.LogWriteLine("Failed to delete field '{0}' from ContentType '{1}' in list '{2}'", fieldname, contentTypeToFieldsFrom.Name, strListName, ex);
                    }
                }
            }
        }
    }
}
