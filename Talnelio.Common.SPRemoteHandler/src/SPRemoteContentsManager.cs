/*
 * Creates content types on a remote SharePoint site and its lists, and reconciles them with the
 * types the server already holds. AddContentTypesToSite reads the site's content types, queues
 * unknown ones for creation and renames clones of same-named types with a different parent,
 * recording the renames in the shared _renamedCT dictionary. AddContentTypesToList reads a list's
 * content types, calls AddContentTypeToList when some are missing, re-reads them, and then adds
 * leftover properties as fields to mapped content types. AddContentTypeToList applies the renames
 * held in _renamedCT, so renames from AddContentTypesToSite reach a list only when that call runs
 * first. AddPropertiesToDefaultView passes default-view property names to an overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Log = Talnelio.Common.Log;

namespace Talnelio.Common.SPRemoteHandler
{
	public partial class SPRemoteContentsManager : SPSRemoteServiceContentsManager, ISPRemoteContentsManager
    {
		public bool UploadInfoPathTemplate(SPList list, InfoPathTemplate infoPathTemplate, InfoPathTemplateHandling templateHandlingOption)
        {
            throw new NotImplementedException("UploadInfoPathTemplate not implemented");
        }

        public bool DownloadDocumentVersion(Item listItem, string tempFilePath)
        {
            throw new NotImplementedException("DownloadDocumentVersion not implemented");
        }

        public bool DownloadAttachment(Item listItem, FileDetails attachment, string attachmentPath)
        {
            throw new NotImplementedException("DownloadAttachment not implemented");
        }

        public void AddPropertiesToDefaultView(SPList listToCreate, PropertyCollection properties)
        {
            try
            {
                // Collects the OrigName of every property flagged DefaultView; these names are
                // what the overload adds to the list's default view.
                var orgNames = properties.Where(p => p.DefaultView).Select(p => p.OrigName).ToList();
                // With no flagged properties, no remote call is made at all.
                if (orgNames.Count == 0)
                {
                    return;
                }
                var siteUrl = listToCreate.ParentSite.Url;
                AddPropertiesToDefaultView(siteUrl, listToCreate.Guid, orgNames, listToCreate.Views);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so a view problem does not stop the caller's
                // list creation.
                LogWriteLine("Fail to add properties to default view.", ex);
            }
        }

        public void AddContentTypesToSite(Site site, List<SPContentTypeData> siteContentTypes)
        {
            //Use the same _renamedCT to add/modify content type to avoid repetitive modification of contentType
            GetSiteContentTypesRequest webContentTypesRequest = new GetSiteContentTypesRequest { Url = site.Url };
            // Snapshot of the content types already on the site; the name lookup below and the
            // final site.ContentTypes both come from it.
            GetContentTypesResponse webContentTypes = GetAllSiteContentTypes(webContentTypesRequest);
            // Reset on every call, so renames recorded by an earlier call are dropped before this
            // site is processed.
            _renamedCT = new Dictionary<string, string>();
            var existingCTsDict = new Dictionary<string, SPContentTypeData>();
            // The Where filter runs lazily during the loop, so ContainsKey sees entries added
            // earlier in this same loop; with two server types named "Document", only the first is
            // kept.
            foreach (SPContentTypeData ctData in webContentTypes.ContentTypes.Where(ctData => !existingCTsDict.ContainsKey(ctData.Name)))
            {
                existingCTsDict.Add(ctData.Name, ctData);
            }
            CreateContentTypesRequest addWebCTRequest = new CreateContentTypesRequest {Url = site.Url, ContentTypes = new List<SPContentTypeData>()};

            foreach (var ctData in siteContentTypes)
            {
                // Types the Site object already lists by name are skipped entirely and keep their
                // current Id.
                if (!site.ContentTypes.Any(n => n.Name == ctData.Name))
                {
                    SPContentTypeData existingCTData;

                    if (!existingCTsDict.TryGetValue(ctData.Name, out existingCTData))
                    {
                        // Unknown on the server, so the local definition is queued unchanged.
                        addWebCTRequest.ContentTypes.Add(ctData);
                    }
                    else
                    {
                        // Same name but a different parent: a renamed clone is queued, and the
                        // original ctData object itself keeps its name.
                        if (ctData.ParentContentTypeId != null && !existingCTData.ParentContentTypeId.Equals(ctData.ParentContentTypeId))
                        {
                            SPContentTypeData ctRenamed = SPContentTypeData.RenameContentType((SPContentTypeData)ctData.Clone(), existingCTsDict, ref _renamedCT);
                            // A null result from RenameContentType means nothing is queued for
                            // this type.
                            if (ctRenamed != null)
                            { 
                                addWebCTRequest.ContentTypes.Add(ctRenamed);
                            }
                        }
                        // Whether or not a clone was queued, the local definition takes the
                        // server's Id and parent, so later list work refers to the type already on
                        // the site.
                        ctData.Id = existingCTData.Id;
                        ctData.ParentContentTypeId = existingCTData.ParentContentTypeId;
                    }
                }
            }

            // When nothing was queued, no request is sent and site.ContentTypes keeps its old
            // value.
            if (addWebCTRequest.ContentTypes.Count > 0)
            {
                LogER("Adding Content Types to Site '{0}'.", site.Url);
                try
                {
                    CreateContentTypesResponse addWebCTResponse = AddContentTypesToSite(addWebCTRequest);
                    // The created types are merged with the earlier snapshot, so site.ContentTypes
                    // ends up holding both new and pre-existing types.
                    addWebCTResponse.ContentTypes.AddRange(webContentTypes.ContentTypes);
                    site.ContentTypes = addWebCTResponse.ContentTypes.ToArray();
                    // Individual failures are only logged; the types that did succeed stay in
                    // site.ContentTypes.
                    foreach (var response in addWebCTResponse.FailedContentTypes)
                    {
                        LogERError("Failed adding ContentType '{0}' to Site '{1}'. Error: '{2}'", response.Key, site.Url, response.Value);
                    }
                }
                catch (Exception ex)
                {
                    // A failure of the whole request is logged, and site.ContentTypes is left as
                    // it was before the call.
                    LogERError("Failed adding ContentTypes to Site '{0}'.", site.Url, ex);
                }
            }
        }

        public void AddContentTypesToList(SPList list, bool isNewlyCreatedList, Dictionary<string, string> mappedCTDictionary, Dictionary<string, List<string>> mappedCTFields, string sourceInfoStoreType)
        {
            // Lists that are null, do not support content types or carry no content type
            // collection are left untouched.
            if (list != null && list.SupportContentType && list.ContentTypes != null)
            {
                var listContentTypesRequest = new GetListContentTypesRequest { ListId = list.Guid, Url = list.ParentSite.Url };
                var listContentTypesResonse = GetAllListContentTypes(listContentTypesRequest);
                var existingCTsDict = listContentTypesResonse.ContentTypes.ToDictionary(contentType => contentType.Name, contentType => contentType);
                // The add path runs only when at least one local content type name is missing from
                // the server list.
                if (list.ContentTypes.Any(ctName => !existingCTsDict.ContainsKey(ctName.Name)))
                {
                    foreach(SPContentTypeData chkCT in listContentTypesResonse.ContentTypes)
                    {
                        // FindIndex gives -1 for server types with no local counterpart, and the
                        // check below skips those.
                        int chkCTIndex = list.ContentTypes.ToList().FindIndex(ct => ct.Name.Equals(chkCT.Name));

                        // When the server copy has more fields, the local copy takes the server's
                        // field list, so AddContentTypeToList works with the larger set.
                        if (chkCTIndex >= 0 && chkCT.Fields.Count > list.ContentTypes[chkCTIndex].Fields.Count)
                        {
                            list.ContentTypes[chkCTIndex].Fields = chkCT.Fields;
                        }
                    }
                    // Not all listed contentTypes found on the list. Adding to list using default methods.
                    AddContentTypeToList(list, isNewlyCreatedList, GetUpdatedPropertyName(list.Url), null, mappedCTDictionary, null);
                    // Re-read after adding, so the lookups below also see the content types just
                    // created.
                    listContentTypesResonse = GetAllListContentTypes(listContentTypesRequest);
                    existingCTsDict = listContentTypesResonse.ContentTypes.ToDictionary(contentType => contentType.Name, contentType => contentType);
                }
                // This branch handles lists for which missing properties were auto-added; the else
                // branch further down covers the case with none.
                if (mappedCTDictionary != null && mappedCTDictionary.Count > 0 && AddedMissingProperties != null && AddedMissingProperties.Count > 0)
                {
                    if (mappedCTFields != null && mappedCTFields.Count > 0)
                    {
                        List<string> missingProperties = AddedMissingProperties.Keys.ToList();
                        if (Options.OptionDeleteAutoCreatedProperties)
                        {
                            // An empty content type name passed here selects the list's default
                            // content type.
                            DeleteExtraFieldsFromDefaultCT(list.ParentSite.Url, list.Guid.ToString(), string.Empty, missingProperties);
                        }

                        if (list.BaseType == SPBaseType.DiscussionBoard)
                        {
                            // Discussion boards are also cleaned from their "Message" content
                            // type.
                            DeleteExtraFieldsFromDefaultCT(list.ParentSite.Url, list.Guid.ToString(), "Message", missingProperties);
                        }

                        foreach (KeyValuePair<string, string> ctPair in mappedCTDictionary)
                        {
                            SPContentTypeData updatedContentType;

                            // The lookup uses the mapped target name (the pair's Value), the name
                            // the content type carries on the server.
                            if (mappedCTFields.Count > 0 && existingCTsDict.TryGetValue(ctPair.Value, out updatedContentType))
                            {
                                List<string> ctFields;

                                if (mappedCTFields.TryGetValue(ctPair.Value, out ctFields) && ctFields != null)
                                {
                                    var renamedFieldCtContDev = new Dictionary<string, string>();

                                    if (RenamedListColumns.Count > 0)
                                    {
                                        // Old column names in ctFields are swapped for their
                                        // XML-decoded new names, and decoded-to-encoded pairs are
                                        // kept for later; for example, a NewName of "My_x0020_Col"
                                        // enters ctFields as "My Col", with "My Col" mapped to
                                        // "My_x0020_Col".
                                        foreach (RenamedListCol namedColumn in RenamedListColumns.Where(namedColumn => ctFields.Contains(namedColumn.OldName)))
                                        {
                                            string namedColDecEncName = XmlConvert.DecodeName(namedColumn.NewName);
                                            ctFields.Remove(namedColumn.OldName);
                                            ctFields.Add(namedColDecEncName);
                                            if (!renamedFieldCtContDev.ContainsKey(namedColDecEncName))
                                            {
                                                renamedFieldCtContDev.Add(namedColDecEncName, namedColumn.NewName);
                                            }
                                        }
                                    }
                                    // get same field for CT available on targetSC.
                                    List<string> updatedSchemaFields = updatedContentType.Fields.Select(n => n.InternalName).ToList();
                                    //find out extraFields added in site content type other than mainSC. 
                                    List<string> extraFields = ctFields.Except(updatedSchemaFields).ToList();

                                    // Only visible list properties are candidates for adding to
                                    // the content type.
                                    List<string> listProperties = list.Properties.Where(m => !m.Hidden).Select(n => n.Name).ToList();

                                    if (RenamedListColumns.Count > 0)
                                    {
                                        // For renamed columns of this list whose new name is a
                                        // visible property, the old name in extraFields is
                                        // replaced by the new one.
                                        foreach (RenamedListCol field in RenamedListColumns.Where(field => extraFields.Contains(field.OldName) && listProperties.Contains(field.NewName) && field.ListName.Equals(list.Url)))
                                        {
                                            extraFields.Remove(field.OldName);
                                            extraFields.Add(field.NewName);
                                        }
                                    }

                                    // This match is case-sensitive, unlike the one in the else
                                    // branch below.
                                    List<string> add = extraFields.Where(listProperties.Contains).ToList();
                                    // Decoded names are swapped back to their encoded form; Add
                                    // runs even when Remove finds nothing, so every collected
                                    // rename is appended.
                                    foreach (var renamedCT in renamedFieldCtContDev)
                                    {
                                        add.Remove(renamedCT.Key);
                                        add.Add(renamedCT.Value);
                                    }
                                    AddMissingPropertiesFieldToMappedCT(list.ParentSite.Url, list.Guid.ToString(), ctPair.Value, add);
                                }
                            }
                        }
                    }
                }
                else if(mappedCTDictionary != null)
                {
                    foreach (KeyValuePair<string, string> ctPair in mappedCTDictionary)
                    {
                        SPContentTypeData updatedCT;
                        if (mappedCTFields.Count > 0 && existingCTsDict.TryGetValue(ctPair.Value, out updatedCT))
                        {
                            List<string> ctFields;
                            if (mappedCTFields.TryGetValue(ctPair.Value,out ctFields) && ctFields != null)
                            {
                                List<string> updatedSchemaFields = updatedCT.Fields.Select(n => n.InternalName).ToList();
                                List<string> extraFields = ctFields.Except(updatedSchemaFields).ToList();
                                List<string> propertyNameInList = list.Properties.Where(m => !m.Hidden).Select(n => n.Name).ToList().Where(s => extraFields.Contains(s, StringComparer.CurrentCultureIgnoreCase)).ToList();
                                // Avoids a remote call when no matching property exists.
                                if (propertyNameInList.Count > 0)
                                {
                                    AddMissingPropertiesFieldToMappedCT(list.ParentSite.Url, list.Guid.ToString(), ctPair.Value, propertyNameInList);
                                }
                            }
                        }
                    }
                }
            }
        }

        #region ContentType

        private void AddContentTypeToList(SPList listToCreate, bool isNewlyCreatedList, Dictionary<string, string> addedProperty, GetContentTypesResponse originalCTs, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> mappedCTObject)
        {
            // Maps each auto-added property name to the local content types whose fields hold it,
            // joined by "~"; a property "Region" found in "Invoice" and "Order" maps to
            // "Invoice~Order".
            Dictionary<string, string> missingPropertiesForMappingCT = new Dictionary<string, string>();
            //create dictionary of AddedProperty and ctName added in Field.
            GetListContentTypesRequest listContentTypesRequest = new GetListContentTypesRequest { ListId = listToCreate.Guid, Url = listToCreate.ParentSite.Url };
            GetContentTypesResponse listContentTypesResonse = GetAllListContentTypes(listContentTypesRequest);
            var newCTsDict = new Dictionary<string, SPContentTypeData>();
            // Remains true only while no local content type matches one already on the server
            // list; it gates the default-type cleanup after the loop.
            var spdOrigNamesBag = new bool?(true);
            var existingCTsDict = listContentTypesResonse.ContentTypes.ToDictionary(contentType => contentType.Name, contentType => contentType);
            if (addedProperty != null && addedProperty.Count > 0)
            {
                foreach (var propertyName in addedProperty.Keys)
                {
                    foreach (var listContentType in listToCreate.ContentTypes)
                    {
                        for (var ctFieldIndex = 0; ctFieldIndex < listContentType.Fields.Count; ctFieldIndex++)
                        {
                            if (listContentType.Fields[ctFieldIndex].InternalName.Equals(propertyName))
                            {
                                if (!missingPropertiesForMappingCT.ContainsKey(propertyName))
                                {
                                    missingPropertiesForMappingCT.Add(propertyName, listContentType.Name);
                                }
                                else
                                {
                                    missingPropertiesForMappingCT[propertyName] = missingPropertiesForMappingCT[propertyName] + "~" + listContentType.Name;
                                }
                            }
                        }
                    }
                }
            }
            for (var ctIndex = 0; ctIndex < listToCreate.ContentTypes.Count; ctIndex++)
            {
                var ctData = listToCreate.ContentTypes[ctIndex];
                // Mapped content types without an "Attachments" field that already exist on the
                // list are kept as they are.
                if (mappedCTsName != null && mappedCTsName.ContainsKey(ctData.Name) && !ctData.Fields.Any(m=>m.InternalName == "Attachments"))
                {
                    if (existingCTsDict.ContainsKey(ctData.Name))
                    {
                        newCTsDict.Add(ctData.Name, ctData);
                        // Such a type is dropped from the local order when the server's order does
                        // not contain it.
                        if (!listContentTypesResonse.ContentTypeOrder.Contains(ctData.Name))
                        {
                            listToCreate.ContentTypeOrder.Remove(ctData.Name);
                        }
                        continue;
                    }
                }
                // A rename recorded at site level is written both into the Name attribute of
                // SchemaXml and into ctData.Name, so the server lookup below uses the new name.
                if (_renamedCT != null && _renamedCT.Count > 0)
                {
                    string name;
                    if (_renamedCT.TryGetValue(ctData.Name, out name))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(ctData.SchemaXml);
                        if (doc.DocumentElement != null && doc.DocumentElement.Attributes["Name"] != null)
                        {
                            doc.DocumentElement.Attributes["Name"].Value = name;
                        }
                        ctData.Name = name;
                        ctData.SchemaXml = doc.InnerXml;
                    }
                }
                SPContentTypeData fetchedContentType;
                if (existingCTsDict.TryGetValue(ctData.Name, out fetchedContentType))
                {
                    // At least one local type matched a server type, so the cleanup guarded by
                    // spdOrigNamesBag is skipped.
                    spdOrigNamesBag = false;
                    // With the option off and original types given, only discussion boards and
                    // surveys are cleaned against those originals; if the option is on or no
                    // originals are given, cleaning uses the list's current types.
                    if (!Options.OptionDeleteAutoCreatedProperties && (originalCTs != null))
                    {
                        if (listToCreate.BaseType == SPBaseType.DiscussionBoard || listToCreate.BaseType == SPBaseType.Survey)
                        {
                            RemoveExtraColumnsAddedOnListDefaultItem(originalCTs, ctData, listToCreate, addedProperty);
                        }
                    }
                    else
                    {
                        RemoveExtraColumnsAddedOnListDefaultItem(listContentTypesResonse, ctData, listToCreate, addedProperty);
                    }
                    // The local definition takes the server's Id and parent so later updates
                    // address the existing list content type.
                    ctData.Id = fetchedContentType.Id;
                    ctData.ParentContentTypeId = fetchedContentType.ParentContentTypeId;
                    // The read-only and sealed flags are pushed in a separate call, and only when
                    // either one is set.
                    if (listToCreate.ContentTypes[ctIndex].ReadOnly || listToCreate.ContentTypes[ctIndex].Sealed)
                    {
                        UpdateReadOnlyAndSealedPropertyOfListContentType(listToCreate.ParentSite.Url, listToCreate.Guid, listToCreate.ContentTypes[ctIndex].Name, listToCreate.ContentTypes[ctIndex].ReadOnly, listToCreate.ContentTypes[ctIndex].Sealed);
                    }
                    newCTsDict.Add(ctData.Name, ctData);
                }
                else
                {
                    // Recorded before the remote add, so the deletion pass below counts this name
                    // as wanted.
                    newCTsDict.Add(ctData.Name, ctData);
                    try
                    {
                        CheckAndAddIfContentTypeAlreadyCommittedInSite(listToCreate, ctData, ctIndex, addedProperty, missingPropertiesForMappingCT);
                        var ct = listToCreate.Properties.GetPropertyByName("ContentType");
                        // The list's ContentType choice column gains the new name by growing its
                        // array by one slot, unless the name is already a choice.
                        if (ct.Choices != null && !ct.Choices.Contains(ctData.Name))
                        {
                            Array.Resize(ref ct.Choices, ct.Choices.Length + 1);
                            ct.Choices[ct.Choices.Length - 1] = ctData.Name;
                         }
                    }
                    catch (Exception ex)
                    {
                        // Logged and rethrown, so the remaining content types of this list are not
                        // processed.
                        Log.WriteLine("SPRemoteHandler", "Failed adding Content Type '{0}' to List '{1}'.", ctData.Name, listToCreate.Url, ex);
                        // Throwing out, on purpose
                        throw;
                    }
                }
            }
            // Runs only when original types were given and no local type matched a server type.
            if (originalCTs != null && spdOrigNamesBag == true)
            {
                GetListContentTypesRequest listContentTypesReq = new GetListContentTypesRequest { ListId = listToCreate.Guid, Url = listToCreate.ParentSite.Url };
                GetContentTypesResponse ctResponse = GetAllListContentTypes(listContentTypesReq);
                if (ctResponse != null)
                {
                    foreach (var contentType in originalCTs.ContentTypes)
                    {
                        List<SPFieldData> mappedFields = null;
                        // Gathers the fields of every local content type in mappedCTObject that
                        // maps onto this original type; the value stays null when none maps to it.
                        if (mappedCTsName != null && mappedCTsName.ContainsValue(contentType.Name))
                        {
                            mappedFields = new List<SPFieldData>();
                            foreach (
                                var mappedCT in mappedCTsName.Where(mappedCt => mappedCt.Value.Equals(contentType.Name)))
                            {
                                foreach (
                                    var field in
                                    mappedCTObject.Where(cTData => cTData.Name.Equals(mappedCT.Key)))
                                {
                                    mappedFields.AddRange(field.Fields);
                                }
                            }
                        }

                        RemoveOnlyExtraColumnsFromDefaultCT(ctResponse, contentType, listToCreate, addedProperty, mappedFields);
                    }
                }
            }
            // Unwanted types are removed only from lists created in this run, and only with the
            // delete option on.
            if (Options.OptionDeleteAutoCreatedProperties && isNewlyCreatedList)
            {
                // The source store type is compared without regard to case against "SPS2003",
                // "SPS2007" and "SPS2010".
                if (listToCreate.SourceXml != null && (string.Compare(listToCreate.SourceXml.SourceInfoStoreType, "SPS2003", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(listToCreate.SourceXml.SourceInfoStoreType, "SPS2007", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(listToCreate.SourceXml.SourceInfoStoreType, "SPS2010", StringComparison.OrdinalIgnoreCase) == 0))
                {
                    var deleteCtIds = new List<string>();
                    foreach (var contentType in listContentTypesResonse.ContentTypes)
                    {
                        // A server type that was neither kept nor added is queued for deletion and
                        // also removed from the local types, the order and the ContentType
                        // choices.
                        if (!newCTsDict.ContainsKey(contentType.Name))
                        {
                            deleteCtIds.Add(contentType.Id);
                            // Walks backwards and stops after the first match, so one local entry
                            // is removed for each server type.
                            for (var ct = listToCreate.ContentTypes.Count - 1; ct >= 0; ct--)
                            {
                                if (listToCreate.ContentTypes[ct].Name == contentType.Name)
                                {
                                    listToCreate.ContentTypes.Remove(listToCreate.ContentTypes[ct]);
                                    listToCreate.ContentTypeOrder.Remove(contentType.Name);
                                    var listContentTypeProperty = listToCreate.Properties.GetPropertyByName("ContentType");
                                    var arrayCTList = listContentTypeProperty.Choices.ToList();
                                    arrayCTList.Remove(contentType.Name);
                                    listToCreate.Properties.GetPropertyByName("ContentType").Choices = arrayCTList.ToArray();
                                    break;
                                }
                            }
                        }
                    }
                    // All unwanted types are deleted with a single call.
                    if (deleteCtIds.Count > 0)
                    {
                        DeleteContentType(listToCreate, deleteCtIds);
                    }
                }
                // Ordering is rearranged only for lists built by these two source generators.
                if (listToCreate.SourceXml is CalneNia.SPS2003BaseListSourceXmlGenerator || listToCreate.SourceXml is CalneNia.SPS2003FolderSourceXmlGenerator)
                {
                    ArrangeContentTypeOrdering(listToCreate);
                }
            }
        }

        #endregion
	}
}
