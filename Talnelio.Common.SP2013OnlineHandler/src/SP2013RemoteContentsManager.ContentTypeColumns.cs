/*
 * Matches the content types of a list being recreated on the target site, and trims or adds the
 * columns they carry. For each content type, CheckAndAddIfContentTypeAlreadyCommittedInSite tries
 * three sources in turn: a content type of the same name scoped to the list's own web, then one
 * found on a parent site, and only then a new one created from a base id that GetContentTypeBaseId
 * derives. Each time, the list's content type entry at the given index is replaced with the
 * returned target data, so later steps work with target ids. The two column-trimming methods
 * strike every name the source content type also has from the existing content type's column
 * names, and delete what is left. A few overrides return fixed values, and the template and
 * feature managers are created on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Web;

using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Properties;
using System.Data;
using HtmlAgilityPack;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Data.SqlClient;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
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
            // Any exception, including a malformed field SchemaXml or a content type name that is
            // missing from the list, is logged in the catch below and not rethrown.
            try
            {
                // Names are matched exactly and case-sensitively; -1 means the target has no
                // content type of this name, and nothing is done.
                int existingCTIndex = existingCTs.ContentTypes.FindIndex(ct => ct.Name.Equals(ctData.Name));

                // Folder content types are never trimmed, whatever their column counts.
                if (existingCTIndex != -1 && !ctData.Name.Equals("folder", StringComparison.InvariantCultureIgnoreCase))
                {
                    SPContentTypeData existingCT = existingCTs.ContentTypes[existingCTIndex];
                    // Source lookup columns are left out of the comparison below. For example, a
                    // source with 5 fields, 2 of them lookups, counts as 3, so an existing content
                    // type with 4 fields is trimmed.
                    int lookupFieldCount = ctData.Fields.Count(field => field.TypeAsString.Equals("Lookup") ||
                                                                        field.TypeAsString.Equals("LookupMulti"));

                    // remove extra columns added in newly created site's content type and only remove those columns which are not present in sourcce site's content type
                    if (existingCT.Fields.Count > ctData.Fields.Count - lookupFieldCount)
                    {
                        // Collects the columns the source has but the existing content type lacks;
                        // they are passed on to be added.
                        List<string> requiredFields = new List<string>();
                        // Starts from every column name of the existing content type; each name
                        // that the source also has is struck out, and what remains is removed.
                        List<string> defaultContenttypeInternalNamesToRemove =
                       existingCT.Fields.Select(t => t.InternalName).ToList();

                        for (int fieldIndex = 0; fieldIndex < ctData.Fields.Count; fieldIndex++)
                        {

                            // The internal name is read from the Name attribute of each source
                            // field's SchemaXml, not from its InternalName property.
                            XmlDocument xml = new XmlDocument();
                            xml.LoadXml(ctData.Fields[fieldIndex].SchemaXml);
                            if (xml.DocumentElement != null)
                            {
                                string ctInternalName = xml.DocumentElement.GetAttribute("Name");

                                // The && binds tighter than ||, so a column is kept if it is a key
                                // of addedProperty (when that is not null) or already exists on
                                // the target content type.
                                if (addedProperty != null && addedProperty.ContainsKey(ctInternalName) || defaultContenttypeInternalNamesToRemove.Contains(ctInternalName))
                                {
                                    // IndexOf is case-sensitive here, so a name found only through
                                    // addedProperty gives -1 and nothing is removed.
                                    int stValue = defaultContenttypeInternalNamesToRemove.IndexOf(ctInternalName);

                                    if (stValue != -1)
                                    {
                                        defaultContenttypeInternalNamesToRemove.RemoveAt(stValue);
                                    }

                                }
                                else
                                {
                                    // A source-only column is marked as required only when the
                                    // list has more than one content type.
                                    if (listToCreate.ContentTypes.Count > 1)
                                    {
                                        requiredFields.Add(ctInternalName);
                                    }

                                    // This strike is case-insensitive, unlike the one above, so a
                                    // target name that differs only in case is still kept.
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
                            // Contains depends on how SPFieldData defines equality, not on the
                            // internal name.
                            if (!existingCT.Fields.Contains(requiredField))
                            {
                                // Lookup columns missing from the existing content type are added
                                // to the required list even with a single list content type, with
                                // no duplicate names.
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
                        // The list's own content type entry is found by exact name. If it is
                        // absent, -1 makes the indexer below throw, and the catch handles it.
                        int listIndex = listToCreate.ContentTypes.ToList().FindIndex(ct => ct.Name.Equals(existingCT.Name));
                        // The add and remove call is made only when the list's content type entry
                        // has fields; the final true is passed through to
                        // AddRemoveContentTypeFields.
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
                // The list name and content type name are logged with the exception, and the
                // caller carries on.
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
            // It stays empty when the content type is found in the list's own web, and is passed
            // as the found URL.
            string contentTypeFoundUrl = String.Empty;
            // ReadOnly and Sealed are read before the entry at index is replaced, so the source
            // flags can be applied again at the end.
            bool readOnly = listToCreate.ContentTypes[index].ReadOnly;
            bool isSealed = listToCreate.ContentTypes[index].Sealed;
            // A match needs the same exact name and a Scope equal to the list's web URL, ignoring
            // case, so content types inherited from parent webs are not matched here.
            SPContentTypeData ctDataFindByName = listToCreate.ParentSite.ContentTypes.FirstOrDefault(ct => (ct.Name.Equals(ctData.Name) && listToCreate.ParentSite.GetWebUrl().ToLower() == ct.Scope.ToLower()));
            // The source fields are kept before replacement; later they are compared with the
            // fields of the content type bound on the target.
            List<SPFieldData> fieldData = listToCreate.ContentTypes[index].Fields;
            if (ctDataFindByName != null)
            {
                LogER("Adding Content Type '{0}' ({1}) to List '{2}'.", ctData.Name, ctData.Id, listToCreate.Url);
                // The site-level id is passed, not the source id, because target content type ids
                // can differ from the source ids.
                SPContentTypeData ctDataRet = AddContentTypeToList(ctDataFindByName.Id, listToCreate.ParentSite.Url, listToCreate, contentTypeFoundUrl);
                if (ctDataRet != null)
                {
                    // Later steps in the migration read the target content type from this slot.
                    listToCreate.ContentTypes[index] = ctDataRet;
                    // The fields are reconciled only when the source entry had any.
                    if (fieldData.Count > 0)
                    {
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
                // An empty ContentTypeId means no parent site holds the content type.
                if (!String.IsNullOrEmpty(contentTypePresentReference.ContentTypeId))
                {
                    // The parent content type is added together with the URL of the web where it
                    // was found.
                    LogER("Adding Content Type '{0}' ({1}) to List '{2}'.", ctData.Name, ctData.Id, listToCreate.Url);
                    SPContentTypeData ctDataParentRet =
                        AddContentTypeToList(contentTypePresentReference.ContentTypeId,
                                             listToCreate.ParentSite.Url, listToCreate, contentTypePresentReference.ContentTypePresentWebUrl
                                                );
                    if (ctDataParentRet != null)
                    {
                        listToCreate.ContentTypes[index] = ctDataParentRet;
                        // Unlike the site-level branch, the fields are reconciled even when the
                        // source entry had none.
                        AddRemoveMissingContentTypeFields(listToCreate, fieldData,
                                                          listToCreate.ContentTypes[index].Fields,
                                                          listToCreate.ContentTypes[index].Name, addedProperty, columnContentTypesMappingDictionary);
                    }
                }
                //if content type not found in site that we are migrating neither on parent web url then only create that content type manually
                else
                {
                    // Reached only when neither the list's web nor any parent site has the content
                    // type.
                    LogER("Creating Content Type '{0}' ({1}) to List '{2}'.", ctData.Name, ctData.Id, listToCreate.Url);
                    // A failed creation leaves the source entry at index unchanged.
                    SPContentTypeData ctDataCreated = CreateContentTypeInSiteAndAddToList(listToCreate, index, ctData);
                    if (ctDataCreated != null)
                    {
                        listToCreate.ContentTypes[index] = ctDataCreated;
                        // The keys of addedProperty are the columns added during the migration;
                        // they are removed from the list's default content type.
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
                            RemoveContentTypeFieldsIfOnDefaultContentType(listToCreate.ParentSite.Url, listToCreate.Guid.ToString(), newFields);
                        }
                    }
                }
            }
            // The non-short-circuit | evaluates both flags; the update runs if either one was set
            // on the source entry.
            if (readOnly | isSealed)
            {
                // The flags are applied by name to whatever entry is now at index, which is the
                // target content type when any branch above succeeded.
                UpdateReadOnlyAndSealedPropertyOfListContentType(listToCreate.ParentSite.Url, listToCreate.Guid,
                                                                 listToCreate.ContentTypes[index].Name, readOnly, isSealed);
            }
        }


        /// <summary>
        /// Unwraps the list's Guid and delegates to the overload below.
        /// </summary>
        private SPContentTypeData AddContentTypeToList(string ctId, string listParentUrl, SPList list, string contentTypeFoundUrl)
        {
            return AddContentTypeToList(ctId, listParentUrl, list.Guid, contentTypeFoundUrl);
        }

        /// <summary>
        /// Turns any failure into null after logging, which is why every caller tests the result
        /// for null.
        /// </summary>
        private SPContentTypeData AddContentTypeToList(string ctId, string listParentUrl, Guid listId, string contentTypeFoundUrl)

        {
            LogER("Adding ContentType to list: {0}", listParentUrl);
            try
            {
                // contentTypeFoundUrl tells the call which web holds the content type; it is empty
                // for the list's own web.
                return AddContentTypesToList(ctId, listParentUrl, listId, contentTypeFoundUrl);
            }
            catch (Exception ex)
            {
                LogERError("Failed to add ContentType with Id '{0}'", ctId, ex);
                return null;
            }
        }

        /// <summary>
        /// The search starts from the list's parent site URL; the returned reference carries both
        /// the id and the URL of the web where it was found.
        /// </summary>
        private ContentTypeWebReference CheckContentTypeAlreadyExistsInParentSite(SPList listToCreate, SPContentTypeData ctData)
        {
            return GetContentTypeIdFromParentSites(listToCreate.ParentSite.Url, ctData);
        }
        /// <summary>
        /// Derives the id of the built-in content type that a given content type id descends from.
        /// An empty or null id throws ArgumentException.
        /// </summary>
        public static string GetContentTypeBaseId(string sourceCTId)
        {
            if (String.IsNullOrEmpty(sourceCTId))
            {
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
                // A "00" at index 0 also keeps the whole id, because it fails the > 0 test.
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
        /// <summary>
        /// Creates a site content type whose parent is the base id derived from the source's parent
        /// id, then adds it to the list with the site URL as the found URL.
        /// </summary>
        private SPContentTypeData CreateContentTypeInSiteAndAddToList(SPList list, int index, SPContentTypeData sourceCTData)
        {
            String ctName = list.ContentTypes[index].Name;

            String newCtBaseId = GetContentTypeBaseId(sourceCTData.ParentContentTypeId);

            //create a new Content type with base content type
            SPContentTypeData sourceCTDataWithBaseContentType = (SPContentTypeData)sourceCTData.Clone();
            sourceCTDataWithBaseContentType.ParentContentTypeId = newCtBaseId;

            Microsoft.SharePoint.Client.ContentType createdContentType = AddContentTypeToSite(list.ParentSite.Url, sourceCTDataWithBaseContentType);

            //add the content type to the list in site
            return AddContentTypeToList(createdContentType.StringId, list.ParentSite.Url, list.Guid, list.ParentSite.Url);
        }

        /// <summary>
        /// Creates a list content type directly from a base id. The base id is derived inline with
        /// the same rules as GetContentTypeBaseId, but an empty id is not checked for here.
        /// </summary>
        private SPContentTypeData CreateContentTypeInListFromBaseContentType(
            SPList listToCreate, int index,
            string newCtId, Dictionary<string, string> addedProperty, Dictionary<string, string> columnContentTypesMappingDictionary)
        {
            string ctBaseId;
            string ctName = listToCreate.ContentTypes[index].Name;
            if (newCtId == DISCUSSION_BOARD_CT_ID)
            {
                ctBaseId = DISCUSSION_BOARD_CT_ID;
            }
            else if (newCtId != RICH_MEDIA_ASSET_CT && newCtId.StartsWith(RICH_MEDIA_ASSET_CT))
            {
                ctBaseId = RICH_MEDIA_ASSET_CT;
                //exception: for Rich Media Asset base content type
                if (newCtId != AUDIO_CT && newCtId.StartsWith(AUDIO_CT))
                {
                    ctBaseId = AUDIO_CT;
                }
                //exception: for Rich Media Asset base content type
                else if (newCtId != IMAGE_CT && newCtId.StartsWith(IMAGE_CT))
                {
                    ctBaseId = IMAGE_CT;
                }
                //exception: for Rich Media Asset base content type
                else if (newCtId != VIDEO_CT && newCtId.StartsWith(VIDEO_CT))
                {
                    ctBaseId = VIDEO_CT;
                }
            }
            else
            {
                //get the base content type id from the current content type id
                int dataStart = newCtId.IndexOf("00");
                if (dataStart > 0)
                {
                    ctBaseId = newCtId.Substring(0, dataStart);
                }
                //for custom content type, 
                else
                {
                    ctBaseId = newCtId;
                }
                //for folder content type, map contenttype id 0x012 -> 0x0120, refer msdn
                if (ctBaseId.Equals("0x012"))
                {
                    ctBaseId = FOLDER_CT_BASE_ID;
                }
            }

            // The source fields are captured first so they can be compared with the created
            // content type.
            List<SPFieldData> fieldData = listToCreate.ContentTypes[index].Fields;

            //create the content type in the site using base content type id
            SPContentTypeData ctDataCreatedInSite =
                CreateContentTypeInList(ctName, listToCreate.ParentSite.Url, listToCreate.Guid, ctBaseId);

            if (ctDataCreatedInSite != null)
            {
                // The new content type's fields are reconciled with the source fields before it is
                // returned; null means the creation returned nothing.
                AddRemoveListContentTypeFields(listToCreate, ctDataCreatedInSite, fieldData, addedProperty, columnContentTypesMappingDictionary);
                return ctDataCreatedInSite;
            }
            return null;
        }

        /// <summary>
        /// Resolves the site URL and list Guid from the list and delegates to the overload that
        /// takes them.
        /// </summary>
        private void DeleteContentType(SPList listToCreate, List<string> extraContentTypesAddedOnNewlyCreatedList)
        {
            DeleteContentType(listToCreate.ParentSite.Url, listToCreate.Guid, extraContentTypesAddedOnNewlyCreatedList);
        }

        private void ArrangeContentTypeOrdering(SPList listToCreate)
        {
            // Reordering is skipped when no order is recorded or the order is empty; _renamedCT is
            // passed along with it.
            if (listToCreate.ContentTypeOrder != null && listToCreate.ContentTypeOrder.Count > 0)
            {
                ArrangeContentTypeOrder(listToCreate.ParentSite.Url, listToCreate.Guid, listToCreate.ContentTypeOrder, _renamedCT);
            }
        }

        /// <summary>
        /// Deletes from the target content type the columns that the source content type lacks, but
        /// keeps any column that the list's field data still has. Any failure is silently ignored
        /// by the empty catch.
        /// </summary>
        private void RemoveOnlyExtraColumnsFromDefaultCT(GetContentTypesResponse existingCTs,
                                                              SPContentTypeData ctData, SPList listToCreate, Dictionary<string, string> addedProperty, List<SPFieldData> fieldData)
        {
            // It stays 0 when no name matches; the name check below then stops any work unless
            // entry 0 is the match.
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

                // An empty content type list makes this indexer throw, and the catch absorbs it.
                if (existingCTs.ContentTypes[existingCTIndex].Name.Equals(ctData.Name))
                {
                    // remove extra columns added in newly created site's content type and only remove those columns which are not present in sourcce site's content type
                    if (!ctData.Name.Equals("folder", StringComparison.InvariantCultureIgnoreCase) && existingCTs.ContentTypes[existingCTIndex].Fields.Count != ctData.Fields.Count)
                    {


                        // Starts from every existing column name; the names that remain after the
                        // strikes below are the ones deleted.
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

                                // As above, the precedence is (addedProperty check) || (exact name
                                // present), and a name found only through addedProperty removes
                                // nothing.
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

                                    // A case-insensitive match removes the entry, and the loop
                                    // breaks at once, because changing the list while foreach
                                    // continues would throw.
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
                        // GetRange iterates over a copy, so Remove inside the loop does not break
                        // the enumeration.
                        foreach (string fieldToRemove in (defaultContenttypeInternalNamesToRemove.GetRange(0, defaultContenttypeInternalNamesToRemove.Count)))
                        {
                            if (fieldData != null && fieldData.Count > 0)
                            {
                                // The name is decoded with XmlConvert.DecodeName before comparing;
                                // for example, "My_x0020_Col" matches a field whose InternalName
                                // is "My Col". A match keeps the column, because it is taken off
                                // the removal list.
                                foreach (var field in from field in fieldData where field.InternalName.Equals(XmlConvert.DecodeName(fieldToRemove)) select fieldToRemove into defaultContenttype where defaultContenttypeInternalNamesToRemove.Contains(defaultContenttype) select defaultContenttype)
                                {
                                    defaultContenttypeInternalNamesToRemove.Remove(field);
                                }
                            }
                        }
                        // Whatever names remain are deleted from the list's content type of that
                        // name.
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

        #region Others

        /// <summary>
        /// No lookup site columns are updated; the method always reports false.
        /// </summary>
        public override bool UpdateLookupSiteColumns(
            string targetUrl,
            Dictionary<string, string> lookupSiteColumns
            )
        {
            return false;
        }

        /// <summary>
        /// Delegates the lookup choice values to SharePointApiHandler.
        /// </summary>
        protected string[] GetLookupPropertyValueChoices(SPList list, string lookupListGuidStr, string lookupShowField, string webId, bool allowNone)
        {
            return SharePointApiHandler.GetLookupPropertyValueChoices(list, lookupListGuidStr, lookupShowField, webId, allowNone);
        }

        /// <summary>
        /// Always returns null; no source field type is resolved.
        /// </summary>
        public override String GetLookupSourceFieldType(
            string siteUrl, Guid listId, string lookupField)
        {
            return null;
        }


        public override SPSTemplateManager TemplateManager
        {
            get
            {
                // Created on the first get and cached in _templateManager, so later gets return
                // the same instance.
                return _templateManager ??
                      (_templateManager =
                       new SPRemoteTemplateManager(this, SharePointApiHandler));
            }
        }

        public override SPSFeatureManager FeatureManager
        {
            get
            {
                // Cached in _featureManager on the first get, in the same way as TemplateManager.
                return _featureManager ??
                      (_featureManager =
                       new SPRemoteFeatureManager(this));
            }
        }
        #endregion
    }
}
