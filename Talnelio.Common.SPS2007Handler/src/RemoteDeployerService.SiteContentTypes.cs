/*
 * Exposes SharePoint content-type, site-column and list operations as service calls with
 * impersonation allowed, along with pass-through calls to the link resolver and license services.
 * Each SharePoint method opens an SPWeb from a URL, works inside a try block and disposes the web
 * in a finally block. AddContentTypesToSite creates content types in request order and remaps each
 * parent id to the id already created on the site, so parents must come before their children.
 * After creating each type it calls RemoveExtraSiteContentTypeFields. Failure handling differs by
 * method: some only log, some return false or null, and others rethrow as
 * FaultException<ExceptionDetail>.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using Talnelio.Common;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007LinkResolverService;
using CalneNia;
using Talnelio.Common.SPS2007LicenseService;


namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Implementation for the IRemoteDeployer interface
    /// </summary>
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region IRedirectorServiceProxy Members
        /// <summary>
        /// Links each requested field to the named content type of the list, resolving names
        /// through up to three candidates. Errors anywhere outside the inner try blocks are only
        /// logged, and the fields not yet processed are skipped, so the caller gets no signal of a
        /// partial result.
        /// </summary>
        [System.ServiceModel.OperationBehaviorAttribute(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public void AddMissingPropertiesFieldToMappedCT(string siteUrl, string strListName, string contentTypeName, List<string> fieldsToBeAdded, string folderId)
        {
            // Matches _xHHHH_ escapes so their hex digits can be lowercased. For example,
            // XmlConvert.EncodeName("A/B") gives "A_x002F_B", which this regex turns into
            // "A_x002f_B". Escapes made only of digits, such as _x0020_, come out unchanged.
            Regex fieldNameRegex = new Regex(@"(_x0020_)|(_x[0-9a-fA-F]{4}_)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);
                // strListName must be a GUID string; any other value throws here, and the outer
                // catch only logs it.
                SPList spList = web.Lists.GetList(new Guid(strListName), false);

                // Document-set provisioning runs before any field is linked, so it happens even if
                // no field is added later.
                if (!string.IsNullOrEmpty(folderId))
                {
                    //this code will makesure that if the target field is document set we provision it correctly
                    DataUtils.GetIOC<IUtilities>().ProvisionDocumentSet(spList, folderId);
                }

                // A list with no content types is left untouched, and every requested field is
                // ignored.
                if (spList.ContentTypes.Count > 0)
                {
                    for (int i = 0; i < fieldsToBeAdded.Count; i++)
                    {
                        bool isReadOnly = false;
                        string strmyActualField = fieldsToBeAdded[i];
                        // The content type is looked up again by name on each pass. If the name is
                        // not on the list, the access on the next line fails and the outer catch
                        // ends the whole loop.
                        SPContentType rootContentType = spList.ContentTypes[contentTypeName];
                        // A field already linked under the given name needs no work.
                        if (rootContentType.FieldLinks[strmyActualField] != null)
                        {
                            continue;
                        }

                        // Resolution order: the given name, then the XML-encoded name with
                        // lowercased escapes, then modNameDiffFromTitle of that encoded name. A
                        // field that matches none of these is skipped silently.
                        if (!spList.Fields.ContainsField(strmyActualField))
                        {
                            string fieldName = XmlConvert.EncodeName(strmyActualField);
                            fieldName = fieldNameRegex.Replace(fieldName, delegate(System.Text.RegularExpressions.Match m) { return m.ToString().ToLower(); });
                            if (!spList.Fields.ContainsField(fieldName))
                            {
                                fieldName = modNameDiffFromTitle(fieldName);
                                if (!spList.Fields.ContainsField(fieldName))
                                {
                                    continue;
                                }
                            }
                            // From here on the resolved name is used instead of the caller's name.
                            strmyActualField = fieldName;
                        }

                        SPField strListField;
                        // Lookup by internal name comes first; if it throws, the collection
                        // indexer is tried, which matches by display name.
                        try
                        {
                            strListField = spList.Fields.GetFieldByInternalName(strmyActualField);
                        }
                        catch
                        {
                            strListField = spList.Fields[strmyActualField];
                        }
                        if (strListField != null)
                        {


                            // A read-only content type cannot be changed, so it is unlocked here
                            // and locked again after the link is added.
                            if (rootContentType.ReadOnly)
                            {
                                rootContentType.ReadOnly = false;
                                isReadOnly = true;
                            }

                            // Checked again by internal name, because the resolved field's
                            // internal name can differ from the name checked above.
                            if (rootContentType.FieldLinks[strListField.InternalName] == null)
                            {
                                // Finds one existing link whose list field has the same title as
                                // the new field and removes it, so the type does not end up with
                                // two columns of the same title. A Computed field is added without
                                // removing the old link. The loop breaks right after a deletion,
                                // so the collection is not enumerated again after it changes.
                                // Links with no matching list field throw, and the empty catch
                                // skips them.
                                foreach (SPFieldLink fieldLink in rootContentType.FieldLinks)
                                {
                                    try
                                    {


                                        // Title comparison uses string.Equals, so it is
                                        // case-sensitive.
                                        if (spList.Fields.GetFieldByInternalName(fieldLink.Name).Title.Equals(strListField.Title))
                                        {
                                            if (!strListField.TypeAsString.Equals("Computed"))
                                                rootContentType.FieldLinks.Delete(fieldLink.Name);
                                            break;
                                        }
                                    }
                                    catch { }
                                }
                                // Update persists the new link before the read-only flag is
                                // restored.
                                rootContentType.FieldLinks.Add(new SPFieldLink(strListField));
                                rootContentType.Update();

                            }

                            if (isReadOnly)
                            {
                                rootContentType.ReadOnly = true;
                                rootContentType.Update();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Failed in AddMissingPropertiesFieldToMappedCT: -- siteUrl: {0} strListName: {1}", new object[] { siteUrl, strListName, ex });
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        #endregion
        /// <summary>
        /// Deletes the given content types from the list.
        /// </summary>
        [System.ServiceModel.OperationBehaviorAttribute(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public void DeleteContentType(string siteUrl, Guid listGuid, List<string> extraContentTypesAddedOnNewlyCreatedList)
        {
            SPWeb spWeb = null;

            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);

                if (spWeb == null)
                {
                    throw new InvalidOperationException(
                        string.Format("Cannot create SPWeb ({0})", siteUrl));
                }

                SPList spList = spWeb.Lists.GetList(listGuid, false);

                if (spList == null)
                {
                    throw new InvalidOperationException(
                        string.Format("Cannot find List ({0})", listGuid));
                }

                // Ids are deleted in order; a failure on any id ends the loop, leaves the
                // remaining ids in place and is only logged.
                foreach (string contentTypeParentId in extraContentTypesAddedOnNewlyCreatedList)
                {
                    spList.ContentTypes.Delete(new SPContentTypeId(contentTypeParentId));
                }

            }
            catch (Exception exp)
            {
                LogHelper.LogMessage("Failed in DeleteContentType: -- siteUrl: {0} listGuid: {1}", new object[] { siteUrl, listGuid, exp });
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        /// <summary>
        /// Removes links from a site content type for fields that the request describes neither by
        /// internal name nor by title. For example, with request fields Title and Owner and site
        /// fields Title, Owner0 (titled "Owner") and Notes, only Notes is removed, because Owner0
        /// matches by title. A missing content type returns without any change.
        /// </summary>
        [System.ServiceModel.OperationBehaviorAttribute(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public void RemoveExtraSiteContentTypeFields(string siteUrl, string contentTypeName, Talnelio.Common.SPS2007Handler.ContentTypes.SPContentTypeData requestContentType)
        {
            bool isReadOnly = false;
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);

                if (spWeb == null)
                {
                    throw new InvalidOperationException(
                        string.Format("Cannot create SPWeb ({0})", siteUrl));
                }

                SPContentType spContentType = spWeb.ContentTypes[contentTypeName];

                if (spContentType == null)
                {
                    return;
                }


                // Both maps are keyed by internal name. A duplicate internal name in the request
                // makes Add throw, and the outer catch logs it before anything is removed.
                Dictionary<string, string> sourceContentTypeFields = new Dictionary<string, string>(requestContentType.Fields.Count);
                Dictionary<string, string> siteContentTypeFields = new Dictionary<string, string>(spContentType.Fields.Count);

                foreach (SPFieldData fieldData in requestContentType.Fields)
                {
                    sourceContentTypeFields.Add(fieldData.InternalName, fieldData.Title);
                }


                foreach (SPField field in spContentType.Fields)
                {
                    siteContentTypeFields.Add(field.InternalName, field.Title);
                }

                if (spContentType.ReadOnly)
                {
                    spContentType.ReadOnly = false;
                    isReadOnly = true;
                }

                // The loop enumerates the snapshot dictionary rather than spContentType.Fields, so
                // deleting links inside it does not change the collection being enumerated.
                foreach (string siteCTFieldId in siteContentTypeFields.Keys)
                {
                    if (!sourceContentTypeFields.ContainsKey(siteCTFieldId))
                    {
                        try
                        {
                            // A field whose title appears among the requested titles is kept even
                            // though its internal name differs.
                            if (sourceContentTypeFields.ContainsValue(siteContentTypeFields[siteCTFieldId]))
                            {
                                continue;
                            }

                            SPField field = spContentType.Fields.GetFieldByInternalName(siteCTFieldId);

                            if (field != null)
                            {
                                // Each deletion is saved at once, so links removed before a later
                                // failure stay removed.
                                if (spContentType.FieldLinks[field.Id] != null)
                                {
                                    spContentType.FieldLinks.Delete(field.Id);
                                    spContentType.Update();
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            LogHelper.LogMessage(
                                "RemoveExtraSiteContentTypeFields: CTName = {0}, fieldName - {1}",
                                new object[] { contentTypeName, siteCTFieldId, exp }
                            );
                        }
                    }
                }
                // Locks the content type again only if this method unlocked it.
                if (isReadOnly)
                {
                    spContentType.ReadOnly = true;
                    spContentType.Update();
                }
            }
            catch (Exception exp)
            {
                LogHelper.LogMessage(
                    "RemoveExtraSiteContentTypeFields: CTName = {0}, SiteUrl - {1}",
                    new object[] { contentTypeName, siteUrl, exp }
                );
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        /// <summary>
        /// Creates each requested content type on the site. It returns the created types, a map
        /// from request id to site id, and failures keyed by content type name. Per-type failures
        /// are collected and processing continues, while setup failures are rethrown as
        /// FaultException.
        /// </summary>
        [System.ServiceModel.OperationBehaviorAttribute(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Talnelio.Common.SPS2007Handler.ContentTypes.CreateContentTypesResponse AddContentTypesToSite(Talnelio.Common.SPS2007Handler.ContentTypes.CreateContentTypesRequest request)
        {
            SPWeb spWeb = null;
            Talnelio.Common.SPS2007Handler.ContentTypes.CreateContentTypesResponse response = null;

            try
            {
                // This exception, like the others thrown before the loop, is turned into a
                // FaultException by the outer catch.
                if (string.IsNullOrEmpty(request.Url))
                {
                    throw new ArgumentOutOfRangeException("Invalid Url");
                }

                spWeb = SharePointHelper.OpenWeb(request.Url);

                if (spWeb == null)
                {
                    throw new InvalidOperationException(
                        string.Format("Cannot create SPWeb ({0})", request.Url));
                }

                response = new Talnelio.Common.SPS2007Handler.ContentTypes.CreateContentTypesResponse
                {
                    ContentTypes = new List<Talnelio.Common.SPS2007Handler.ContentTypes.SPContentTypeData>(request.ContentTypes.Count),
                    ContentTypesMap = new Dictionary<string, string>(request.ContentTypes.Count),
                    FailedContentTypes = new Dictionary<string, string>(0)
                };

                foreach (
                    Talnelio.Common.SPS2007Handler.ContentTypes.SPContentTypeData requestContentType in
                        request.ContentTypes)
                {
                    try
                    {
                        // Remaps the parent to the site id of a type created earlier in this call.
                        // For example, if request id 0x0100AA was created as 0x0100BB, a later
                        // child whose parent is 0x0100AA is created under 0x0100BB. The request
                        // object is changed in place.
                        if (response.ContentTypesMap.Count > 0)
                        {
                            string siteMapId;

                            if (response.ContentTypesMap.TryGetValue(requestContentType.ParentContentTypeId,
                                                                     out siteMapId))
                            {
                                requestContentType.ParentContentTypeId = siteMapId;
                            }
                        }
                        SPContentType contentType = ContentTypeUtils.AddContentTypeToSite(spWeb, requestContentType, RenamedSites); //Last parameter added to work with the column renaming

                        response.ContentTypes.Add(ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(contentType));
                        // Trimming runs only when the request lists fields. It reopens the site by
                        // URL and finds the type by the requested name.
                        if (requestContentType.Fields != null && requestContentType.Fields.Count > 0)
                        {
                            RemoveExtraSiteContentTypeFields(request.Url, requestContentType.Name, requestContentType);
                        }

                        // Only successful types are mapped, so children of a failed parent keep
                        // the source parent id. A repeated request Id makes this Add throw after
                        // the type is created, and the type is then reported as failed.
                        response.ContentTypesMap.Add(requestContentType.Id, contentType.Id.ToString());
                    }
                    catch (Exception exp)
                    {
                        // A second failure under the same name makes this Add throw out of the
                        // catch, and the outer catch turns the whole call into a fault.
                        response.FailedContentTypes.Add(requestContentType.Name, exp.Message);


                        LogHelper.LogMessage("AddContentTypesToSite: CTName = {0}, SiteUrl - {1}",
                                             new object[] { requestContentType.Name, request.Url, exp });
                    }
                }
                return response;
            }
            catch (Exception exp)
            {
                LogHelper.LogMessage("Failed in AddContentTypesToSite: -- SiteUrl: {0}", new object[] { request.Url, exp });
                // Callers see setup failures as FaultException<ExceptionDetail> carrying the
                // original message.
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(
                    new System.ServiceModel.ExceptionDetail(exp), exp.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        /// <summary>
        /// Returns true after deleting the content type from the list. It never returns false:
        /// every failure, including a missing list, is rethrown as a fault.
        /// </summary>
        [System.ServiceModel.OperationBehaviorAttribute(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool RemoveContentTypeFromList(string contentTypeId, string listParentUrl, Guid listId)
        {
            SPWeb spWeb = null;
            SPList spList = null;

            try
            {
                if (string.IsNullOrEmpty(listParentUrl))
                {
                    throw new ArgumentOutOfRangeException("listParentUrl");
                }

                spWeb = SharePointHelper.OpenWeb(listParentUrl);
                if (spWeb == null)
                {
                    throw new InvalidOperationException(
                        string.Format("Cannot create SPWeb ({0})", listParentUrl));
                }

                spList = spWeb.Lists[listId];

                if (spList == null)
                {
                    throw new InvalidOperationException(
                        string.Format("Cannot find List ({0})", listId));
                }

                spList.ContentTypes.Delete(new SPContentTypeId(contentTypeId));

                return true;
            }
            catch (Exception exp)
            {
                // The log names the list by title when the list was found, and by its Guid
                // otherwise.
                if (spList == null)
                {
                    LogHelper.LogMessage("RemoveContentTypeFromList: content type id = {0}, List Guid = {1}",
                                         new object[] { contentTypeId, listId, exp });
                }
                else

                {
                    LogHelper.LogMessage("RemoveContentTypeFromList: content type id = {0}, List Url = {1}",
                                         new object[] { contentTypeId, spList.Title, exp });
                }
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(
                    new System.ServiceModel.ExceptionDetail(exp), exp.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        /// <summary>
        /// Every failure, including an unparsable id or an unreachable site, yields false, so false
        /// does not tell a missing type apart from an error.
        /// </summary>
        [System.ServiceModel.OperationBehaviorAttribute(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool CheckIfContentTypeExistsInSite(string siteUrl, string contentTypeId)
        {
            SPWeb spWeb = null;

            try
            {
                spWeb = SharePointHelper.OpenWeb(siteUrl);

                if (spWeb == null)
                {
                    return false;
                }

                if (spWeb.ContentTypes[new SPContentTypeId(contentTypeId)] == null)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(spWeb);
            }
        }

        /// <summary>
        /// Points lookup site columns on the target web at lists found through the generator map
        /// stored in the web properties, by rewriting the List and WebId attributes of their
        /// schema. Keys are column names and values are source list ids, with or without braces. It
        /// returns false only when setup fails; failures on single columns are logged and skipped.
        /// </summary>
        [System.ServiceModel.OperationBehaviorAttribute(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool UpdateLookupSiteColumns(string targetUrl, Dictionary<string, string> lookupSiteColumns)
        {
            SPWeb web = null;

            try
            {
                web = SharePointHelper.OpenWeb(targetUrl);
                // The property value is deserialized into a generator collection and cast to a
                // dictionary keyed by Guid. A missing or malformed value fails here, and the
                // method returns false.
                var sourceColumnUids =
                    (Dictionary<Guid, SourceXmlGenerator>)WCFUtils.Deserialize<SourceXmlGeneratorCollection>(web.Properties[Constants.TargetSourceXmlGeneratorsHash]);

                // Inverts the map, so each generator's Uid string leads to its Guid key. A
                // generator that is not an SPS2003BaseListSourceXmlGenerator, or a repeated Uid,
                // throws and makes the method return false.
                Dictionary<string, string> uids = new Dictionary<string, string>(sourceColumnUids.Count);

                foreach (var sourceXmlGenerator in sourceColumnUids)
                {
                    uids.Add(Convert.ToString(((SPS2003BaseListSourceXmlGenerator)sourceXmlGenerator.Value).Uid), Convert.ToString(sourceXmlGenerator.Key));
                }

                foreach (KeyValuePair<string, string> lookupSiteColEntry in lookupSiteColumns)
                {
                    string targetColFieldName = string.Empty;

                    try
                    {
                        targetColFieldName = lookupSiteColEntry.Key;

                        // Falls back to the same name with lowercased hex escapes, for example
                        // Due_x002F_Date becomes Due_x002f_Date. Columns that are still not found
                        // are skipped.
                        if (!web.Fields.ContainsField(targetColFieldName))
                        {
                            targetColFieldName = System.Text.RegularExpressions.Regex.Replace(targetColFieldName, @"(_x0020_)|(_x[0-9a-fA-F]{4}_)", delegate(System.Text.RegularExpressions.Match m) { return m.ToString().ToLower(); });
                            if (!web.Fields.ContainsField(targetColFieldName))
                            {
                                continue;
                            }
                        }

                        SPField field = web.Fields.GetFieldByInternalName(targetColFieldName);

                        string listUid;

                        // The braces of the list id ("{guid}") are removed before the lookup.
                        if (!uids.TryGetValue(Regex.Replace(lookupSiteColEntry.Value, @"[{}]", string.Empty), out listUid))
                        {
                            // A source list with no matching generator leaves the column
                            // unchanged.
                            continue;
                        }
                        // The List attribute gets the Guid key wrapped in braces, and WebId gets
                        // this web's id, so the lookup resolves within the target web.
                        string schemaXml = ContentTypeUtils.ReplaceXmlAttributeValue(field.SchemaXml, @"List", @"{" + listUid + @"}");
                        schemaXml = ContentTypeUtils.ReplaceXmlAttributeValue(schemaXml, @"WebId", web.ID.ToString());
                        field.SchemaXml = schemaXml;
                        // Update(true) also pushes the changed schema to lists that use this site
                        // column.
                        field.Update(true);
                    }
                    catch (Exception exp)
                    {
                        LogHelper.LogMessage("UpdateLookupSiteColumns: Lookup Site column name - {0}", new object[] { targetColFieldName, exp });
                    }
                }
                // Returns true even when some columns were skipped or failed.
                return true;
            }
            catch (Exception exp)
            {
                LogHelper.LogMessage("UpdateLookupSiteColumns: siteUrl - {0}", new object[] { targetUrl, exp });
                return false;
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Returns the SPFieldType name of the list field, for example "Lookup" or "Text". It
        /// returns null when the web or list is not found or on any failure, and only the field
        /// name is logged.
        /// </summary>
        [System.ServiceModel.OperationBehaviorAttribute(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public string GetLookupSourceFieldType(string siteUrl, Guid listId, string lookupField)
        {
            SPWeb web = null;
            SPList spList = null;

            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                if (web != null)
                {
                    spList = web.Lists[listId];
                }

                if (spList == null)
                {
                    return null;
                }

                SPField spListField = spList.Fields.GetFieldByInternalName(lookupField);

                return spListField != null ? spListField.Type.ToString() : null;
            }
            catch (Exception)
            {
                LogHelper.LogMessage("GetLookupSourceFieldType: target field name - {0}", new object[] { lookupField });
                return null;
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// A zero actionSize means there is nothing to record, so the license service is not
        /// called.
        /// </summary>
        private static void PerformLicenseAction(LicenseActionDetails perform)
        {
            if (perform.actionSize == 0)
            {
                return;
            }

            Talnelio.Common.ServiceClientManager.LicenseServiceClient.PerformAction(perform);
        }

        /// <summary>
        /// Asks the license service whether the action may run. A refusal and a call failure both
        /// surface only as LicenseValidationException, because the InvalidOperationException thrown
        /// inside the try is caught and wrapped by its own catch.
        /// </summary>
        private static void ValidateLicenseAction(LicenseActionDetails perform)
        {
            try
            {
                LogHelper.LogMessage("ValidateLicenseAction: Migration step before validation - {0}",
                                     new object[] { perform.action });
                
                if (!Talnelio.Common.ServiceClientManager.LicenseServiceClient.CanPerformAction(perform))
                {
                    throw new InvalidOperationException(
                        string.Format("Cannot Perform Action ({0})", perform.action)
                        );
                }
            }
            catch (Exception exp)
            {
                LogHelper.LogMessage("ValidateLicenseAction: Step Name = {0}",
                                     new object[] { perform.action, exp });

                throw new LicenseValidationException(
                    string.Format("Cannot Perform Action {0}, {1}", perform.action, exp.Message),
                    exp);
            }
        }

        #region IRemoteDeployer Members

        /// <summary>
        /// Forwards registration to the link resolver client; any failure reaches the caller as a
        /// FaultException with the original message.
        /// </summary>
        [System.ServiceModel.OperationBehaviorAttribute(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool RegisterItem(RegisterUrlRequest[] itemUrlPairs, string sourceUrl)
        {
            try
            {
                return
                    Talnelio.Common.LinkResolverServiceClient.RegisterItem(
                        itemUrlPairs,
                        sourceUrl,
                        true);
            }
            catch (Exception exp)
            {
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(
                    new System.ServiceModel.ExceptionDetail(exp), exp.Message);
            }
        }

        /// <summary>
        /// Mirror of RegisterItem for removing registrations, with the same fault wrapping.
        /// </summary>
        [System.ServiceModel.OperationBehaviorAttribute(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool UnRegisterItem(RegisterUrlRequest[] itemUrls, string sourceUrl)
        {
            try
            {
                return
                    Talnelio.Common.LinkResolverServiceClient.UnRegisterItem(
                        itemUrls,
                        sourceUrl,
                        true);
            }
            catch (Exception exp)
            {
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(
                    new System.ServiceModel.ExceptionDetail(exp), exp.Message);
            }
        }



        /// <summary>
        /// Returns the link resolver service machine name reported by the client, wrapping failures
        /// as faults.
        /// </summary>
        [System.ServiceModel.OperationBehaviorAttribute(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public string GetRSMachineName()
        {
            try
            {
                return
                    Talnelio.Common.LinkResolverServiceClient.GetLinkResolverServiceMachineName();
            }
            catch (Exception exp)
            {
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(
                    new System.ServiceModel.ExceptionDetail(exp), exp.Message);
            }
        }

        /// <summary>
        /// Reads the build version of the local SharePoint farm and logs it before returning;
        /// failures are logged and rethrown as faults.
        /// </summary>
        [System.ServiceModel.OperationBehaviorAttribute(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Version GetSharePointServerVersion()
        {
            Version retVersion;
            try
            {
                retVersion = SPFarm.Local.BuildVersion;
                LogHelper.LogMessage("GetSharePointServerVersion: Source version retrieved - {0}", new object[] { retVersion });
                return retVersion;
            }
            catch (Exception exp)
            {
                LogHelper.LogMessage("GetSharePointServerVersion failed", new object[] { exp });
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(
                    new System.ServiceModel.ExceptionDetail(exp), exp.Message);
            }
        }
        #endregion

        #region IRedirectorServiceProxy Members

        /// <summary>
        /// Passes the connectivity check result through unchanged; only exceptions are converted
        /// into faults.
        /// </summary>
        [System.ServiceModel.OperationBehaviorAttribute(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool TestConnectivity()
        {
            try
            {
                return Talnelio.Common.LinkResolverServiceClient.TestConnectivity(true);
            }
            catch (Exception exp)
            {
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(
                    new System.ServiceModel.ExceptionDetail(exp), exp.Message);
            }
        }
        #endregion
    }
}
