/*
 * Downloads a document version to a local file, adds properties to a list's default view, and
 * aligns the content types of a local site or list model with what the server already holds.
 * AddContentTypesToSite creates the site content types the server lacks. It resets and fills
 * _renamedCT, which AddContentTypeToList later reads, so site-level renames reach list content
 * types only if the site call ran first on this instance. AddContentTypesToList sends missing
 * content types through AddContentTypeToList, reads the server again, then adds missing fields to
 * mapped content types. Both paths change the local model in place: ids, fields, choices and
 * ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;

using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using System.Xml;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Microsoft.SharePoint.Client.Taxonomy;
using HtmlAgilityPack;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RestSharp;
using Talnelio.Common;
using Talnelio.Common.PnPCoreHandler;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        public bool UploadInfoPathTemplate(Talnelio.Common.SPS2003Handler.SPList list, Talnelio.Common.SPS2003Handler.InfoPathTemplate infoPathTemplate, InfoPathTemplateHandling templateHandlingOption)
        {
            throw new NotImplementedException("UploadInfoPathTemplate not implemented");
        }

        /// <summary>The item's version (its label, e.g. "2.0", is version id 2 * 512) downloaded from its web into the file.</summary>
        public bool DownloadDocumentVersion(Talnelio.Common.SPS2003Handler.Item listItem, string tempFilePath)
        {
            // Version.Parse needs at least two parts, so a label such as "3" throws. A label of
            // "2.3" gives version id 2 * 512 + 3 = 1027.
            var label = System.Version.Parse(listItem.Version);
            // The using blocks dispose both the remote stream and the local file. A non-numeric
            // item id makes int.Parse throw before any request is sent.
            using (var content = DownloadDocumentVersion(new Talnelio.Common.SPS2007Handler.DownloadDocumentRequest { WebUrl = listItem.List.ParentSite.Url, ListId = listItem.List.Guid,
                ItemId = int.Parse(listItem.Id), VersionId = label.Major * 512 + label.Minor }).RemoteFileStream)
            using (var file = System.IO.File.Create(tempFilePath))
                content.CopyTo(file);
            // Every failure surfaces as an exception, so true is the only value this method
            // returns.
            return true;
        }

        public bool DownloadAttachment(Talnelio.Common.SPS2003Handler.Item listItem, FileDetails attachment, string attachmentPath)
        {
            throw new NotImplementedException("DownloadAttachment not implemented");
        }

        /// <summary>
        /// Any failure is logged and swallowed, so a list still gets created even when its view
        /// cannot be updated.
        /// </summary>
        public void AddPropertiesToDefaultView(SPList listToCreate, PropertyCollection properties)
        {
            try
            {
                // Only properties flagged for the default view are sent, and they go by their
                // original names.
                var fieldsToAdd = properties.Where(p => p.DefaultView).Select(p => p.OrigName).ToList();
                // With nothing flagged, the method returns without any server call.
                if (fieldsToAdd.Count == 0)
                {
                    return;
                }
                var url = listToCreate.ParentSite.Url;
                AddPropertiesToDefaultView(url, listToCreate.Guid, fieldsToAdd, listToCreate.Views);
            }
            catch (Exception ex)
            {
                LogWriteLine("Fail to add properties to default view.", ex);
            }
        }

        /// <summary>
        /// Clears _renamedCT for the content types handled by this call, then fills it.
        /// AddContentTypeToList later applies those renames to list content types.
        /// </summary>
        public void AddContentTypesToSite(Talnelio.Common.SPS2003Handler.Site site, List<SPContentTypeData> siteContentTypes)
        {
            var req = new GetSiteContentTypesRequest() { Url = site.Url };

            var existingCT = GetAllSiteContentTypes(req);

            _renamedCT = new Dictionary<string, string>();
            var existingCTsDict = new Dictionary<string, SPContentTypeData>();

            // When the server returns the same name twice, only the first content type is kept.
            // The Where clause checks the dictionary lazily, as it is being filled.
            foreach (var c in existingCT.ContentTypes.Where(ctData => !existingCTsDict.ContainsKey(ctData.Name)))
            {
                existingCTsDict.Add(c.Name, c);

            }

            var ctReq = new CreateContentTypesRequest() { Url = site.Url, ContentTypes = new List<SPContentTypeData>() };

            foreach (var ctData in siteContentTypes)
            {
                // Content types the local site model already carries by name are skipped
                // completely: they are neither created nor given server ids.
                if (site.ContentTypes.Any(n => n.Name == ctData.Name))
                {
                    continue;
                }

                SPContentTypeData orgCt;
                // A name the server lacks is queued for creation unchanged.
                if (!existingCTsDict.TryGetValue(ctData.Name, out orgCt))
                {
                    ctReq.ContentTypes.Add(ctData);
                    continue;
                }

                // The name exists on the server but under a different parent. A renamed clone is
                // queued and the rename is recorded in _renamedCT. The original entry still takes
                // the server's id below.
                if (ctData.ParentContentTypeId != null && !orgCt.ParentContentTypeId.Equals(ctData.ParentContentTypeId))
                {
                    var renameSpCtData = SPContentTypeData.RenameContentType((SPContentTypeData)ctData.Clone(), existingCTsDict, ref _renamedCT);
                    if (renameSpCtData != null)
                    {
                        ctReq.ContentTypes.Add(renameSpCtData);
                    }
                }
                // Whether or not it was renamed, the local entry takes the server's id and parent,
                // so later lookups point at the content type that already exists.
                ctData.Id = orgCt.Id;
                ctData.ParentContentTypeId = orgCt.ParentContentTypeId;
            }

            // When nothing needs creating, the method returns before logging and before replacing
            // site.ContentTypes.
            if (ctReq.ContentTypes.Count <= 0) return;

            LogER("Adding Content Types to Site '{0}'.", site.Url);

            try
            {
                var res = AddContentTypesToSite(ctReq);
                // The site model ends up holding the newly created content types followed by every
                // content type that was already on the server.
                res.ContentTypes.AddRange(existingCT.ContentTypes); // Append all succeeded and previous existing.
                site.ContentTypes = res.ContentTypes.ToArray();
                foreach (var failedCt in res.FailedContentTypes)
                {
                    LogERError("Failed adding ContentType '{0}' to Site '{1}'. Error: '{2}'", failedCt.Key, site.Url, failedCt.Value);
                }
            }
            catch (Exception ex)
            {
                // If the call throws, site.ContentTypes keeps its earlier value.
                LogERError("Failed adding ContentTypes to Site '{0}'.", site.Url, ex);
            }
        }

        /// <summary>
        /// Does nothing for a null list, a list without content type support, or a list whose
        /// ContentTypes is null.
        /// </summary>
        public void AddContentTypesToList(SPList list, bool isNewlyCreatedList, Dictionary<string, string> mappedCTDictionary, Dictionary<string, List<string>> mappedCTFields, string sourceInfoStoreType)
        {
            if ((list == null) || !list.SupportContentType || (list.ContentTypes == null))
            {
                return;
            }

            var req = new GetListContentTypesRequest() { ListId = list.Guid, Url = list.ParentSite.Url };

            var existingCT = GetAllListContentTypes(req);

            // ToDictionary throws if two content types on the list share a name.
            var existingCTsDict = existingCT.ContentTypes.ToDictionary(contentType => contentType.Name, contentType => contentType);

            // The add step only runs when at least one local content type is missing from the
            // server.
            if (list.ContentTypes.Any(ctName => !existingCTsDict.ContainsKey(ctName.Name)))
            {
                foreach (var chkCT in existingCT.ContentTypes)
                {
                    // For each name found on both sides, the local entry takes the server's field
                    // set when the server's set is larger. For example, 8 server fields replace 5
                    // local ones, so the add step works on the richer set.
                    var matchIndex = list.ContentTypes.ToList().FindIndex(ct => ct.Name.Equals(chkCT.Name));
                    if (matchIndex >= 0 && chkCT.Fields.Count > list.ContentTypes[matchIndex].Fields.Count)
                    {
                        list.ContentTypes[matchIndex].Fields = chkCT.Fields;
                    }
                }

                // No original content types and no mapped objects are passed, so the cleanup step
                // in AddContentTypeToList is skipped.
                AddContentTypeToList(list, isNewlyCreatedList, GetUpdatedPropertyName(list.Url), null, mappedCTDictionary, null);
                // The server is read again so the dictionary includes the content types that were
                // just added.
                existingCT = GetAllListContentTypes(req);
                existingCTsDict = existingCT.ContentTypes.ToDictionary(contentType => contentType.Name, contentType => contentType);
            }




            // This branch runs only when the earlier steps auto-created properties and a content
            // type mapping is present.
            if (mappedCTDictionary != null && mappedCTDictionary.Count > 0 && AddedMissingProperties != null && AddedMissingProperties.Count > 0)
            {
                if (mappedCTFields != null && mappedCTFields.Count > 0)
                {
                    var addedMissingPropsList = AddedMissingProperties.Keys.ToList();
                    // An empty content type name targets the list's default content type.
                    // Discussion boards get the same cleanup on their "Message" content type.
                    if (Options.OptionDeleteAutoCreatedProperties)
                    {
                        DeleteExtraFieldsFromDefaultCT(list.ParentSite.Url, list.Guid.ToString(), string.Empty, addedMissingPropsList);
                    }

                    if (list.BaseType == SPBaseType.DiscussionBoard)
                    {
                        DeleteExtraFieldsFromDefaultCT(list.ParentSite.Url, list.Guid.ToString(), "Message",
                            addedMissingPropsList);
                    }
                    foreach (var mapCTNames in mappedCTDictionary)
                    {
                        SPContentTypeData ctObject;
                        // Mappings whose target content type is not on the list, or which have no
                        // field list, are skipped.
                        if (mappedCTFields.Count <= 0 || !existingCTsDict.TryGetValue(mapCTNames.Value, out ctObject))
                        {
                            continue;
                        }

                        // ctFields points to the list held inside mappedCTFields, so the renames
                        // below change the caller's data too.
                        if (!mappedCTFields.TryGetValue(mapCTNames.Value, out List<string> ctFields) || ctFields == null)
                        {
                            continue;
                        }

                        var oldAndNewField = new Dictionary<string, string>();
                        if (RenamedListColumns.Count > 0)
                        {
                            // Each renamed column found under its old name is replaced by its
                            // decoded new name. For example, "My_x0020_Col" becomes "My Col". The
                            // pair decoded to encoded is kept so it can be swapped back before
                            // sending.
                            foreach (var namedColumn in
                                RenamedListColumns.Where(namedColumn => ctFields.Contains(namedColumn.OldName)))
                            {
                                var oldColumnName = XmlConvert.DecodeName(namedColumn.NewName);
                                ctFields.Remove(namedColumn.OldName);
                                ctFields.Add(oldColumnName);

                                if (!oldAndNewField.ContainsKey(oldColumnName))
                                {
                                    oldAndNewField.Add(oldColumnName, namedColumn.NewName);
                                }
                            }
                        }
                        // Fields the mapping expects but the server content type lacks, compared
                        // by internal name with ordinal string matching.
                        var cTFieldsInternalNames = ctObject.Fields.Select(n => n.InternalName).ToList();
                        var extraFields = ctFields.Except(cTFieldsInternalNames).ToList();
                        var listProperties =
                                list.Properties.Where(m => m.Hidden == false)
                                    .Select(n => n.Name)
                                    .ToList();

                        // For this list only, an old column name becomes its new name when that
                        // new name is a visible list property.
                        if (RenamedListColumns.Count > 0)
                        {
                            foreach (var field in
                               RenamedListColumns.Where(
                                   field =>
                                       extraFields.Contains(field.OldName) &&
                                       listProperties.Contains(field.NewName) &&
                                       field.ListName.Equals(list.Url)))
                            {
                                extraFields.Remove(field.OldName);
                                extraFields.Add(field.NewName);
                            }
                        }
                        // Only extra fields that exist as visible list properties are kept. The
                        // decoded names are then swapped back to their encoded form.
                        var missingPropsFields = extraFields.Where(listProperties.Contains).ToList();
                        foreach (var namedField in oldAndNewField)
                        {
                            missingPropsFields.Remove(namedField.Key);
                            missingPropsFields.Add(namedField.Value);
                        }


                        // This call is made even when no missing fields remain.
                        AddMissingPropertiesFieldToMappedCT(list.ParentSite.Url, list.Guid.ToString(),
                            mapCTNames.Value, missingPropsFields);
                    }
                }
            }
            else if (mappedCTDictionary != null)
            {
                // Used when no properties were auto-created. Each mapping whose target content
                // type exists on the list is handled here.
                foreach (var mapCT in mappedCTDictionary.Where(mapCT => mappedCTFields.Count > 0 && existingCTsDict.ContainsKey(mapCT.Value)))
                {
                    if (mappedCTFields.TryGetValue(mapCT.Value, out List<string> ctFields) && ctFields != null)
                    {
                        var cTFieldsInternalNames = existingCTsDict[mapCT.Value].Fields.Select(n => n.InternalName).ToList();
                        var extraFields = ctFields.Except(cTFieldsInternalNames).ToList();

                        // Visible list properties that match an extra field, ignoring case. This
                        // differs from the exact matching in the branch above.
                        var listProperties =
                                list.Properties.Where(m => m.Hidden == false)
                                    .Select(n => n.Name)
                                    .ToList()
                                    .Where(s => extraFields.Contains(s, StringComparer.CurrentCultureIgnoreCase))
                                    .ToList();

                        // Unlike the branch above, the server call is skipped when nothing
                        // matches.
                        if (listProperties.Count > 0)
                        {
                            AddMissingPropertiesFieldToMappedCT(list.ParentSite.Url, list.Guid.ToString(),
                                mapCT.Value, listProperties);
                        }
                    }
                }
            }



        }

        /// <summary>
        /// Matches each local content type with the server's by name. Existing ones take the
        /// server's id and flags, new ones are added. Content types found only on the server may be
        /// deleted.
        /// </summary>
        private void AddContentTypeToList(SPList listToCreate, bool isNewlyCreatedList, Dictionary<string, string> addedProperty, GetContentTypesResponse originalCTs, Dictionary<string, string> mappedCTsName, List<SPContentTypeData> mappedCTObject)
        {
            // Maps each auto-added property name to the local content types that contain it,
            // joined with "~". For example, a field in "Doc" and "Memo" gives "Doc~Memo". A
            // content type holding the field twice appears twice.
            var addedDuplicatedPropertiesCTs = new Dictionary<string, string>();

            if (addedProperty != null && addedProperty.Count > 0)
            {
                foreach (var dupProp in addedProperty.Keys)
                {
                    foreach (var dupCts in listToCreate.ContentTypes)
                    {
                        for (var index = 0; index < dupCts.Fields.Count; index++)
                        {
                            if (dupCts.Fields[index].InternalName.Equals(dupProp))
                            {

                                if (!addedDuplicatedPropertiesCTs.ContainsKey(dupProp))
                                {
                                    addedDuplicatedPropertiesCTs.Add(dupProp, dupCts.Name);
                                }
                                else
                                {
                                    addedDuplicatedPropertiesCTs[
                                        dupProp] = addedDuplicatedPropertiesCTs[dupProp] + "~" +
                                                   dupCts.Name;
                                }

                            }
                        }
                    }
                }
            }

            // This snapshot is taken before any additions, so content types added during this call
            // are never chosen for deletion below.
            var req = new GetListContentTypesRequest() { ListId = listToCreate.Guid, Url = listToCreate.ParentSite.Url };
            var existingCT = GetAllListContentTypes(req);
            var newCtFound = new Dictionary<string, SPContentTypeData>();
            var ctIdsToDelete = new List<string>();
            // Becomes false once any local content type already exists on the server. That
            // disables the cleanup of original content types.
            var IsContentTypeNew = true;

            var existingCTsDict =
               existingCT.ContentTypes.ToDictionary(contentType => contentType.Name, contentType => contentType);

            for (var index = 0; index < listToCreate.ContentTypes.Count; index++)
            {
                var ct = listToCreate.ContentTypes[index];
                // A mapped content type with no hidden fields that already exists is only recorded
                // as found. It is dropped from the local order if the server's order lacks it.
                if (mappedCTsName != null && mappedCTsName.ContainsKey(ct.Name))
                {
                    if (!ct.Fields.Any(f => f.Hidden) && existingCTsDict.ContainsKey(ct.Name))
                    {
                        newCtFound.Add(ct.Name, ct);

                        if (!existingCT.ContentTypeOrder.Contains(ct.Name))
                        {
                            listToCreate.ContentTypeOrder.Remove(ct.Name);
                        }
                        continue;
                    }
                }



                // Applies the name given at site level to both the schema root's Name attribute
                // and the model. Matching against the server below then uses the new name.
                if (_renamedCT != null && _renamedCT.Count > 0 && _renamedCT.TryGetValue(ct.Name, out string renamedCtName))
                {
                    var xDoc = new XmlDocument();
                    xDoc.LoadXml(ct.SchemaXml);
                    if (xDoc.DocumentElement != null &&
                           xDoc.DocumentElement.Attributes["Name"] != null)
                    {
                        xDoc.DocumentElement.Attributes["Name"].Value = renamedCtName;
                    }
                    ct.Name = renamedCtName;
                    ct.SchemaXml = xDoc.InnerXml;
                }

                // Adding to newCtFound throws if two local content types end up with the same
                // name.
                if (existingCTsDict.TryGetValue(ct.Name, out SPContentTypeData existingListCT))
                {
                    IsContentTypeNew = false;
                    // When originals are supplied and auto-created properties are kept, extra
                    // columns are removed only for discussion boards and document libraries, based
                    // on the originals. In every other case the server's current content types are
                    // used.
                    if (!Options.OptionDeleteAutoCreatedProperties && originalCTs != null)
                    {
                        if (listToCreate.BaseType == SPBaseType.DiscussionBoard || listToCreate.BaseType == SPBaseType.DocumentLibrary)
                        {
                            RemoveExtraColumnsAddedOnListDefaultItem(originalCTs, ct, listToCreate, addedProperty);
                        }

                    }
                    else
                    {
                        RemoveExtraColumnsAddedOnListDefaultItem(existingCT, ct, listToCreate, addedProperty);
                    }

                    ct.Id = existingListCT.Id;
                    ct.ParentContentTypeId = existingListCT.ParentContentTypeId;
                    // Read-only and sealed flags are sent to the server only when the local
                    // content type sets one of them.
                    if (listToCreate.ContentTypes[index].ReadOnly || listToCreate.ContentTypes[index].Sealed)
                    {
                        UpdateReadOnlyAndSealedPropertyOfListContentType(listToCreate.ParentSite.Url, listToCreate.Guid,
                            listToCreate.ContentTypes[index].Name, listToCreate.ContentTypes[index].ReadOnly,
                            listToCreate.ContentTypes[index].Sealed);
                    }
                    newCtFound.Add(ct.Name, ct);
                }
                else
                {
                    // The entry is recorded before the add is attempted. A failure is logged and
                    // rethrown, which stops processing of the remaining content types.
                    newCtFound.Add(ct.Name, ct);
                    try
                    {
                        CheckAndAddIfContentTypeAlreadyCommittedInSite(listToCreate, ct, index, addedProperty,
                            addedDuplicatedPropertiesCTs);
                        // The new name is appended to the choices of the list's "ContentType"
                        // property, growing the array by one, unless it is already there.
                        var choise = listToCreate.Properties.GetPropertyByName("ContentType");
                        if (choise.Choices != null && !choise.Choices.Contains(ct.Name))
                        {
                            Array.Resize(ref choise.Choices, choise.Choices.Length + 1);
                            choise.Choices[choise.Choices.Length - 1] = ct.Name;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine("SPRemoteHandler", "Failed adding Content Type '{0}' to List '{1}'.", ct.Name,
                            listToCreate.Url, ex);
                        throw;
                    }
                }
            }

            // Runs only when originals are supplied and none of the list's content types already
            // existed on the server.
            if (((originalCTs != null) && IsContentTypeNew))
            {
                var recreateRequest = new GetListContentTypesRequest() { ListId = listToCreate.Guid, Url = listToCreate.ParentSite.Url };

                var recreatedcTs = GetAllListContentTypes(recreateRequest);

                if ((recreatedcTs != null))
                {
                    foreach (var contentType in originalCTs.ContentTypes)
                    {
                        List<SPFieldData> fieldsToAdd = null;
                        // For an original that is a mapping target, the fields of every mapped
                        // source content type pointing at it are gathered. Otherwise fieldsToAdd
                        // stays null.
                        if (mappedCTsName != null && mappedCTsName.ContainsValue(contentType.Name))
                        {
                            fieldsToAdd = new List<SPFieldData>();
                            foreach (var mapKey in mappedCTsName.Where(mappedCt =>
                                mappedCt.Value.Equals(contentType.Name)))
                            {
                                var contentTypeName = mapKey.Key;
                                foreach (var newCT in mappedCTObject.Where(s => s.Name.Equals(contentTypeName)))
                                {
                                    fieldsToAdd.AddRange(newCT.Fields);
                                }
                            }
                        }

                        RemoveOnlyExtraColumnsFromDefaultCT(recreatedcTs, contentType, listToCreate, addedProperty, fieldsToAdd);
                    }
                }

            }

            // Deletion and reordering both happen only when auto-created properties are deleted
            // and the list was newly created.
            if (!Options.OptionDeleteAutoCreatedProperties || !isNewlyCreatedList) return;
            if (listToCreate.SourceXml != null)
            {
                var srcType = listToCreate.SourceXml.SourceInfoStoreType;
                // Deletion applies only to these three source types, compared without regard to
                // case.
                if (string.Compare(srcType, "SPS2003", StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(srcType, "SPS2007", StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(srcType, "SPS2010", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // A server content type absent from newCtFound is queued for deletion. Its
                    // last local entry with that name is removed, together with its order entry
                    // and its "ContentType" choice.
                    foreach (var chkCt in existingCT.ContentTypes)
                    {
                        if (!newCtFound.ContainsKey(chkCt.Name))
                        {
                            ctIdsToDelete.Add(chkCt.Id);
                            for (var index = listToCreate.ContentTypes.Count - 1; index >= 0; index--)
                            {
                                if (listToCreate.ContentTypes[index].Name != chkCt.Name) continue;
                                listToCreate.ContentTypes.Remove(listToCreate.ContentTypes[index]);
                                listToCreate.ContentTypeOrder.Remove(chkCt.Name);
                                var contentTypeList = listToCreate.Properties.GetPropertyByName("ContentType").Choices.ToList();
                                contentTypeList.Remove(chkCt.Name);
                                listToCreate.Properties.GetPropertyByName("ContentType").Choices = contentTypeList.ToArray();
                                break;
                            }


                        }
                    }

                    // All queued ids are deleted in one call.
                    if (ctIdsToDelete.Count > 0)
                    {
                        DeleteContentType(listToCreate, ctIdsToDelete);
                    }


                }
            }

            // This step is reached only when the check above passed, so reordering also requires
            // deletion of auto-created properties and a newly created list.
            if (listToCreate.SourceXml is CalneNia.SPS2003BaseListSourceXmlGenerator || listToCreate.SourceXml is CalneNia.SPS2003FolderSourceXmlGenerator)
            {
                ArrangeContentTypeOrdering(listToCreate);
            }
        }


    }
}
