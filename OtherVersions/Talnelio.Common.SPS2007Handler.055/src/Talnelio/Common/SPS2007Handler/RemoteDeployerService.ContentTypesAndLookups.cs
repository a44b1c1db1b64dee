/*
 * Runs on a target SharePoint web to add or remove content types, align the field links of site
 * and list content types with a requested set, and rewrite lookup site columns so they point at
 * local source readers and the target web. It also passes calls through to the link resolver and
 * license services and reports the farm build version. Most operations open an SPWeb from a URL
 * and release it through SharePointUtils.DisposeWeb in a finally block. Some operations only log
 * failures, while others log and rethrow them as FaultException<ExceptionDetail> so the WCF caller
 * sees them. AddContentTypesToSite calls RemoveExtraSiteContentTypeFields for each content type it
 * creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Collections.ObjectModel; // for Collection<T>
using System.Xml;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Administration;
using System.ServiceModel;
using Microsoft.SharePoint.Publishing.Fields;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Navigation;
using Talnelio.Common.SPS2003Handler;
using System.Text.RegularExpressions;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Links existing list fields to the named list content type when they are missing from it,
        /// first provisioning the document set when a folder id is given. Any failure is logged and
        /// swallowed, and the caller gets no result.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddMissingPropertiesFieldToMappedCT(string siteUrl, string strListName, string contentTypeName, List<string> fieldsToBeAdded, string folderId)
        {
            SPWeb targetWeb = null;

            try
            {
                targetWeb = SharePointUtils.OpenWeb(siteUrl);
                // strListName must be a list GUID string. A value that does not parse throws a
                // FormatException, which the outer catch logs.
                SPList itmEented = targetWeb.Lists.GetList(new Guid(strListName), false);
                if (string.IsNullOrEmpty(folderId) == false)
                {
                    DataUtils.GetIOC<IUtilities>().ProvisionDocumentSet(itmEented, folderId);
                }


                // A list with no content types is left untouched. If contentTypeName is not on the
                // list, ct is null and the first FieldLinks access throws into the logging catch.
                if (itmEented.ContentTypes.Count > 0)
                {
                    int i = 0;
                    string item;
                    // After XmlConvert.EncodeName, each match such as "_x003a_" is replaced by its
                    // last two characters upper-cased, so it becomes "A_".
                    Regex regex = new Regex(@"_x003([a-z])_", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    SPContentType ct = itmEented.ContentTypes[contentTypeName];
                    for (; i < fieldsToBeAdded.Count; i++)
                    {
                        item = fieldsToBeAdded[i];
                        // Names already linked on the content type as given are skipped without
                        // any lookup.
                        if (ct.FieldLinks[item] != null) continue;

                        // The name is resolved in three tries: as given, then XML-encoded with the
                        // regex adjustment, then passed through EncodeFieldName. The first form
                        // the list contains is used, and a name matching none of them is skipped.
                        if(!itmEented.Fields.ContainsField(item))
                        {
                           string str = XmlConvert.EncodeName(item);
                            str = regex.Replace(str, (Match value) => value.Value.Substring(value.Value.Length - 2).ToUpper());
                            if(!itmEented.Fields.ContainsField(str))
                            {
                                str = EncodeFieldName(str);
                                if (!itmEented.Fields.ContainsField(str))
                                {
                                    continue;
                                }
                                item = str;
                            }
                            else
                            {
                                item = str;
                            }    
                        }

                        SPField field;
                        // GetFieldByInternalName throws when no internal name matches. The indexer
                        // fallback resolves the name another way, and it throws into the outer
                        // catch if that also fails.
                        try
                        {
                            field = itmEented.Fields.GetFieldByInternalName(item);
                        }                        
                        catch
                        {
                            field = itmEented.Fields[item];
                        }

                        if (field != null)
                        {
                            // The content type's read-only flag is cleared for the edit and
                            // restored afterwards, with a second Update so the restored flag is
                            // saved.
                            var isReadOnly = ct.ReadOnly;
                            if (isReadOnly) ct.ReadOnly = false;

                            // This is checked again with the resolved internal name, because the
                            // check at the top of the loop used the name as requested.
                            if (ct.FieldLinks[field.InternalName] == null)
                            {
                                // Looks for an existing link whose field has the same title. The
                                // search stops at the first match, and that link is deleted only
                                // when the new field's type string is "Link". Links whose names do
                                // not resolve to list fields are ignored by the empty catch.
                                foreach (SPFieldLink link in ct.FieldLinks)
                                {
                                    try
                                    {
                                        if (itmEented.Fields.GetFieldByInternalName(link.Name).Title.Equals(field.Title))
                                        {
                                            if (field.TypeAsString.Equals("Link")) ct.FieldLinks.Delete(link.Name);
                                            break;
                                        }

                                    }
                                    catch { }
                                }

                                ct.FieldLinks.Add(new SPFieldLink(field));
                                ct.Update();

                            }
                            if (isReadOnly)
                            {
                                ct.ReadOnly = true;
                                ct.Update();
                            }
                        }
                    }
                }
            }
            catch ( Exception ex)
            {
                LogHelper.WriteInfoLog("AddMissingPropertiesFieldToMappedCT call for {0} and list name:{1}\r\n failed with exception message {2}", new object[] { siteUrl, strListName, ex });
            }
            finally
            {
                SharePointUtils.DisposeWeb(targetWeb);
            }
        }

        /// <summary>
        /// Removes each listed content type id from the list. The first id that fails to delete
        /// stops the loop, so the remaining ids stay on the list. The error is only logged and
        /// never reaches the caller.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteContentType(string siteUrl, Guid listGuid, List<string> extraContentTypesAddedOnNewlyCreatedList)
        {
            SPWeb targetWeb = null;
            try
            {
                targetWeb = SharePointUtils.OpenWeb(siteUrl);
                if (targetWeb == null) throw new InvalidOperationException(string.Format("Can't find the target web '{0}'", siteUrl));

                SPList list = targetWeb.Lists.GetList(listGuid, false);
                if (list == null) throw new InvalidOperationException(string.Format("Failed to find list with id {0}", listGuid));

                foreach (string ct in extraContentTypesAddedOnNewlyCreatedList)
                {
                    // Each string must be in SharePoint content type id form, because it is
                    // converted with new SPContentTypeId.
                    list.ContentTypes.Delete(new SPContentTypeId(ct));
                }
            }
            catch ( Exception ex)
            {
                LogHelper.WriteInfoLog("DeleteContentType call failed with siteUrl '{0}', listGuid '{1}'.\r\nException message:\r\n{2}", new object[] { siteUrl, listGuid, ex });
            }
            finally
            {
                SharePointUtils.DisposeWeb(targetWeb);
            }
            
        }

        /// <summary>
        /// Remove extra fields in Site content type, that is site fields only and not list fields. see explanation in ContentTypeSummary class
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="contentTypeName"></param>
        /// <param name="requestContentType"> </param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveExtraSiteContentTypeFields(string siteUrl, string contentTypeName, SPContentTypeData requestContentType)
        {
            // updateNeeded records that the content type started read-only, so the flag can be set
            // back and saved after the links are removed.
            bool updateNeeded = false;
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);
                if (web == null) throw new InvalidOperationException(string.Format("Can't find the target web '{0}'", siteUrl));

                SPContentType contentType = web.ContentTypes[contentTypeName];
                // A missing content type is not an error here, so the method returns early and the
                // finally block still disposes the web.
                if (contentType == null) return; // CT was not created in previous processing, no need to remove fields from CT (in most cases this may also happen if scope was content type and not entire list, in that case we already added missing fields in PostProcessing method)

                // Both maps are keyed by internal name with the title as value. A duplicate
                // internal name makes Add throw, which the outer catch logs.
                Dictionary<string, string> requestFields = new Dictionary<string, string>(requestContentType.Fields.Count);
                Dictionary<string, string> siteFields = new Dictionary<string, string>(contentType.Fields.Count);

                foreach (var field in requestContentType.Fields)
                {
                    requestFields.Add(field.InternalName, field.Title);
                }

                foreach (SPField field in contentType.Fields)
                {
                    siteFields.Add(field.InternalName, field.Title);
                }

                if (contentType.ReadOnly)
                {
                    contentType.ReadOnly = false;
                    updateNeeded = true;
                }

                // A site field is a removal candidate only when its internal name is absent from
                // the request.
                foreach (string fieldInternalName in siteFields.Keys)
                {
                    if (!requestFields.ContainsKey(fieldInternalName))
                    {
                        try
                        {
                            // A candidate whose title matches any requested field's title is kept.
                            // This covers a field the request lists under a different internal
                            // name.
                            if (requestFields.ContainsValue(siteFields[fieldInternalName]))//make sure the content type didn't already had this field before deployment.
                                continue;

                            SPField siteField = contentType.Fields.GetFieldByInternalName(fieldInternalName);
                            if (siteField != null)
                            {
                                if ((string.Compare(siteField.Group, "Talnelio") != 0) || 
                                    (!siteField.Hidden && !siteField.ReadOnlyField) || 
                                    (string.Compare(siteField.Group, "Talnelio") != 0) || (!siteField.ReadOnlyField)
                                    || (string.Compare(siteField.Group, "Talnelio") == 0) && (siteField.Hidden && siteField.ReadOnlyField) 
                                    || (string.Compare(siteField.Group, "Talnelio") == 0) && siteField.ReadOnlyField)
                                {
                                    // The link is deleted by field id, and the content type is
                                    // saved after each deletion. A failure for one field is
                                    // logged, and the loop moves on to the next field.
                                    if ((contentType.FieldLinks[siteField.Id] != null))
                                    {
                                        contentType.FieldLinks.Delete(siteField.Id);
                                        contentType.Update();    
                                    }
                                    
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteInfoLog("Failed to set site field '{1}' to non readonly in content type '{0}'.\r\nException message:\r\n{2}", new object[] { contentTypeName, fieldInternalName, ex });
                        }
                    }
                }

                if (updateNeeded)
                {
                    contentType.ReadOnly = true;
                    contentType.Update();
                }
            }
            catch(Exception ex)
            {
                LogHelper.WriteInfoLog("Failed to change fields to read only in content type '{0}', site url '{1}'.\r\nException message:\r\n{2}", new object[] { contentTypeName, siteUrl, ex });
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Creates every requested content type on the web and returns the created types, a map
        /// from each request id to its new site id, and the names of those that failed. A failure
        /// on one content type does not stop the others.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public CreateContentTypesResponse AddContentTypesToSite(CreateContentTypesRequest request)
        {
            SPWeb web = null;
            CreateContentTypesResponse response;

            try
            {
                // A missing URL or web raises an exception outside the per-content-type loop. The
                // outer catch turns it into a fault for the caller.
                if (string.IsNullOrEmpty(request.Url))
                    throw new ArgumentOutOfRangeException("request.Url");

                web = SharePointUtils.OpenWeb(request.Url);
                if (web == null) throw new InvalidOperationException(string.Format("Can't find the target web '{0}'", request.Url));
                
                response = new CreateContentTypesResponse()
                {
                    ContentTypes = new List<SPContentTypeData>(request.ContentTypes.Count),
                    ContentTypesMap = new Dictionary<string, string>(request.ContentTypes.Count),
                    FailedContentTypes = new Dictionary<string, string>(0),
                };

                foreach (SPContentTypeData contentType in request.ContentTypes)
                {
                    try
                    {
                        // A parent created earlier in this same call is swapped for its new site
                        // id. A child is only re-parented this way when its parent comes before it
                        // in request.ContentTypes.
                        if (response.ContentTypesMap.Count > 0)
                        {
                            string mappedParentId;
                            if (response.ContentTypesMap.TryGetValue(contentType.ParentContentTypeId, out mappedParentId))
                            {
                                contentType.ParentContentTypeId = mappedParentId;
                            }
                        }

                        // The class's renamedSiteCols is passed through to ContentTypeUtils, which
                        // also receives the web and the request data.
                        SPContentType actualContentType = ContentTypeUtils.AddContentTypeToSite(web, contentType, renamedSiteCols);
                        response.ContentTypes.Add(ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(actualContentType));

                        // Remove extra fields on site content type
                        if (contentType.Fields != null && contentType.Fields.Count > 0)
                        {
                            // This opens a second web from the same URL and finds the new content
                            // type by name. It strips any site fields that the request does not
                            // carry.
                            RemoveExtraSiteContentTypeFields(request.Url, contentType.Name, contentType);
                        }
                        // The map entry is added only after the content type and its field cleanup
                        // succeed, so a failed content type cannot become a parent for later ones.
                        response.ContentTypesMap.Add(contentType.Id, actualContentType.Id.ToString());
                    }
                    catch(Exception ex)
                    {
                        // Failures are keyed by name. A second failure with the same name makes
                        // this Add throw, which escapes to the outer catch and becomes a fault.
                        response.FailedContentTypes.Add(contentType.Name, ex.Message);

                        LogHelper.WriteInfoLog("Failed to add content type '{0}' to site '{1}'.\r\nException message:\r\n{2}",
                        new object[] { contentType.Name, request.Url, ex });
                    }
                }
            }
            catch(Exception ex)
            {
                LogHelper.WriteInfoLog("AddContentTypesToSite call failed with siteUrl '{0}'.\r\nException message:\r\n{1}", new object[] { request.Url, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }

            // response is always assigned when execution reaches here, because every path that
            // skips the assignment throws.
            return response;
        }

        /// <summary>
        /// Sometimes content type does not exist in the site because it was not migrated. example include:
        /// - source content type was orphan
        /// - parent content type is not included in the migration (this might be a bug in the LocateLinkedContentTypes that did not found the parent content type)
        /// - customer style pages that when we run LocateLinkedContentTypes first getting a list then processing the content types all content types are located in the site from the first page only
        /// </summary>
        /// <param name="contentTypeId"></param>
        /// <param name="listParentUrl"> </param>
        /// <param name="listId"> </param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RemoveContentTypeFromList(string contentTypeId, string listParentUrl, Guid listId)
        {
            // list is declared outside the try so the catch can log the list's title once the list
            // has been found.
            SPWeb web = null;
            SPList list = null;

            try
            {
                if (string.IsNullOrEmpty(listParentUrl))
                    throw new ArgumentOutOfRangeException("listParentUrl");

                web = SharePointUtils.OpenWeb(listParentUrl);
                if (web == null) throw new InvalidOperationException(string.Format("Can't find the target web '{0}'", listParentUrl));

                list = web.Lists[listId];
                if (list == null) throw new InvalidOperationException(string.Format("Failed to find site list with id '{0}'", listId));

                // On success the method returns true, and every failure is rethrown as a fault, so
                // callers never receive false.
                list.ContentTypes.Delete(new SPContentTypeId(contentTypeId));

                return true;
            }
            catch(Exception ex)
            {
                // The log names the list by id when the lookup itself failed, and by title
                // otherwise.
                if (list == null)
                {
                    LogHelper.WriteInfoLog("Failed to remove content type '{0}' from list '{1}'.\r\nException message:\r\n{2}", new object[] { contentTypeId, listId, ex });
                }
                else
                {
                    LogHelper.WriteInfoLog("Failed to remove content type '{0}' from list '{1}'.\r\nException message:\r\n{2}", new object[] { contentTypeId, list.Title, ex });
                }

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Checking whether a content type exist in a site by Id.
        /// </summary>
        /// <param name="siteUrl">The Url where the content type need to exist</param>
        /// <param name="contentTypeId">The id of the content type that supposedly exist in the site</param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CheckIfContentTypeExistsInSite(string siteUrl, string contentTypeId)
        {
            // Any failure, including an id string that is not a valid content type id, is reported
            // as false rather than as an error.
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);
                if (web == null) 
                    return false; // missing site is not an error it can happend if list was not selected

                if (web.ContentTypes[new SPContentTypeId(contentTypeId)] == null)
                {
                    return false; //content type was not provisioned yet
                }
                else return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// This function update lookup site columns required in order to solve a problem we had when creating a List that
        /// has a lookup pointing to another list while that site column isn't bound to that list.
        /// </summary>
        /// <param name="targetUrl">The site where the lookup target list exists</param>
        /// <param name="lookupSiteColumns">Dictionary of all site columns needed to be updated. The Key is the name of the values. The value is the source reader assigned to the site.</param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateLookupSiteColumns(string targetUrl, Dictionary<string, string> lookupSiteColumns)
        {
            // The web's configuration property is deserialized into a collection of source
            // generators. Each lookup site column then has its Customization reader and WebId
            // rewritten. Per-column failures are logged and skipped, and false comes back only
            // when the setup itself fails.
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWeb(targetUrl);

                CalneNia.SourceXmlGeneratorCollection srcs =
                    (CalneNia.SourceXmlGeneratorCollection)Talnelio.Common.WCFUtils.Deserialize<CalneNia.SourceXmlGeneratorCollection>(web.Properties[Common.CommonConstants.c_WebPropertyNameForConfiguration]);

                // The collection is used as a dictionary keyed by generator Guid.
                Dictionary<Guid, CalneNia.SourceXmlGenerator> sourceXMLGeneratoresLocal = srcs;

                Dictionary<string, string> localReadersMap = new Dictionary<string, string>(sourceXMLGeneratoresLocal.Count);

                // localReadersMap maps each generator's Uid string to its key Guid string. A value
                // that is not an SPS2003BaseListSourceXmlGenerator fails the cast, and the whole
                // call returns false.
                foreach (KeyValuePair<Guid, CalneNia.SourceXmlGenerator> pair in sourceXMLGeneratoresLocal)
                {
                    localReadersMap.Add(Convert.ToString(((CalneNia.SPS2003BaseListSourceXmlGenerator)pair.Value).Uid), Convert.ToString(pair.Key));
                }

                foreach (KeyValuePair<string, string> item in lookupSiteColumns)
                {
                    string siteColumnName = string.Empty;

                    try
                    {
                        siteColumnName = item.Key;

                        // When the key is not found as given, _xHHHH_ escapes are decoded and the
                        // lookup is tried once more. For example "My_x0020_Col" becomes "My Col".
                        // A column found under neither name is skipped.
                        if (!web.Fields.ContainsField(siteColumnName))
                        {
                            siteColumnName = Regex.Replace(
                                siteColumnName,
                                @"_x([a-fA-F\d]{4})_",
                                match =>
                                (char.ConvertFromUtf32(int.Parse(match.Groups[1].Value, System.Globalization.NumberStyles.HexNumber))));
                            if (!web.Fields.ContainsField(siteColumnName)) continue;
                        }

                        SPField siteColumn = web.Fields.GetFieldByInternalName(siteColumnName);
                        string localSchemaReader;

                        Dictionary<string, string> localLookupSrcId = localReadersMap;
                        // The braces of the source reader value ("{guid}") are removed before the
                        // lookup. When no reader matches, localSchemaReader stays null and the
                        // Customization value gets an empty reader.
                        localLookupSrcId.TryGetValue(Regex.Replace(item.Value, @"[{}]", string.Empty), out localSchemaReader);

                        // Replace target readerId and WebId
                        string schemaXml = ContentTypeUtils.ReplaceXmlAttributeValue(
                            siteColumn.SchemaXml,
                            "Customization",
                            ("<ArrayOfProperty><Property><Name>SourceReader</Name><Value p4:type=\"xsd:string\" xmlns:p4=\"http://www.w3.org/2001/XMLSchema\">" + localSchemaReader + "</Value></Property></ArrayOfProperty>"));
                        // The column's WebId is set to the target web's id, so the lookup resolves
                        // against this web.
                        schemaXml = ContentTypeUtils.ReplaceXmlAttributeValue(schemaXml, @"WebId=""[A-F0-9\-]+""", web.ID.ToString());

                        siteColumn.SchemaXml = schemaXml;

                        //it's not good and will cause another refresh of allwebs collection but that's the current api and we don't want 
                        //to mess with additional api calls.
                        siteColumn.Update(true);
                    }
                    catch (Exception ex)
                    {
                        // siteColumnName holds the name last tried, decoded or not, so the log
                        // shows the name that failed.
                        LogHelper.WriteInfoLog("Failed to update lookup site column: {0}\r\nException message:\r\n{1}", new object[] { siteColumnName, ex });
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("UpdateLookupSiteColumns call failed with targetUrl '{0}'.\r\nException message:\r\n{1}", new object[] { targetUrl, ex });

                return false;
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }

            return true;
        }


        /// <summary>
        /// This function returns the FieldType of the Looked Up field
        /// </summary>
        /// <param name="siteUrl">The Url of the site where the lookup target list exists</param>
        /// <param name="listId">The target list ID</param>
        /// <param name="lookupField">The name of the looked up field.</param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetLookupSourceFieldType(string siteUrl, Guid listId, string lookupField)
        {
            // Returns the SPFieldType name of the field, such as "Lookup" or "Text", or null when
            // the web, list or field cannot be found or any exception occurs.
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);

                SPList list = null;
                if (web != null)
                {
                    list = web.Lists[listId];
                }

                if (list != null)
                {
                    // lookupField must be an internal name. A display name makes
                    // GetFieldByInternalName throw, and the catch turns that into null.
                    SPField field = list.Fields.GetFieldByInternalName(lookupField);
                    if (field != null)
                    {
                        SPFieldType type = field.Type;

                        return type.ToString();
                    }
                    else return null;
                }

                return null;
            }
            catch (Exception)
            {
                LogHelper.WriteInfoLog("GetLookupSourceFieldType for lookup field '{0}'.", new object[] { lookupField });
                return null;
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Perform license action, Example:
        /// LicenseActionDetails action = LicenseActionDetails.MigrateUsers(20);
        /// ExecuteLicenseAction(action);
        /// parameter validation will be done by the client
        /// </summary>
        /// <param name="action"></param>
        private static void ExecuteLicenseAction(Talnelio.Common.SPS2007LicenseService.LicenseActionDetails action)
        {
            // An action size of zero skips the license service call altogether.
            if (action.actionSize == 0) return; //need license if copy for more the 0 users
            Talnelio.Common.ServiceClientManager.LicenseServiceClient.PerformAction(action);
        }

        /// <summary>
        /// Validate license action, Example:
        /// LicenseActionDetails action = LicenseActionDetails.MigrateUsers(20);
        /// ValidateLicenseAction(action);
        /// ASAP will prove if the command can be performed. If comamand can not be pefattmed it will reaise an exception
        /// </summary>
        /// <param name="action"></param>
        private static void ValidateLicenseAction(Talnelio.Common.SPS2007LicenseService.LicenseActionDetails action)
        {
            // Every failure is rethrown as LicenseValidationException with the original as inner
            // exception. That includes the service answering false, and errors from the service
            // call itself.
            try
            {
                LogHelper.WriteInfoLog("Validating License action{0}", new object[] { action.action });

                // The license service answering false is turned into an exception, so callers
                // treat a refused action and a failed call the same way.
                if (false == Talnelio.Common.ServiceClientManager.LicenseServiceClient.CanPerformAction(action))
                {
                    throw new InvalidOperationException
                        (String.Format
                        ("Apprently License Server says we can not perform {0}. Bad request, or Call was called out of order (For example can not called TransferSite before calling AnalyzeSite).",
                        action.action)
                        );
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("License Action validation failed for {0}. Exception massage:{1}", new object[] { action.action, ex });
                throw new Talnelio.Common.LicenseValidationException(String.Format("License Action validation failed for {0}. {1}", action.action, ex.Message), ex);
            }
        }

        /// <summary>
        /// This and the link resolver calls below pass their arguments to LinkResolverServiceClient
        /// with true as the last argument. Any exception is rethrown as a fault for the WCF caller.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RegisterItem(Common.SPS2007LinkResolverService.RegisterUrlRequest[] itemUrlPairs, string sourceUrl)
        {
            try
            {
                return Common.LinkResolverServiceClient.RegisterItem(itemUrlPairs, sourceUrl, true);
            }
            catch (Exception ex)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UnRegisterItem(Common.SPS2007LinkResolverService.RegisterUrlRequest[] itemUrls, string sourceUrl)
        {
            try
            {
                return Common.LinkResolverServiceClient.UnRegisterItem(itemUrls, sourceUrl, true);
            }
            catch (Exception ex)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRSMachineName()
        {
            try
            {
                return Common.LinkResolverServiceClient.GetLinkResolverServiceMachineName();
            }
            catch (Exception ex)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Version GetSharePointServerVersion()
        {
            try
            {
                // The build version of the local farm, which is the farm this service runs in, is
                // logged and returned.
                Version version = SPFarm.Local.BuildVersion;
                LogHelper.WriteInfoLog("Returing version {0}", new object[] { version });
                return version;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("GetServerVersion call failed. Exception message:{0}", new object[] { ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Tests the connectivity by getting the link status
        /// </summary>
        /// <returns>Link Status</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool TestConnectivity()
        {
            // Returns whatever the link resolver client reports for connectivity. An exception
            // becomes a fault, not false.
            try
            {
                return Common.LinkResolverServiceClient.TestConnectivity(true);
            }
            catch (Exception ex)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }
    }
}
