/*
 * Exposes SharePoint content type operations as service calls: reading the content types of a site
 * or a list, finding a matching content type by walking up parent webs, adding or creating content
 * types in a list, setting their order on the list's root folder, and updating field link flags.
 * Each operation that takes a URL opens its web by that URL and hands it to
 * SharePointUtils.DisposeWebAndSite in a finally block, so a web does not outlive the call. The
 * read, add and create operations log failures and rethrow them as
 * FaultException<ExceptionDetail>. The parent-site search, ordering and field-link operations only
 * log failures.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.SharePoint;
using Talnelio.Common.Net3;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Returns every content type available to the web at request.Url, converted to
        /// SPContentTypeData. Any failure, including an empty URL or an unknown web, reaches the
        /// caller as a FaultException carrying the original message.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypes.GetContentTypesResponse GetAllSiteContentTypes(
           ContentTypes.GetSiteContentTypesRequest request)
        {
            // The response is built here and copied to result only after the finished message is
            // logged, so result stays null unless every step succeeded.
            ContentTypes.GetContentTypesResponse response = null;
            ContentTypes.GetContentTypesResponse result = null;
            SPWeb spWeb = null;

            try
            {
                // A null or empty URL is rejected before any web is opened; the catch below turns
                // this exception into a fault like any other error.
                if (string.IsNullOrEmpty(request.Url))
                {
                    throw new ArgumentOutOfRangeException(
                        WSS.sUrlStringIsEmpty);
                }

                spWeb = SharePointUtils.OpenWebByUrl(request.Url);
                if (spWeb == null)
                {
                    throw new InvalidOperationException(string.Format(
                        WSS.sSPWebPathWasNotFound, request.Url));
                }

                LogHelper.LogInfo(WSS.sInfoGetAllSiteContentTypesStart, request.Url);
                // AvailableContentTypes is read, which includes the content types the web inherits
                // from its parents, not only those defined on the web itself. ContentTypeOrder is
                // left unset here, unlike in the list variant.
                response = new ContentTypes.GetContentTypesResponse
                {
                    ContentTypes = ContentTypeUtils.
                        CreateSPContentTypeDatasFromSPContentTypes(
                        spWeb.AvailableContentTypes)
                };
                LogHelper.LogInfo(WSS.sInfoGetAllSiteContentTypesFinished, request.Url);
                result = response;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(WSS.sErrorContentTypeEnumerationFailed,
                                                request.Url, ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                // Runs on success and on failure, after the return value has been captured in
                // result.
                SharePointUtils.DisposeWebAndSite(spWeb);
                response = null;
            }

            return result;
        }

        /// <summary>
        /// Returns the content types bound to one list, identified by request.ListId inside the web
        /// at request.Url, together with their order as given by
        /// ContentTypeUtils.GetContentTypeOrder.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypes.GetContentTypesResponse GetAllListContentTypes(
            ContentTypes.GetListContentTypesRequest request)
        {
            ContentTypes.GetContentTypesResponse response = null;
            ContentTypes.GetContentTypesResponse result = null;
            SPWeb spWeb = null;
            SPList spList = null;

            try
            {
                if (string.IsNullOrEmpty(request.Url))
                {
                    throw new ArgumentOutOfRangeException(
                        WSS.sUrlStringIsEmpty);
                }

                spWeb = SharePointUtils.OpenWebByUrl(request.Url);
                if (spWeb == null)
                {
                    throw new InvalidOperationException(string.Format(
                        WSS.sSPWebPathWasNotFound, request.Url));
                }

                // The list is looked up by its Guid in the web's list collection.
                spList = spWeb.Lists[request.ListId];
                if (spList == null)
                {
                    throw new InvalidOperationException(string.Format(
                        WSS.sListWasNotFoundInSite,
                        request.ListId));
                }

                LogHelper.LogInfo(WSS.sInfoGetAllListContentTypesStart, spList.Title);

                response = new ContentTypes.GetContentTypesResponse
                {
                    ContentTypes = ContentTypeUtils.
                        CreateSPContentTypeDatasFromSPContentTypes(
                        spList.ContentTypes),
                    ContentTypeOrder = ContentTypeUtils.GetContentTypeOrder(spList)
                };
                LogHelper.LogInfo(WSS.sInfoGetAllListContentTypesFinished, spList.Title);
                result = response;
            }
            catch (Exception ex)
            {
                // The log message depends on how far the call got: once the list was found its
                // title is logged, otherwise only the list id and URL are available.
                if (spList != null)
                {
                    LogHelper.LogInfo(WSS.sErrorGetAllListContentTypes, spList.Title,
                                                    request.Url, ex);
                }
                else
                {
                    LogHelper.LogInfo(WSS.sErrorGetAllListContentTypesByListId,
                                                    request.ListId, request.Url, ex);
                }
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex),
                    ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(spWeb);
                response = null;
            }

            return result;
        }

        /// <summary>
        /// Searches the web at listParentUrl, then its parent webs one level at a time, for a
        /// content type that matches spContentTypeData and returns its id with the URL of the web
        /// where it was found. When nothing matches up to the root web, or an error occurs, the
        /// reference is returned with ContentTypeId left empty and no exception reaches the caller.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypeWebReference GetContentTypeIdFromParentSites(
            string listParentUrl, ContentTypes.SPContentTypeData spContentTypeData)
        {
            string spWebContentId = string.Empty;
            int pos, posList = 0;
            string parentListId = string.Empty;
            ContentTypeWebReference contentTypeRef = new ContentTypeWebReference();
            SPWeb web = null;
            try
            {
                web = SharePointUtils.OpenWebByUrl(listParentUrl);
                if (web == null)
                {
                    throw new InvalidOperationException(string.Format(
                        WSS.sSPWebPathWasNotFound, listParentUrl));
                }

                SPContentTypeCollection parentContentTypeCollection = web.ContentTypes;
                // Only the part before the first semicolon of the parent content type id is
                // compared; when there is no semicolon, the whole parent content type id is
                // compared.
                pos = spContentTypeData.ParentContentTypeId.IndexOf(Symbols.Semicolon);
                // Example: for a parent id "AB;CD", IndexOf returns 2 and "AB" is used; for "AB"
                // alone, pos is -1 and "AB" is used as is.
                string spContentTypeDataId = pos < 0
                    ? spContentTypeData.ParentContentTypeId
                    : spContentTypeData.ParentContentTypeId.Substring(0, pos);
                foreach (SPContentType parentContentType in parentContentTypeCollection)
                {
                    // Only web content types whose id string contains a semicolon are considered;
                    // the others are skipped without a name check.
                    spWebContentId = parentContentType.Id.ToString();
                    posList = spWebContentId.IndexOf(Symbols.Semicolon);
                    if (posList < 0)
                    {
                        continue;
                    }

                    parentListId = spWebContentId.Substring(0, posList);
                    // The name comparison uses string.Equals, so it is case-sensitive and must
                    // pass before the ids are compared.
                    if (!spContentTypeData.Name.Equals(parentContentType.Name))
                    {
                        continue;
                    }

                    // A match is either an exact id match or a match of the parts before the first
                    // semicolon, using the trimmed parent id from above. The first match ends the
                    // loop, so later content types with the same name are ignored.
                    if (spContentTypeData.Id ==
                        parentContentType.Id.ToString() ||
                        parentListId.Equals(spContentTypeDataId))
                    {
                        contentTypeRef.ContentTypeId = parentContentType.Id.ToString();
                        contentTypeRef.ContentTypePresentWebUrl = web.Url;
                        break;
                    }
                }

                // The outer finally disposes the web opened here; each recursion level opens its
                // own web again from the url.
                SPWeb parentWeb = web.ParentWeb;
                // The recursion stops at the root web, whose ParentWeb is null, or as soon as a
                // level fills ContentTypeId. The reference returned by the deeper call replaces
                // the current one.
                if (parentWeb != null && string.IsNullOrEmpty(contentTypeRef.ContentTypeId))
                {
                    contentTypeRef = GetContentTypeIdFromParentSites(parentWeb.Url,
                        spContentTypeData);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the reference is still returned, holding whatever was
                // set before the failure.
                if (web != null)
                {
                    LogHelper.LogInfo(WSS.sErrorGettingContentTypeIdFromParentSites,
                                                    web.Url, ex);
                }
                else
                {
                    LogHelper.LogInfo(
                        WSS.sErrorGettingContentTypeIdFromParentSitesReadAvaliable,
                        listParentUrl, ex);
                }
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }

            return contentTypeRef;
        }

        /// <summary>
        /// Adds the content type with id parentContentTypeId, taken from the web at
        /// contentTypeFoundUrl, to the list listId in the web at listParentUrl, and returns the
        /// list's new copy as SPContentTypeData.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypes.SPContentTypeData AddContentTypesToList(
          string parentContentTypeId, string listParentUrl, Guid listId, string contentTypeFoundUrl)
        {
            SPWeb contentTypeFoundWeb = null;
            SPWeb destListWeb = null;
            SPList spList = null;
            SPContentType parentContentType = null;
            SPContentType newSpContentType = null;
            ContentTypes.SPContentTypeData returnContentType;
            try
            {
                if (string.IsNullOrEmpty(listParentUrl))
                {
                    throw new ArgumentNullException(WSS.sNotNullReferenceToUrl);
                }
                var web = SharePointUtils.OpenWebByUrl(listParentUrl);
                destListWeb = web;
                if (destListWeb == null)
                {
                    throw new InvalidOperationException(string.Format(
                        WSS.sSPWebPathWasNotFound, listParentUrl));
                }

                spList = destListWeb.Lists[listId];
                // An empty contentTypeFoundUrl, or one equal to the destination web URL ignoring
                // case, reuses the already opened web instead of opening a second one.
                if (contentTypeFoundUrl.Equals(string.Empty)
                    || string.Compare(contentTypeFoundUrl, destListWeb.Url, true) == 0)
                {
                    contentTypeFoundWeb = destListWeb;
                }
                else
                {
                    contentTypeFoundWeb = SharePointUtils.OpenWebByUrl(contentTypeFoundUrl);
                }
                // The id string is parsed into SPContentTypeId, and the content type is looked up
                // among the content types available to the web where it was found.
                var id = new SPContentTypeId(parentContentTypeId);
                parentContentType =
                        contentTypeFoundWeb.AvailableContentTypes[id];
                if (parentContentType == null)
                {
                    throw new InvalidOperationException(WSS.sNotFoundContentTypeById +
                                                        parentContentTypeId);
                }

                // Clears the ReadOnly and Sealed flags on the found content type object before it
                // is added to the list; no Update is called on the parent content type here.
                if (parentContentType.ReadOnly)
                {
                    parentContentType.ReadOnly = false;
                }

                if (parentContentType.Sealed)
                {
                    parentContentType.Sealed = false;
                }

                // The list receives its own content type derived from the parent, and
                // spList.Update saves the list before the result is converted.
                newSpContentType = spList.ContentTypes.Add(
                    parentContentType);
                spList.Update();
                // A conversion failure is logged with the new content type's name and rethrown, so
                // the outer catch logs it again and turns it into a fault.
                try
                {
                    returnContentType = ContentTypeUtils.
                        CreateSPContentTypeDataFromSPContentType(newSpContentType);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(WSS.sErrorCreatedCTGetFields, newSpContentType.Name, ex);
                    throw;
                }
            }
            catch (Exception ex)
            {
                // The message is chosen by progress: no list yet, list found but no content type
                // added, or content type added but a later step failed.
                if (spList == null)
                {
                    LogHelper.LogInfo(WSS.sErrorListIdNotFound, listId.ToString(), ex);
                }
                else if (newSpContentType == null)
                {
                    LogHelper.LogInfo(WSS.sErrorContentTypeToBinginding, spList.Title, ex);
                }
                else
                {
                    LogHelper.LogInfo(WSS.sErrorCreatedCTBindingFailed, newSpContentType.Name,
                                                    spList.Title, ex);
                }

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex),
                    ex.Message);
            }
            finally
            {
                // When both variables point to the same web, only the second dispose runs, so that
                // web is not disposed twice.
                if (contentTypeFoundWeb != destListWeb)
                {
                    SharePointUtils.DisposeWebAndSite(contentTypeFoundWeb);
                }
                SharePointUtils.DisposeWebAndSite(destListWeb);
            }

            return returnContentType;
        }

        /// <summary>
        /// Sets the content type order of a list's root folder from orderOfContentType, a list of
        /// names. Failures are logged and not rethrown, so the caller gets no signal that the order
        /// was left unchanged.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ArrangeContentTypeOrder(
            string siteUrl, Guid listId, List<string> orderOfContentType, Dictionary<string, string> renamedCT)
        {
            SPWeb destWeb = null;
            SPList destList = null;
            try
            {
                if (string.IsNullOrEmpty(siteUrl))
                {
                    throw new ArgumentNullException(WSS.sNotNullReferenceToUrl);
                }
                var web = SharePointUtils.OpenWebByUrl(siteUrl);
                destWeb = web;
                if (destWeb == null)
                {
                    throw new InvalidOperationException(string.Format(
                        WSS.sSPWebPathWasNotFound, siteUrl));
                }

                destList = destWeb.Lists[listId];
                SPFolder spFolder = destList.RootFolder;
                // The new order has exactly as many entries as names given; an empty list gives an
                // empty order array.
                SPContentType[] newCTOrder = new SPContentType[orderOfContentType.Count];
                string newCTName;
                int i = 0;
                while (i < orderOfContentType.Count)
                {
                    newCTName = orderOfContentType[i];
                    // renamedCT maps a name from the order list to another name, and the mapped
                    // name is the one looked up in the list. Example: with order ["A"] and
                    // renamedCT {"A" -> "B"}, the list's content type named "B" goes into position
                    // 0.
                    if (renamedCT != null && renamedCT.Count > 0)
                    {
                        string oldCTName;
                        if (renamedCT.TryGetValue(newCTName, out oldCTName))
                        {
                            newCTName = oldCTName;
                        }
                    }
                    // The lookup is by name in the list's own content type collection.
                    newCTOrder[i] = destList.ContentTypes[newCTName];
                    i += 1;
                }
                // The order is stored on the root folder and saved by spFolder.Update.
                spFolder.UniqueContentTypeOrder = newCTOrder;
                spFolder.Update();
            }
            catch (Exception ex)
            {
                // destList is null only if the web or the list lookup failed, so that case gets a
                // message without a list title.
                if (destList == null)
                {
                    LogHelper.LogInfo(WSS.sErrorListIdNotFoundOrdering, ex);
                }
                else
                {
                    LogHelper.LogInfo(WSS.sErrorListDestListContentTypes, destList.Title, ex);
                }
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(destWeb);
            }
        }

        /// <summary>
        /// Creates a new content type named contentTypeName that derives from the content type with
        /// id spContentTypeId, adds it to list listId in the web at listParentUrl, and returns the
        /// list's copy as SPContentTypeData.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ContentTypes.SPContentTypeData CreateContentTypesInList(
            string contentTypeName, string listParentUrl, Guid listId, string spContentTypeId)
        {
            SPWeb destListWeb = null;
            SPList spList = null;
            SPContentType localSpContentType = null;
            try
            {
                if (string.IsNullOrEmpty(listParentUrl))
                {
                    throw new ArgumentNullException(WSS.sNotNullReferenceToUrl);
                }
                destListWeb = SharePointUtils.OpenWebByUrl(listParentUrl);
                if (destListWeb == null)
                {
                    throw new InvalidOperationException(string.Format(
                        WSS.sSPWebPathWasNotFound, listParentUrl));
                }

                spList = destListWeb.Lists[listId];
                // The parent content type is always looked up in the destination web's available
                // content types; no other web is opened.
                SPWeb siteContentTypeWeb = destListWeb;
                SPContentType parentCT = null;
                // A failure while parsing the id or looking up the parent is logged and ends the
                // call with null instead of a fault; the finally block still disposes the web.
                try
                {
                    parentCT = siteContentTypeWeb.AvailableContentTypes[new SPContentTypeId(spContentTypeId)];
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(WSS.sErrorCreatedCT, spContentTypeId.ToString(),
                                                    contentTypeName, ex);
                    return null;
                }
                // The new content type is built against the web's content type collection but is
                // only added to the list below.
                localSpContentType = new SPContentType(parentCT,
                    siteContentTypeWeb.ContentTypes, contentTypeName);
                SPContentType newSpContentType = spList.ContentTypes.Add(
                    localSpContentType);
                spList.Update();
                try
                {
                    return ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(
                    newSpContentType);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(WSS.sErrorCreatedCTGetFields, ex);
                    throw;
                }
            }
            catch (Exception ex)
            {
                // localSpContentType is still null here only if creating the content type object
                // failed; once it exists, any later failure is logged as a binding failure with
                // the web URL.
                if (spList == null)
                {
                    LogHelper.LogInfo(WSS.sErrorListIdNotFound, listId.ToString(), ex);
                }
                else if (localSpContentType == null)
                {
                    LogHelper.LogInfo(WSS.sErrorContentTypeToBinginding, spList.Title, ex);
                }
                else
                {
                    LogHelper.LogInfo(WSS.sErrorCreatedCTBindingFailed, listParentUrl, ex);
                }

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex),
                    ex.Message);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(destListWeb);
            }
        }

        /// <summary>
        /// Looks for a field by name starting at the parent of the given web, not the web itself,
        /// and climbs one parent at a time until a web's Fields contains it. Returns null once the
        /// root web has been passed without a match.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SPField GetSPFieldByInternalNameInParentSite(SPWeb web, string fieldName)
        {
            SPField field = null;
            SPWeb spWeb = web.ParentWeb;

            if (spWeb != null)
            {
                if (spWeb.Fields.ContainsField(fieldName))
                {
                    // GetFieldByInternalName is tried first; if it throws, the collection indexer
                    // with the same string is used as a second lookup.
                    try
                    {
                        field = spWeb.Fields.GetFieldByInternalName(fieldName);
                    }
                    catch
                    {
                        field = spWeb.Fields[fieldName];
                    }
                }
                else
                {
                    // Recursion continues with this parent web as the starting point, so the next
                    // check is on its own parent.
                    field = GetSPFieldByInternalNameInParentSite(spWeb, fieldName);
                }
            }

            return field;
        }

        /// <summary>
        /// Copies the Hidden and Required flags from each given SPFieldData onto the matching field
        /// links of one list content type, then saves the content type once. Failures are logged
        /// only; a failing field is skipped without stopping the others.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        private static void UpdateContentTypeFieldLinks(string webAbsoluteUrl, string listId, string contentTypeId, IEnumerable<ContentTypes.SPFieldData> fields)
        {
            SPWeb web = null;
            try
            {
                // The web opened here is disposed with its site in the finally block.
                web = SharePointUtils.OpenWebByUrl(webAbsoluteUrl);
                if (web == null)
                {
                    throw new InvalidOperationException(string.Format(
                        WSS.sSPWebPathWasNotFound, webAbsoluteUrl));
                }

                SPList spList = web.Lists.GetList(new Guid(listId), false);
                var contentType = spList.ContentTypes[contentTypeId];
                SPFieldCollection fieldCollection = contentType.Fields;
                var fieldLinksCollection = contentType.FieldLinks;
                // Fields not present in the content type by internal name, or for which GetField
                // returns null, are skipped.
                foreach (ContentTypes.SPFieldData localField in fields)
                {
                    if (!fieldCollection.ContainsField(localField.InternalName))
                    {
                        continue;
                    }

                    SPField field = fieldCollection.GetField(localField.InternalName);
                    if (field == null)
                    {
                        continue;
                    }

                    // Field links are keyed by the field's StaticName, which is used below instead
                    // of the supplied internal name.
                    string fieldInternalName = field.StaticName;
                    try
                    {
                        var fieldLink = fieldCollection[localField.Title];
                        // The condition reduces to: the field is not read-only and either is
                        // outside the hidden group or is not hidden. Example: a hidden field in
                        // the hidden group is left alone, while a hidden field in any other group
                        // is still updated.
                        if (!fieldLink.Group.Equals(WSS.sFieldXHidden) && !fieldLink.ReadOnlyField ||
                            fieldLink.Group.Equals(WSS.sFieldXHidden) && !fieldLink.ReadOnlyField && !fieldLink.Hidden)
                        {
                            // The existence check reads the list's content type again, but the
                            // flags are set through the field links of contentType, which is the
                            // object saved below.
                            if (spList.ContentTypes[contentTypeId].FieldLinks[fieldInternalName] != null)
                            {
                                var spFieldLink = fieldLinksCollection[fieldInternalName];
                                spFieldLink.Hidden = localField.Hidden;
                                spFieldLink.Required = localField.Required;
                            }
                        }
                    }
                    catch
                    {
                        //exception can raise due to missing field in content-type
                        continue;
                    }
                }

                // All flag changes are saved together; if this throws, none of them is kept and
                // the error is only logged.
                contentType.Update();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(WSS.sErrorApllyingChangesContentTypeOnWebList, contentTypeId, webAbsoluteUrl,
                    listId, ex);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(web);
            }
        }
    }
}
