/*
 * Exposes WCF operations that read and change SharePoint content types on a web or list: listing
 * them, finding a matching content type by walking up parent webs, attaching an existing or newly
 * derived content type to a list, ordering a list's content types, and setting field link flags.
 * Each operation opens an SPWeb from a URL through SharePointUtils.OpenWeb and disposes it in a
 * finally block, so no SPWeb outlives the call. Content types are converted into transferable data
 * objects through ContentTypeUtils. Most operations log a failure and rethrow it as
 * FaultException<ExceptionDetail>, while GetContentTypeIdFromParentSites, ArrangeContentTypeOrder
 * and UpdateFieldLinksFromData only log it and return normally. The ContentTypePresentWebUrl and
 * ContentTypeId found by GetContentTypeIdFromParentSites have the same shape as the
 * contentTypeFoundUrl and content type id inputs of AddContentTypesToList.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Runtime.InteropServices;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Field = Microsoft.SharePoint.SPField;
using FieldData = Talnelio.Common.SPS2007Handler.ContentTypes.SPFieldData;
using Microsoft.Office.DocumentManagement.DocumentSets;
namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {

        #region Content types

        /// <summary>
        /// Returns every content type available to the web at request.Url. AvailableContentTypes
        /// includes content types inherited from parent webs, not only those defined on this web.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GetContentTypesResponse GetAllSiteContentTypes(GetSiteContentTypesRequest request)
        {
            GetContentTypesResponse r = null;
            SPWeb web = null;
            try
            {
                // An empty URL is rejected before any web is opened; the exception goes to the
                // catch below and reaches the client as a fault like any other error.
                if (string.IsNullOrEmpty(request.Url))
                    throw new ArgumentOutOfRangeException("url");

                web = SharePointUtils.OpenWeb(request.Url);
                if (web == null)
                    throw new InvalidOperationException(string.Format("SPWeb not found at url '{0}'.", request.Url));

                LogHelper.WriteInfoLog("Getting all the site content types on site '{0}'.", request.Url);

                r = new GetContentTypesResponse();
                r.ContentTypes = ContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(web.AvailableContentTypes);


                LogHelper.WriteInfoLog(@"Got all the site content types on site '{0}'.", request.Url);
                return r;
            }
            catch (Exception ex)
            {
                // Every failure, including the input checks above, is logged and rethrown as a
                // FaultException so the WCF client receives the exception detail.
                LogHelper.WriteInfoLog("Error while getting the list content types on site '{0}'.\r\n{1}", request.Url, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
                // The return value is already captured when finally runs, so clearing r does not
                // change what the caller receives.
                r = null;
            }
        }

        /// <summary>
        /// Returns the content types attached to one list, plus the list's content type order, so a
        /// client can reproduce both the set and its sequence.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GetContentTypesResponse GetAllListContentTypes(GetListContentTypesRequest request)
        {
            GetContentTypesResponse r = null;
            SPWeb web = null;
            SPList list = null;
            try
            {
                if (string.IsNullOrEmpty(request.Url))
                    throw new ArgumentOutOfRangeException("url");

                web = SharePointUtils.OpenWeb(request.Url);
                if (web == null)
                    throw new InvalidOperationException(string.Format("SPWeb not found at url '{0}'.", request.Url));

                list = web.Lists[request.ListId];

                if (list == null)
                    throw new InvalidOperationException(string.Format("List with id '{0}' not found.", request.ListId));

                LogHelper.WriteInfoLog("Getting the list content types on list '{0}'.", list.Title);
                
                r = new GetContentTypesResponse();
                r.ContentTypes = ContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(list.ContentTypes);
                // The order is read from the list separately, because the ContentTypes collection
                // alone does not carry the order.
                r.ContentTypeOrder = ContentTypeUtils.GetContentTypeOrder(list);
                LogHelper.WriteInfoLog(@"Got the list content types on list '{0}'.", list.Title);
                
                return r;
            }
            catch (Exception ex)
            {
                // The log message depends on whether the list was resolved, so the title is used
                // when known and the raw ListId otherwise.
                if (list != null)
                    LogHelper.WriteInfoLog("Error while getting the list content types on list '{0}' in site '{0}'.\r\n{2}", list.Title, request.Url, ex);
                else
                    LogHelper.WriteInfoLog("Error while getting the list content types '{0}' in site '{1}'.\r\n{2}", request.ListId, request.Url, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
                r = null;
            }
        }

        /// <summary>
        /// Searches the web at listParentUrl, then its ancestors, for a content type with the same
        /// name as spContentTypeData, and reports its id and the URL of the web where it was found.
        /// Failures are logged rather than thrown, so the caller can get back a reference whose
        /// ContentTypeId is still empty.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypeWebReference GetContentTypeIdFromParentSites(string listParentUrl, SPContentTypeData spContentTypeData)
        {
            ContentTypeWebReference r = new ContentTypeWebReference();
            SPWeb w = null;
            try
            {
                w = SharePointUtils.OpenWeb(listParentUrl);
                if (w == null)
                    throw new InvalidOperationException(string.Format("SPWeb not found at url '{0}'.", listParentUrl));

                SPContentTypeCollection contentTypes = w.ContentTypes;

                // Takes the part of ParentContentTypeId before the first "001111", e.g.
                // "0x0101001111AB" gives "0x0101". If the marker is absent, IndexOf returns -1 and
                // Substring throws, which the catch logs, and the empty reference is returned
                // without visiting parent webs.
                string parentCTStr = spContentTypeData.ParentContentTypeId.Substring(0, spContentTypeData.ParentContentTypeId.IndexOf("001111"));

                foreach (SPContentType ct in contentTypes)
                {
                    // The name comparison is exact and case-sensitive; a web content type must
                    // match by name before its id is examined.
                    if (spContentTypeData.Name.Equals(ct.Name))
                    {
                        int idxOfIdStr = spContentTypeData.ParentContentTypeId.IndexOf("001111");
                        if (idxOfIdStr >= 0)
                        {
                            string idStr = ct.Id.ToString();
                            int idxOfParentStr = idStr.IndexOf("001111");
                            if (idxOfParentStr >= 0)
                            {
                                string ctParentStr = idStr.Substring(0, idxOfParentStr);

                                // A candidate matches if its full id equals the requested id, or
                                // if its id prefix before "001111" equals parentCTStr. For
                                // example, "0x0101001111CD" matches a requested parent of
                                // "0x0101001111AB", because both prefixes are "0x0101". The first
                                // match ends the loop.
                                if (spContentTypeData.Id == ct.Id.ToString() || ctParentStr.Equals(parentCTStr))
                                {
                                    r.ContentTypeId = ct.Id.ToString();
                                    r.ContentTypePresentWebUrl = w.Url;
                                    break;
                                }
                            }
                        }
                    }
                }
                // When nothing matched, the search repeats on the parent web by URL, and the
                // recursive result replaces r. The recursion ends at the root web, whose ParentWeb
                // is null.
                SPWeb parentWeb = w.ParentWeb;
                if (parentWeb != null && string.IsNullOrEmpty(r.ContentTypeId))
                {
                    r = GetContentTypeIdFromParentSites(parentWeb.Url, spContentTypeData);
                }

            }
            catch (Exception ex)
            {
                // The error is logged but not rethrown, so the caller cannot tell a failure from a
                // content type that was not found.
                if (w != null)
                    LogHelper.WriteInfoLog("Error while GetContentTypeIdFromParentSites for '{0}'.\r\n{1}", w.Url, ex);
                else
                    LogHelper.WriteInfoLog("Error while GetContentTypeIdFromParentSites for '{0}'.\r\n{1}", listParentUrl, ex);

            }
            finally
            {
                SharePointUtils.DisposeWeb(w);
            }
            return r;
        }

        /// <summary>
        /// Attaches an existing content type, found by id on either the list's web or a separate
        /// web, to the list, and returns the data of the list-level content type that results.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPContentTypeData AddContentTypesToList(string parentContentTypeId, string listParentUrl, Guid listId, string contentTypeFoundUrl)
        {
            SPContentType contentType = null;

            SPList list = null;
            SPContentType ct = null;
            SPWeb web = null, foundSite = null;
            try
            {
                if (string.IsNullOrEmpty(listParentUrl))
                    throw new ArgumentNullException("listParentUrl");

                web = SharePointUtils.OpenWeb(listParentUrl);
                if (web == null)
                    throw new InvalidOperationException(string.Format("SPWeb not found at url '{0}'.", listParentUrl));

                list = web.Lists[listId];

                // A separate web is opened only when contentTypeFoundUrl is non-empty and differs
                // from the list's web URL (compared without case). Otherwise the already open web
                // is reused, which the finally block relies on to avoid disposing it twice.
                if (!contentTypeFoundUrl.Equals(string.Empty) && string.Compare(contentTypeFoundUrl, web.Url, true) != 0)
                    foundSite = SharePointUtils.OpenWeb(contentTypeFoundUrl);
                else
                    foundSite = web;
                // The lookup uses AvailableContentTypes, so a content type defined on an ancestor
                // of foundSite is also found.
                ct = foundSite.AvailableContentTypes[new SPContentTypeId(parentContentTypeId)];
                if (ct == null)
                    throw new InvalidOperationException("Content type is null for parentContentTypeId = " + parentContentTypeId);
                else
                {
                    // ReadOnly and Sealed are cleared on the retrieved content type object before
                    // it is added to the list.
                    if (ct.ReadOnly)
                        ct.ReadOnly = false;
                    if (ct.Sealed)
                        ct.Sealed = false;
                }
                // Add returns the content type as attached to the list, and that returned
                // instance, not ct, is what is converted and returned.
                contentType = list.ContentTypes.Add(ct);
                list.Update();

                try
                {
                    // A conversion failure is logged here and rethrown, so the outer catch logs it
                    // again and wraps it as a fault.
                    return ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(contentType);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Unable to generate content type data from content type at url '{0}'.\r\n{1}", contentType.Name, ex);
                    throw;
                }
            }
            catch (Exception ex)
            {
                // The message depends on how far the operation got: list not resolved, content
                // type not yet added, or failure after adding.
                if (list == null)
                    LogHelper.WriteInfoLog("Error while associating content type to list '{0}'.\r\n{1}", listId.ToString(), ex);
                else if (contentType == null)
                    LogHelper.WriteInfoLog(@"Error while adding the content type received from parent's OM to list '{0}'.\r\n{1}", list.Title, ex);
                else
                    LogHelper.WriteInfoLog(@"Error while adding the content type received from parent's OM for '{0}' to list '{1}'.\r\n{2}", contentType.Name, list.Title, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // foundSite is disposed only when it is a separately opened web, because otherwise
                // it is the same object as web.
                if (foundSite != web)
                    SharePointUtils.DisposeWeb(foundSite);
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Sets the list root folder's UniqueContentTypeOrder from a list of content type names,
        /// applying renames first. Errors are only logged, so the caller is not told when the order
        /// was not applied.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ArrangeContentTypeOrder(string siteUrl, Guid listId, List<string> orderOfContentType, Dictionary<string, string> renamedCT)
        {
            SPWeb web = null;
            SPList list = null;

            try
            {
                if (string.IsNullOrEmpty(siteUrl))
                    throw new ArgumentNullException("siteUrl");

                web = SharePointUtils.OpenWeb(siteUrl);
                if (web == null)
                    throw new InvalidOperationException(string.Format("SPWeb not found at url '{0}'.", siteUrl));

                list = web.Lists[listId];

                // The order array has exactly one slot per requested name, in the same sequence.
                SPContentType[] ctOrder = new SPContentType[orderOfContentType.Count];

                SPFolder root = list.RootFolder;

                string ct=string.Empty;
                string ctName;
                for (int i = 0; i < orderOfContentType.Count; ++i)
                {
                    ctName = orderOfContentType[i];
                    // renamedCT maps an original name to its current name. For example, with
                    // {"Invoice" → "Invoice v2"}, the entry "Invoice" is looked up as "Invoice
                    // v2", and names without an entry are used unchanged.
                    if (renamedCT != null && renamedCT.Count > 0)
                    {
                        if (renamedCT.TryGetValue(ctName, out ct))
                            ctName = ct;
                    }
                    ctOrder[i] = list.ContentTypes[ctName];

                }

                // The order applies to the root folder only, and it is persisted only by the
                // following root.Update().
                root.UniqueContentTypeOrder = ctOrder;

                root.Update();
            }
            catch (Exception ex)
            {
                if (list != null)
                    LogHelper.WriteInfoLog(@"Error while setting the unique content type order for list '{0}'.\r\n{1}", list.Title, ex);
                else
                    LogHelper.WriteInfoLog("Error while setting the unique content type order.\r\n{0}", ex);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Derives a new content type named contentTypeName from the content type with id
        /// spContentTypeId available on the list's web, adds it to the list, and returns its data.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPContentTypeData CreateContentTypesInList(string contentTypeName, string listParentUrl, System.Guid listId, string spContentTypeId)
        {
            SPWeb web = null;
            SPWeb parentSPWeb = null;
            SPList list = null;
            SPContentType srcContentType = null;
            SPContentType newContentType = null;

            try
            {
                if (string.IsNullOrEmpty(listParentUrl))
                    throw new ArgumentNullException("listParentUrl");

                web = SharePointUtils.OpenWeb(listParentUrl);
                if (web == null)
                    throw new InvalidOperationException(string.Format("SPWeb not found at url '{0}'.", listParentUrl));

                list = web.Lists[listId];

                parentSPWeb = web;
                try
                {
                    // If the source content type cannot be looked up, the method logs and returns
                    // null instead of a fault, and the finally block still disposes the web.
                    srcContentType = parentSPWeb.AvailableContentTypes[new SPContentTypeId(spContentTypeId)];
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog(@"Unable to find SPContentType with id '{0}' and name '{1}'", spContentTypeId.ToString(), contentTypeName, ex);
                    return null;
                }
                // The new content type is a child of srcContentType bound to the web's collection.
                // It is the list collection's Add below that stores it, and its return value
                // replaces the local reference.
                newContentType = new SPContentType(srcContentType, parentSPWeb.ContentTypes, contentTypeName); //create the new content type in the target site
                newContentType = list.ContentTypes.Add(newContentType);

                list.Update();

                try
                {
                    return ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(newContentType);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Unable to generate content type data from content type at url '{0}'.\r\n{1}", ex);
                    throw;
                }
            }
            catch (Exception ex)
            {
                // The log message depends on whether the list was resolved and whether the new
                // content type was created.
                if (list == null)
                    LogHelper.WriteInfoLog("Error while getting list for list id '{0}'.\r\n{1}", listId.ToString(), ex);
                else if (newContentType == null)
                    LogHelper.WriteInfoLog(@"Error while getting the content type from source site for list '{0}'.\r\n{1}", list.Title, ex);
                else
                    LogHelper.WriteInfoLog(@"Error while creating the content type {0}' in list '{1}'.\r\n{2}", listParentUrl, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }
        #endregion  

        /// <summary>
        /// Looks for a field by name starting at the parent of web, not at web itself, and recurses
        /// upward until some ancestor's Fields contain it. It returns null when the root web is
        /// passed or no ancestor has the field.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public Field GetSPFieldByInternalNameInParentSite(SPWeb web, string fieldName)
        {

            Field f = null;
            SPWeb parent = web.ParentWeb;
            web = parent;
            if (web != null)
            {
                if (web.Fields.ContainsField(fieldName))
                {
                    try
                    {
                        // If the lookup by internal name throws, the collection's string indexer
                        // is used instead with the same name.
                        f = web.Fields.GetFieldByInternalName(fieldName);
                    }
                    catch
                    {
                        f = web.Fields[fieldName];
                    }
                }
                else
                {
                    f = GetSPFieldByInternalNameInParentSite(web, fieldName);
                }
            }

            return f;
        }

        /// <summary>
        /// Copies the Hidden and Required values from each FieldData onto the matching field links
        /// of one list content type, then saves the content type once. Errors are only logged.
        /// </summary>
        private static void UpdateFieldLinksFromData(string siteUrl, string listid, string ctid, IEnumerable<FieldData> fields)
        {
            SPContentType ct = null;
            SPFieldCollection fieldcolletion = null;
            SPFieldLinkCollection fieldLinks = null;
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWeb(siteUrl);
                if (web == null)
                    throw new InvalidOperationException(string.Format("SPWeb not found at url '{0}'.", siteUrl));


                SPList list = web.Lists.GetList(new Guid(listid), false);
                // The content type is looked up with the collection's string indexer using ctid as
                // given.
                ct = list.ContentTypes[ctid];
                fieldcolletion = ct.Fields;
                fieldLinks = ct.FieldLinks;


                foreach (FieldData data in fields)
                {
                    if (fieldcolletion.ContainsField(data.InternalName))
                    {
                        Field f = fieldcolletion.GetField(data.InternalName);
                        if (f != null)
                        {
                            // Field links are keyed by StaticName, so that name, not
                            // data.InternalName, is used to reach the link.
                            string internalName = f.StaticName;
                            try
                            {
                                var field = fieldcolletion[data.Title];
                                // A field is updated only if it is not read-only; fields in the
                                // "Document Set" group must also not be hidden.
                                if ((!field.Group.Equals("Document Set") && !field.ReadOnlyField) || (field.Group.Equals("Document Set") && !field.ReadOnlyField && !field.Hidden))
                                {
                                    // The link's existence is checked through a fresh lookup of
                                    // the content type, but the link that is changed comes from
                                    // the fieldLinks of ct, which is the instance saved below.
                                    if (list.ContentTypes[ctid].FieldLinks[internalName] != null)
                                    {
                                        SPFieldLink flink = fieldLinks[internalName];
                                        flink.Hidden = data.Hidden;
                                        flink.Required = data.Required;
                                    }
                                }
                            }
                            catch { }
                        }
                    }

                }
                // All link changes are saved together by this single Update, after the loop.
                ct.Update();
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers cannot tell whether the flags
                // were applied.
                LogHelper.WriteInfoLog(@"Error to unhiding Fields of ContentType {0} on WEB {1} ListId {2}. \r\n {3}", ctid, siteUrl, listid, ex);
            }
            finally
            {
                SharePointUtils.DisposeWeb(web);
            }
        }
    }
}
