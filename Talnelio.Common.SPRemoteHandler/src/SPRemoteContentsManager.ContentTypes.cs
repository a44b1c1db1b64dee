using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SPRemoteHandler
{
    /// <summary>
    /// The list content type steps of AddContentTypeToList, as SP2013RemoteContentsManager (043) takes
    /// them, each SharePoint operation a call on the remote deployer service.
    /// </summary>
    public partial class SPRemoteContentsManager
    {
        private const string DISCUSSION_BOARD_CT_ID = "0x012002";
        private const string FOLDER_CT_BASE_ID = "0x0120";

        private const string RICH_MEDIA_ASSET_CT = "0x0101009148F5A04DDD49CBA7127AADA5FB792B";
        private const string AUDIO_CT = "0x0101009148F5A04DDD49CBA7127AADA5FB792B006973ACD696DC4858A76371B2FB2F439A";
        private const string IMAGE_CT = "0x0101009148F5A04DDD49CBA7127AADA5FB792B00AADE34325A8B49CDA8BB4DB53328F214";
        private const string VIDEO_CT = "0x0101009148F5A04DDD49CBA7127AADA5FB792B00291D173ECE694D56B19D111489C4369D";

        #region ContentType


        /// <summary>
        /// if any column added by tool on any out of box content type then remove that column as it will get added at time from source list content type which has those columns
        /// </summary>
        /// <param name="existingCTs"></param>
        /// <param name="ctData"></param>
        /// <param name="listToCreate"></param>
        /// <param name="addedProperty"></param>
        private void RemoveExtraColumnsAddedOnListDefaultItem(GetContentTypesResponse existingCTs,
                                                              SPContentTypeData ctData, SPList listToCreate, Dictionary<string, string> addedProperty)
        {
            try
            {
                // The source content type is matched to an existing one by exact, case-sensitive
                // name. The Folder type is excluded below without regard to case, so its columns
                // are never trimmed here.
                int existingCTIndex = existingCTs.ContentTypes.FindIndex(ct => ct.Name.Equals(ctData.Name));

                if (existingCTIndex != -1 && !ctData.Name.Equals("folder", StringComparison.InvariantCultureIgnoreCase))
                {
                    SPContentTypeData existingCT = existingCTs.ContentTypes[existingCTIndex];
                    // Lookup and LookupMulti columns are left out of the count because they are
                    // handled by the second loop. The trim only runs when the existing type has
                    // more columns than the source's non-lookup columns. Example: 10 source fields
                    // with 2 lookups means the trim runs once the existing type has more than 8.
                    int lookupFieldCount = ctData.Fields.Count(field => field.TypeAsString.Equals("Lookup") ||
                                                                        field.TypeAsString.Equals("LookupMulti"));

                    // remove extra columns added in newly created site's content type and only remove those columns which are not present in sourcce site's content type
                    if (existingCT.Fields.Count > ctData.Fields.Count - lookupFieldCount)
                    {
                        // This collects the columns to add back, while the list built next
                        // collects the columns to remove. Every source column that is found is
                        // struck from the remove list.
                        List<string> requiredFields = new List<string>();
                        List<string> defaultContenttypeInternalNamesToRemove =
                       existingCT.Fields.Select(t => t.InternalName).ToList();

                        for (int fieldIndex = 0; fieldIndex < ctData.Fields.Count; fieldIndex++)
                        {

                            XmlDocument xml = new XmlDocument();
                            // LoadXml throws on malformed schema. That ends the whole method in
                            // the catch below, so nothing is added or removed for this type.
                            xml.LoadXml(ctData.Fields[fieldIndex].SchemaXml);
                            if (xml.DocumentElement != null)
                            {
                                string ctInternalName = xml.DocumentElement.GetAttribute("Name");

                                // && binds tighter than ||. A column is kept if the tool added it
                                // (and the addedProperty map is given) or if the existing type
                                // already has it under the same exact name.
                                if (addedProperty != null && addedProperty.ContainsKey(ctInternalName) || defaultContenttypeInternalNamesToRemove.Contains(ctInternalName))
                                {
                                    // IndexOf is case-sensitive. A column reached only through
                                    // addedProperty may not be in the remove list, and then -1
                                    // leaves the list untouched.
                                    int stValue = defaultContenttypeInternalNamesToRemove.IndexOf(ctInternalName);

                                    if (stValue != -1)
                                    {
                                        defaultContenttypeInternalNamesToRemove.RemoveAt(stValue);
                                    }

                                }
                                else
                                {
                                    // Missing source columns are only queued for adding when the
                                    // list has more than one content type. With a single type they
                                    // are neither added nor removed.
                                    if (listToCreate.ContentTypes.Count > 1)
                                    {
                                        requiredFields.Add(ctInternalName);
                                    }

                                    // This second lookup ignores case, so a column differing only
                                    // in case is still kept rather than removed.
                                    int stValue = defaultContenttypeInternalNamesToRemove.FindIndex(f =>
                                    {
                                        return f.Equals(ctInternalName, StringComparison.InvariantCultureIgnoreCase);
                                    });

                                    if (stValue != -1)
                                    {
                                        defaultContenttypeInternalNamesToRemove.RemoveAt(stValue);
                                    }
                                }
                            }
                        }
                        // for newly added required lookup fields to default ct if not part of default fields in source site
                        for (int fieldIndex = 0; fieldIndex < ctData.Fields.Count; fieldIndex++)
                        {
                            SPFieldData requiredField = ctData.Fields[fieldIndex];
                            // Lookup columns the existing type lacks are queued for adding even
                            // when the list has only one content type. Duplicates are skipped by
                            // name.
                            if (!existingCT.Fields.Contains(requiredField))
                            {
                                if (requiredField.TypeAsString.Equals("Lookup") ||
                                requiredField.TypeAsString.Equals("LookupMulti"))
                                {
                                    XmlDocument xmlDoc = new XmlDocument();
                                    xmlDoc.LoadXml(requiredField.SchemaXml);
                                    if (xmlDoc.DocumentElement != null)
                                    {
                                        string lookUpName = xmlDoc.DocumentElement.GetAttribute("Name");
                                        if (!requiredFields.Contains(lookUpName))
                                        {
                                            requiredFields.Add(lookUpName);
                                        }
                                    }
                                }

                            }
                        }
                        // The list's own copy of the type is found by name. Its field list is
                        // passed along, and the call is skipped when that copy has no fields.
                        int listIndex = listToCreate.ContentTypes.ToList().FindIndex(ct => ct.Name.Equals(existingCT.Name));
                        if (listToCreate.ContentTypes[listIndex].Fields.Count > 0)
                            AddRemoveContentTypeFields(listToCreate.ParentSite.Url, listToCreate.Guid.ToString(),
                                                        existingCT.Name,
                                                        defaultContenttypeInternalNamesToRemove,
                                                        requiredFields,
                                                        listToCreate.ContentTypes[listIndex].Fields,
                                                        true

                                                        );
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so migration of the list continues with the
                // type's columns as they are.
                LogERError("Error occurred while removing extra columns added on list '{0}' content type '{1}' ", listToCreate.Name, ctData.Name, ex);

            }
        }
        /// <summary>
        /// this function check and Add if Content Type Already Present In Site
        /// </summary>
        /// <param name="listToCreate"></param>
        /// <param name="ctData"></param>
        /// <param name="index"></param>
        /// <param name="addedProperty"></param>
        private void CheckAndAddIfContentTypeAlreadyCommittedInSite(SPList listToCreate, SPContentTypeData ctData, int index, Dictionary<string, string> addedProperty, Dictionary<string, string> columnContentTypesMappingDictionary)
        {
            string contentTypeFoundUrl = String.Empty;
            // Flags and fields are read before slot index is overwritten with the type returned by
            // the server. Later steps then use the source values, not the added type's.
            bool readOnly = listToCreate.ContentTypes[index].ReadOnly;
            bool sealed1 = listToCreate.ContentTypes[index].Sealed;
            // A site type only counts as found when its name matches exactly and its scope is this
            // web's URL, ignoring case. Types inherited from parent webs are looked up separately.
            SPContentTypeData ctDataFindByName = listToCreate.ParentSite.ContentTypes.FirstOrDefault(ct => (ct.Name.Equals(ctData.Name) && listToCreate.ParentSite.GetWebUrl().ToLower() == ct.Scope.ToLower()));
            List<SPFieldData> fieldData = listToCreate.ContentTypes[index].Fields;
            if (ctDataFindByName != null)
            {
                LogER("Adding Content Type '{0}' ({1}) to List '{2}'.", ctData.Name, ctData.Id, listToCreate.Url);
                SPContentTypeData ctDataRet = AddContentTypeToList(ctDataFindByName.Id, listToCreate.ParentSite.Url, listToCreate, contentTypeFoundUrl);
                if (ctDataRet != null)
                {
                    // The slot is only replaced on success. A null from AddContentTypeToList
                    // leaves the source data in place.
                    listToCreate.ContentTypes[index] = ctDataRet;
                    if (fieldData.Count > 0)
                    {
                        // The add/remove reconciliation is skipped when the source type had no
                        // fields.
                        AddRemoveMissingContentTypeFields(listToCreate, fieldData,
                                                          listToCreate.ContentTypes[index].Fields,
                                                          listToCreate.ContentTypes[index].Name, addedProperty, columnContentTypesMappingDictionary);
                    }
                }
            }
            else
            {
                //if content type is not found in site then check in parent site
                ContentTypeWebReference contentTypePresentReference = CheckContentTypeAlreadyExistsInParentSite(listToCreate
                                                                                                                 , ctData);
                // An empty ContentTypeId means no parent web holds a type with this name, so the
                // type is created.
                if (!String.IsNullOrEmpty(contentTypePresentReference.ContentTypeId))
                {
                    LogER("Adding Content Type '{0}' ({1}) to List '{2}'.", ctData.Name, ctData.Id, listToCreate.Url);
                    listToCreate.ContentTypes[index] =
                        AddContentTypeToList(contentTypePresentReference.ContentTypeId,
                                             listToCreate.ParentSite.Url, listToCreate, contentTypePresentReference.ContentTypePresentWebUrl
                                                );
                    AddRemoveMissingContentTypeFields(listToCreate, fieldData,
                                                          listToCreate.ContentTypes[index].Fields,
                                                      listToCreate.ContentTypes[index].Name, addedProperty, columnContentTypesMappingDictionary);
                }
                //if content type not found in site that we are migrating neither on parent web url then only create that content type manually
                else
                {
                    LogER("Creating Content Type '{0}' ({1}) to List '{2}'.", ctData.Name, ctData.Id, listToCreate.Url);
                    SPContentTypeData ctDataCreated = CreateContentTypeInSiteAndAddToList(listToCreate, index, ctData);
                    if (ctDataCreated != null)
                    {
                        listToCreate.ContentTypes[index] = ctDataCreated;
                        // Only the tool-added columns (the keys of addedProperty) are handed on
                        // for removal from the default type.
                        if ((addedProperty != null) && (addedProperty.Count > 0))
                        {
                            List<string> newFields = new List<string>();
                            foreach (KeyValuePair<string, string> pair in addedProperty)
                            {
                                if (!newFields.Contains(pair.Key))
                                {
                                    newFields.Add(pair.Key);
                                }

                            }
                            // An empty content type name stands for the list's default (first) content type.
                            DeleteExtraFieldsFromDefaultCT(listToCreate.ParentSite.Url, listToCreate.Guid.ToString(), string.Empty, newFields);
                        }
                    }
                }
            }
            // The flags are written after the type and its columns are in place. Both values are
            // passed, so either flag being true updates both.
            if (readOnly | sealed1)
            {
                UpdateReadOnlyAndSealedPropertyOfListContentType(listToCreate.ParentSite.Url, listToCreate.Guid,
                                                                 listToCreate.ContentTypes[index].Name, readOnly, sealed1);
            }
        }


        private SPContentTypeData AddContentTypeToList(string ctId, string listParentUrl, SPList list, string contentTypeFoundUrl)
        {
            return AddContentTypeToList(ctId, listParentUrl, list.Guid, contentTypeFoundUrl);
        }

        private SPContentTypeData AddContentTypeToList(string ctId, string listParentUrl, Guid listId, string contentTypeFoundUrl)

        {
            LogER("Adding ContentType to list: {0}", listParentUrl);
            try
            {
                // Any exception becomes null, which callers treat as "not added".
                return RemoteService.AddContentTypesToList(ctId, listParentUrl, listId, contentTypeFoundUrl);
            }
            catch (Exception ex)
            {
                LogERError("Failed to add ContentType with Id '{0}'", ctId, ex);
                return null;
            }
        }

        private ContentTypeWebReference CheckContentTypeAlreadyExistsInParentSite(SPList listToCreate, SPContentTypeData ctData)
        {
            return RemoteService.GetContentTypeIdFromParentSites(listToCreate.ParentSite.Url, ctData);
        }
        /// <summary>
        /// Reduces a content type id to the base id a new type is created from. Example:
        /// "0x0101009A3B" cuts at the first "00", after index 6, giving "0x0101".
        /// </summary>
        public static string GetContentTypeBaseId(string sourceCTId)
        {
            if (String.IsNullOrEmpty(sourceCTId))
            {
                // Null or empty ids are rejected before any prefix test.
                throw new ArgumentException();
            }

            string ctBaseId;
            //exception: this content type base id and the default base id is same as this is the base content type
            if (sourceCTId == DISCUSSION_BOARD_CT_ID)
            {
                ctBaseId = DISCUSSION_BOARD_CT_ID;
            }
            //exception: this content type base id and the default base id is same as this is the base content type
            else if (sourceCTId != RICH_MEDIA_ASSET_CT && sourceCTId.StartsWith(RICH_MEDIA_ASSET_CT))
            {
                ctBaseId = RICH_MEDIA_ASSET_CT;
                //exception: for Rich Media Asset base content type
                if (sourceCTId != AUDIO_CT && sourceCTId.StartsWith(AUDIO_CT))
                {
                    ctBaseId = AUDIO_CT;
                }
                //exception: for Rich Media Asset base content type
                else if (sourceCTId != IMAGE_CT && sourceCTId.StartsWith(IMAGE_CT))
                {
                    ctBaseId = IMAGE_CT;
                }
                //exception: for Rich Media Asset base content type
                else if (sourceCTId != VIDEO_CT && sourceCTId.StartsWith(VIDEO_CT))
                {
                    ctBaseId = VIDEO_CT;
                }


            }
            else
            {
                //get the base content type id from the current content type id
                int dataStart = sourceCTId.IndexOf("00");
                // An index of 0 cannot occur after a "0x" prefix. When no "00" exists, the whole
                // id is kept as its own base.
                if (dataStart > 0)
                {
                    ctBaseId = sourceCTId.Substring(0, dataStart);
                }
                //for custom content type, 
                else
                {
                    ctBaseId = sourceCTId;
                }
                //for folder content type, map contenttype id 0x012 -> 0x0120, refer msdn
                if (ctBaseId.Equals("0x012"))
                {
                    ctBaseId = FOLDER_CT_BASE_ID;
                }
            }

            return ctBaseId;
        }
        private SPContentTypeData CreateContentTypeInSiteAndAddToList(SPList list, int index, SPContentTypeData sourceCTData)
        {
            String ctName = list.ContentTypes[index].Name;

            // The base comes from the source type's parent id, not from the type's own id.
            String newCtBaseId = GetContentTypeBaseId(sourceCTData.ParentContentTypeId);

            //create a new Content type with base content type
            SPContentTypeData sourceCTDataWithBaseContentType = (SPContentTypeData)sourceCTData.Clone();
            sourceCTDataWithBaseContentType.ParentContentTypeId = newCtBaseId;

            CreateContentTypesResponse created = AddContentTypesToSite(new CreateContentTypesRequest { Url = list.ParentSite.Url, ContentTypes = new List<SPContentTypeData> { sourceCTDataWithBaseContentType } });
            SPContentTypeData createdContentType = created.ContentTypes.FirstOrDefault(ct => ct.Name == sourceCTDataWithBaseContentType.Name);
            if (createdContentType == null)
            {
                foreach (var failure in created.FailedContentTypes)
                    LogERError("Failed adding ContentType '{0}' to Site '{1}'. Error: '{2}'", failure.Key, list.ParentSite.Url, failure.Value);
                return null;
            }

            //add the content type to the list in site
            SPContentTypeData returnedContentTypeData = AddContentTypeToList(createdContentType.Id, list.ParentSite.Url, list.Guid, list.ParentSite.Url);
            return returnedContentTypeData;
        }

        private void RemoveOnlyExtraColumnsFromDefaultCT(GetContentTypesResponse existingCTs,
                                                              SPContentTypeData ctData, SPList listToCreate, Dictionary<string, string> addedProperty, List<SPFieldData> fieldData)
        {
            // This defaults to 0. The name check below then stops the work when no type matched.
            // An empty collection throws on that check and lands in the empty catch.
            int existingCTIndex = 0;

            try
            {

                for (int colIndex = 0; colIndex < existingCTs.ContentTypes.Count; colIndex++)
                {
                    if (existingCTs.ContentTypes[colIndex].Name.Equals(ctData.Name))
                    {
                        existingCTIndex = colIndex;
                        break;
                    }
                }

                if (existingCTs.ContentTypes[existingCTIndex].Name.Equals(ctData.Name))
                {
                    // remove extra columns added in newly created site's content type and only remove those columns which are not present in sourcce site's content type
                    if (!ctData.Name.Equals("folder", StringComparison.InvariantCultureIgnoreCase) && existingCTs.ContentTypes[existingCTIndex].Fields.Count != ctData.Fields.Count)
                    {


                        List<string> defaultContenttypeInternalNamesToRemove =
                        existingCTs.ContentTypes[existingCTIndex].Fields.Select(t => t.InternalName).ToList();
                        //remove columns exists now in ctData

                        for (int fieldIndex = 0; fieldIndex < ctData.Fields.Count; fieldIndex++)
                        {

                            XmlDocument xml = new XmlDocument();
                            xml.LoadXml(ctData.Fields[fieldIndex].SchemaXml);
                            if (xml.DocumentElement != null)
                            {
                                string ctInternalName = xml.DocumentElement.GetAttribute("Name");

                                if (addedProperty != null && addedProperty.ContainsKey(ctInternalName) || defaultContenttypeInternalNamesToRemove.Contains(ctInternalName))
                                {
                                    int stValue = defaultContenttypeInternalNamesToRemove.IndexOf(ctInternalName);

                                    if (stValue != -1)
                                    {
                                        defaultContenttypeInternalNamesToRemove.RemoveAt(stValue);
                                    }

                                }
                                else
                                {

                                    // Removing inside the foreach is only valid because of the
                                    // break right after it. Iterating on would throw for a
                                    // modified collection.
                                    foreach (string fieldToRemove in defaultContenttypeInternalNamesToRemove)
                                    {
                                        if (fieldToRemove.Equals(ctInternalName, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            defaultContenttypeInternalNamesToRemove.RemoveAt(defaultContenttypeInternalNamesToRemove.IndexOf(fieldToRemove));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // GetRange copies the names, so removing from the original list inside the
                        // loop does not disturb the enumeration.
                        foreach (string fieldToRemove in (defaultContenttypeInternalNamesToRemove.GetRange(0, defaultContenttypeInternalNamesToRemove.Count)))
                        {
                            if (fieldData != null && fieldData.Count > 0)
                            {
                                // A column stays when its XML-decoded name matches an InternalName
                                // in fieldData. For example, "My_x0020_Col" decodes to "My Col"
                                // and is kept if the list has "My Col".
                                foreach (var field in from field in fieldData where field.InternalName.Equals(XmlConvert.DecodeName(fieldToRemove)) select fieldToRemove into defaultContenttype where defaultContenttypeInternalNamesToRemove.Contains(defaultContenttype) select defaultContenttype)
                                {
                                    defaultContenttypeInternalNamesToRemove.Remove(field);
                                }
                            }
                        }
                        // Only the names still in the list after both passes are deleted from the
                        // default type.
                        DeleteExtraFieldsFromDefaultCT(listToCreate.ParentSite.Url, listToCreate.Guid.ToString(),
                                                     existingCTs.ContentTypes[existingCTIndex].Name,
                                                    defaultContenttypeInternalNamesToRemove
                                                     );
                    }
                }
            }
            catch
            {

            }
        }
        #endregion


        /// <summary>
        /// Sends the field data to 'AddRemoveContentTypeFields'
        /// </summary>
        private void AddRemoveMissingContentTypeFields(SPList listToCreate, List<SPFieldData> originalFields, IEnumerable<SPFieldData> newlyCreatedFields,
        string contentTypeName, Dictionary<string, string> addedProperty, Dictionary<string, string> columnContentTypesMappingDictionary)
        {
            var extractedFieldsNotInList = new List<string>();
            var fieldsNotInList = new List<string>();
            var fields = new Dictionary<string, string>();
            var listFields = new Dictionary<string, string>();

            // Map fields that are in the content type to xmldocument and fill out the object lists
            foreach (SPFieldData listField in originalFields)
            {
                var XmlSourceContentTypeField = new XmlDocument();
                XmlSourceContentTypeField.LoadXml(listField.SchemaXml);
                var field = XmlSourceContentTypeField.DocumentElement;
                if (field != null)
                {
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
                // When the internal name does not match a source column, StaticName is tried next,
                // both raw and in XmlConvert-encoded form. This covers source names that hold
                // characters which get encoded, for example a space that becomes _x0020_.
                if (!fieldsNotInList.Contains(field.InternalName))
                {
                    var encodedFieldsNotInList = fieldsNotInList.Select(x => XmlConvert.EncodeName(x));
                    if (!fieldsNotInList.Contains(field.StaticName) && !encodedFieldsNotInList.Contains(field.StaticName))
                        extractedFieldsNotInList.Add(field.InternalName);
                    else
                    {
                        string listFieldValue;
                        bool isContainKey = false;
                        bool encodedOrDecodedKeyFound = false;
                        var decodedName = XmlConvert.DecodeName(field.StaticName);

                        isContainKey = listFields.TryGetValue(field.StaticName, out listFieldValue);
                        // When the raw StaticName is not a key, its XML-decoded form is tried.
                        // encodedOrDecodedKeyFound records which form matched, so the right entry
                        // is removed below.
                        if (listFieldValue == null && !isContainKey)
                        {
                            isContainKey = listFields.TryGetValue(decodedName, out listFieldValue);
                            if (isContainKey)
                            {
                                encodedOrDecodedKeyFound = true;
                            }
                        }

                        // A name match whose title differs is treated as a different column. The
                        // content type column is then queued for removal and the source column
                        // stays queued for adding.
                        if (isContainKey && !field.Title.Equals(listFieldValue))
                            extractedFieldsNotInList.Add(field.InternalName);
                        else
                        {
                            // A StaticName that matched only in encoded form is in neither key
                            // form, so IndexOf returns -1 and RemoveAt throws
                            // ArgumentOutOfRangeException.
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
                // A renamed content type is matched in the column mappings by its name before
                // renaming, since the mappings hold the names as they were. If several original
                // names map to the same new name, only the first is used.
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
                                matchingContentType = ctNamesList.Any(ctName => ctName.Equals(originalCTName[0]));
                            }
                            else
                            {
                                matchingContentType = ctNamesList.Any(ctName => ctName.Equals(contentTypeName));
                            }

                            if (matchingContentType)
                            {
                                var fieldList = FindDictionaryKeyByValue(fields, keyValue.Value);
                                if (fieldList != null && fieldList.Count > 0)
                                {
                                    foreach (string field in fieldList)
                                    {
                                        // Unlike AddRemoveListContentTypeFields, this compares the
                                        // internal name to the mapped key (the column name) rather
                                        // than to the title.
                                        if (!field.Equals(keyValue.Key))
                                        {
                                            if (!extractedFieldsNotInList.Contains(field))
                                            {
                                                extractedFieldsNotInList.Add(field);
                                            }
                                        }
                                    }

                                }
                                if (!fieldsNotInList.Contains(keyValue.Key))
                                {
                                    fieldsNotInList.Add(keyValue.Key);
                                }
                            }
                        }
                        else
                        {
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
                if (duplicateTitleField != null &&  duplicateTitleField.Count > 0)
                {
                    fieldsNotInList = fieldsNotInList.Except(duplicateTitleField).ToList();
                }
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
            // Returns every key whose value equals val, in enumeration order, using ordinal string
            // comparison. The result is never null and is empty when nothing matches.
            return dictionary.Where(kvp => kvp.Value == val).Select(kvp => kvp.Key).ToList();
        }

        // this will return list of fields that needs to be removed from the FieldsNotInList
        private List<string> GetDuplicateTitleListFields(Dictionary<string, string> sourceFields, List<string> fieldsToAdd, Dictionary<string, string> addedProperty)
        {
            var duplicateTitle = new List<string>();
            // Any exception returns the duplicates found so far rather than failing the whole
            // add/remove step. A null addedProperty reaches this catch when fieldsToAdd is not
            // empty.
            try{
                foreach (var logicalName in fieldsToAdd)
                {
                    bool thereAreNoEncoding = false;
                    string decodedName = XmlConvert.DecodeName(logicalName);

                    // A name that is not a key in sourceFields is retried in XML-decoded form. A
                    // name found in neither form is skipped.
                    if (!sourceFields.ContainsKey(logicalName))
                    {
                        if (!sourceFields.ContainsKey(decodedName))
                        {
                            continue;
                        }

                        thereAreNoEncoding = true;
                    }

                    var title = sourceFields[thereAreNoEncoding ? decodedName : logicalName];

                    if (addedProperty.ContainsValue(title))
                    {
                        var columnNamesList = FindDictionaryKeyByValue(addedProperty, title);
                        if (columnNamesList != null && columnNamesList.Count > 0)
                        {
                            for (int i = 0; i < columnNamesList.Count; i++)
                            {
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

    }
}
