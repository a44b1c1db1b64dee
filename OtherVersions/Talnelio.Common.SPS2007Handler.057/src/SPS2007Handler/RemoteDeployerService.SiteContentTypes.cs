/*
 * Exposes operations that change SharePoint content types and columns, remotely: it links list
 * fields to a list content type, deletes content types from lists, prunes site content type fields
 * that a request does not name, creates site content types in request order, and repoints lookup
 * site columns at migrated lists. It also checks and records license actions and passes calls
 * through to the link resolver service client. Each SharePoint operation opens an SPWeb from a URL
 * and releases it with SharePointUtils.DisposeWebAndSite in its finally block. Content types
 * marked ReadOnly are unlocked before an edit and locked again afterwards. Errors are either only
 * logged or wrapped in FaultException<ExceptionDetail> so WCF clients receive the details.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Fields;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Xml;
using System.Text.RegularExpressions;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common.SPS2007LicenseService.ServiceAndDataContract;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.Common.SPS2007SdcExceptions;
using Talnelio.Common.SPS2010Handler.ManagedMetaData;
using CalneNia;
using CalneNia.Site;
using CalneNia.SPWeb;
using Talnelio.Common.LinkResolver.SDC;
using Talnelio.Common.ServiceClientManager;



namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region IRemoteDeployer Members

        /// <summary>
        /// For each name in fieldsToBeAdded, links a matching list field to the list content type
        /// named contentTypeName. Three forms of the name are tried in turn: the raw name, an
        /// XML-encoded form trimmed by the regex, and EncodeFieldName's form. Names that match no
        /// list field are skipped. Failures are only logged, so the caller gets no signal that some
        /// fields were not linked.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void AddMissingPropertiesFieldToMappedCT(
            string siteUrl,
            string strListName,
            string contentTypeName,
            List<string> fieldsToBeAdded,
            string folderId)
        {
            SPWeb web = null;
            SPList list = null;
            SPContentType edittedContentType = null;
            var fieldName = string.Empty;
            // Compiled once per call and reused for every field name in the loop below.
            var regex = new Regex(TXT_REMOTE_DEPLOYER_SERVICE_FIELD_NAME_REGEX, RegexOptions.Compiled | RegexOptions.IgnoreCase);

            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                // strListName must be a GUID string; otherwise new Guid throws, the outer catch
                // logs it, and no field is processed.
                list = web.Lists.GetList(new Guid(strListName), false);

                // The document set is provisioned before any field is linked.
                if (!string.IsNullOrEmpty(folderId))
                {
                    DataUtils.GetIOC<IUtilities>().ProvisionDocumentSet(list, folderId);
                }

                // A list with no content types is left untouched.
                if (list.ContentTypes.Count > 0)
                {
                    for (int j = 0; j < fieldsToBeAdded.Count; j++)
                    {
                        fieldName = fieldsToBeAdded[j];
                        edittedContentType = list.ContentTypes[contentTypeName];
                        // A link that already exists under the requested name needs no change, so
                        // the encoding steps are skipped.
                        if (edittedContentType.FieldLinks[fieldName] != null)
                        {
                            continue;
                        }
                        if (!list.Fields.ContainsField(fieldName))
                        {
                            // XmlConvert.EncodeName escapes characters that are not valid in XML
                            // names as _xHHHH_; for example, a space becomes _x0020_. The last two
                            // characters of each regex match are then removed.
                            var encodeFieldName = XmlConvert.EncodeName(fieldName);
                            encodeFieldName = regex.Replace(encodeFieldName, match =>
                            {
                                return match.Value.Remove(match.Value.Length - 2);
                            });

                            if (!list.Fields.ContainsField(encodeFieldName))
                            {
                                // Last attempt at matching the name; if this form also matches no
                                // list field, the name is skipped without logging.
                                encodeFieldName = EncodeFieldName(encodeFieldName);
                                if (!list.Fields.ContainsField(encodeFieldName))
                                {
                                    continue;
                                }
                                fieldName = encodeFieldName;
                            }
                            else
                            {
                                fieldName = encodeFieldName;
                            }
                        }

                        SPField field = null;

                        try
                        {
                            // Looks up by internal name first; if that throws, the indexer is
                            // tried instead. An exception from the indexer is not caught here, so
                            // it ends the whole loop through the outer catch.
                            field = list.Fields.GetFieldByInternalName(fieldName);
                        }
                        catch
                        {
                            field = list.Fields[fieldName];
                        }

                        

                        if (field == null)
                        {
                            continue;
                        }

                        // A ReadOnly content type rejects edits, so the flag is saved, cleared for
                        // the change, and restored with a second Update.
                        var isCTSealed = edittedContentType.ReadOnly;

                        if (isCTSealed)
                        {
                            edittedContentType.ReadOnly = false;
                        }
                        // Checked again by InternalName because fieldName may have matched the
                        // field some other way.
                        if (edittedContentType.FieldLinks[field.InternalName] == null)
                        {
                            // Looks for an existing link whose list field has the same Title. If
                            // that field is not a taxonomy field, its link is deleted, so the
                            // content type does not end up with two columns of that title. The
                            // search stops at the first match. Links whose names no longer resolve
                            // in the list throw, and those exceptions are ignored.
                            foreach (SPFieldLink fieldLink in edittedContentType.FieldLinks)
                            {
                                try
                                {
                                    if (list.Fields.GetFieldByInternalName(fieldLink.Name).Title.Equals(field.Title))
                                    {
                                        if (!field.TypeAsString.Equals("TaxonomyFieldType"))
                                        {
                                            edittedContentType.FieldLinks.Delete(fieldLink.Name);
                                        }
                                        break;
                                    }
                                }
                                catch
                                { }
                            }
                            // Update commits the new link before the next field name is handled.
                            edittedContentType.FieldLinks.Add(new SPFieldLink(field));
                            edittedContentType.Update();
                        }

                        if (isCTSealed)
                        {
                            edittedContentType.ReadOnly = true;
                            edittedContentType.Update();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logged only; the finally block still releases the web.
                LogHelper.LogInfo("RemoteDeployerService.AddMissingPropertiesFieldToMappedCT() failed for web '{0}' on list '{2}'", siteUrl, strListName, e);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Deletes from the list every content type whose ID string appears in
        /// extraContentTypesAddedOnNewlyCreatedList. The first failure, such as an ID string that
        /// SPContentTypeId cannot parse, stops the loop, so the remaining IDs are not deleted. That
        /// failure is only logged.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteContentType(string siteUrl, Guid listGuid, List<string> extraContentTypesAddedOnNewlyCreatedList)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                // A missing web or list becomes a logged InvalidOperationException, not an error
                // returned to the caller.
                if (web == null)
                {
                    throw new InvalidOperationException(string.Format(TXT_SPWEB_WITH_URL_DOESNT_EXISTS_OR_ACCESS_DENIED, siteUrl));
                }
                SPList list = web.Lists.GetList(listGuid, false);
                if (list == null)
                {
                    throw new InvalidOperationException(string.Format(TXT_LIST_WITH_ID_DOESNT_EXISTS, listGuid));
                }
                foreach (var ctId in extraContentTypesAddedOnNewlyCreatedList)
                {
                    list.ContentTypes.Delete(new SPContentTypeId(ctId));
                }
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("RemoteDeployerService.DeleteContentType() failed for web '{0}' on list '{1}'", siteUrl, listGuid, e);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Removes from the site content type contentTypeName each field link whose field matches
        /// neither an internal name nor a title in requestContentType.Fields. A content type that
        /// is not found returns quietly. All errors are logged and never thrown.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void RemoveExtraSiteContentTypeFields(string siteUrl, string contentTypeName, SPContentTypeData requestContentType)
        {
            var contentTypeEdited = false;
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                if (web == null)
                {
                    throw new InvalidOperationException(string.Format(TXT_SPWEB_WITH_URL_DOESNT_EXISTS_OR_ACCESS_DENIED, siteUrl));
                }
                SPContentType contentType = web.ContentTypes[contentTypeName];
                if (contentType == null)
                {
                    return;
                }
                // Keys are internal names and values are titles. A duplicate internal name in the
                // request makes Add throw, and that aborts the call before any change is made.
                Dictionary<string, string> fieldsFromRequest = new Dictionary<string, string>(requestContentType.Fields.Count);
                Dictionary<string, string> fieldsOnFarm = new Dictionary<string, string>(contentType.Fields.Count);

                foreach (var sdcField in requestContentType.Fields)
                {
                    fieldsFromRequest.Add(sdcField.InternalName, sdcField.Title);
                }

                foreach (SPField field in contentType.Fields)
                {
                    fieldsOnFarm.Add(field.InternalName, field.Title);
                }

                // contentTypeEdited records that this call did the unlocking, so only a content
                // type unlocked here is locked again at the end.
                if (contentType.ReadOnly)
                {
                    contentType.ReadOnly = false;
                    contentTypeEdited = true;
                }

                // Removing links changes the content type, not fieldsOnFarm, so enumerating these
                // keys stays valid while links are deleted.
                foreach (var fieldName in fieldsOnFarm.Keys)
                {
                    if (fieldsFromRequest.ContainsKey(fieldName))
                    {
                        continue;
                    }
                    try
                    {
                        // A farm field is kept when its title matches any requested title, even if
                        // its internal name differs. For example, a farm field Doc_x0020_Owner
                        // titled Owner stays when the request names DocOwner titled Owner.
                        if (fieldsFromRequest.ContainsValue(fieldsOnFarm[fieldName]))
                        {
                            continue;
                        }

                        SPField field = contentType.Fields.GetFieldByInternalName(fieldName);
                        if (field != null)
                        {
                            // Only fields with a direct link on this content type are removed.
                            // Each deletion is committed with its own Update, and a failure on one
                            // field is logged before the loop moves on.
                            if (contentType.FieldLinks[field.Id] != null)
                            {
                                contentType.FieldLinks.Delete(field.Id);
                                contentType.Update();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo("RemoteDeployerService.RemoveExtraSiteContentTypeFields failed to process content type '{0}' field '{1}'", contentTypeName, fieldName, ex);
                    }
                }

                // Locks the content type again after all removals.
                if (contentTypeEdited)
                {
                    contentType.ReadOnly = true;
                    contentType.Update();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("RemoteDeployerService.RemoveExtraSiteContentTypeFields failed to process content type '{0}' for web '{1}'", contentTypeName, siteUrl, ex);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Creates site content types in request order. It returns the created data, a map from
        /// each request ID to the new site ID, and any failures keyed by name. A failure in one
        /// content type is recorded and the rest continue; a failure in setup or validation is
        /// thrown to the client as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public CreateContentTypesResponse AddContentTypesToSite(CreateContentTypesRequest request)
        {
            SPWeb web = null;
            try
            {
                // Checked before opening the web, so an empty URL faults without touching
                // SharePoint.
                if (string.IsNullOrEmpty(request.Url))
                {
                    throw new ArgumentOutOfRangeException(TXT_PARAM_REQUEST_URL);
                }
                web = SharePointUtils.OpenWebByUrl(request.Url);
                if (web == null)
                {
                    throw new InvalidOperationException(string.Format(TXT_SPWEB_WITH_URL_DOESNT_EXISTS_OR_ACCESS_DENIED, request.Url));
                }
                // ContentTypes and ContentTypesMap are sized to the request count;
                // FailedContentTypes starts empty.
                CreateContentTypesResponse response = new CreateContentTypesResponse
                {
                    ContentTypes = new List<SPContentTypeData>(request.ContentTypes.Count),
                    ContentTypesMap = new Dictionary<string, string>(request.ContentTypes.Count),
                    FailedContentTypes = new Dictionary<string, string>(0)
                };

                string parentContentTypeId;
                foreach (var ctRequest in request.ContentTypes)
                {
                    try
                    {
                        // Points a parent ID at the content type already created for it in this
                        // call. For example, if request type A with ID 0x0101AA was created as
                        // 0x0101BB, a later type B whose parent is 0x0101AA is created under
                        // 0x0101BB. A child listed before its parent keeps the request's parent
                        // ID. The change is written back into the request object.
                        if (response.ContentTypesMap.Count > 0)
                        {
                            if (response.ContentTypesMap.TryGetValue(ctRequest.ParentContentTypeId, out parentContentTypeId))
                                ctRequest.ParentContentTypeId = parentContentTypeId;
                        }

                        // renamedSiteCols is state held by the service instance and is used by
                        // every content type in the loop.
                        SPContentType contentType = ContentTypeUtils.AddContentTypeToSite(web, ctRequest, renamedSiteCols);
                        response.ContentTypes.Add(ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(contentType));

                        if (ctRequest.Fields != null)
                        {
                            if (ctRequest.Fields.Count > 0)
                            {
                                // Prunes fields only when the request lists some.
                                // RemoveExtraSiteContentTypeFields opens the web again by URL and
                                // logs its own errors, so pruning never moves this type into
                                // FailedContentTypes.
                                RemoveExtraSiteContentTypeFields(request.Url, ctRequest.Name, ctRequest);
                            }
                        }

                        // Added only after every earlier step succeeds. A repeated request ID
                        // makes Add throw, which sends the type to FailedContentTypes even though
                        // it was created.
                        response.ContentTypesMap.Add(ctRequest.Id, contentType.Id.ToString());
                    }
                    catch (Exception e)
                    {
                        // A second failure under the same name makes this Add throw outside the
                        // inner catch, which faults the whole call.
                        response.FailedContentTypes.Add(ctRequest.Name, e.Message);
                        LogHelper.LogInfo("RemoteDeployerService.AddContentTypesToSite() failed for ContentType '{0}' on web URL '{1}'", ctRequest.Name, request.Url, e);
                    }
                }
                return response;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("RemoteDeployerService.AddContentTypesToSite() failed for web '{0}'", request.Url, e);
                // Wrapped so the WCF client receives the exception details; the finally block
                // still releases the web.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Deletes one content type from the list with ID listId on the web at listParentUrl and
        /// returns true. Every failure is thrown as a fault, so false is never returned.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RemoveContentTypeFromList(string contentTypeId, string listParentUrl, Guid listId)
        {
            SPWeb parentWeb = null;
            SPList list = null;
            try
            {
                bool listsParentUrlIsNullOrEmpty = string.IsNullOrEmpty(listParentUrl);
                if (listsParentUrlIsNullOrEmpty)
                {
                    throw new ArgumentOutOfRangeException("ListParentUrl");
                }
                parentWeb = SharePointUtils.OpenWebByUrl(listParentUrl);

                if (parentWeb == null)
                {
                    throw new InvalidOperationException(string.Format(TXT_SPWEB_WITH_URL_DOESNT_EXISTS_OR_ACCESS_DENIED, listParentUrl));
                }
                list = parentWeb.Lists[listId];

                if (list == null)
                {
                    throw new InvalidOperationException(string.Format(TXT_LIST_WITH_ID_DOESNT_EXISTS, listId));
                }
                list.ContentTypes.Delete(new SPContentTypeId(contentTypeId));
                return true;
            }
            catch (Exception e)
            {
                // The log message depends on how far the call got: whether the list was loaded
                // before the failure.
                if (list == null)
                {
                    LogHelper.LogInfo("RemoteDeployerService.RemoveContentTypeFromList() SPList is null for list id '{1}' content type '{0}'", contentTypeId, listId, e);
                }
                else
                {
                    LogHelper.LogInfo("RemoteDeployerService.RemoveContentTypeFromList() failed to load '{0}' content type '{1}' on list '{2}'", contentTypeId, list.Title, e);
                }
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(parentWeb);
            }
        }


        /// <summary>
        /// Returns true only when this web's own ContentTypes collection holds the ID; content
        /// types inherited from parent sites are not in that collection. Any error, such as a
        /// malformed ID or a web that cannot be opened, also yields false, so false does not tell a
        /// missing type from a failure.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CheckIfContentTypeExistsInSite(string siteUrl, string contentTypeId)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                if (web == null)
                {
                    return false;
                }
                if (web.ContentTypes[new SPContentTypeId(contentTypeId)] == null)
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
                SharePointUtils.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Rewrites the schema of each lookup site column named in lookupSiteColumns so its list
        /// attribute refers to the target list ID and its web ID attribute to this web. The mapping
        /// is read from the web property bag, where it was stored as a serialized
        /// SourceXmlGeneratorCollection. Returns false only if setup fails; errors on single
        /// columns are logged and skipped.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any exception in this method should be logged but the method should allow continue with the other sites")]
        public bool UpdateLookupSiteColumns(string targetUrl, Dictionary<string, string> lookupSiteColumns)
        {
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(targetUrl);
                // The property bag entry must exist and deserialize; otherwise the outer catch
                // returns false before any column changes.
                Dictionary<Guid, SourceXmlGenerator> dict = (Dictionary<Guid, SourceXmlGenerator>)WCFUtils.Deserialize<SourceXmlGeneratorCollection>(web.Properties[TXT_TEMP_REFERENCE_ID_TO_LOOKUP_ID]);
                Dictionary<string, string> sourceLookupIdDict = new Dictionary<string, string>(dict.Count);

                foreach (var item in dict)
                {
                    // Reverses the stored map into source list Uid string to target list GUID
                    // string. Each value must cast to SPS2003BaseListSourceXmlGenerator, and a
                    // duplicate Uid throws and aborts the method.
                    sourceLookupIdDict.Add(Convert.ToString(((SPS2003BaseListSourceXmlGenerator)item.Value).Uid), Convert.ToString(item.Key));
                }

                foreach (var lkup in lookupSiteColumns)
                {
                    var fieldName = string.Empty;
                    try
                    {
                        fieldName = lkup.Key;
                        if (!web.Fields.ContainsField(fieldName))
                        {
                            // The same trimming as in AddMissingPropertiesFieldToMappedCT: the
                            // last two characters of each match are removed. A different pattern
                            // is used and there is no XML encoding step. A name that still matches
                            // no column is skipped.
                            fieldName = Regex.Replace(fieldName, TXT_REMOTE_DEPLOYER_SERVICE_UPDATE_LOOKUP_SITE_COLUMNS_FIELDNAME_PATTERN, match =>
                            {
                                return match.Value.Remove(match.Value.Length - 2);
                            });
                            if (!web.Fields.ContainsField(fieldName))
                            {
                                continue;
                            }
                        }
                        SPField field = web.Fields.GetFieldByInternalName(fieldName);
                        string lookupSourceId;
                        // Strips the pattern from the value to get the source Uid. If no entry
                        // matches, lookupSourceId stays null, and string.Concat treats it as empty
                        // inside the macro.
                        sourceLookupIdDict.TryGetValue(Regex.Replace(lkup.Value, TXT_REMOTE_DEPLOYER_SERVICE_REF_GUID_START, string.Empty), out lookupSourceId);
                        var newSchemaXml = ContentTypeUtils.ReplaceXmlAttributeValue(field.SchemaXml, TXT_REMOTE_DEPLOYER_SERVICE_LISTID_ATTR, string.Concat(TXT_REMOTE_DEPLOYER_SERVICE_WEBID_META_MACRO_START, lookupSourceId, TXT_REMOTE_DEPLOYER_SERVICE_META_MACRO_END));
                        newSchemaXml = ContentTypeUtils.ReplaceXmlAttributeValue(newSchemaXml, TXT_REMOTE_DEPLOYER_SERVICE_WEBID_ATTR_NAME, web.ID.ToString());
                        // Update(true) also pushes the changed schema to lists that use this
                        // column.
                        field.SchemaXml = newSchemaXml;
                        field.Update(true);
                    }
                    catch (Exception e)
                    {
                        LogHelper.LogInfo("RemoteDeployerService.UpdateLookupFields() failed for field '{0}'", fieldName, e);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("RemoteDeployerService.UpdateLookupFields failed for web '{0}'", targetUrl, e);
                return false;
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Returns the SPFieldType name of the list field, such as Text or Number. Returns null
        /// when the web, list or field is missing, or when any exception occurs.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Any exception in this method should be wrapped in a FaultException and be sent back to the client")]
        public string GetLookupSourceFieldType(string siteUrl, Guid listId, string lookupField)
        {
            SPWeb web = null;
            SPList list = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                // If the web could not be opened, list stays null and the next check returns null.
                if (web != null)
                {
                    list = web.Lists[listId];
                }

                if (list == null)
                {
                    return null;
                }

                SPField field = list.Fields.GetFieldByInternalName(lookupField);

                if (field == null)
                {
                    return null;
                }

                return field.Type.ToString();
            }
            catch (Exception)
            {
                // Only the field name is logged; the exception is not passed on.
                LogHelper.LogInfo("RemoteDeployerService.GetLookupSourceFieldType({0})", lookupField);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
            return null;
        }
        #endregion


        #region Manage license (check/perform action)
        /// <summary>
        /// A zero actionSize skips the license service entirely, so nothing is recorded for an
        /// empty action.
        /// </summary>
        private static void PerformLicenseAction(LicenseActionDetails parameter)
        {
            if (parameter.actionSize == 0)
            {
                return;
            }

            LicenseServiceClient.PerformAction(parameter);
        }

        /// <summary>
        /// Throws LicenseValidationException both when the license is refused and when the check
        /// itself fails. The refusal is thrown inside the try, so it is logged and wrapped the same
        /// way as a service error.
        /// </summary>
        private static void ValidateLicenseAction(LicenseActionDetails parameter)
        {
            try
            {
                LogHelper.LogInfo("Checking license for {0}", parameter.action);

                if (LicenseServiceClient.CanPerformAction(parameter))
                {
                    return;
                }

                throw new InvalidOperationException(String.Format(TXT_REMOTE_DEPLOYER_SERVICE_COULD_NOT_GET_A_LICENSE_FOR_0, parameter.action));
            }
            catch (Exception e)
            {
                LogHelper.LogInfo(TXT_REMOTE_DEPLOYER_SERVICE_FAILED_TO_GET_LICENSE_FOR_0, parameter.action, e);
                throw new LicenseValidationException(String.Format(TXT_REMOTE_DEPLOYER_SERVICE_FAILED_TO_GET_LICENSE_FOR_0z1, parameter.action, e.Message), e);
            }
        }
        #endregion


        #region Endpoint Service Methods
        /// <summary>
        /// Passes the call to the link resolver client with true as the third argument; any
        /// exception comes back to the caller as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RegisterItem(RegisterUrlRequest[] itemUrlPairs, string sourceUrl)
        {
            try
            {
                return LinkResolverServiceClient.RegisterItem(itemUrlPairs, sourceUrl, true);
            }
            catch (Exception e)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }


        /// <summary>
        /// Same pass-through as RegisterItem, but for removing registrations.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UnRegisterItem(RegisterUrlRequest[] itemUrls, string sourceUrl)
        {
            try
            {
                return LinkResolverServiceClient.UnRegisterItem(itemUrls, sourceUrl, true);
            }
            catch (Exception e)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }


        /// <summary>
        /// Returns the machine name reported by the link resolver client; errors become faults.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetRSMachineName()
        {
            try
            {
                return LinkResolverServiceClient.GetLinkResolverServiceMachineName();
            }
            catch (Exception e)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }


        /// <summary>
        /// Reads the build version of the local farm and logs it; any failure is logged and thrown
        /// as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Version GetSharePointServerVersion()
        {
            Version sharePointVersion;
            try
            {
                sharePointVersion = SPFarm.Local.BuildVersion;
                LogHelper.LogInfo("RemoteDeployerService.GetSharePointServerVersion(V={0})", sharePointVersion);
            }
            catch (Exception e)
            {
                LogHelper.LogInfo("RemoteDeployerService.GetSharePointServerVersion() failed", e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
            return sharePointVersion;
        }


        /// <summary>
        /// Returns the client's connectivity result; errors become faults, not false.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool TestConnectivity()
        {
            try
            {
                return LinkResolverServiceClient.TestConnectivity(true);
            }
            catch (Exception e)
            {
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }
        #endregion
    }
}
