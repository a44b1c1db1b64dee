/*
 * Reads and changes SharePoint content types for a site or a list, and searches parent webs for a
 * content type or field. Each operation opens an SPWeb from a URL with SharePointHelper.OpenWeb
 * and releases it with DisposeWebAndSite in a finally block, so the web lives only for one call.
 * Four public operations (the site and list reads, AddContentTypesToList and
 * CreateContentTypesInList) log any failure with LogHelper and rethrow it to the WCF caller as a
 * FaultException<ExceptionDetail>. GetContentTypeIdFromParentSites, ArrangeContentTypeOrder and
 * UpdateContentTypeFields only log failures and return normally. The id and web URL returned by
 * GetContentTypeIdFromParentSites have the same shape as the parentContentTypeId and
 * contentTypeFoundUrl inputs of AddContentTypesToList.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Talnelio.Common.SPS2007Handler.ContentTypes;


namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Gets the content types available for the site.
        /// </summary>
        /// <param name="request">The request holding the site URL.</param>
        /// <returns>The content types of the site.</returns>
        [OperationBehavior(Impersonation=ImpersonationOption.Allowed)]
        public ContentTypes.GetContentTypesResponse GetAllSiteContentTypes(ContentTypes.GetSiteContentTypesRequest request)
        {
            // Declared outside the try so that the finally block can dispose the web, whichever
            // step fails.
            SPWeb web = null;
            try
            {
                if (string.IsNullOrEmpty(request.Url))
                {
                    // This is thrown inside the try, so the catch below logs it and returns it to
                    // the caller wrapped in a FaultException, like every other failure.
                    throw new ArgumentOutOfRangeException("request.Url");
                }

                // SITE CONTENT TYPES
                web = SharePointHelper.OpenWeb(request.Url);

                if (null == web)
                    throw new InvalidOperationException(String.Format("web object for '{0}' is null", request.Url));

                // The extra braces that follow only scope the result variable; they do not change
                // control flow.
                LogHelper.LogInfo("You are getting Content Types for site: '{0}'...", new object[] { request.Url });
                {
                    // AvailableContentTypes is used rather than web.ContentTypes, so the response
                    // also covers types the web can use from its parent webs.
                    var result = new ContentTypes.GetContentTypesResponse
                    {
                        ContentTypes = ContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(web.AvailableContentTypes)
                    };

                    LogHelper.LogInfo("Content Types for site: '{0}' were got successfully.", new object[] { request.Url });
                    return result;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged at info level with the URL, then wrapped so that a WCF
                // client gets ex.Message and an ExceptionDetail instead of a raw server exception.
                LogHelper.LogInfo("When Getting Content Types for site: '{0}' an error occurs: {1}", new object[] { request.Url, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // The finally block runs after the return above as well, so the web is released on
                // both the success and the fault path.
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Gets the content types for the list.
        /// </summary>
        /// <param name="request">The request holding the site URL and the list id.</param>
        /// <returns>List of content types</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypes.GetContentTypesResponse GetAllListContentTypes(ContentTypes.GetListContentTypesRequest request)
        {
            SPWeb web = null;
            SPList list = null;
            try
            {
                if (string.IsNullOrEmpty(request.Url))
                {
                    throw new ArgumentOutOfRangeException("request.Url");
                }

                // CONTENT TYPES IN THE LIST
                web = SharePointHelper.OpenWeb(request.Url);

                if (null == web)
                    throw new InvalidOperationException(String.Format("web object for '{0}' is null", request.Url));

                // The list is found by its Guid in the web's list collection; the null check below
                // turns a missing list into an InvalidOperationException, which becomes a fault.
                list = web.Lists[request.ListId];
                if (null == list)
                {
                    throw new InvalidOperationException(String.Format("list object for '{0}' is null", request.ListId));
                }

                LogHelper.LogInfo("You are getting ContentTypes for list: '{0}'...", new object[] { list.Title });
                {
                    // Unlike the site call, the list response also fills ContentTypeOrder, which
                    // ContentTypeUtils takes from the list itself.
                    var result = new ContentTypes.GetContentTypesResponse
                    {
                        ContentTypes = ContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(list.ContentTypes),
                        ContentTypeOrder = ContentTypeUtils.GetContentTypeOrder(list)
                    };

                    LogHelper.LogInfo("ContentTypes for list: '{0}' were got successfully.", new object[] { list.Title });

                    return result;
                }
            }
            catch (Exception ex)
            {
                // Whether list was set shows how far the call got: with a list the log names its
                // title, otherwise it can only name the requested ListId.
                if (list != null)
                {
                    LogHelper.LogInfo("When Getting ContentTypes for list '{0} and parent site: '{1}' an error occurs: {2}", new object[] { list.Title, request.Url, ex });
                }
                else
                {
                    LogHelper.LogInfo("When Getting the List '{0} in the parent site: '{1}' an error occurs: {2}", new object[] { request.ListId, request.Url, ex });
                }
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }


        /// <summary>
        /// Gets the content type id from parent sites.
        /// </summary>
        /// <param name="listParentUrl">The list parent URL.</param>
        /// <param name="spContentTypeData">The content type to look for.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypeWebReference GetContentTypeIdFromParentSites(string listParentUrl, ContentTypes.SPContentTypeData spContentTypeData)
        {
            // The result starts empty; if no web in the chain matches, an empty
            // ContentTypeWebReference is returned instead of null.
            var result = new ContentTypeWebReference();
            SPWeb web = null;
            try
            {
                string contentTypeId, contentTypeGroup;
                SPContentTypeId sPContenTypeId;

                web = SharePointHelper.OpenWeb(listParentUrl);

                if (null == web)
                    throw new InvalidOperationException(String.Format("web object for '{0}' is null", listParentUrl));

                {
                    var contentTypes = web.ContentTypes;
                    // The part of the parent id before "0x" is used as a group key. For example,
                    // "0x0101" gives index 0 and an empty group "".
                    int indexOfAtParentContentTypeId = spContentTypeData.ParentContentTypeId.IndexOf("0x");
                    string spContentTypeGroup = spContentTypeData.ParentContentTypeId.Substring(0, indexOfAtParentContentTypeId);

                    // Only this web's own ContentTypes are scanned, not AvailableContentTypes;
                    // parent webs are reached by the recursion below.
                    foreach (SPContentType contentType in contentTypes)
                    {
                        sPContenTypeId = contentType.Id;
                        contentTypeId = sPContenTypeId.ToString();
                        int indexAtContentTypeId = contentTypeId.IndexOf("0x");

                        if (indexAtContentTypeId < 0 || indexOfAtParentContentTypeId < 0)
                            continue;

                        // SPContentTypeId.ToString gives a hex id that begins with "0x", so
                        // contentTypeGroup is usually "". With a parent id such as "0x0101", the
                        // group test then holds for every type and the name alone decides the
                        // match.
                        contentTypeGroup = contentTypeId.Substring(0, indexAtContentTypeId);

                        // A match needs an equal name (case-sensitive Equals) and either the same
                        // full id or the same group prefix. The first match wins, and the break
                        // stops the scan.
                        if (spContentTypeData.Name.Equals(contentType.Name) && (spContentTypeData.Id == contentType.Id.ToString() || contentTypeGroup.Equals(spContentTypeGroup)))
                        {
                            result.ContentTypeId = contentType.Id.ToString();
                            // The URL of the web where the type was found is returned with the id,
                            // so a later call can open that exact web as its source.
                            result.ContentTypePresentWebUrl = web.Url;

                            break;
                        }
                    }
                }

                // Without a match the search recurses upward until a web has no parent; the
                // finally block disposes the web opened above.
                SPWeb parentWeb = web.ParentWeb;

                if (parentWeb != null && String.IsNullOrEmpty(result.ContentTypeId))
                {
                    // The recursive call opens and disposes its own parent web and fully replaces
                    // result. The final answer is therefore the first match, counting upward from
                    // the starting web.
                    result = GetContentTypeIdFromParentSites(parentWeb.Url, spContentTypeData);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged here, not rethrown; the method still returns result
                // with whatever fields were set before the exception.
                if (null != web)
                {
                    LogHelper.LogInfo("Retriving ContentTypeId from parent site: '{0}' was failed: {1}", new object[] { web.Url, ex });
                }
                else
                {
                    LogHelper.LogInfo("Retriving ContentType from parent sites for url: '{0}' was failed: {1}", new object[] { listParentUrl, ex });
                }
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
            // An empty ContentTypeId in the returned object means that no web in the parent chain
            // had a matching type.
            return result;
        }

        /// <summary>
        /// Adds the content type to list.
        /// </summary>
        /// <param name="parentContentTypeId">The content type id.</param>
        /// <param name="listParentUrl">The list URL.</param>
        ///  <param name="listId">The list id.</param>
        /// <param name="contentTypeFoundUrl">The URL of the web which the new content type should be retrieved from</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypes.SPContentTypeData AddContentTypesToList(string parentContentTypeId, string listParentUrl, Guid listId, string contentTypeFoundUrl)
        {
            SPList list = null;
            SPContentType cloned = null;
            ContentTypes.SPContentTypeData clonedContentTypeData;
            SPWeb web = null;
            SPWeb sourceWeb = null;
            try
            {
                if (String.IsNullOrEmpty(listParentUrl))
                {
                    // Only listParentUrl is validated. The exception is caught below and reported
                    // as a fault.
                    throw new ArgumentNullException("listParentUrl");
                }

                web = SharePointHelper.OpenWeb(listParentUrl);

                if (null == web)
                    throw new InvalidOperationException(String.Format("web object for '{0}' is null", listParentUrl));

                list = web.Lists[listId];

                // An empty contentTypeFoundUrl, or one equal to the list's web URL ignoring case,
                // reuses the already opened web instead of opening a second one.
                if (contentTypeFoundUrl.Equals(String.Empty) || 0 == string.Compare(contentTypeFoundUrl, web.Url, true))
                {
                    sourceWeb = web;
                }
                else
                {
                    sourceWeb = SharePointHelper.OpenWeb(contentTypeFoundUrl);
                }

                // The parent type is looked up by id among the source web's available types;
                // SPContentTypeId parses the string form of the id.
                var availableContentType = sourceWeb.AvailableContentTypes[new SPContentTypeId(parentContentTypeId)];

                if (null == availableContentType)
                    throw new InvalidOperationException("availableContentType was not found for contentTypeId: " + parentContentTypeId);

                // ReadOnly and Sealed are cleared only on this in-memory object before it is added
                // to the list. No Update is called on the source type here.
                if (availableContentType.ReadOnly)
                {
                    availableContentType.ReadOnly = false;
                }

                if (availableContentType.Sealed)
                {
                    availableContentType.Sealed = false;
                }


                // Add returns the list's own content type object. That returned object, not
                // availableContentType, is what gets converted and returned.
                cloned = list.ContentTypes.Add(availableContentType);
                // The list is saved right after the add, so the content type stays on the list
                // even if the conversion below fails.
                list.Update();

                try
                {
                    clonedContentTypeData = ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(cloned);

                    return clonedContentTypeData;
                }
                catch (Exception ex)
                {
                    // The conversion failure is logged with the type name and rethrown, so the
                    // outer catch also logs it and wraps it as a fault.
                    LogHelper.LogInfo("Converting content Type '{0}' to SPContentTypeData was failed: {1}", new object[] { cloned.Name, ex });
                    throw;
                }
            }
            catch (Exception ex)
            {
                // The log message reflects progress. A null list means the list lookup failed. A
                // null cloned means the failure came between the list lookup and the add,
                // including the source web and type lookups. Otherwise the add had already
                // succeeded.
                if (null == list)
                {
                    LogHelper.LogInfo("Retriving List with id '{0}' was failed: {1}", new object[] { listId.ToString(), ex });
                }
                else if (null == cloned)
                {
                    LogHelper.LogInfo("Creating new SPContentType for list: '{0}' was failed: {1}", new object[] { list.Title, ex });
                }
                else
                {
                    LogHelper.LogInfo("Adding new SPContentType: '{0}' to the List: '{1}' was failed: {2}", new object[] { cloned.Name, list.Title, ex });
                }
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // sourceWeb can be the same object as web. Disposing it only when it differs
                // avoids disposing the shared web twice, which the next line does once.
                if (sourceWeb != web)
                {
                    SharePointHelper.DisposeWebAndSite(sourceWeb);
                }

                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Arranges the content type order.
        /// </summary>
        /// <param name="orderOfContentType">Order of content type.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="listId">The list id.</param>
        /// <param name="renamedCT">The renamed content types.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ArrangeContentTypeOrder(string siteUrl, Guid listId, List<string> orderOfContentType, Dictionary<String, String> renamedCT)
        {
            SPWeb web = null;
            SPList list = null;
            try
            {
                if (string.IsNullOrEmpty(siteUrl))
                {
                    throw new ArgumentNullException("siteUrl");
                }

                web = SharePointHelper.OpenWeb(siteUrl);

                if (null == web)
                    throw new InvalidOperationException(String.Format("web object for '{0}' is null", siteUrl));


                list = web.Lists[listId];

                var root = list.RootFolder;

                // The array has one slot per requested name and keeps the order of
                // orderOfContentType.
                var CT = new SPContentType[orderOfContentType.Count];

                for (int p = 0; p < orderOfContentType.Count; p++)
                {
                    var cNewCT = orderOfContentType[p];

                    // renamedCT maps a requested name to the name now used on the list. For
                    // example, an order of ["Doc","Task"] with {"Doc":"Document"} looks up
                    // "Document" and then "Task".
                    if (null != renamedCT && renamedCT.Count > 0)
                    {
                        string sNewCTNames;
                        if (renamedCT.TryGetValue(cNewCT, out sNewCTNames))
                        {
                            cNewCT = sNewCTNames;
                        }
                    }

                    // Content types are found by name in the list's own collection, so names must
                    // match the list's types and not the site's.
                    CT[p] = list.ContentTypes[cNewCT];
                }

                // The order is stored on the list's root folder as UniqueContentTypeOrder. The
                // root.Update call that follows saves it.
                root.UniqueContentTypeOrder = CT;

                root.Update();
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller receives no sign that the
                // order was left unchanged.
                if (null != list)
                {
                    LogHelper.LogInfo("Arranging content types in the list '{0}' content types was failed: {1}", new object[] { list.Title, ex });
                }
                else
                {
                    LogHelper.LogInfo("Was failed to arrange ContentTypes order: {0}", new object[] { ex });
                }
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Creates a new content type in the list.
        /// </summary>
        /// <param name="contentTypeName">The name of the new content type.</param>
        /// <param name="listParentUrl">The list parent URL.</param>
        /// <param name="listId">The list id.</param>
        /// <param name="spContentTypeId">The id of the base content type.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypes.SPContentTypeData CreateContentTypesInList(string contentTypeName, string listParentUrl, Guid listId, String spContentTypeId)
        {
            SPWeb web = null;
            SPList list = null;
            SPContentType baseContentType = null;
            SPContentType newContentType = null;
            ContentTypes.SPContentTypeData createdContentTypeData;
            try
            {
                if (String.IsNullOrEmpty(listParentUrl))
                {
                    throw new ArgumentNullException("listParentUrl");
                }

                web = SharePointHelper.OpenWeb(listParentUrl);

                if (null == web)
                    throw new InvalidOperationException(String.Format("web object for '{0}' is null", listParentUrl));


                list = web.Lists[listId];

                {
                    // The base type comes from the web's available content types, so it may be
                    // defined in a parent web.
                    var availableContentType = web.AvailableContentTypes;
                    try
                    {
                        baseContentType = availableContentType[new SPContentTypeId(spContentTypeId)];
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo("Retriving base SpContentType '{0}' for creation the CT '{1}' was failed: {2} ", new object[] { spContentTypeId.ToString(), contentTypeName, ex });
                        // A base id that fails to parse or to resolve ends the call with a null
                        // result instead of a fault. Callers must therefore handle null.
                        return null;
                    }

                    // The new type is built as a child of the base type, in the context of
                    // web.ContentTypes, but it is only added to the list's collection on the next
                    // line.
                    newContentType = new Microsoft.SharePoint.SPContentType(baseContentType, web.ContentTypes, contentTypeName);
                    var created = list.ContentTypes.Add(newContentType);
                    // As in AddContentTypesToList, the list is saved before the conversion, so a
                    // conversion failure leaves the new type on the list.
                    list.Update();

                    try
                    {
                        createdContentTypeData = ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(created);

                        return createdContentTypeData;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogInfo("Converting new created content type to SPContentTypeData was failed: {0}", new object[] { ex });
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // The three messages separate a failed list lookup, a failure before the new type
                // object existed, and a failure after it was built, such as during the add or the
                // conversion.
                if (null == list)
                {
                    LogHelper.LogInfo("Obtaining List object with Id = '{0}' was failed: {1}", new object[] { listId.ToString(), ex });
                }
                else if (null == newContentType)
                {
                    LogHelper.LogInfo("Creating a new content type in list '{0}' was failed: {1}", new object[] { list.Title, ex });
                }
                else
                {
                    LogHelper.LogInfo("Adding new ContentType to the List in site '{0}' was failed: {1}", new object[] { listParentUrl, ex });
                }
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);

            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Retrieves a field from parent sites.
        /// </summary>
        /// <param name="web">The Web object whose parent sites are searched.</param>
        /// <param name="fieldName">The required field in SPFieldCollection.</param>
        /// <returns>SPField object.</returns>

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPField GetSPFieldByInternalNameInParentSite(SPWeb web, String fieldName)
        {
            // The parameter is replaced by its parent first, so the given web's own fields are
            // never checked; the search starts one level up.
            web = web.ParentWeb;

            if (null != web)
            {
                // ContainsField gates the lookup. If this web lacks the field, the search moves up
                // one more level through recursion.
                if (web.Fields.ContainsField(fieldName))
                {
                    try
                    {
                        // GetFieldByInternalName is tried first. If it throws, the code falls back
                        // to the collection's string indexer with the same name.
                        return web.Fields.GetFieldByInternalName(fieldName);
                    }
                    catch
                    {
                        return web.Fields[fieldName];
                    }
                }
                else
                {
                    return GetSPFieldByInternalNameInParentSite(web, fieldName);
                }
            }

            // Reaching a web with no parent means the field was not found anywhere above the
            // starting web.
            return null;
        }

        /// <summary>
        /// Hidden and Required are set on field links of the named list content type for each field
        /// in fieldsData that the type contains. Field errors are ignored one by one, and a failure
        /// in the whole method is only logged. The web opened here is disposed on every path.
        /// </summary>
        private static void UpdateContentTypeFields(string url, string strListId, string contentTypeTitle, IEnumerable<SPFieldData> fieldsData)
        {
            SPWeb web = null;
            try
            {
                web = SharePointHelper.OpenWeb(url);

                if (null == web)
                    throw new InvalidOperationException(String.Format("web object for '{0}' is null", url));


                // The list id arrives as a string and is parsed into a Guid; a malformed id
                // throws, and the catch below only logs it.
                var curlist = web.Lists.GetList(new Guid(strListId), false);

                {
                    var contentType = curlist.ContentTypes[contentTypeTitle];
                    var cFields = contentType.Fields;
                    var cFieldLinks = contentType.FieldLinks;


                    // Each entry is applied on its own. An entry whose internal name the type does
                    // not contain is skipped without any message.
                    foreach (var fieldData in fieldsData)
                    {
                        if (cFields.ContainsField(fieldData.InternalName))
                        {
                            var curFieldSchemaData = cFields.GetField(fieldData.InternalName);

                            if (null != curFieldSchemaData)
                            {

                                var cStaticName = curFieldSchemaData.StaticName;
                                try
                                {
                                    // The field used for the checks is looked up by
                                    // fieldData.Title, while the link below is looked up by the
                                    // schema field's StaticName.
                                    SPField field = cFields[fieldData.Title];

                                    // Fields outside the GlueContentTypeGroup resource group only
                                    // need to be writable. Fields inside that group must also be
                                    // visible to have their link changed.
                                    if ((!field.Group.Equals(Properties.Resources.GlueContentTypeGroup) && !field.ReadOnlyField)
                                        || (field.Group.Equals(Properties.Resources.GlueContentTypeGroup) && !field.ReadOnlyField && !field.Hidden))
                                    {
                                        // The content type is fetched again from the list only to
                                        // test whether a field link with this static name exists.
                                        // The change itself goes through cFieldLinks of the
                                        // instance taken above.
                                        if (null != curlist.ContentTypes[contentTypeTitle].FieldLinks[cStaticName])
                                        {
                                            SPFieldLink fieldLink = cFieldLinks[cStaticName];
                                            fieldLink.Hidden = fieldData.Hidden;
                                            fieldLink.Required = fieldData.Required;
                                        }
                                    }
                                }
                                catch { }
                            }
                        }

                    }

                    // A single Update after the loop saves all of the field-link changes together.
                    contentType.Update();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Updating ContentType: '{0}' Fields with Site: '{1}' and List: '{2}'", new object[] { contentTypeTitle, url, strListId, ex });
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }
    }
}
