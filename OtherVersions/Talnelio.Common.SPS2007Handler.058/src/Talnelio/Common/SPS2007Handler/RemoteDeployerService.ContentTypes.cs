/*
 * Reads, locates, adds, creates, orders and adjusts SharePoint content types on webs and lists
 * reached by URL, as service operations that return ContentTypes data objects built by
 * ContentTypeUtils. Most operations open a web with DeployerHelpers.OpenWebByUrl, work on that web
 * or one of its lists, and dispose the web in a finally block. AddContentTypesToList,
 * CreateContentTypesInList and the two GetAll operations log a failure and rethrow it as
 * FaultException<ExceptionDetail>. GetContentTypeIdFromParentSites and ArrangeContentTypeOrder
 * only log, and ApplyFieldLinksToContentType does the same. GetContentTypeIdFromParentSites
 * returns a content type ID and web URL that fit the parentContentTypeId and contentTypeFoundUrl
 * parameters of AddContentTypesToList.
 */
using System;
using System.Web;
using System.Linq;
using Talnelio.Common;
using System.Reflection;
using System.IO.Compression;
using System.Collections;
using Microsoft.SharePoint;
using System.ServiceModel;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Publishing.Fields;
using System.Web.Hosting;


namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region "Content types definitions handling"
        /// <summary>
        /// We retrieve assigned content types of a web.
        /// </summary>
        /// <param name="request">GetSiteContentTypesRequest</param>
        /// <returns>GetContentTypesResponse</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypes.GetContentTypesResponse GetAllSiteContentTypes(ContentTypes.GetSiteContentTypesRequest request)
        {
            // Declared outside the try so the finally block can reach it. It is still null there
            // if the URL check throws before the web is opened.
            SPWeb web = null;
            try
            {
                // This is thrown inside the try, so the client receives it as a FaultException
                // carrying this message, not as a raw argument exception.
                if (string.IsNullOrEmpty(request.Url))
                    throw new ArgumentOutOfRangeException("Web Url");

                web = DeployerHelpers.OpenWebByUrl(request.Url);
                if (web == null)
                    throw new InvalidOperationException("Failed to create web for site with url " + request.Url);

                LogHelper.LogInfo("Trying GetAllSiteContentTypes request url - {0}", request.Url);

                // AvailableContentTypes takes in content types inherited from parent webs as well
                // as those defined on this web, so the response can list more types than
                // web.ContentTypes holds.
                var response = new ContentTypes.GetContentTypesResponse()
                {
                    ContentTypes = ContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(web.AvailableContentTypes)
                };

                LogHelper.LogInfo("Completed GetAllSiteContentTypes request url - {0}", request.Url);

                return response;
            }
            catch (Exception e)
            {
                // The original exception is logged in full, and its message becomes the fault
                // reason sent to the client.
                LogHelper.LogInfo("Getting site content types for site {0} failed with an exception: {1}", request.Url, e);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e),
                    e.Message);
            }
            finally
            {
                // Runs on success and on failure, so the opened web is released on every path.
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// We retrieve the list content types thst are assigned specifically to the list with
        /// the given id (unuque guid, therefore no need to pass the parent site url)
        /// </summary>
        /// <param name="request">GetListContentTypesRequest</param>
        /// <returns>GetContentTypesResponse</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypes.GetContentTypesResponse GetAllListContentTypes(ContentTypes.GetListContentTypesRequest request)
        {
            SPWeb web = null;
            SPList list = null;
            try
            {
                if (string.IsNullOrEmpty(request.Url))
                    throw new ArgumentOutOfRangeException("Web Url");

                web = DeployerHelpers.OpenWebByUrl(request.Url);
                if (web == null)
                    throw new InvalidOperationException("Failed to create web for site with url " + request.Url);

                // Only the web at request.Url is searched for the list ID. If the lookup throws,
                // list stays null and the catch below logs the ID instead of a title.
                list = web.Lists[request.ListId];
                if (list == null)
                    throw new InvalidOperationException("Failed to get SPList with Id = " + request.ListId.ToString());

                LogHelper.LogInfo("Trying GetAllListContentTypes request list title = {0}", list.Title);

                // Both the types and their order are read from the same list object, so they
                // describe one state of the list.
                var response = new ContentTypes.GetContentTypesResponse()
                {
                    ContentTypes = ContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(list.ContentTypes),
                    ContentTypeOrder = ContentTypeUtils.GetContentTypeOrder(list)
                };

                LogHelper.LogInfo("Completed GetAllListContentTypes request list title = {0}", list.Title);

                return response;
            }
            catch (Exception e)
            {
                // Uses the list title once the list has been resolved; otherwise it falls back to
                // the requested ID.
                if (list != null)
                    LogHelper.LogInfo("Getting list content types for list with title {0} and url {1} failed with an exception: {2}", 
                        list.Title, request.Url, e);
                else
                    LogHelper.LogInfo("Getting list content types for list with id {0} and url {1} failed with an exception: {2}",
                        request.ListId, request.Url, e);
                 
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e),
                    e.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// We iterate all the parent sites of the listParentUrl and try to find the contetntType
        /// that we're looking for based on the Name property of spContentTypeData - we return the
        /// contentTypeId and the Web.Url (that's the only way to find the content type when retrieved 
        /// using GetAllSiteContentTypes or GetAllListContentTypes by url)
        /// </summary>
        /// <param name="listParentUrl"></param>
        /// <param name="spContentTypeData"></param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public  ContentTypeWebReference GetContentTypeIdFromParentSites(string listParentUrl, ContentTypes.SPContentTypeData spContentTypeData)
        {
            // These locals are overwritten on each matching loop iteration. Only the values from
            // the accepted candidate reach ctIdAndWeb.
            string contentTypeId = String.Empty;
            int indexOf;
            SPContentTypeId cTId;
            string id = "";

            // Starts empty. It comes back empty when no match is found in this web or any
            // ancestor, or when an error occurs at this level.
            ContentTypeWebReference ctIdAndWeb = new ContentTypeWebReference();

            SPWeb web = null;
            try
            {
                web = DeployerHelpers.OpenWebByUrl(listParentUrl);
                if (web == null)
                    throw new InvalidOperationException("Failed to create web for site with url " + listParentUrl);

                // Only the types defined on this web are checked here, unlike
                // AvailableContentTypes. Inherited types are reached by the walk up to the parent
                // at the end of this method.
                var ObjSPContentTypeCollection = web.ContentTypes;
                // Content type ids are a parent id followed by "00" and a GUID. The part before
                // the first "00" is taken as the family prefix. For example, "0x010100AB..." gives
                // "0x0101". If there is no "00", the whole parent id is the prefix.
                var x = spContentTypeData.ParentContentTypeId.IndexOf("00");
                string nameFromID = x < 0 ? spContentTypeData.ParentContentTypeId : spContentTypeData.ParentContentTypeId.Substring(0, x);
                foreach (SPContentType spct in ObjSPContentTypeCollection)
                {
                    // The name match is an exact, case-sensitive string comparison.
                    if (spContentTypeData.Name.Equals(spct.Name))
                    {
                        cTId = spct.Id;
                        contentTypeId = cTId.ToString();
                        indexOf = contentTypeId.IndexOf("00");
                        // A candidate whose ID string has no "00" cannot yield a family prefix, so
                        // it is skipped.
                        if (indexOf < 0) continue;
                        id = contentTypeId.Substring(0, indexOf);
                        // A candidate is accepted on an exact ID match or on a shared family
                        // prefix. For example, with a parent ID of "0x010100AB" the prefix is
                        // "0x0101", so a same-named type "0x010100CD" here also gives "0x0101" and
                        // matches.
                        if ((spContentTypeData.Id == cTId.ToString()) || id.Equals(nameFromID))
                        {
                            ctIdAndWeb.ContentTypeId = cTId.ToString();
                            ctIdAndWeb.ContentTypePresentWebUrl = web.Url;
                            // The first accepted candidate wins, and later same-named types are
                            // ignored.
                            break;
                        }
                    }
                }
                // Recursion opens and disposes a fresh web from the parent URL at each level. The
                // walk stops at the first web with a match, or at the top web where ParentWeb is
                // null.
                SPWeb parentWeb = web.ParentWeb;
                // The parent's result replaces ctIdAndWeb only when nothing matched at this level.
                if (parentWeb != null && String.IsNullOrEmpty(ctIdAndWeb.ContentTypeId))
                    ctIdAndWeb = GetContentTypeIdFromParentSites(parentWeb.Url, spContentTypeData);
            }
            catch (Exception e)
            {
                // Failures are only logged. The caller gets the empty reference object rather than
                // a fault.
                if (web != null)
                    LogHelper.LogInfo("Failed trying to move SPContentType to web with url {0} with an exception: {1}",
                        web.Url, e);
                else
                    LogHelper.LogInfo("Failed to GetContentTypeIdFromParentSites with url {0} with an exception: {1}",
                       listParentUrl, e);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
            return ctIdAndWeb;
        }

        /// <summary>
        /// Add a content type to the list. We find the web that has the content type based on the url passed
        /// (called from the proxy of the webref and contenttypeid returned from a call to GetContentTypeIdFromParentSites) 
        /// also called as part of the new Deploy function set when the content type is missing.
        /// </summary>
        /// <param name="parentContentTypeId"></param>
        /// <param name="listParentUrl"></param>
        /// <param name="listId"></param>
        /// <param name="contentTypeFoundUrl"></param>
        /// <returns>SPContentTypeData</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypes.SPContentTypeData AddContentTypesToList(string parentContentTypeId, string listParentUrl, Guid listId, string contentTypeFoundUrl)
        {
            SPList list = null;
            SPContentType parentContentType = null;
            SPWeb web = null;
            SPContentType newContentType = null;
            SPWeb webToLookInForContentType = null;
            ContentTypes.SPContentTypeData result = null;
            try
            {
                // Null and empty are both rejected here before any web is opened.
                if (string.IsNullOrEmpty(listParentUrl))
                    throw new ArgumentNullException("listParentUrl");

                web = DeployerHelpers.OpenWebByUrl(listParentUrl);
                if (web == null)
                    throw new InvalidOperationException("Failed to create web for site with url " + listParentUrl);

                list = web.Lists[listId];

                // An empty URL, or one equal to the list's web URL ignoring case, reuses the
                // already opened web. This avoids a second open and lets the finally block see
                // that only one web needs disposing.
                if (contentTypeFoundUrl.Equals(String.Empty) || String.Compare(contentTypeFoundUrl, web.Url, true) == 0)
                {
                    webToLookInForContentType = web;
                }
                else
                {
                    webToLookInForContentType = DeployerHelpers.OpenWebByUrl(contentTypeFoundUrl);
                }

                // AvailableContentTypes lets the parent be found when it is defined on an ancestor
                // of the web being searched.
                parentContentType = webToLookInForContentType.AvailableContentTypes[new SPContentTypeId(parentContentTypeId)];
                if (parentContentType == null)
                    throw new InvalidOperationException("Parent content type was not found with Id: " + parentContentTypeId); 

                // Both flags are cleared on the parent object before it is added to the list. No
                // Update is called on parentContentType here.
                if (parentContentType.ReadOnly) parentContentType.ReadOnly = false;
                if (parentContentType.Sealed) parentContentType.Sealed = false;
                // Add returns the list-scoped copy, and that copy is what gets converted and
                // returned.
                newContentType = list.ContentTypes.Add(parentContentType);
                // Persists the list's content type collection after the addition.
                list.Update();

                try
                {
                    // A conversion failure is logged with the type name and rethrown, so the outer
                    // catch logs it again and wraps it as a fault.
                    result = ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(newContentType);
                }
                catch (Exception e)
                {
                    LogHelper.LogInfo("Failed to CreateSPContentTypeDataFromSPContentType for content type {0}",
                        newContentType.Name, e);
                    throw;
                }
                return result;
            }
            catch (Exception e)
            {
                // Picks a log message by how far the work got: no list yet, list found but the add
                // not done, or added but conversion failed.
                if (list == null)
                    LogHelper.LogInfo("Failed to get list with Id {0} when trying to add parent content type {1}",
                        listId.ToString(), e);
                else if (newContentType == null)
                    LogHelper.LogInfo("Failed to add existing parent content type to list {0} with an exception: {1}",
                        list.Title, e);
                else
                    LogHelper.LogInfo("Failed to add content type {0} to list {1}", newContentType.Name, list.Title, e);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e),
                    e.Message);
            }
            finally
            {
                // The second web is disposed only when it is a different object from web. When
                // both refer to one SPWeb, it is disposed once.
                if(web != webToLookInForContentType)
                    DeployerHelpers.DisposeWeb(webToLookInForContentType);
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Arranging the content type in a list to their order in the source list
        /// </summary>
        /// <param name="siteUrl">site url</param>
        /// <param name="listId">guid of the list we work with</param>
        /// <param name="orderOfContentType">list of content type names</param>
        /// <param name="renamedCT"></param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ArrangeContentTypeOrder(string siteUrl, Guid listId, List<string> orderOfContentType, Dictionary<String, String> renamedCT)
        {
            SPWeb web = null;
            string source;
            string dest;
            SPList list = null;
            SPFolder rootFolder;
            try
            {
                if (string.IsNullOrEmpty(siteUrl))
                    throw new ArgumentNullException("siteUrl");

                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                if (web == null)
                    throw new InvalidOperationException("Failed to create web for site with url " + siteUrl);

                list = web.Lists[listId];
                rootFolder = list.RootFolder;
                // The array has one slot per requested name, filled in the same order as
                // orderOfContentType.
                SPContentType[] contentTypes = new SPContentType[orderOfContentType.Count];
                for (int i = 0; i < orderOfContentType.Count; i++)
                {
                    source = orderOfContentType[i];

                    // renamedCT maps source names to the names used in this list. For example,
                    // order ["Doc","Memo"] with {"Memo":"Memo2"} looks up "Doc" and "Memo2".
                    if (renamedCT != null && renamedCT.Count > 0)
                    {
                        if (renamedCT.TryGetValue(source, out dest))
                        {
                            source = dest;
                        }
                    }
                    contentTypes[i] = list.ContentTypes[source];
                }
                // UniqueContentTypeOrder on the root folder sets which content types appear on the
                // list's New menu and in what order.
                rootFolder.UniqueContentTypeOrder = contentTypes;
                // The new order is saved only by this folder update.
                rootFolder.Update();
            }
            catch (Exception e)
            {
                // Errors, including a null orderOfContentType, are logged and not rethrown, so the
                // caller cannot tell the order was not applied.
                if(list != null)
                    LogHelper.LogInfo("Arranging the new content types order to the site({0}) failed with error {1}", list.Title, e);
                else
                    LogHelper.LogInfo("Arranging the new content types order to the site failed with error {0}", e);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Create a content type in a list with the given ids and names.
        /// </summary>
        /// <param name="contentTypeName"></param>
        /// <param name="listParentUrl"></param>
        /// <param name="listId"></param>
        /// <param name="spContentTypeId"></param>
        /// <returns>SPContentTypeData</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypes.SPContentTypeData CreateContentTypesInList(string contentTypeName, string listParentUrl, Guid listId, string spContentTypeId)
        {
            SPWeb web = null;
            SPList list = null;
            SPContentType newContentType = null;
            try
            {
                if (string.IsNullOrEmpty(listParentUrl))
                    throw new ArgumentNullException("listParentUrl");

                web = DeployerHelpers.OpenWebByUrl(listParentUrl);
                if (web == null)
                    throw new InvalidOperationException("Failed to create web for site with url " + listParentUrl);

                list = web.Lists[listId];
                // The parent type is looked up only through this web's AvailableContentTypes,
                // which also covers its ancestors.
                SPWeb webLookForContentType = web;
                SPContentType parentContentType = null;
                // A failed lookup, such as a malformed ID string, returns null instead of a fault.
                // The finally block still disposes the web.
                try
                {
                    parentContentType = webLookForContentType.AvailableContentTypes[new SPContentTypeId(spContentTypeId)];
                }
                catch (Exception e)
                {
                    LogHelper.LogInfo("Failed to get available content type with Id = {0} as SPContentType. Updating ContentTypeName = {1}. Reason = {2}",
                        spContentTypeId.ToString(), contentTypeName, e);
                    return null;
                }
                // Builds a child of the parent type, scoped to the web's collection, that is not
                // yet stored anywhere. The next line adds it to the list.
                newContentType = new SPContentType(parentContentType, webLookForContentType.ContentTypes, contentTypeName);
                // The list's returned copy is the object converted for the response, not
                // newContentType.
                SPContentType addedContentType = list.ContentTypes.Add(newContentType);
                list.Update();

                try
                {
                    return ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(addedContentType);
                }
                catch (Exception e)
                {
                    LogHelper.LogInfo("Failed to CreateSPContentTypeDataFromSPContentType for Added content type {0}",
                        e);
                    throw;
                }
            }
            catch (Exception e)
            {
                // Picks a log message by progress, as in AddContentTypesToList, before wrapping
                // the error as a fault.
                if (list == null)
                    LogHelper.LogInfo("Failed to get list with Id {0} when trying to add parent content type {1}",
                        listId.ToString(), e);
                else if (newContentType == null)
                    LogHelper.LogInfo("Failed to add a new content type to list {0} with an exception: {1}", list.Title, e);
                else
                    LogHelper.LogInfo("Failed to add new content type from url {0} with an exception: {1}", 
                        listParentUrl, e);

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e),
                    e.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Get field by its internal name from the parent webs of the given SPWeb object
        /// </summary>
        /// <param name="web"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPField GetSPFieldByInternalNameInParentSite(SPWeb web, string fieldName)
        {
            SPField field = null;

            // The search starts at the parent, so the given web's own fields are never checked.
            web = web.ParentWeb;

            // When a web lacks the field, recursion moves one level up. The result is null once a
            // web with no parent is reached.
            if (web != null && web.Fields.ContainsField(fieldName))
            {
                //fGet by InternalName instead of by Title
                try
                {
                    // Tries the internal-name lookup first. If that throws, it falls back to the
                    // collection's string indexer.
                    field = web.Fields.GetFieldByInternalName(fieldName);
                }
                catch
                {
                    field = web.Fields[fieldName];
                }
            }
            else if (web != null)
                field = GetSPFieldByInternalNameInParentSite(web, fieldName);

           return field;
        }

        /// <summary>
        /// Updates attributes on a content type (hidden, required)
        /// </summary>
        /// <param name="url"></param>
        /// <param name="lstId"></param>
        /// <param name="contentypeName"></param>
        /// <param name="fields"></param>
        private static void ApplyFieldLinksToContentType(string url, string lstId, string contentypeName, IEnumerable<ContentTypes.SPFieldData> fields)
        {
            SPWeb web = null;
            try
            {
                web = DeployerHelpers.OpenWebByUrl(url);
                if (web == null)
                    throw new InvalidOperationException("Failed to create web for site with url " + url);

                // The list is fetched by its GUID from the web at url. The lstId string must parse
                // as a Guid, or the catch below logs the error.
                SPList list = web.Lists.GetList(new Guid(lstId), false);
                // The content type is looked up by name within this list.
                SPContentType spctT = list.ContentTypes[contentypeName];
                SPFieldCollection spfc = spctT.Fields;
                SPFieldLinkCollection links = spctT.FieldLinks;

                foreach(var fieldData in fields)
                {
                    // Fields the content type doesn't contain are skipped entirely.
                    if (spfc.ContainsField(fieldData.InternalName))
                    {
                        SPField tmp = spfc.GetField(fieldData.InternalName);
                        if(tmp != null)
                        {
                            // Field links are keyed by static name, so this name is used for the
                            // link lookup below.
                            String staticName = tmp.StaticName;
                            try
                            {
                                //check if hard coded/default attribute list to be replaced from general content type
                                SPField fld = spfc[fieldData.Title];
                                if (fld.Group.Equals("Custom Columns") && !fld.ReadOnlyField)
                                {
                                    // Existence is checked through a fresh lookup of the content
                                    // type. The change itself is made on links from spctT, the
                                    // object saved by the update after the loop.
                                    if (list.ContentTypes[contentypeName].FieldLinks[staticName] != null)
                                    {
                                        SPFieldLink flink = links[staticName];

                                        flink.Hidden = fieldData.Hidden;
                                        flink.Required = fieldData.Required;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                // One update after the loop saves every Hidden and Required change made to the
                // links.
                spctT.Update();
            }
            catch (Exception e)
            {
                // Failures are only logged, and the caller, being private and void, receives no
                // error.
                LogHelper.LogInfo("UpdateFieldLinks in content type {0} of web with url {1} at list with id {2} failed with exception: {3}",
                    contentypeName, url, lstId, e);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        #endregion
    }
}
