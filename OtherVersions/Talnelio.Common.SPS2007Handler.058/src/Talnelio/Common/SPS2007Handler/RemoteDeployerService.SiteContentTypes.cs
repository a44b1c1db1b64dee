/*
 * Exposes WCF operations that open a SharePoint web by URL and then create, trim or delete content
 * types, add field links to list content types, and rewrite lookup site columns. Each operation
 * that opens a web releases it through DeployerHelpers.DisposeWeb in a finally block. Failures are
 * handled per method: some are logged and swallowed, some turn into a false or null result, and
 * others are rewrapped as FaultException<ExceptionDetail> so the remote caller sees them.
 * AddContentTypesToSite calls RemoveExtraSiteContentTypeFields after each type it creates. Content
 * types marked ReadOnly are unlocked for edits and locked again afterward. The last members
 * forward calls to the license and link-resolver service clients.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.SharePoint;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// For each requested field name, makes sure the named list content type has a field link
        /// to the matching list field. If the list has no field by that exact name, three spellings
        /// are tried in turn, and the name is skipped if none of them match. Before a link is
        /// added, one existing link whose list field has the same title may be removed. Every error
        /// is logged with the site URL and list id, and none reaches the caller.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddMissingPropertiesFieldToMappedCT(string siteUrl, string strListName, string contentTypeName,
            System.Collections.Generic.List<string> fieldsToBeAdded, string folderId)
        {
            // Built once per call and reused for every field name that needs normalizing; matching
            // ignores case.
            System.Text.RegularExpressions.Regex normalizeInternalNameRegex =
                new System.Text.RegularExpressions.Regex(ResourceStrings.zm(
                    62547), System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            Microsoft.SharePoint.SPWeb web = null;

            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);

                // strListName must be a GUID string, because new Guid throws FormatException on
                // anything else and the outer catch only logs it.
                Microsoft.SharePoint.SPList list = web.Lists.GetList(new System.Guid(strListName), false);

                if (string.IsNullOrEmpty(folderId) == false)
                {
                    // Document set provisioning runs only when a folder id is given, and it runs
                    // before any field links are touched.
                    DataUtils.GetIOC<IUtilities>().ProvisionDocumentSet(list, folderId);
                }
                // A list with no content types is left unchanged, and fieldsToBeAdded is never
                // read.
                if (list.ContentTypes.Count > 0)
                {
                    int index = 0;

                    
                    Microsoft.SharePoint.SPContentType mappedContentType = null;
                    
                    for (; index < fieldsToBeAdded.Count; ++index)
                    {
                        string fieldInternalName = fieldsToBeAdded[index];
                        string fieldInternalNameNormalized;
                        Microsoft.SharePoint.SPField sourceField;

                        // Looked up by name for every field, so later iterations see the updates
                        // saved by earlier ones.
                        mappedContentType = list.ContentTypes[contentTypeName];
                        // Only names that do not already have a link on the content type go on to
                        // the resolution and linking steps.
                        if (mappedContentType.FieldLinks[fieldInternalName] == null)
                        {
                            if (list.Fields.ContainsField(fieldInternalName) == false)
                            {
                                // Second spelling: XmlConvert escapes characters that are invalid
                                // in XML names, so "My Field" becomes "My_x0020_Field", and the
                                // regex then rewrites its matches through the lowercase evaluator.
                                fieldInternalNameNormalized = System.Xml.XmlConvert.EncodeName(fieldInternalName);

                                System.Text.RegularExpressions.Regex regex = normalizeInternalNameRegex;
                                string fld = fieldInternalNameNormalized;
                                // The evaluator delegate is created on first use and kept in
                                // DelegateCache, so later calls reuse the same instance.
                                System.Text.RegularExpressions.MatchEvaluator fun = RemoteDeployerService.DelegateCache.LowerCaseEvaluatorE;
                                if (fun == null)
                                {
                                    fun = new System.Text.RegularExpressions.MatchEvaluator(RemoteDeployerService.DelegateCache.Instance.ToLowerMatchB);
                                    RemoteDeployerService.DelegateCache.LowerCaseEvaluatorE = fun;
                                }

                                fieldInternalNameNormalized = regex.Replace(fld, fun);

                                if (list.Fields.ContainsField(fieldInternalNameNormalized) == false)
                                {
                                    // Third spelling: EncodeFieldName is applied to the already
                                    // normalized name, not to the raw input.
                                    fieldInternalNameNormalized = EncodeFieldName(fieldInternalNameNormalized);

                                    if (list.Fields.ContainsField(fieldInternalNameNormalized) == false)
                                    {
                                        // The name matched none of the three spellings, so it is
                                        // skipped and no link is added.
                                        continue;
                                    }
                                }

                                // From here on the matched spelling is used for the lookup.
                                fieldInternalName = fieldInternalNameNormalized;
                            }
                            // GetFieldByInternalName throws when there is no match, so the catch
                            // falls back to the collection's string indexer.
                            try
                            {
                                sourceField = list.Fields.GetFieldByInternalName(fieldInternalName);
                            }
                            catch
                            {
                                sourceField = list.Fields[fieldInternalName]; ;
                            }
                            if (sourceField != null)
                            {
                                // Remembers whether the type was locked, so it can be unlocked for
                                // the edit and locked again afterward.
                                bool toBeCascaded = mappedContentType.ReadOnly;

                                if (toBeCascaded)
                                {
                                    mappedContentType.ReadOnly = false;
                                }
                                // Checked again with the resolved field's real internal name,
                                // which can differ from the requested or normalized name.
                                if (mappedContentType.FieldLinks[sourceField.InternalName] == null)
                                {
                                    // Removes at most one existing link: the first one whose list
                                    // field has the same title as the source field. The loop stops
                                    // at that link even when the type check below keeps it.
                                    foreach (Microsoft.SharePoint.SPFieldLink spFieldLink in mappedContentType.FieldLinks)
                                    {
                                        // Links whose names do not resolve to a list field throw
                                        // here and are ignored.
                                        try
                                        {
                                            if (list.Fields.GetFieldByInternalName(spFieldLink.Name).Title.Equals(sourceField.Title))
                                            {
                                                if (sourceField.TypeAsString.Equals(ResourceStrings.zm(62969)) == false)
                                                {
                                                    mappedContentType.FieldLinks.Delete(spFieldLink.Name);
                                                }
                                                break;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    mappedContentType.FieldLinks.Add(
                                        new Microsoft.SharePoint.SPFieldLink(
                                            sourceField));
                                    // Saves the new link right away, while the type is still
                                    // unlocked.
                                    mappedContentType.Update();
                                }
                                // Locking the type again needs its own Update, or the ReadOnly
                                // change would not be saved.
                                if (toBeCascaded)
                                {
                                    mappedContentType.ReadOnly = true;
                                    mappedContentType.Update();
                                }
                            }
                        }
                    }

                }


            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(ResourceStrings.zm(62950), new object[] {siteUrl, strListName, ex });
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        #region IRemoteDeployer methods
        /// <summary>
        /// Delete given contenttype.
        /// </summary>
        /// <param name="siteUrl">Site Url which contains given contenttype.</param>
        /// <param name="listGuid">List Guid</param>
        /// <param name="extraContentTypesAddedOnNewlyCreatedList">Content types to be deleted</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteContentType(// Remote call
            string siteUrl, // Remote call
            Guid listGuid,
            List<string> extraContentTypesAddedOnNewlyCreatedList)
        {
            // Each string is parsed as an SPContentTypeId and deleted from the list. All the work
            // sits in one try block, so the first failure stops the remaining deletions and is
            // only logged.
            SPWeb web = null;

            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                // These checks throw into this method's own catch block, so a missing web or list
                // is logged, not reported to the caller.
                if (web == null)
                {
                    throw new InvalidOperationException(string.Format(ResourceStrings.zm(
                        43036), siteUrl));
                }

                SPList list = web.Lists.GetList(listGuid, false);

                if (list == null)
                {
                    throw new InvalidOperationException(string.Format(ResourceStrings.zm(
                        65209), listGuid));
                }

                foreach (string extraCtAdded in extraContentTypesAddedOnNewlyCreatedList)
                {
                    list.ContentTypes.Delete(new SPContentTypeId(extraCtAdded));
                }
            }
            catch (Exception exp)
            {
                LogHelper.LogInfo(ResourceStrings.zm(62870), new object[]
                {
                    siteUrl, listGuid, 
                    exp
                });
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Remove extra fields from any given contenttype.
        /// </summary>
        /// <param name="siteUrl">Site url which contains given contenttype</param>
        /// <param name="contentTypeName">ContentType name</param>
        /// <param name="requestContentType">class object which contains collection of field's to be exempted and their respective types.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveExtraSiteContentTypeFields(
            string siteUrl,
            string contentTypeName,
            Talnelio.Common.SPS2007Handler.ContentTypes.SPContentTypeData requestContentType)
        {
            // Set only when this call unlocked the type, so the final lock step undoes only its
            // own change.
            bool toBeCascaded = false;
            SPWeb web = null;

            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);

                if (web == null)
                {
                    throw new InvalidOperationException(string.Format(ResourceStrings.zm(
                        43036), siteUrl));
                }

                // An unknown content type name returns quietly without any change.
                SPContentType contentType = web.ContentTypes[contentTypeName];

                if (contentType == null)
                {
                    return;
                }

                // Request fields are keyed by internal name, with the title as the value.
                // Dictionary.Add throws on a repeated internal name, and the outer catch logs that
                // and abandons the whole trim.
                Dictionary<string, string> requestFields = new Dictionary<string, string>(requestContentType.Fields.Count);
                Dictionary<string, string> siteContentTypeFields = new Dictionary<string, string>(contentType.Fields.Count);

                foreach (var requestField in requestContentType.Fields)
                    requestFields.Add(requestField.InternalName, requestField.Title);

                // Internal names are copied into a separate dictionary, so deleting links below
                // does not alter the collection being looped over.
                foreach (SPField spField in contentType.Fields)
                    siteContentTypeFields.Add(spField.InternalName, spField.Title);

                if (contentType.ReadOnly)
                {
                    contentType.ReadOnly = false;

                    toBeCascaded = true;
                }

                // A site field is kept when its internal name or its title appears in the request.
                // For example, a request field "Col_x0020_A" titled "Status" keeps a site field
                // "StatusCol" that is also titled "Status".
                foreach (var siteFieldInternalName in siteContentTypeFields.Keys)
                {
                    if (requestFields.ContainsKey(siteFieldInternalName) == false)
                    {
                        try
                        {
                            if(requestFields.ContainsValue(siteContentTypeFields[siteFieldInternalName]) == true)
                                continue;

                            SPField field = contentType.Fields.GetFieldByInternalName(siteFieldInternalName);

                            if (field != null)
                            {
                                // Only fields that have a field link on this type can be removed,
                                // and each removal is saved at once.
                                if (contentType.FieldLinks[field.Id] != null)
                                {
                                    contentType.FieldLinks.Delete(field.Id);
                                    contentType.Update();
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            // A failure on one field is logged, and the loop continues with the
                            // next field.
                            LogHelper.LogInfo(ResourceStrings.zm(62828),
                                new object[] { contentTypeName, siteFieldInternalName, exp });
                        }
                    }
                }

                // Locks the type again only after all removals are done.
                if (toBeCascaded == true)
                {
                    contentType.ReadOnly = true;

                    contentType.Update();
                }
            }
            catch (Exception exp)
            {
                LogHelper.LogInfo(ResourceStrings.zm(62746), new object[] { contentTypeName, siteUrl, exp });
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        #region Site Content Types methods

        /// <summary>
        /// Creates each requested content type on the site, in request order. It returns the
        /// created types, a map from each request id to its new site id, and failed type names with
        /// their error messages. One bad type does not stop the others, but a failure outside the
        /// loop becomes a WCF fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Talnelio.Common.SPS2007Handler.ContentTypes.CreateContentTypesResponse AddContentTypesToSite(
            Talnelio.Common.SPS2007Handler.ContentTypes.CreateContentTypesRequest request)
        {
            SPWeb web = null;

            try
            {
                // An empty URL throws here; the catch below logs it and turns it into a fault.
                if (string.IsNullOrEmpty(request.Url))
                    throw new ArgumentOutOfRangeException(ResourceStrings.zm(36225));

                web = DeployerHelpers.OpenWebByUrl(request.Url);

                if (web == null)
                {
                    throw new InvalidOperationException(string.Format(ResourceStrings.zm(
                        43036), request.Url));
                }

                Talnelio.Common.SPS2007Handler.ContentTypes.CreateContentTypesResponse response = new Talnelio.Common.SPS2007Handler.ContentTypes.CreateContentTypesResponse()
                {
                    ContentTypes = new List<Talnelio.Common.SPS2007Handler.ContentTypes.SPContentTypeData>(request.ContentTypes.Count),
                    ContentTypesMap = new Dictionary<string, string>(request.ContentTypes.Count),
                    FailedContentTypes = new Dictionary<string, string>(0)
                };

                // Order matters: a child must come after its parent in the request for the parent
                // id to be rewritten. For example, with A (id "0x0100AA") followed by B (parent
                // "0x0100AA"), A is created as X, the map records "0x0100AA" -> X, and B is then
                // created under X.
                foreach (var CT in request.ContentTypes)
                {
                    try
                    {
                        if (response.ContentTypesMap.Count > 0)
                        {
                            string mapVal;

                            // This changes the caller's request object in place.
                            if( response.ContentTypesMap.TryGetValue(CT.ParentContentTypeId, out mapVal))
                                CT.ParentContentTypeId = mapVal;
                        }

                        SPContentType ct = ContentTypeUtils.AddContentTypeToSite(
                            web, CT, renamedSiteCollections);
                        response.ContentTypes.Add(
                            ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(ct));

                        // Trimming opens its own web by URL and logs its own errors, so a failed
                        // trim does not put the type in FailedContentTypes.
                        if (CT.Fields != null && CT.Fields.Count > 0)
                            this.RemoveExtraSiteContentTypeFields(request.Url, CT.Name, CT);

                        // The map entry is added only after creation and trimming both succeed, so
                        // children of a failed type keep their original parent id.
                        response.ContentTypesMap.Add(CT.Id, ct.Id.ToString());
                    }
                    catch (Exception exp)
                    {
                        // The failure is recorded under the type's name, with the exception
                        // message as the value.
                        response.FailedContentTypes.Add(CT.Name, exp.Message);
                        LogHelper.LogInfo(ResourceStrings.zm(63175),
                            new object[] { CT.Name, request.Url, exp });
                    }
                }

                return response;
            }
            catch (Exception exp)
            {
                LogHelper.LogInfo(ResourceStrings.zm(63121),
                    new object[] { request.Url, exp });
                // ExceptionDetail carries the original exception to the WCF client.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail((Exception)exp),
                    exp.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        #endregion Site Content Types methods


        /// <summary>
        /// Removes given contenttype from given list.
        /// </summary>
        /// <param name="contentTypeId">Contenttype id</param>
        /// <param name="listParentUrl">This will be the web url for which list belongs to</param>
        /// <param name="listId">List Guid</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RemoveContentTypeFromList(// Remote call
           string contentTypeId,
           string listParentUrl,
           Guid listId)
        {
            // list is declared outside the try block, so the catch can tell whether the list was
            // resolved.
            SPWeb web = null;
            SPList list = null;

            try
            {
                if (string.IsNullOrEmpty(listParentUrl))
                {
                    throw new ArgumentOutOfRangeException(ResourceStrings.zm(
                        65349));
                }

                web = DeployerHelpers.OpenWebByUrl(listParentUrl);

                if (web == null)
                {
                    throw new InvalidOperationException(string.Format(ResourceStrings.zm(
                        43036), listParentUrl));
                }

                list = web.Lists[listId];

                if (list == null)
                {
                    throw new InvalidOperationException(string.Format(ResourceStrings.zm(
                        65209), listId));
                }

                // The method returns true only when the delete does not throw. Every failure
                // becomes a fault, so false is never returned.
                list.ContentTypes.Delete(new SPContentTypeId(contentTypeId));

                return true;
            }
            catch (Exception exp)
            {
                // Logs the list's title if the list was opened; otherwise it logs only the list
                // id.
                if (list == null)
                {
                    LogHelper.LogInfo(ResourceStrings.zm(63102), new object[]
                {
                    contentTypeId, 
                    listId,
                    exp
                });
                }
                else
                {
                    LogHelper.LogInfo(ResourceStrings.zm(63033), new object[]
                {
                    contentTypeId, 
                    list.Title,
                    exp
                });
                }

                throw new FaultException<ExceptionDetail>(new ExceptionDetail((Exception)exp),
                    exp.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CheckIfContentTypeExistsInSite(
            string siteUrl,
            string contentTypeId)
        {
            // The method returns true only when the web opens and the id resolves to a content
            // type. A missing web, an unknown id, a malformed id string or any other exception
            // gives false.
            SPWeb web = null;

            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                if (web == null)
                {
                    return false;
                }
                else if (web.ContentTypes[new SPContentTypeId(contentTypeId)] == null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }

            return true;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateLookupSiteColumns(
            string targetUrl,
            Dictionary<string, string> lookupSiteColumns)
        {
            // Rewrites the schema of each named lookup site column so that it points at a list on
            // the target web. The target list is chosen by matching the column's value against a
            // map stored in the web's property bag. Failures on single columns are logged and
            // skipped, and only a failure outside the loop returns false.
            SPWeb web = null;
            bool returnResult;

            try
            {
                web = DeployerHelpers.OpenWebByUrl(targetUrl);

                // The map comes from a serialized CalneNia.SourceXmlGeneratorCollection stored in
                // a web property, keyed by the list's Guid.
                Dictionary<Guid, CalneNia.SourceXmlGenerator> lookupListsMap =
                    (Dictionary<Guid, CalneNia.SourceXmlGenerator>)
                    Talnelio.Common.WCFUtils.Deserialize<CalneNia.SourceXmlGeneratorCollection>(
                    web.Properties[ResourceStrings.zm(7356)]);

                // Reverses the map, so each generator's Uid string points to its list Guid string.
                // The cast assumes every value is a SPS2003BaseListSourceXmlGenerator, and a
                // repeated Uid makes Add throw, which gives false.
                Dictionary<string, string> listsToWhichLookupPointed = new Dictionary<string, string>(lookupListsMap.Count);

                foreach (var kvp in lookupListsMap)
                    listsToWhichLookupPointed.Add(Convert.ToString(((CalneNia.SPS2003BaseListSourceXmlGenerator)kvp.Value).Uid),
                        Convert.ToString(kvp.Key));

                foreach (var kvp in lookupSiteColumns)
                {
                    string fldName = string.Empty;

                    try
                    {
                        fldName = kvp.Key;

                        // If the raw key is not a field name, it is rewritten once through the
                        // cached uppercase evaluator and checked again; if it still does not
                        // match, the column is skipped.
                        if (web.Fields.ContainsField(fldName) == false)
                        {
                            System.Text.RegularExpressions.MatchEvaluator fun = RemoteDeployerService.DelegateCache.UpperCaseEvaluatorB;
                            if (fun == null)
                            {
                                fun = new System.Text.RegularExpressions.MatchEvaluator(RemoteDeployerService.DelegateCache.Instance.ToUpperDashedB);
                                RemoteDeployerService.DelegateCache.UpperCaseEvaluatorB = fun;
                            }

                            fldName = System.Text.RegularExpressions.Regex.Replace(fldName, ResourceStrings.zm(11016), fun);
                            
                            if (web.Fields.ContainsField(fldName) == false)
                                continue;
                        }

                        SPField sxField = web.Fields.GetFieldByInternalName(fldName);

                        string actualListId;

                        // The value is cleaned with a regex before the lookup. If there is no
                        // match, actualListId stays null, and the concatenation below then joins
                        // only the prefix and the suffix.
                        listsToWhichLookupPointed.TryGetValue(
                            System.Text.RegularExpressions.Regex.Replace(kvp.Value,
                                ResourceStrings.zm(63478), string.Empty), out actualListId);

                        // Two attributes in the field schema are replaced: one with the wrapped
                        // list id, the other with the target web's ID.
                        string schemaXML = ContentTypeUtils.ReplaceXmlAttributeValue(
                            sxField.SchemaXml, ResourceStrings.zm(39699),
                            ResourceStrings.zm(63480) + actualListId +
                            ResourceStrings.zm(63486));

                        schemaXML = ContentTypeUtils.ReplaceXmlAttributeValue(schemaXML,
                            ResourceStrings.zm(63484),
                            web.ID.ToString());

                        sxField.SchemaXml = schemaXML;

                        // The true argument asks SharePoint to push the schema change to the lists
                        // that use this site column.
                        sxField.Update(true);
                    }
                    catch (Exception exp)
                    {
                        LogHelper.LogInfo(ResourceStrings.zm(63462),
                                new object[] { fldName, exp });
                    }
                }

                // True means only that the map loaded; individual columns may still have failed
                // and been logged.
                returnResult = true;
            }
            catch (Exception exp)
            {
                LogHelper.LogInfo(ResourceStrings.zm(63419),
                        new object[] { targetUrl, exp });
                returnResult = false;
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }

            return returnResult;
        }


        #endregion IRemoteDeployer methods

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetLookupSourceFieldType(
            string siteUrl,
            Guid listId,
            string lookupField)
        {
            // Returns the SPFieldType name of a list field, such as "Lookup". The result is null
            // when the web or list cannot be found, or when any step throws; exceptions are logged
            // with the field name only.
            SPWeb web = null;
            SPList list = null;

            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);

                if (web != null)
                    list = web.Lists[listId];

                if (list != null)
                {
                    SPField sxField = list.Fields.GetFieldByInternalName(lookupField);

                    string fieldType = sxField != null ? sxField.Type.ToString() : null;

                    return fieldType;
                }
            }
            catch (Exception)
            {
                LogHelper.LogInfo(ResourceStrings.zm(63375),
                        new object[] { lookupField });
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }

            return null;
        }

        /// <summary>
        /// A zero actionSize means there is nothing to record, so the license service is not
        /// called.
        /// </summary>
        private static void PerformLicenseAction(Talnelio.Common.SPS2007LicenseService.LicenseActionDetails actionDetails)
        {
            if (actionDetails.actionSize == 0L)
            {
                return;
            }

            Talnelio.Common.ServiceClientManager.LicenseServiceClient.PerformAction(actionDetails);
        }

        /// <summary>
        /// Asks the license service whether the action is allowed. A refusal and any service error
        /// both end up in the catch block and are rethrown as LicenseValidationException, with the
        /// cause kept as the inner exception.
        /// </summary>
        private static void ValidateLicenseAction(Talnelio.Common.SPS2007LicenseService.LicenseActionDetails actionDetails)
        {
            try
            {
                LogHelper.LogInfo(ResourceStrings.zm(63340), new object[] { actionDetails.action });

                if (Talnelio.Common.ServiceClientManager.LicenseServiceClient.CanPerformAction(actionDetails) == false)
                {
                    throw new InvalidOperationException(string.Format(ResourceStrings.zm(
                        63290), actionDetails.action));
                }
            }
            catch (Exception exp)
            {
                LogHelper.LogInfo(ResourceStrings.zm(63256), new object[] { actionDetails.action, exp });
                throw new Talnelio.Common.LicenseValidationException(string.Format(ResourceStrings.zm(61673),
                    actionDetails.action, exp.Message), exp);
            }
        }

        /// <summary>
        /// Forwards to the link resolver client with true as its last argument. Any exception is
        /// returned to the caller as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RegisterItem(Talnelio.Common.SPS2007LinkResolverService.RegisterUrlRequest[] itemUrlPairs, string sourceUrl)
        {
            try
            {
                return Talnelio.Common.LinkResolverServiceClient.RegisterItem(itemUrlPairs, sourceUrl, true);
            }
            catch (Exception exp)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail((Exception)exp), exp.Message);
            }
        }

        /// <summary>
        /// Mirrors RegisterItem, forwarding the same arguments to UnRegisterItem.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UnRegisterItem(Talnelio.Common.SPS2007LinkResolverService.RegisterUrlRequest[] itemUrls, string sourceUrl)
        {
            try
            {
                return Talnelio.Common.LinkResolverServiceClient.UnRegisterItem(itemUrls, sourceUrl, true);
            }
            catch (Exception exp)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail((Exception)exp), exp.Message);
            }
        }

        #region IMigrationDataSourceMgrSvc method
        /// <summary>
        /// Reports the machine name obtained from the link resolver client; errors become faults.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRSMachineName()
        {
            try
            {
                return Talnelio.Common.LinkResolverServiceClient.GetLinkResolverServiceMachineName();
            }
            catch (Exception exp)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail((Exception)exp), exp.Message);
            }
        }

        /// <summary>
        /// Reads the local farm's build version and logs it before returning. A failure is logged
        /// and rethrown as a fault, so the method never returns null from the catch.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Version GetSharePointServerVersion()
        {
            Version assemblyVersion;

            try
            {
                assemblyVersion = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion;

                LogHelper.LogInfo(ResourceStrings.zm(61603),
                    new object[] { assemblyVersion });
            }
            catch (Exception exp)
            {
                LogHelper.LogInfo(ResourceStrings.zm(61581), new object[] { exp });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail((Exception)exp), exp.Message);
            }

            return assemblyVersion;
        }

        /// <summary>
        /// The result comes straight from the link resolver client. An exception becomes a fault,
        /// not a false result.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool TestConnectivity()
        {
            try
            {
                return Talnelio.Common.LinkResolverServiceClient.TestConnectivity(true);
            }
            catch (Exception exp)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail((Exception)exp), exp.Message);
            }
        }
        #endregion IMigrationDataSourceMgrSvc method
    }
}
