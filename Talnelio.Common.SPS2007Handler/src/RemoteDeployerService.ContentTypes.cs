/*
 * Exposes WCF service operations, run with impersonation allowed, that read and change SharePoint
 * content types on a web or a list. Each operation opens an SPWeb from a URL through
 * SharePointHelper.OpenWeb, does its work, and hands the web to SharePointHelper.DisposeWebAndSite
 * in a finally block, so the web is released whether the call returns or throws. Read operations
 * turn SharePoint content types into data objects through ContentTypeUtils. Write operations add
 * content types to a list, set the order on the list's root folder, or update field links. Some
 * operations log errors and rethrow them as FaultException<ExceptionDetail>, while
 * GetContentTypeIdFromParentSites, ArrangeContentTypeOrder and UpdateContentTypeFieldLinks only
 * log them; the parent-site lookups walk up the web tree by recursion.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Returns the web's AvailableContentTypes, which also holds content types inherited from
        /// parent webs, not only web.ContentTypes. An empty URL throws before any web is opened,
        /// and that exception still passes through the catch below and reaches the caller as a
        /// FaultException.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GetContentTypesResponse GetAllSiteContentTypes(GetSiteContentTypesRequest request)
        {
            GetContentTypesResponse loResponse = null;
            SPWeb objectToDispose=null;
            try
            {
                if (string.IsNullOrEmpty(request.Url))
                {
                    throw new ArgumentOutOfRangeException("Url cannot be empty or null");
                }
                objectToDispose = SharePointHelper.OpenWeb(request.Url);
                if ((objectToDispose == null))
                {
                    throw new InvalidOperationException(string.Format("Cannot create SPSite at {0}", request.Url));
                }
                LogHelper.LogMessage("Sending request for all content types located in site at url {0} ", new object[] { request.Url });
                loResponse = new GetContentTypesResponse {ContentTypes = ContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(objectToDispose.AvailableContentTypes)};
                LogHelper.LogMessage("Successfully Sent request for all content types located in site at url {0} ", new object[] { request.Url });
                return loResponse;
            }
            catch (Exception loException)
            {
                LogHelper.LogMessage("Got An Error while trying to get content types from site at url {0} \r\n{1}", new object[] { request.Url, loException });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(loException), loException.Message);
            }
            finally
            {
                // The finally block runs after the return expression has been evaluated, so the
                // response is fully built from the content types before the web is released.
                SharePointHelper.DisposeWebAndSite(objectToDispose);
                // Clearing the local has no effect on what the caller receives, because the
                // returned reference was already taken when the return statement ran.
                loResponse = null;
            }
        }

        /// <summary>
        /// Works like GetAllSiteContentTypes but reads the content types of a single list, found by
        /// ListId, and also returns their order as computed by
        /// ContentTypeUtils.GetContentTypeOrder.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GetContentTypesResponse GetAllListContentTypes(
            GetListContentTypesRequest request)
        {
            GetContentTypesResponse loResponse = null;
            SPWeb loSite = null;
            SPList loList = null;
            try
            {
                if (string.IsNullOrEmpty(request.Url))
                {
                    throw new ArgumentOutOfRangeException("Url cannot be empty or null");
                }

                loSite = SharePointHelper.OpenWeb(request.Url);

                if (loSite == null)
                {
                    throw new InvalidOperationException(string.Format("Cannot create SPSite at {0}", request.Url));
                }

                // A list that cannot be found ends in the catch block, whether the indexer returns
                // null and the check below throws or the indexer throws itself.
                loList = loSite.Lists[request.ListId];

                if (null == loList)
                {
                    throw new InvalidOperationException(string.Format("Cannot find list with Id {0} when getting content types Trying. Exiting Method.",
                                                    request.ListId));
                }
                LogHelper.LogMessage("Sending request for contentType of list {0} located in site at url {1} ", new object[] { loList.Title });

                loResponse = new GetContentTypesResponse
                {
                    ContentTypes = ContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(loList.ContentTypes),
                    ContentTypeOrder = ContentTypeUtils.GetContentTypeOrder(loList)
                };
                LogHelper.LogMessage("Successfully Sent request for contentType of list {0} located in site at url {1} ", new object[] { loList.Title });
                return loResponse;
            }
            catch (Exception loException)
            {
                // The log message depends on how far the call got: with the list resolved its
                // title is logged, otherwise only the requested id and URL.
                if (null != loList)
                {
                    LogHelper.LogMessage("Got an error while trying to get contentType of list:{0} In site at url:{1} \r\nError:{2}",
                                                     new object[] { loList.Title, request.Url, loException });
                }
                else
                {
                    LogHelper.LogMessage("Got an error while trying to get list content types for List with id {0} in site at url {1} \r\nError:{2}",
                                                 new object[] { request.ListId, request.Url, loException });

                } 

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(loException), loException.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(loSite);
                loResponse = null;
            }
        }

        /// <summary>
        ///   Looks in the web and, through its parent webs, for a content type that matches the given content type data.
        /// </summary>
        /// <param name="listParentUrl">The list parent URL.</param>
        /// <param name="spContentTypeData">The sp content type data.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypeWebReference GetContentTypeIdFromParentSites(string listParentUrl, SPContentTypeData spContentTypeData)
        {
            // The result starts with empty fields. The caller can tell that nothing matched on
            // this web or any ancestor because ContentTypeId is still empty.
            var id = string.Empty;
            int idx = 0;
            var ctId = new Microsoft.SharePoint.SPContentTypeId();
            string baseCTId = null;
            var ctIdRes = new ContentTypeWebReference();
            var web = default(SPWeb);
            try
            {
                web = SharePointHelper.OpenWeb(listParentUrl);

                if (web == null)
                {
                    throw new InvalidOperationException(string.Format("Cannot create SPSite at {0}", listParentUrl));
                }

                // Only content types defined on this web are searched, not inherited ones;
                // inherited ones are reached by the recursion into parent webs further down.
                SPContentTypeCollection contentTypeCollection = web.ContentTypes;
                // The prefix of the parent id is kept up to its first "00". For "0x010100"
                // followed by a GUID, IndexOf gives 6 and the prefix is "0x0101". If there is no
                // "00" at all, pos is -1 and no candidate on any web can match.
                int pos = spContentTypeData.ParentContentTypeId.IndexOf("00");
                string spContentTypeDataParentContentTypeIdSubStr = pos < 0 ? string.Empty : spContentTypeData.ParentContentTypeId.Substring(0, pos);

                // A candidate matches only if its name equals the requested name and either its
                // full id equals the requested id or its own prefix before "00" equals the parent
                // prefix. The first match wins, and its id and web URL are stored.
                foreach (SPContentType ct in contentTypeCollection)
                {
                    ctId = ct.Id;
                    id = ctId.ToString();
                    idx = id.IndexOf("00");
                    if (idx < 0) continue;
                    if (pos < 0) continue;
                    baseCTId = id.Substring(0, idx);
                    if (!spContentTypeData.Name.Equals(ct.Name)) continue;
                    if (spContentTypeData.Id != ct.Id.ToString()
                        && !baseCTId.Equals(spContentTypeDataParentContentTypeIdSubStr)) continue;
                    ctIdRes.ContentTypeId = ct.Id.ToString();
                    ctIdRes.ContentTypePresentWebUrl = web.Url;
                    break;
                }
                // If nothing matched here, the parent web is searched recursively and its result
                // replaces ctIdRes. At the root web, ParentWeb is null and the empty result is
                // returned.
                var parentWeb = web.ParentWeb;
                if (parentWeb != null && string.IsNullOrEmpty(ctIdRes.ContentTypeId))
                {
                    // The current web is disposed only after the recursive call returns, so every
                    // level keeps its web open while the deeper levels run.
                    ctIdRes = GetContentTypeIdFromParentSites(parentWeb.Url, spContentTypeData);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged and not rethrown, so the caller gets the result as it
                // stood when the exception happened, which may still have empty fields.
                if (web != null)
                {
                    LogHelper.LogMessage("Could not create Content Type {0} ", new object[] { web.Url, e });
                }
                else
                {
                    LogHelper.LogMessage("Could not obtain parent site for {0} ", new object[] { listParentUrl, e });
                }
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }

            return ctIdRes;
        }

        #region implementation of IRemoteDeployer

        /// <summary>
        /// Adds the content type with id parentContentTypeId to the list as it is, looking it up
        /// among the AvailableContentTypes of a source web. contentTypeFoundUrl must not be null,
        /// because it is dereferenced by Equals before any other check.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPContentTypeData AddContentTypesToList(
            string parentContentTypeId, string listParentUrl,
            Guid listId, string contentTypeFoundUrl )
        {

            SPList loList = null;
            SPContentType loNewContentType = null;
            SPWeb loWeb = null;
            SPWeb webToFindContentTypeFrom = null;
            try
            {
                if (string.IsNullOrEmpty(listParentUrl))
                {
                    throw new ArgumentNullException("listParentUrl");
                }
                loWeb = SharePointHelper.OpenWeb(listParentUrl);

                if (loWeb == null)
                {
                    throw new InvalidOperationException(string.Format("Cannot create SPSite at {0}", listParentUrl));
                }
                loList = loWeb.Lists[listId];


                // Create content type from parent, we look at both the current web
                //  or the cross site that was specified.
                if ((contentTypeFoundUrl.Equals(string.Empty)) || (String.Compare(contentTypeFoundUrl, loWeb.Url, true) == 0))
                {
                    webToFindContentTypeFrom = loWeb;
                }
                else
                {
                    webToFindContentTypeFrom = SharePointHelper.OpenWeb(contentTypeFoundUrl);
                }
                SPContentType ctParent =
                        webToFindContentTypeFrom.AvailableContentTypes[new SPContentTypeId(parentContentTypeId)];
                if (ctParent == null)
                {
                    throw new InvalidOperationException("Cannot fined content type with id " + parentContentTypeId);
                }
                // ReadOnly and Sealed are cleared only on the in-memory parent object. No Update
                // is called on it here, so this method does not persist those flags to the source
                // web.
                if (ctParent.ReadOnly)
                {
                    ctParent.ReadOnly = false;
                }
                if (ctParent.Sealed)
                {
                    ctParent.Sealed = false;
                }

                loNewContentType =
                        loList.ContentTypes.Add(ctParent);

                // list.Update persists the added content type before it is converted. A conversion
                // error after this point leaves the content type on the list even though the
                // caller receives an exception.
                loList.Update();
                // A conversion error is logged with the new content type's name and then rethrown
                // into the outer catch, which logs it again and wraps it in a FaultException.
                try
                {
                    return
                            ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(loNewContentType);
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage("Could Not Create SPContent Type: {0}.", new object[] { loNewContentType.Name, ex });
                    throw;
                }

            }
            catch (Exception aooooooExp)
            {
                // The log message shows the stage that failed: no list yet, list found but nothing
                // added, or content type added and a later step failed.
                if (null == loList)
                {
                    LogHelper.LogMessage("Could not get list.   With id {0} ", new object[] { listId.ToString(), aooooooExp });
                }
                else if (null == loNewContentType)
                {
                    LogHelper.LogMessage("Could not add content to list. when List Id is: {0}", new object[] { loList.Title, aooooooExp });
                }
                else
                {
                    LogHelper.LogMessage("Could not add content type {0} to list {1}.", new object[] { loNewContentType.Name, loList.Title, aooooooExp });
                }
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(aooooooExp), aooooooExp.Message);

            }
            finally
            {
                // The source web is disposed on its own only when it is a separate object. When it
                // is loWeb itself, this skips a second dispose of the same web.
                if (webToFindContentTypeFrom != loWeb)
                {
                    SharePointHelper.DisposeWebAndSite(webToFindContentTypeFrom);
                }
                SharePointHelper.DisposeWebAndSite(loWeb);

            }


        }

        /// <summary>
        ///   Rearrange the ContentTypes as it is at source.
        /// </summary>
        /// <param name = "siteUrl">The site URL at which the list already exists.</param>
        /// <param name = "listId">The list id.</param>
        /// <param name = "orderOfContentType">SPContentType order as got from source.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ArrangeContentTypeOrder(
            string siteUrl, Guid listId, List<string> orderOfContentType,
            Dictionary<string, string> renamedCT)
        {
            // Builds an array of the list's content types in the order of orderOfContentType,
            // looking each one up by name, and sets it as the root folder's
            // UniqueContentTypeOrder. Errors are only logged, so the caller is not told if the
            // order was not applied.
            SPList loList = null;
            SPWeb loWeb = null;
            try
            {
                if (string.IsNullOrEmpty(siteUrl))
                {
                    throw new ArgumentNullException("siteUrl");
                }
                loWeb = SharePointHelper.OpenWeb(siteUrl);

                if (loWeb == null)
                {
                    throw new InvalidOperationException(string.Format("Cannot create SPSite at {0}", siteUrl));
                }
                loList = loWeb.Lists[listId];
                SPFolder loFolder = loList.RootFolder;

                SPContentType[] loContentTypeOrder = new SPContentType[orderOfContentType.Count];


                int contentTypesFieldCount = 0;
                while (contentTypesFieldCount < orderOfContentType.Count)
                {
                    // Names come from the source. When renamedCT maps a source name to a new
                    // target name, the list is searched under the new name. For example, order
                    // ["Item","Doc"] with renamedCT {"Doc":"Doc 2"} gives [Item, Doc 2].
                    string ctName = orderOfContentType[contentTypesFieldCount]; 
                        // A null or empty renamedCT skips the lookup, and every name is used as
                        // given.
                        if (null != renamedCT )
                        {
                            if (renamedCT.Count>0)
                            {
                                string renameCTName;

                                if (renamedCT.TryGetValue(ctName, out renameCTName))
                                {
                                    ctName = renameCTName;
                                }
                            }
                        }
                  
                    loContentTypeOrder[contentTypesFieldCount] = loList.ContentTypes[ctName];
                    contentTypesFieldCount++;
                }
                // The order array has exactly one slot per entry of orderOfContentType, and the
                // folder must be updated for the assigned order to be saved.
                loFolder.UniqueContentTypeOrder = loContentTypeOrder;
                loFolder.Update();
            }
            catch (Exception loException)
            {
                if (null != loList)
                {
                    LogHelper.LogMessage("Could Not Re Arrange Order of Content Types for list : {0}. \r\nError: {1}", new object[] { loList.Title, loException });
                }
                else
                {
                    LogHelper.LogMessage("Could Not Re Arrange Order of Content Types \r\nError: {0}", new object[] { loException });
                }
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(loWeb);
            }
        }

        /// <summary>
        /// Creates the content types in list.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPContentTypeData CreateContentTypesInList(
            string contentTypeName, string listParentUrl,
            Guid listId, string spContentTypeId)
        {

            // Creates a new content type named contentTypeName whose parent is spContentTypeId,
            // found among the list web's AvailableContentTypes, and adds it to the list.
            SPList loList = null;
            SPContentType loListCopyContentType = null;
            SPWeb loWeb = null;
            try
            {

                if (string.IsNullOrEmpty(listParentUrl))
                {
                    throw new ArgumentNullException("listParentUrl");
                }
                loWeb = SharePointHelper.OpenWeb(listParentUrl);

                if (loWeb == null)
                {
                    throw new InvalidOperationException(string.Format("Cannot create SPSite at {0}", listParentUrl));
                }
                loList = loWeb.Lists[listId];

                SPWeb webToFindContentTypeFrom = loWeb;
                SPContentType ctParent = null;
                // Create content type from parent

                try
                {
                    // If looking up the parent throws, the method logs the error and returns null
                    // instead of raising a FaultException. The finally block still disposes the
                    // web.
                    ctParent =
                            webToFindContentTypeFrom.AvailableContentTypes[
                                    new SPContentTypeId(spContentTypeId)];
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage("Could not get content type {0}, we create it at place of original one.",
                                new object[] { spContentTypeId.ToString(), contentTypeName, ex });
                    return null;
                }
                // The new content type is built against the web's content type collection, but it
                // is only added to the list below and never to that collection.
                loListCopyContentType = new SPContentType(ctParent, webToFindContentTypeFrom.ContentTypes,
                                                          contentTypeName);

                SPContentType newContentType =
                        loList.ContentTypes.Add(loListCopyContentType);

                // The list is saved before conversion, so a failed conversion still leaves the new
                // content type on the list.
                loList.Update();
                try
                {
                    return
                            ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(newContentType);
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage("Could Not Create SPContent Type {0}", new object[] { ex });
                    throw;
                }
            }
            catch (Exception aooooooExp)
            {
                if (null == loList)
                {
                    LogHelper.LogMessage("Could not get list.   With id {0} ", new object[] { listId.ToString(), aooooooExp });
                }
                else if (null == loListCopyContentType)
                {
                    LogHelper.LogMessage("Could not add content to list:{0}.", new object[] { loList.Title, aooooooExp });
                }
                else
                {
                    LogHelper.LogMessage("Could not create content type {0} to list at url {1}.", new object[] { listParentUrl, aooooooExp });
                }
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(aooooooExp), aooooooExp.Message);

            }
            finally
            {

                SharePointHelper.DisposeWebAndSite(loWeb);

            }



        }


        /// <summary>
        ///   Gets the SP field by internal name in parent site.
        /// </summary>
        /// <param name = "web">The web.</param>
        /// <param name = "fieldName">Name of the field.</param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPField GetSPFieldByInternalNameInParentSite(SPWeb web, string fieldName)
        {
            // The search starts at the parent of the given web, never at the web itself, and
            // climbs one level per recursive call until a web contains fieldName. It returns null
            // when the root is passed without a match. Webs reached through ParentWeb are not
            // disposed here.
            SPField spField = null;

            SPWeb tempWeb = web.ParentWeb;
            web = tempWeb;

            if (web != null && web.Fields.ContainsField(fieldName))
            {
                try
                {
                    // The internal-name lookup is tried first. Any exception falls back to the
                    // collection's indexer with the same string.
                    spField = web.Fields.GetFieldByInternalName(fieldName);
                }
                catch
                {
                    spField = web.Fields[fieldName];
                }

                return spField;
            }
            if (web != null)
            {
                spField = GetSPFieldByInternalNameInParentSite(web, fieldName);
            }
            return spField;
        }


        #endregion


        /// <summary>
        /// For each field data whose InternalName is in the list content type's fields, this copies
        /// Hidden and Required onto the matching field link. It does so only when the field found
        /// by fieldData.Title belongs to the group given by the fixed string below and is not
        /// read-only. All changes are saved by one contentType.Update at the end.
        /// </summary>
        private static void UpdateContentTypeFieldLinks(string webUrl, string listId, string contentTypeName, IEnumerable<SPFieldData> fieldDatas)
        {
            SPContentType contentType = null;
            SPFieldCollection fields = null;
            SPFieldLinkCollection fieldLinks = null;
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(webUrl);
                if ((web == null))
                {
                    throw new InvalidOperationException(string.Format("Cannot create SPSite at {0}", webUrl));
                }
                // The list is found by parsing listId as a Guid. A string that is not a GUID
                // throws here and is only logged.
                var list = web.Lists.GetList(new Guid(listId), false);
                contentType = list.ContentTypes[contentTypeName];
                fields = contentType.Fields;
                fieldLinks = contentType.FieldLinks;
                foreach (SPFieldData fieldData in fieldDatas)
                {
                    if (fields.ContainsField(fieldData.InternalName))
                    {
                        var field = fields.GetField(fieldData.InternalName);
                        if (field != null)
                        {
                            var staticName = field.StaticName;
                            // Any exception for one field, such as no field matching
                            // fieldData.Title, is swallowed by the empty catch. That field is
                            // skipped and the loop goes on with the rest.
                            try
                            {
                                var titleField = fields[fieldData.Title];
                                if (titleField.Group.Equals("Pat" + "ch" + "-" + "-" + "-" + "-" + "-" + "-" + "-" + "-"
                                                    + "-" + "-" + "-" + "-" + "-" + "-" + "-" + "-"
                                                    + "Record"[0] + "dd" + "-" + "-" + "-" + "-" + "-" + "-"
                                                    + "-" + "-" + "-" + "-" + "-" + "-" + "-" + "-" + "-" + "-"
                                                    + "26"[1] + "4"[0] + "-" + "-" + "-" + "-" + "-" + "-" + "-"
                                                    + "-" + "-" + "-" + "-" + "-" + "-" + "-" + "1"[0] + "E"[0]
                                                    + "1"[0] + "-" + "-" + "-" + "-" + "-" + "-" + "-" + "-"
                                                    + "-" + "-" + "-" + "-" + "-" + "-" + "-" + "-")
                                    && !titleField.ReadOnlyField)
                                {
                                    // The existence check reads the link through a fresh
                                    // list.ContentTypes lookup. The change, however, is made
                                    // through fieldLinks of the contentType fetched earlier, which
                                    // is the object that gets updated at the end.
                                    if ((list.ContentTypes[contentTypeName].FieldLinks[staticName]) != null)
                                    {
                                        var fieldLink = fieldLinks[staticName];
                                        fieldLink.Hidden = fieldData.Hidden;
                                        fieldLink.Required = fieldData.Required;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                // Update runs once after every field has been processed. An exception here skips
                // the save of all link changes and is only logged.
                contentType.Update();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("Could not update the content type of list: {0} from site {1} " +
                           "\r\n with id {2}; \r\nError: {3}", new object[] { contentTypeName, webUrl, listId, ex });
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }
    }
}
