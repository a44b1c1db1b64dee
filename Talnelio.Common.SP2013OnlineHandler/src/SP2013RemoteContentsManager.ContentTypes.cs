/*
 * Manages SharePoint Online content types through the client object model: adding or removing
 * field links on list and site content types, attaching a parent web's content type to a list,
 * deleting list content types, and creating site content types in bulk. Every public method builds
 * its own authenticated ClientContext from a URL, queues loads or changes, and sends them with
 * ExecuteQueryWithIncrementalRetry, so nothing reaches the server until that call runs. Field
 * names from the caller are matched against list fields in up to three forms: as given,
 * XML-encoded with lowercased hex escapes, and then with EncodeToInternalField applied. Content
 * types marked ReadOnly are unlocked before link changes and locked again afterwards. The
 * list-level and single-site methods log failures and return normally, while AddContentTypesToList
 * and AddContentTypesToSite rethrow them to service callers as FaultException.
 */
using System;
using System.Xml;
using System.Web;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Microsoft.SharePoint.Client;

using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.SP2013Online.Utils;
using ContentType = Microsoft.SharePoint.Client.ContentType;
 
namespace Talnelio.Common.SP2013OnlineHandler
{

	/// <summary>
    /// SP2013 Remote Contents Manager.
	/// </summary>
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        #region ISPContentsManager members
        /// <summary>
        /// Adds each named field that exists on the list as a field link on the list content type
        /// named contentTypeName, skipping names the content type already links or that match no
        /// list field. folderId is not read here. Any failure, including a strListName that is not
        /// a GUID, is logged and swallowed, so the caller gets no signal and links added before the
        /// failure stay in place.
        /// </summary>
        public void AddMissingPropertiesFieldToMappedCT(string siteUrl, string strListName, string contentTypeName, List<string> fieldsToBeAdded, string folderId = null)
        {
            // Lowercases each _xHHHH_ escape as a whole, so an encoded name such as
            // "Cost_x002A_Rate" becomes "Cost_x002a_Rate" before it is compared with list field
            // names.
            var rgx = new Regex(@"_x[A-Fa-f0-9]+_", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            try
            {
                ClientContext clientcontext = Admin.GetAuthenticatedClientContext(siteUrl);

                if (clientcontext.Web == null)
                {
                    throw new InvalidOperationException(string.Format("Web '{0}' was not found", siteUrl));
                }

                var web = clientcontext.Web;
                List list = web.Lists.GetById(new Guid(strListName));
                clientcontext.Load(list);
                // The list has to be loaded before its ContentTypes and Fields collections are
                // queued in the second round trip below.
                clientcontext.ExecuteQueryWithIncrementalRetry();

                if (list == null)
                {
                    throw new InvalidOperationException(string.Format("List '{0}' was not found", strListName));
                }

                var cttypes = list.ContentTypes;
                var fields = list.Fields;

                clientcontext.Load(cttypes);
                clientcontext.Load(fields);
                // Both collections are now loaded in memory, so the lookups in the loop are LINQ
                // over client-side data and need no extra requests.
                clientcontext.ExecuteQueryWithIncrementalRetry();

                if (cttypes.Count > 0)
                {
                    for (int i = 0; i < fieldsToBeAdded.Count; i++)
                    {
                        var strContentTypeField = fieldsToBeAdded[i];

                        // Found again on every pass, and always by exact, case-sensitive name.
                        var contenttype = cttypes.FirstOrDefault(ct => ct.Name == contentTypeName);
                        if (contenttype.FieldLinks.Contains(strContentTypeField))
                        {
                            continue;
                        }

                        //Check for field existence
                        if (!fields.Any(field => field.InternalName == strContentTypeField || field.Title == strContentTypeField))
                        {
                            //try to get field after conversion from XmlConvert.EncodeName
                            string encodedFieldName = XmlConvert.EncodeName(strContentTypeField);
                            encodedFieldName = rgx.Replace(encodedFieldName, m => m.ToString().ToLower());
                            if (!fields.Any(field => field.InternalName == encodedFieldName || field.Title == encodedFieldName))
                            {
                                //try to get field after conversion to internal name

                                encodedFieldName = EncodeToInternalField(encodedFieldName);
                                // If none of the three forms matches a field, the name is dropped
                                // without logging and the next name is tried.
                                if (!fields.Any(field => field.InternalName == encodedFieldName || field.Title == encodedFieldName))
                                {
                                    continue;
                                }
                                strContentTypeField = encodedFieldName;
                            }
                            else
                            {
                                strContentTypeField = encodedFieldName;
                            }
                        }

                        Microsoft.SharePoint.Client.Field addField;
                        try
                        {
                            // Picks the first field whose InternalName or Title matches. The catch
                            // falls back to a title lookup on the list.
                            addField = fields.FirstOrDefault(field => field.InternalName == strContentTypeField || field.Title == strContentTypeField);
                        }
                        catch
                        {
                            addField = list.Fields.GetByTitle(strContentTypeField);
                        }
                        if (addField != null)
                        {
                            // The original flag is kept so it can be put back after the change.
                            // Clearing it only on the client takes effect with the Update(false)
                            // call below.
                            bool isReadOnly = contenttype.ReadOnly;
                            if (isReadOnly)
                                contenttype.ReadOnly = false;

                            if (!contenttype.FieldLinks.Contains(addField.InternalName))
                            {
                                // Looks for an existing link whose field has the same Title as the
                                // field being added. Unless the new field is of type Computed,
                                // that link is deleted first, so the content type does not end up
                                // with two fields that share a display name. Only the first match
                                // is handled.
                                foreach (var fieldLink in contenttype.FieldLinks)
                                {
                                    try
                                    {
                                        if (fields.FirstOrDefault(field => field.InternalName == fieldLink.Name || field.Title == fieldLink.Name).Title.Equals(addField.Title))
                                        {
                                            if (!addField.TypeAsString.Equals("Computed"))
                                            {
                                                contenttype.FieldLinks.GetById(fieldLink.Id).DeleteObject();
                                                clientcontext.ExecuteQueryWithIncrementalRetry();
                                            }
                                            break;
                                        }
                                    }
                                    catch { }
                                }
                                FieldLinkCreationInformation fieldLinkCreationInformation = new FieldLinkCreationInformation();
                                fieldLinkCreationInformation.Field = addField;
                                contenttype.FieldLinks.Add(fieldLinkCreationInformation);
                                // Update(false) saves the change to this list content type only
                                // and does not push it to content types that inherit from it.
                                contenttype.Update(false);
                                clientcontext.ExecuteQueryWithIncrementalRetry();
                            }

                            // Read-only is restored with its own Update and round trip, whether or
                            // not a link was added.
                            if (isReadOnly)
                            {
                                contenttype.ReadOnly = true;
                                contenttype.Update(false);
                                clientcontext.ExecuteQueryWithIncrementalRetry();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine("Failed to add missing fields in mapped content type for site: '{0}' list: '{1}'", siteUrl, strListName, ex);
            }
        }

        /// <summary>
        /// Rewrites a name one character at a time in SharePoint's internal escape form. Space
        /// becomes _x0020_, '.' becomes _x002e_ and ':' becomes _x003a_, and every other character
        /// is copied unchanged. For example, "a.b c" becomes "a_x002e_b_x0020_c". Null or empty
        /// input returns null.
        /// </summary>
        private string EncodeToInternalField(string toEncode)
        {
            if (!string.IsNullOrEmpty(toEncode))
            {
                var builder = new StringBuilder();
                for (var i = 0; i < toEncode.Length; i++)
                {
                    var letter = toEncode[i];
                    // UrlEncodeUnicode is used only to sort the character: a space encodes to "+",
                    // '.' stays as ".", and ':' encodes to "%3a".
                    var encodedLetter = HttpUtility.UrlEncodeUnicode(letter.ToString());
                    if (encodedLetter == "+" || encodedLetter == " ")
                    {
                        builder.Append("_x0020_");
                    }
                    else if (encodedLetter == ".")
                    {
                        builder.Append("_x002e_");
                    }
                    else if (encodedLetter == "%3a")
                    {
                        builder.Append("_x003a_");
                    }
                    else
                    {
                        builder.Append(letter);
                    }
                }
                return builder.ToString();
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Removes the field links named in fieldsToBeRemoved from the list content type named
        /// contentTypeName, or from the list's first content type when no name is given. Names are
        /// resolved with the same three-form matching used when adding fields. Each name is handled
        /// in its own try block, so one failure skips only that field. Errors outside the loop are
        /// logged and swallowed.
        /// </summary>
        public void DeleteExtraFieldsFromDefaultCT(string siteUrl, string strListName, string contentTypeName, List<string> fieldsToBeRemoved)
        {

            var rgx = new Regex(@"_x[A-Fa-f0-9]+_", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            try
            {
                ClientContext clientcontext = Admin.GetAuthenticatedClientContext(siteUrl);

                if (clientcontext.Web == null)
                {
                    throw new InvalidOperationException(string.Format("Web '{0}' was not found", siteUrl));
                }

                var web = clientcontext.Web;
                List list = web.Lists.GetById(new Guid(strListName));

                if (list == null)
                {
                    throw new InvalidOperationException(string.Format("List '{0}' was not found", strListName));
                }
                clientcontext.Load(list);
                clientcontext.ExecuteQueryWithIncrementalRetry();

                var cttypes = list.ContentTypes;
                var fields = list.Fields;

                clientcontext.Load(cttypes);
                clientcontext.Load(fields);

                clientcontext.ExecuteQueryWithIncrementalRetry();
                if (cttypes.Count > 0)
                {
                    // The first entry in the list's ContentTypes collection is used when
                    // contentTypeName is null or empty.
                    if (String.IsNullOrEmpty(contentTypeName)) contentTypeName = cttypes[0].Name;
                    for (int i = 0; i < fieldsToBeRemoved.Count; i++)
                    {
                        try
                        {

                            var strContentTypeField = fieldsToBeRemoved[i];
                            //Check for field existence
                            if (!fields.Any(field => field.InternalName == strContentTypeField || field.Title == strContentTypeField))
                            {
                                //try to get field after conversion from XmlConvert.EncodeName
                                string encodedFieldName = XmlConvert.EncodeName(strContentTypeField);
                                encodedFieldName = rgx.Replace(encodedFieldName, m => m.ToString().ToLower());
                                if (!fields.Any(field => field.InternalName == encodedFieldName || field.Title == encodedFieldName))
                                {
                                    //try to get field after conversion to internal name

                                    encodedFieldName = EncodeToInternalField(encodedFieldName);
                                    if (!fields.Any(field => field.InternalName == encodedFieldName || field.Title == encodedFieldName))
                                    {
                                        continue;
                                    }
                                    strContentTypeField = encodedFieldName;
                                }
                                else
                                {
                                    strContentTypeField = encodedFieldName;
                                }
                            }

                            // Found again by exact name on each pass. The loaded collection is
                            // reused, so this adds no round trip.
                            var contenttype = cttypes.FirstOrDefault(ct => ct.Name == contentTypeName);

                            Microsoft.SharePoint.Client.Field delField;
                            try
                            {
                                // This only queues a lookup on the content type's Fields. A
                                // missing field surfaces when the query runs below, and the
                                // per-field catch then skips that name.
                                delField = contenttype.Fields.GetByInternalNameOrTitle(strContentTypeField);
                            }
                            catch
                            {
                                delField = contenttype.Fields.GetByTitle(strContentTypeField);
                            }

                            if (delField == null)
                            {
                                continue; //skip this
                            }

                            bool isReadOnly = contenttype.ReadOnly;
                            if (isReadOnly)
                                contenttype.ReadOnly = false;

                            // Only Id is loaded, because the field link is addressed by the
                            // field's GUID in the next step.
                            clientcontext.Load(delField, field => field.Id);
                            clientcontext.ExecuteQueryWithIncrementalRetry();

                            // Deleting the link removes the field from this content type only. The
                            // list column itself stays in place.
                            contenttype.FieldLinks.GetById(delField.Id).DeleteObject();
                            contenttype.Update(false);
                            clientcontext.ExecuteQueryWithIncrementalRetry();

                            // The original read-only state is restored after each removed field,
                            // not once at the end.
                            if (isReadOnly)
                            {
                                contenttype.ReadOnly = true;
                                contenttype.Update(false);
                                clientcontext.ExecuteQueryWithIncrementalRetry();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine("Failed to delete fields in content type for site: '{0}' list: '{1}'", siteUrl, strListName, ex);
            }
        }

        /// <summary>
        /// Thin wrapper that resolves the web and list and then hands the flag changes to
        /// SPSContentTypeUtils. Failures are logged and swallowed.
        /// </summary>
        public void UpdateReadOnlyAndSealedPropertyOfListContentType(string siteUrl, Guid listGuid, string contentTypeName, bool isReadOnly, bool isSealed)
        {
            try
            {
                ClientContext clientcontext = Admin.GetAuthenticatedClientContext(siteUrl);
                if (clientcontext.Web == null)
                {
                    throw new InvalidOperationException(string.Format("Web '{0}' was not found", siteUrl));
                }
                var web = clientcontext.Web;
                // GetById only creates a client-side reference, so the list is first looked up on
                // the server inside the helper call.
                List list = web.Lists.GetById(listGuid);
                if (list == null)
                {
                    throw new InvalidOperationException(string.Format("List '{0}' was not found", listGuid));
                }

                SPSContentTypeUtils.UpdateReadOnlyAndSealedPropertyofListContentType(clientcontext, list, contentTypeName, isReadOnly, isSealed);
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine("Failed to update readonly/sealed property of Content Type '{0}' in Site: '{1}'", contentTypeName, siteUrl, ex);
            }
        }
        /// <summary>
        /// Deletes each list content type whose ID string is in the given list, with one round trip
        /// per ID. The first failure stops the loop through the outer catch, and deletions already
        /// sent stay deleted.
        /// </summary>
        public void DeleteContentType(string siteUrl, Guid listGuid, List<string> extraContentTypesAddedOnNewlyCreatedList)
        {
            try
            {
                ClientContext clientcontext = Admin.GetAuthenticatedClientContext(siteUrl);

                if (clientcontext.Web == null)
                {
                    throw new InvalidOperationException(string.Format("Web '{0}' was not found", siteUrl));
                }
                var web = clientcontext.Web;

                List list = web.Lists.GetById(listGuid);

                if (list == null)
                {
                    throw new InvalidOperationException(string.Format("List '{0}' was not found", listGuid));
                }

                // Act
                foreach (string contentTypeId in extraContentTypesAddedOnNewlyCreatedList)
                {
                    list.ContentTypes.GetById(contentTypeId).DeleteObject();
                    clientcontext.ExecuteQueryWithIncrementalRetry();
                }
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine("Failed to delete ContentType from site: '{0}' list: '{1}'", siteUrl, listGuid, ex);
            }
        }

        /// <summary>
        /// Finds the content type parentContentTypeId on the web at contentTypeFoundUrl and
        /// attaches it to the list, then returns the list's copy as SPContentTypeData. That web is
        /// either listParentUrl itself or one of its ancestors. Unlike the list-level methods
        /// above, failures are logged and rethrown as a FaultException.
        /// </summary>
        public SPContentTypeData AddContentTypesToList(string parentContentTypeId, string listParentUrl, Guid listId, string contentTypeFoundUrl)
        {
            Web web = null;
            List list = null;
            ContentType contentType = null;
            ClientContext clientcontext = null;

            try
            {
                if (string.IsNullOrEmpty(listParentUrl))
                {
                    throw new ArgumentNullException("listParentUrl");
                }

                clientcontext = Admin.GetAuthenticatedClientContext(listParentUrl);

                web = clientcontext.Web;

                if (web == null)
                {
                    throw new InvalidOperationException(string.Format("Web '{0}' was not found", listParentUrl));
                }

                list = web.Lists.GetById(listId);

                if (list == null)
                {
                    throw new InvalidOperationException(string.Format("List '{0}' was not found", listId));
                }

                if (!string.IsNullOrEmpty(contentTypeFoundUrl))
                {
                    // The shortcut uses a case-insensitive comparison, but the walk below matches
                    // URLs exactly as given.
                    if (listParentUrl.ToLower() != contentTypeFoundUrl.ToLower())
                    {
                        string foundUrl = string.Empty;

                        Web tmpweb = web;
                        // Walks up the web hierarchy one parent at a time, with two round trips
                        // per step: one for the parent's Id and one for the opened web's Url. It
                        // stops at the first ancestor whose Url equals contentTypeFoundUrl. For
                        // example, starting from a web two levels below that URL, the loop runs
                        // twice.
                        while (foundUrl != contentTypeFoundUrl)
                        {
                            clientcontext.Load(tmpweb, a => a.ParentWeb.Id);
                            clientcontext.ExecuteQueryWithIncrementalRetry();

                            tmpweb = clientcontext.Site.OpenWebById(tmpweb.ParentWeb.Id);

                            clientcontext.Load(tmpweb, a => a.Url);
                            clientcontext.ExecuteQueryWithIncrementalRetry();
                            foundUrl = tmpweb.Url;

                            if (foundUrl == contentTypeFoundUrl)
                            {
                                contentType = tmpweb.ContentTypes.GetById(parentContentTypeId);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Used when the content type lives on the list's own web, either because
                        // contentTypeFoundUrl equals listParentUrl or because it is empty.
                        contentType = web.ContentTypes.GetById(parentContentTypeId);
                    }
                }
                else
                {
                    contentType = web.ContentTypes.GetById(parentContentTypeId);
                }

                if (contentType == null)
                {
                    throw new InvalidOperationException("Did not find content type with Id: " + parentContentTypeId);
                }

                clientcontext.Load(contentType);
                clientcontext.ExecuteQueryWithIncrementalRetry();

                // The flags are cleared only on the loaded client object before it is passed to
                // AddExistingContentType.
                if (contentType.ReadOnly)
                {
                    contentType.ReadOnly = false;
                }

                if (contentType.Sealed)
                {
                    contentType.Sealed = false;
                }

                // AddExistingContentType returns the list's own content type, which has a new ID
                // derived from the parent. It replaces the local reference so that the list copy
                // is loaded and converted below.
                contentType = list.ContentTypes.AddExistingContentType(contentType);
                list.Update();
                clientcontext.ExecuteQueryWithIncrementalRetry();

                clientcontext.Load(contentType);
                clientcontext.ExecuteQueryWithIncrementalRetry();

                try
                {
                    return SPSContentTypeUtils.CreateSPContentTypeDataFromSPContentType(clientcontext, contentType);
                }
                catch (Exception ex1)
                {
                    // The conversion error is logged with the content type name and then rethrown
                    // to the outer handler, which logs again and wraps it.
                    Logging.LogWriteLine("Failed to update data object for ContentType '{0}'", contentType.Name, ex1);
                    throw;
                }
            }
            catch (Exception ex)
            {
                // The log message is chosen by how far the method got. A null list means the
                // failure came before list lookup, and a null contentType means the content type
                // was not resolved. Title and Name are used only if they were loaded, because
                // reading an unloaded property throws.
                if (list == null)
                {
                    Logging.LogWriteLine("Failed to add ContentType to List (Id: '{0}')", listId.ToString(), ex);
                }
                else if (contentType == null)
                {
                    Logging.LogWriteLine("Failed to add ContentType to List '{0}'", list.IsPropertyAvailable("Title") ? list.Title : listId.ToString(), ex);
                }
                else
                {
                    Logging.LogWriteLine("Failed to add ContentType '{0}' to List '{1}'", contentType.IsPropertyAvailable("Name") ? contentType.Name : parentContentTypeId, list.IsPropertyAvailable("Title") ? list.Title : listId.ToString(), ex);
                }
                // The fault carries the original exception details so that service callers receive
                // them.
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
        }
        #endregion

        public Dictionary<string, string> AddedMissingProperties { get; set; }

        /// <summary>
        /// Creates a single site content type through the shared helper, passing this class's
        /// _renamedColumns map. Unlike the bulk method below, errors are not caught here and reach
        /// the caller directly.
        /// </summary>
        public ContentType AddContentTypeToSite(string siteUrl, SPContentTypeData ctdata)
        {
            // Validate
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new ArgumentOutOfRangeException("siteUrl");
            }

            // Init

            ClientContext clientcontext = Admin.GetAuthenticatedClientContext(siteUrl);
            if (clientcontext.Web == null)
            {
                throw new InvalidOperationException(string.Format("Web '{0}' was not found", siteUrl));
            }

            return SPSContentTypeUtils.AddContentTypeToSite(clientcontext, ctdata, _renamedColumns);
        }

        /// <summary>
        /// ISPContentsManager.AddContentTypesToSite implementation
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public CreateContentTypesResponse AddContentTypesToSite(CreateContentTypesRequest request)
        {
            try
            {
                if (string.IsNullOrEmpty(request.Url))
                {
                    throw new ArgumentOutOfRangeException("request.Url");
                }

                ClientContext clientcontext = Admin.GetAuthenticatedClientContext(request.Url);

                if (clientcontext.Web == null)
                {
                    throw new InvalidOperationException(string.Format("Web '{0}' was not found", request.Url));
                }

                //Init response
                var response = new CreateContentTypesResponse
                {
                    ContentTypes = new List<SPContentTypeData>(request.ContentTypes.Count),
                    ContentTypesMap = new Dictionary<string, string>(request.ContentTypes.Count),
                    FailedContentTypes = new Dictionary<string, string>(0)
                };

                // Create content type
                foreach (var ctdata in request.ContentTypes)
                {
                    try
                    {
                        // Modify request for parent content types
                        string parentIdFromMap;
                        // Parents must come before their children in request.ContentTypes. Once a
                        // parent with request ID "P1" is created as "P2", a later child whose
                        // ParentContentTypeId is "P1" is rewritten to "P2", so it derives from the
                        // newly created type. This changes the caller's ctdata object in place.
                        if (response.ContentTypesMap.Count > 0 &&
                            response.ContentTypesMap.TryGetValue(ctdata.ParentContentTypeId, out parentIdFromMap))
                        {
                            ctdata.ParentContentTypeId = parentIdFromMap;
                        }

                        // Add content type to site
                        ContentType contenttype = SPSContentTypeUtils.AddContentTypeToSite(clientcontext, ctdata, _renamedColumns);
                        response.ContentTypes.Add(SPSContentTypeUtils.CreateSPContentTypeDataFromSPContentType(clientcontext, contenttype));

                        if (ctdata.Fields != null && ctdata.Fields.Count > 0)
                        {
                            // After creation, field links that the request does not list are
                            // removed from the new site content type, which is looked up again by
                            // name.
                            RemoveExtraSiteContentTypeFields(request.Url, ctdata.Name, ctdata);
                        }

                        // A duplicate request ID makes Add throw after the content type was
                        // already created, so that entry is recorded as failed even though it
                        // exists on the site.
                        response.ContentTypesMap.Add(ctdata.Id, contenttype.Id.ToString());
                    }
                    catch (Exception ex)
                    {
                        // A second failure for the same name makes this Add throw inside the
                        // catch, which ends the whole call through the outer FaultException
                        // handler.
                        response.FailedContentTypes.Add(ctdata.Name, ex.Message);
                        Logging.LogWriteLine("Failed to add ContentType '{0}' to Site '{1}'", ctdata.Name, request.Url, ex);
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine("Failed to add ContentTypes to Site '{0}'", request.Url, ex);
                throw new System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail>(new System.ServiceModel.ExceptionDetail(ex), ex.Message);
            }
        }
        /// <summary>
        /// Remove extra content type fields
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="contentTypeName"></param>
        /// <param name="requestContentType"></param>
        public void RemoveExtraSiteContentTypeFields(string siteUrl, string contentTypeName, SPContentTypeData requestContentType)
        {
            // Set only when this method cleared ReadOnly, so a type that was not read-only is
            // never locked on the way out.
            bool readonly_temporarily_removed = false;
            try
            {
                ClientContext cc = Admin.GetAuthenticatedClientContext(siteUrl);
                if (cc.Web == null)
                {
                    throw new InvalidOperationException(string.Format("Web '{0}' was not found", siteUrl));
                }
                var web = cc.Web;
                ContentType contenttype = web.ContentTypes.GetByName(contentTypeName);
                if (contenttype == null)
                {
                    return;
                }
                cc.Load(contenttype);
                cc.Load(contenttype.Fields);
                cc.Load(contenttype.FieldLinks);
                cc.ExecuteQueryWithIncrementalRetry();
                // Both maps are keyed by InternalName with Title as the value. Two requested
                // fields that share an InternalName make Add throw, and the outer catch then ends
                // the method without removing anything.
                var fieldsFromRequest = new Dictionary<string, string>(requestContentType.Fields.Count);
                var fieldsFromSPSite = new Dictionary<string, string>(contenttype.Fields.Count);
                foreach (var field in requestContentType.Fields)
                {
                    fieldsFromRequest.Add(field.InternalName, field.Title);
                }
                foreach (Microsoft.SharePoint.Client.Field field in contenttype.Fields)
                {
                    fieldsFromSPSite.Add(field.InternalName, field.Title);
                }
                if (contenttype.ReadOnly)
                {
                    contenttype.ReadOnly = false;
                    readonly_temporarily_removed = true;
                }
                foreach (string list_field in fieldsFromSPSite.Keys)
                {
                    if (!fieldsFromRequest.ContainsKey(list_field))
                    {
                        try
                        {
                            // A site field whose Title matches any requested Title is kept even
                            // when its InternalName differs, which covers columns created under a
                            // different internal name.
                            if (fieldsFromRequest.ContainsValue(fieldsFromSPSite[list_field]))
                            {
                                continue;
                            }

                            // Loading the field here means a missing name throws at ExecuteQuery
                            // and is logged by the per-column catch.
                            var fld = contenttype.Fields.GetByInternalNameOrTitle(list_field);
                            cc.Load(fld);
                            cc.ExecuteQueryWithIncrementalRetry();

                            if (fld != null)
                            {
                                // Taken as a whole, this condition is true unless the field is
                                // both in the "_Hidden" group and ReadOnlyField. Only fields that
                                // meet both of those conditions keep their link.
                                if (string.Compare(fld.Group, "_Hidden") != 0 || ((!fld.Hidden) && (!fld.ReadOnlyField)) ||
                                    (string.Compare(fld.Group, "_Hidden") != 0 || (!fld.ReadOnlyField) ||
                                     ((string.Compare(fld.Group, "_Hidden") == 0) && (fld.Hidden) && (!fld.ReadOnlyField)) ||
                                     ((string.Compare(fld.Group, "_Hidden") == 0) && (!fld.ReadOnlyField))
                                    )
                                   )
                                {
                                    if (contenttype.FieldLinks.GetById(fld.Id) != null)
                                    {
                                        // Each deletion is saved straight away with Update(false),
                                        // so links removed before a later failure stay removed.
                                        contenttype.FieldLinks.GetById(fld.Id).DeleteObject();
                                        contenttype.Update(false);
                                        cc.ExecuteQueryWithIncrementalRetry();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.LogWriteLine("Failed to remove site columns fields for ContentType: '{0}' column: '{1}'", contentTypeName, list_field, ex);
                        }
                    }
                }
                // Read-only is restored once, after all columns have been processed. An exception
                // before this point leaves the content type unlocked.
                if (readonly_temporarily_removed)
                {
                    contenttype.ReadOnly = true;
                    contenttype.Update(false);
                    cc.ExecuteQueryWithIncrementalRetry();
                }
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine(
                    "Failed to add extra site columns fields in ContentType '{0}' for site: '{1}'", contentTypeName,
                    siteUrl, ex);
            }
        }
    }
}
