/*
 * Runs one SharePoint operation chosen by a short command code and writes its JSON-serialized
 * result into a Label. Set matches the code case-insensitively and passes the raw request string
 * to one handler. Each handler deserializes its own request type with Json.Deserialize, picks the
 * target web (the context web, or one opened by ID or URL), does its work and returns an
 * SBBaseResponse subtype. A web that a handler opens is disposed in that handler's finally block
 * through DeployerHelper.DisposeWeb, while the SPContext web is left open. Exceptions are not
 * caught inside the handlers; Set turns them into a failed response that carries the message and
 * stack trace.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using System.Security;
using System.Security.Authentication;
using Microsoft.SharePoint.Administration;
using System.Globalization;
using System.IO;
using Microsoft.SharePoint.Utilities;
using Talnelio.O365.SandboxedContracts;

#endregion

namespace MiviNia
{
    public partial class RequestHandler
    {

        #region Public Methods
        /// <summary>
        /// Command-code entry point. The outcome is never returned: it is written as JSON into
        /// tbDescription.Text, and the caller reads it from there.
        /// </summary>
        public void Set(string command, string reqParam, Label tbDescription)
        {
            // A null or empty command leaves tbDescription.Text unchanged, so nothing is
            // serialized for it.
            if (string.IsNullOrEmpty(command))
            {
                return;
            }

            // resp stays null until a handler returns, so the catch blocks below have to be able
            // to create a response themselves.
            SBBaseResponse resp = null;
            try
            {

                // Each code is compared case-insensitively with the invariant culture, so "ud" and
                // "UD" both reach SystemUpdateSPFile.
                if (string.Compare(command, "UD", true, CultureInfo.InvariantCulture) == 0)
                { //update doc system props
                    resp = SystemUpdateSPFile(reqParam);
                }
                else if (string.Compare(command, "UDF", true, CultureInfo.InvariantCulture) == 0)
                { //update doc fields only
                    // UDF writes arbitrary field values and saves with SystemUpdate(false), while
                    // UD (above) overwrites author, editor and dates and lets the request choose
                    // the save method.
                    resp = UpdateSPFile(reqParam);
                }
                else if (string.Compare(command, "GV", true, CultureInfo.InvariantCulture) == 0)
                { //get versions
                    resp = GetItemVersions(reqParam);
                }
                else if (string.Compare(command, "GWM", true, CultureInfo.InvariantCulture) == 0)
                { //get web metadata
                    resp = GetWebMetadata(reqParam);
                }
                else if (string.Compare(command, "GR", true, CultureInfo.InvariantCulture) == 0)
                { //get resource strings
                    resp = GetStringResources(reqParam);
                }
                else if (string.Compare(command, "BI", true, CultureInfo.InvariantCulture) == 0)
                { //break permissions
                    resp = BreakInheritance(reqParam);
                }
                else if (string.Compare(command, "CL", true, CultureInfo.InvariantCulture) == 0)
                { //create list from temp
                    resp = CreateListFromTemplate(reqParam);
                }
                else if (string.Compare(command, "CP", true, CultureInfo.InvariantCulture) == 0)
                { //check access
                    resp = CheckPermissions(reqParam);
                }
                else if (string.Compare(command, "MI", true, CultureInfo.InvariantCulture) == 0)
                { //moderate item
                    resp = ModerateItem(reqParam);
                }
                else if (string.Compare(command, "GZP", true, CultureInfo.InvariantCulture) == 0)
                { //get zone info and progid for a file
                    resp = GetZoneInfoProgId(reqParam);
                }
                else if (string.Compare(command, "GSBV", true, CultureInfo.InvariantCulture) == 0)
                { //get SB version
                    resp = GetSBVersion();
                }
                else
                {
                    // An unknown code does not throw; it produces a failed response whose message
                    // names the code that was sent.
                    resp = new SBBaseResponse()
                    {
                        IsSuccess = false,
                        ErrorMessage = string.Format("Could not find the command '{0}' to execute in Sandboxed Solution. Please make sure that the command exists and that the solution file uploaded in the Solution Gallery is the latest one.", command)
                    };
                }

            }
            catch (Exception ex)
            {
                // When a handler throws, its assignment to resp never completes, so resp is null
                // here and a plain SBBaseResponse is created to carry the error.
                resp = resp ?? new SBBaseResponse();
                resp.IsSuccess = false;
                resp.ErrorMessage = ex.Message;
                resp.StackTrace = ex.StackTrace;
            }
            finally
            {
                //serialize the return value and set this into the Label control
                try
                {
                    // This runs in finally, so success responses and error responses go through
                    // the same serializer and end up in the same Label.
                    string strResponse = Json.Serialize(resp);
                    tbDescription.Text = strResponse;
                }
                catch (Exception ex)
                {
                    // If serialization fails, the same resp object, which may hold a success
                    // result, is switched to failure with the serialization error and serialized
                    // again. An exception from that second attempt leaves Set.
                    resp = resp ?? new SBBaseResponse();
                    resp.IsSuccess = false;
                    resp.ErrorMessage = ex.Message;
                    resp.StackTrace = ex.StackTrace;
                    string strResponse = Json.Serialize(resp);
                    tbDescription.Text = strResponse;
                }
            }

        }
        #endregion

        #region Private Methods

        #region Version Methods
        /// <summary>
        /// Needs no request data: it reports the static SBVersion.Version and
        /// SBVersion.MinorVersion values and always succeeds.
        /// </summary>
        private SBBaseResponse GetSBVersion()
        {
            SBVersionResponse getVersionResponse = new SBVersionResponse()
            {
                IsSuccess = true,
                Version = SBVersion.Version,
                MinorVersion = SBVersion.MinorVersion
            };

            return getVersionResponse;
        }
        #endregion

        #region Security Methods
        /// <summary>
        /// Returns a two-element array for the file at PageUrl: index 0 holds the vti_cachedzones
        /// property and index 1 holds vti_progid. An index stays null when the file has no such
        /// property.
        /// </summary>
        private SBBaseResponse GetZoneInfoProgId(string reqParam)
        {
            string serializedReq = reqParam;
            SBGetZoneInfoProgIdRequest request = Json.Deserialize<SBGetZoneInfoProgIdRequest>(serializedReq);
            bool disposeWeb = false;
            SPWeb spWeb = SPContext.Current.Web;

            try
            {
                string[] retString = new string[2];
                // A web is opened only when the requested ID differs from the context web.
                // disposeWeb records that case, so the finally block disposes only the web opened
                // here and never the SPContext web.
                if (spWeb.ID != request.WebId)
                {
                    spWeb = spWeb.Site.OpenWeb(request.WebId);
                    disposeWeb = true;
                }

                string url = request.PageUrl;
                SPFile file = spWeb.GetFile(url);
                if (file.Properties["vti_cachedzones"] != null)
                {
                    retString[0] = file.Properties["vti_cachedzones"].ToString();
                }
                if (file.Properties["vti_progid"] != null)
                {
                    retString[1] = file.Properties["vti_progid"].ToString();
                }

                SBGetZoneInfoProgIdResponse response = new SBGetZoneInfoProgIdResponse()
                {
                    IsSuccess = true,
                    retString = retString
                };
                return response;
            }
            finally
            {
                if (disposeWeb)
                    DeployerHelper.DisposeWeb(spWeb);
            }
        }

        /// <summary>
        /// Deserializes the request and returns a success response. web is taken from SPContext, so
        /// the finally comparison matches and nothing is disposed.
        /// </summary>
        private SBBaseResponse CheckPermissions(string reqParam)
        {
            string serializedReq = reqParam;
            SPCheckPermissionsRequest request = Json.Deserialize<SPCheckPermissionsRequest>(serializedReq);
            SPWeb web = SPContext.Current.Web;
            try
            {
                SPCheckPermissionsResponse getVersionResponse = new SPCheckPermissionsResponse()
                {
                    IsSuccess = true
                };

                return getVersionResponse;
            }
            finally
            {
                if (web != SPContext.Current.Web)
                    DeployerHelper.DisposeWeb(web);
            }
        }
        #endregion

        #region List Methods
        /// <summary>
        /// Creates a list on the web named by SiteUrl and returns the new list's GUID.
        /// </summary>
        private SBBaseResponse CreateListFromTemplate(string reqParam)
        {
            string serializedReq = reqParam;
            SBCreateListRequest request = Json.Deserialize<SBCreateListRequest>(serializedReq);
            bool disposeWeb = false;
            SPWeb web = SPContext.Current.Web;

            try
            {
                // The target web is chosen by comparing URL strings case-insensitively, not by ID.
                // A URL that differs only in form, such as a trailing slash, still makes the code
                // open a second web.
                if (string.Compare(web.Url, request.SiteUrl, true, CultureInfo.InvariantCulture) != 0)
                {
                    web = web.Site.OpenWeb(request.SiteUrl);
                    disposeWeb = true;
                }

                // Unsafe updates are enabled only around the creation call. The reset on the next
                // line runs only if CreateListFromTemplate returns normally.
                web.AllowUnsafeUpdates = true;
                Guid listGuid = DeployerHelper.CreateListFromTemplate(web, request.Title, request.Description, request.TemplateName);
                web.AllowUnsafeUpdates = false;
                SBCreateListResponse response = new SBCreateListResponse()
                {
                    IsSuccess = true,
                    ListGuid = listGuid
                };

                return response;
            }
            finally
            {
                if (disposeWeb)
                    DeployerHelper.DisposeWeb(web);
            }
        }
        #endregion

        #region Web Methods
        /// <summary>
        /// Reports the web's configuration number, its web template ID and name, and its regional
        /// time zone ID.
        /// </summary>
        private SBBaseResponse GetWebMetadata(string reqParam)
        {
            string serializedReq = reqParam;
            SBGetWebMetadataRequest request = Json.Deserialize<SBGetWebMetadataRequest>(serializedReq);
            bool disposeWeb = false;
            SPWeb web = SPContext.Current.Web;

            try
            {
                if (web.ID != request.WebId)
                {
                    web = web.Site.OpenWeb(request.WebId);
                    disposeWeb = true;
                }

                // Only the web's properties are read here; no changes are made, so
                // AllowUnsafeUpdates is not touched.
                SBGetWebMetadaResponse webMetadataResponse = new SBGetWebMetadaResponse()
                {
                    ConfiguationId = web.Configuration,
                    WebTemplateId = web.WebTemplateId,
                    WebTemplateName = web.WebTemplate,
                    TimeZone = web.RegionalSettings.TimeZone.ID,
                    IsSuccess = true
                };
                return webMetadataResponse;
            }
            finally
            {
                if (disposeWeb)
                    DeployerHelper.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Builds a two-level map: outer keys are LCIDs as decimal strings and inner maps go from
        /// resource key to the localized string. For Languages [1033, 1036] the result has keys
        /// "1033" and "1036", each holding 16 entries: 6 group strings and 10 role strings.
        /// </summary>
        private SBBaseResponse GetStringResources(string reqParam)
        {
            string serializedReq = reqParam;
            SBGetResourceStringsRequest request = Json.Deserialize<SBGetResourceStringsRequest>(serializedReq);
            int[] languages = request.Languages;

            Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();

            // A null Languages array throws here and Set reports it. A repeated LCID replaces the
            // earlier inner map because the indexer assignment is used, so the last one wins
            // without an error.
            foreach (int lcid in languages)
            {
                Dictionary<string, string> resources = new Dictionary<string, string>();
                result[lcid.ToString()] = resources;

                // CultureInfo.GetCultureInfo throws for an LCID that names no culture, which fails
                // the whole request rather than skipping that language.
                string defaultVisitorGroupName = SPResource.GetString(CultureInfo.GetCultureInfo(lcid), "DefaultVisitorGroupName");
                string defaultVisitorGroupDescription = SPResource.GetString(CultureInfo.GetCultureInfo(lcid), "DefaultVisitorGroupDescription");
                resources.Add("DefaultVisitorGroupName", defaultVisitorGroupName);
                resources.Add("DefaultVisitorGroupDescription", defaultVisitorGroupDescription);

                string defaultMemberGroupName = SPResource.GetString(CultureInfo.GetCultureInfo(lcid), "DefaultMemberGroupName");
                string defaultMemberGroupDescription = SPResource.GetString(CultureInfo.GetCultureInfo(lcid), "DefaultMemberGroupDescription");
                resources.Add("DefaultMemberGroupName", defaultMemberGroupName);
                resources.Add("DefaultMemberGroupDescription", defaultMemberGroupDescription);

                string defaultOwnerGroupName = SPResource.GetString(CultureInfo.GetCultureInfo(lcid), "DefaultOwnerGroupName");
                string defaultOwnerGroupDescription = SPResource.GetString(CultureInfo.GetCultureInfo(lcid), "DefaultOwnerGroupDescription");
                resources.Add("DefaultOwnerGroupName", defaultOwnerGroupName);
                resources.Add("DefaultOwnerGroupDescription", defaultOwnerGroupDescription);

                // These resource keys are looked up exactly as written. They are all distinct, so
                // the Add calls below cannot hit a duplicate key within one language.
                string[] roleNames = { "GuestTitle_V2UPGRADE", "GuestDesc_V2UPGRADE", "ReaderTitle_V2UPGRADE", "ReaderDesc_V2UPGRADE", "ContributorTitle_V2UPGRADE", "ContributorDescs_V2UPGRADE", "DesignerTitle_V2UPGRADE", "DesignerDesc_V2UPGRADE", "AdminTitle_V2UPGRADE", "AdminDesc_V2UPGRADE" };
                foreach (string roleName in roleNames)
                {
                    resources.Add(roleName, SPResource.GetString(CultureInfo.GetCultureInfo(lcid), roleName));
                }

            }


            SBGetResourceStringsResponse response = new SBGetResourceStringsResponse()
            {
                Resources = result,
                IsSuccess = true
            };

            return response;
        }
        #endregion

        #region Doc/Item Methods

        /// <summary>
        /// Overwrites system-managed fields of one item (editor, author, created and modified
        /// dates, taxonomy and business data fields, content type) and then saves it in the way
        /// UpdateType names.
        /// </summary>
        private SBBaseResponse SystemUpdateSPFile(string reqParam)
        {
            string serializedReq = reqParam;
            SBUpdateSystemPropsRequest request = Json.Deserialize<SBUpdateSystemPropsRequest>(serializedReq);
            bool disposeWeb = false;
            SPWeb web = SPContext.Current.Web;

            try
            {
                Guid webId = request.WebID;
                Guid listId = request.ListID;
                int docId = request.DocID;
                // DocID is used directly as the list item ID when the item is looked up by list.
                int itemId = docId;
                string authorID = request.AuthorID;
                string editorID = request.EditorID;
                long selectedDateCreated = request.DateCreated;
                long selectedDateModified = request.DateModified;
                string updateType = request.UpdateType;
                Dictionary<string, string> taxonomyFieldsWithValue = request.TaxonomyFieldsWithValue;
                SBModerationStatusType moderationStatus = request.ModerationStatus;
                string contentTypeId = request.ContentType;
                Dictionary<string, string> businessDataFieldsWithValue = request.BusinessDataFieldsWithValue;
                string modifiedDate = string.Empty;

                if (SPContext.Current.Web.ID != webId)
                {
                    web = SPContext.Current.Web.Site.OpenWeb(webId);
                    disposeWeb = true;
                }

                web.AllowUnsafeUpdates = true;
                SPListItem spItem;
                // DocUrl takes priority. Only when it is null or empty is the item found by ListID
                // and the item ID.
                if (string.IsNullOrEmpty(request.DocUrl))
                {
                    spItem = web.Lists[listId].GetItemById(itemId);
                }
                else
                {
                    spItem = web.GetListItem(request.DocUrl);
                }

                // Users are resolved against the context web, not the target web. A null result
                // leaves the matching Author or Editor field as it is.
                var spUserEditorValue = DeployerHelper.ResolveOrAddUserFromID(SPContext.Current.Web, editorID);
                var spUserAuthorValue = DeployerHelper.ResolveOrAddUserFromID(SPContext.Current.Web, authorID);

                // An exception from any taxonomy key or from the content type change is swallowed.
                // It also skips the remaining taxonomy keys and the content type step, and the
                // rest of the method still runs.
                try
                {
                    if (taxonomyFieldsWithValue != null && taxonomyFieldsWithValue.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> item in taxonomyFieldsWithValue)
                        {
                            spItem[item.Key] = item.Value;
                        }
                    }

                    if (!string.IsNullOrEmpty(contentTypeId))
                    {
                        // The list's ContentTypes collection is indexed with the request's
                        // ContentType string. Both ContentType and ContentTypeId are then set from
                        // the matched type.
                        SPContentType cType = web.Lists[listId].ContentTypes[contentTypeId];
                        spItem["ContentType"] = cType;
                        spItem["ContentTypeId"] = cType.Id;
                    }
                }
                catch
                {
                }

                if (spUserEditorValue != null)
                {
                    spItem[SPBuiltInFieldId.Editor] = spUserEditorValue;
                }
                if (spUserAuthorValue != null)
                {
                    spItem[SPBuiltInFieldId.Author] = spUserAuthorValue;
                }
                // -1 means leave the date alone. Any other value is taken as DateTime ticks in UTC
                // and converted to the web's regional time zone, so 12:00 UTC on a web at UTC+2 is
                // stored as 14:00.
                if (selectedDateCreated != -1)
                {
                    var dateCreated = new DateTime(selectedDateCreated, DateTimeKind.Utc);
                    spItem[SPBuiltInFieldId.Created] = web.RegionalSettings.TimeZone.UTCToLocalTime(dateCreated);
                }
                if (selectedDateModified != -1)
                {
                    var dateModified = new DateTime(selectedDateModified, DateTimeKind.Utc);
                    // The value returned to the caller is the converted local time, formatted with
                    // DateTime.ToString under the current culture. It stays empty when
                    // DateModified is -1.
                    modifiedDate = web.RegionalSettings.TimeZone.UTCToLocalTime(dateModified).ToString();
                    spItem[SPBuiltInFieldId.Modified] = web.RegionalSettings.TimeZone.UTCToLocalTime(dateModified);
                }

                // Any exception in this loop ends it silently and the save below still happens.
                // That includes a null dictionary, a missing field, or a field that is not an
                // SPBusinessDataField, where the as-cast yields null.
                try
                {
                    foreach (KeyValuePair<string, string> item in businessDataFieldsWithValue)
                    {
                        SPField field = web.Lists[listId].Fields[item.Key];
                        SPBusinessDataField dataField = field as SPBusinessDataField;

                        dataField.ParseAndSetValue(spItem, item.Value);
                        // After parsing, the value stored in the business data field is copied
                        // into its related field so that both hold the same value.
                        spItem[dataField.RelatedField] = spItem[field.Id];
                    }
                }
                catch
                {
                }

                // An empty UpdateType defaults to UpdateOverwriteVersion. A value other than the
                // three names below matches no branch, so the item is not saved, yet the response
                // is built the same way.
                if (string.IsNullOrEmpty(updateType))
                {
                    updateType = "UpdateOverwriteVersion";
                }

                if (updateType == "UpdateOverwriteVersion")
                {
                    spItem.UpdateOverwriteVersion();
                }
                else if (updateType == "Update")
                {
                    spItem.Update();
                }
                else if (updateType == "SystemUpdate")
                {
                    // SystemUpdate(false) saves without creating a new version, so the Editor and
                    // Modified values set above are kept as written.
                    spItem.SystemUpdate(false);
                }

                // IsSuccess is only reached when every step outside the two swallowing try blocks
                // completed.
                SBUpdateSystemPropsResponse response = new SBUpdateSystemPropsResponse() { IsSuccess = true, ModifiedDate = modifiedDate };

                return response;
            }
            finally
            {
                if (disposeWeb)
                    DeployerHelper.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Applies a dictionary of field values to one item, filtering them by a content type's
        /// fields when ContentType is among them, and always saves with SystemUpdate(false).
        /// </summary>
        private SBBaseResponse UpdateSPFile(string reqParam)
        {
            string serializedReq = reqParam;
            SBUpdatePropsRequest request = Json.Deserialize<SBUpdatePropsRequest>(serializedReq);
            bool disposeWeb = false;
            SPWeb web = SPContext.Current.Web;

            try
            {
                Guid webID = request.WebID;
                Guid listID = request.ListID;
                int docID = request.DocID;
                int itemId = docID;
                string updateType = request.UpdateType;

                Dictionary<string, object> itemProperties = request.ItemProperties;
                bool allDayEvent = request.AllDayEvent; //added for calendar all day event property
                Dictionary<string, long> dateTimeItemProperties = request.DateTimeItemProperties;
                Dictionary<string, object> userTypeProperties = request.UserTypeProperties;

                if (SPContext.Current.Web.ID != webID)
                {
                    web = SPContext.Current.Web.Site.OpenWeb(webID);
                    disposeWeb = true;
                }

                web.AllowUnsafeUpdates = true;
                SPListItem spItem;
                if (string.IsNullOrEmpty(request.DocUrl))
                {
                    spItem = web.Lists[listID].GetItemById(itemId);
                }
                else
                {
                    spItem = web.GetListItem(request.DocUrl);
                }
                SPFieldCollection fields = null;

                //convert Date fields to utc dates.
                foreach (KeyValuePair<string, long> fieldValue in dateTimeItemProperties)
                {
                    // The ticks are wrapped as DateTimeKind.Local with no time-zone shift and
                    // merged into itemProperties. If ItemProperties already holds the same key,
                    // Add throws and the request fails.
                    DateTime date = new DateTime(fieldValue.Value, DateTimeKind.Local);
                    itemProperties.Add(fieldValue.Key, date);
                }

                //get the list fields
                foreach (KeyValuePair<string, object> fieldValue in itemProperties)
                {
                    // Only the first ContentType key is handled. The list content type whose Name
                    // equals the value exactly (case-sensitive) supplies the field set used to
                    // filter the writes below. If no name matches, fields stays null and every
                    // value is written directly.
                    if (fieldValue.Key.Equals("ContentType"))
                    {
                        string contentTypeName = fieldValue.Value.ToString();

                        foreach (SPContentType cTypeItem in spItem.ParentList.ContentTypes)
                        {
                            if (cTypeItem.Name.Equals(contentTypeName))
                            {
                                fields = cTypeItem.Fields;
                                spItem["ContentTypeId"] = cTypeItem.Id;
                                break;
                            }
                        }

                        break;
                    }
                }//end of get the list field

                // Second pass: writes every key except ContentType, whose effect was already
                // applied through ContentTypeId.
                foreach (KeyValuePair<string, object> fieldValue in itemProperties)
                {
                    if (!fieldValue.Key.Equals("ContentType"))
                    {
                        // Without a content type match there is no filtering, so the item indexer
                        // receives the raw value for each key.
                        if (fields == null)
                        {
                            spItem[fieldValue.Key] = fieldValue.Value;
                        }
                        else
                        {
                            bool contains = false;

                            try
                            {
                                // Linear scan of the content type's fields by internal name.
                                // contains records whether the key belongs to the content type,
                                // which decides the handling after the loop.
                                for (int i = 0; i < fields.Count; i++)
                                {
                                    if (fields[i].InternalName == fieldValue.Key)
                                    {
                                        contains = true;
                                        // For all-day events EventDate is moved 10 hours later and
                                        // EndDate 10 hours earlier, so a 00:00 start becomes 10:00
                                        // and a 23:59 end becomes 13:59. Other keys are written
                                        // unchanged.
                                        if (allDayEvent) //this check is only to update all day events propoerly
                                        {
                                            if (fieldValue.Key == "EventDate")
                                            {
                                                DateTime date = (DateTime)fieldValue.Value;
                                                spItem[fieldValue.Key] = date.Add(new TimeSpan(0, 10, 0, 0, 0));
                                            }
                                            else if (fieldValue.Key == "EndDate")
                                            {
                                                DateTime date = (DateTime)fieldValue.Value;
                                                spItem[fieldValue.Key] = date.Subtract(new TimeSpan(0, 10, 0, 0, 0));
                                            }
                                            else
                                            {
                                                spItem[fieldValue.Key] = fieldValue.Value;
                                            }
                                        }
                                        else
                                        {
                                            try
                                            {
                                                //added this try catch for special field support .(URL filed,lookup,choice) 

                                                SPField field = spItem.Fields.GetFieldByInternalName(fieldValue.Key);
                                                // A URL field expects its value as a dictionary with
                                                // "Url" and "Description" entries. First throws if
                                                // an entry is missing, and the catch below then
                                                // writes the raw value instead.
                                                if (field.Type == SPFieldType.URL)
                                                {
                                                    string url = ((Dictionary<string, object>)fieldValue.Value).First(s => s.Key == "Url").Value != null ? ((Dictionary<string, object>)fieldValue.Value).First(s => s.Key == "Url").Value.ToString() : "";
                                                    string desc = ((Dictionary<string, object>)fieldValue.Value).First(s => s.Key == "Description").Value != null ? ((Dictionary<string, object>)fieldValue.Value).First(s => s.Key == "Description").Value.ToString() : "";

                                                    SPFieldUrlValue urlValue = new SPFieldUrlValue(url);
                                                    urlValue.Description = desc;

                                                    // An empty Url clears the field by writing null
                                                    // instead of an SPFieldUrlValue with no address.
                                                    spItem[fieldValue.Key] = string.IsNullOrEmpty(urlValue.Url) ? null : urlValue;
                                                }
                                                else
                                                {
                                                    spItem[fieldValue.Key] = fieldValue.Value;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                // Lookup, choice and other special types that fail
                                                // in the branch above fall back to the raw value
                                                // here.
                                                spItem[fieldValue.Key] = fieldValue.Value;
                                            }
                                        }
                                        break;
                                    }
                                }//end of for
                            }
                            catch (Exception ex)
                            {
                            }

                            // A key outside the content type still gets the all-day date shift.
                            // Otherwise it is written only when its value is non-null and its
                            // string form is empty.
                            if (!contains)
                            {
                                if (allDayEvent)
                                {
                                    if (fieldValue.Key == "EventDate")
                                    {
                                        DateTime date = (DateTime)fieldValue.Value;
                                        spItem[fieldValue.Key] = date.Add(new TimeSpan(0, 10, 0, 0, 0));
                                    }
                                    else if (fieldValue.Key == "EndDate")
                                    {
                                        DateTime date = (DateTime)fieldValue.Value;
                                        spItem[fieldValue.Key] = date.Subtract(new TimeSpan(0, 10, 0, 0, 0));
                                    }
                                    else
                                    {
                                        spItem[fieldValue.Key] = fieldValue.Value;
                                    }
                                }
                                else
                                {
                                    if (fieldValue.Value != null && string.IsNullOrEmpty(fieldValue.Value.ToString()))
                                    {
                                        spItem[fieldValue.Key] = fieldValue.Value;
                                    }
                                }
                            }
                        }
                    }
                }

                //update the _userType 
                foreach (KeyValuePair<string, object> fieldValue in userTypeProperties)
                {
                    // Each value is expected to be an ArrayList of user IDs. [5] becomes a single
                    // SPFieldUserValue with LookupId 5; [5, 7] becomes a two-entry collection. A
                    // non-ArrayList or empty list writes an empty collection, and a non-numeric ID
                    // makes int.Parse throw, failing the request.
                    SPFieldUserValueCollection users = new SPFieldUserValueCollection();

                    ArrayList userIds = fieldValue.Value as ArrayList;
                    if (userIds != null)
                    {
                        if (userIds.Count == 1)
                        {
                            spItem[fieldValue.Key] = new SPFieldUserValue() { LookupId = int.Parse(userIds[0].ToString()) };
                            continue;
                        }
                        else
                        {
                            foreach (object temp in userIds)
                            {
                                users.Add(new Microsoft.SharePoint.SPFieldUserValue() { LookupId = int.Parse(temp.ToString()) });
                            }
                        }
                    }

                    spItem[fieldValue.Key] = users;
                }

                // Values are saved without a new version and without replacing Modified or Editor
                // with the current user, whatever UpdateType says.
                spItem.SystemUpdate(false);

                SBUpdatePropsResponse response = new SBUpdatePropsResponse() { IsSuccess = true };
                return response;
            }
            finally
            {
                if (disposeWeb)
                    DeployerHelper.DisposeWeb(web);
            }

        }

        /// <summary>
        /// Resolves the item, the editor and the modified date, then hands them to the item-level
        /// ModerateItem overload when UpdateType is UpdateOverwriteVersion or empty. Other update
        /// types change nothing but still return success.
        /// </summary>
        private SBBaseResponse ModerateItem(string reqParam)
        {
            string serializedReq = reqParam;
            SBUpdateModerationStatusRequest request = Json.Deserialize<SBUpdateModerationStatusRequest>(serializedReq);
            bool disposeWeb = false;
            SPWeb web = SPContext.Current.Web;

            try
            {
                Guid webId = request.WebID;
                Guid listId = request.ListID;
                int docId = request.DocID;
                int itemId = docId;
                string authorID = request.AuthorID;
                string editorID = request.EditorID;
                long selectedDateCreated = request.DateCreated;
                long selectedDateModified = request.DateModified;
                string updateType = request.UpdateType;
                bool publish = request.Publish;
                // The request's ModerationStatus is mapped to SBModerationStatusType through its
                // string form. A name that SBModerationStatusType does not define makes Enum.Parse
                // throw.
                SBModerationStatusType status = (SBModerationStatusType)Enum.Parse(typeof(SBModerationStatusType), request.ModerationStatus.ToString());
                string moderationComments = request.ModerationComments;
                Dictionary<string, string> taxonomyFieldsWithValue = request.TaxonomyFieldsWithValue;

                if (SPContext.Current.Web.ID != webId)
                {
                    web = SPContext.Current.Web.Site.OpenWeb(webId);
                    disposeWeb = true;
                }

                web.AllowUnsafeUpdates = true;
                SPListItem spItem;
                if (string.IsNullOrEmpty(request.DocUrl))
                {
                    spItem = web.Lists[listId].GetItemById(itemId);
                }
                else
                {
                    spItem = web.GetListItem(request.DocUrl);
                }
                var spUserEditorValue = DeployerHelper.ResolveOrAddUserFromID(SPContext.Current.Web, editorID);
                // Stays default(DateTime) when DateModified is -1, and that default is passed on
                // unchanged.
                DateTime dateModifiedInLocale = default(DateTime);
                if (selectedDateModified != -1)
                {
                    var dateModified = new DateTime(selectedDateModified, DateTimeKind.Utc);
                    dateModifiedInLocale = web.RegionalSettings.TimeZone.UTCToLocalTime(dateModified);
                }

                if (string.IsNullOrEmpty(updateType))
                {
                    updateType = "UpdateOverwriteVersion";
                }

                if (updateType == "UpdateOverwriteVersion")
                {
                    // Passes DocUrl along with the item, so the overload receives both the
                    // resolved item and the URL it came from.
                    ModerateItem(spItem, request.DocUrl, publish, status, moderationComments, dateModifiedInLocale, spUserEditorValue, taxonomyFieldsWithValue);
                }

                SBUpdateModerationStatusResponse response = new SBUpdateModerationStatusResponse()
                {
                    IsSuccess = true
                };

                return response;
            }
            finally
            {
                if (disposeWeb)
                    DeployerHelper.DisposeWeb(web);
            }
        }

        /// <summary>
        /// Shorthand for the two-argument form with forcing turned off, so the versioning checks
        /// below apply.
        /// </summary>
        private void UpdateOverwriteVersion(SPListItem spItem)
        {
            UpdateOverwriteVersion(spItem, false);
        }

        /// <summary>
        /// Picks how a changed item is saved. In a versioned list that is not a document library, a
        /// Published item, or a Draft item whose moderation status is not Draft, uses
        /// SystemUpdate(false); other cases use UpdateInternal when ForceCheckout is on, else
        /// UpdateOverwriteVersion. Passing true skips the level checks.
        /// </summary>
        private void UpdateOverwriteVersion(SPListItem spItem, bool forceUsingUpdateOverwriteVersion)
        {
            bool updateWorkaround = false; 

            if (spItem.ParentList.BaseType != SPBaseType.DocumentLibrary && spItem.ParentList.EnableVersioning && !forceUsingUpdateOverwriteVersion)
            {
                switch (spItem.Level)
                {
                    // A checked-out item keeps updateWorkaround false, so it goes to the
                    // ForceCheckout or UpdateOverwriteVersion branch.
                    case SPFileLevel.Checkout:
                        break;
                    case SPFileLevel.Draft:
                        if (spItem.ModerationInformation == null)
                        {
                            // Without ModerationInformation the status is read from the
                            // _ModerationStatus field as a string and compared with the integer
                            // value of SPModerationStatusType.Draft written as a string.
                            string approvalVal = spItem["_ModerationStatus"].ToString();
                            if (string.Compare(approvalVal, ((int)SPModerationStatusType.Draft).ToString(), true, CultureInfo.InvariantCulture) == 0)
                            {
                                updateWorkaround = false;
                            }
                            else
                            {
                                updateWorkaround = true;
                            }
                        }
                        else if (spItem.ModerationInformation.Status == SPModerationStatusType.Draft)
                        {
                            break;
                        }
                        else
                        {
                            updateWorkaround = true;
                        }
                        break;
                    case SPFileLevel.Published:
                        updateWorkaround = true;
                        break;
                }
            }

            if (updateWorkaround)
            {
                spItem.SystemUpdate(false);
            }
            else
            {
                if (spItem.ParentList.ForceCheckout)
                {
                    UpdateInternal(spItem);
                }
                else
                {
                    spItem.UpdateOverwriteVersion();
                }
            }
        }

        /// <summary>
        /// The single save path used when the parent list forces checkout.
        /// </summary>
        private void UpdateInternal(SPListItem listItem)
        {
            listItem.SystemUpdate(false);
        }

        // Used to determine if item must be taken offline to update property.
        // This method should be in place of any call to SPListItem.File.CheckOut()
        private bool MustItemBeTakenOfflineForPropertyUpdate(SPListItem spItem)
        {
            // The check only applies when spItem.File is non-null; plain list items always yield
            // false.
            SPList parentList = spItem.ParentList;
            // only do the check if it's a document library
            if (spItem.File != null)
            {
                // true when the list uses moderation and the item is Approved, or when the list
                // uses minor versions and the file is at the Published level.
                if ((parentList.EnableModeration && spItem.ModerationInformation != null && spItem.ModerationInformation.Status == SPModerationStatusType.Approved) ||
                    (parentList.EnableMinorVersions && spItem.File.Level == SPFileLevel.Published))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Create a instance object of SPWeb by full URL str.
        /// </summary>
        /// <param name="strFullUrl">
        /// A full URL to create the object.
        /// </param>
        /// <returns>
        /// The instance object of SPWeb.
        /// </returns>
        private SPWeb CreateSPWebObject(string strFullUrl, SPUser userToBeImpersonated)
        {
            // Opens the web for a full URL: it builds an SPSite, opens the web at the URL's
            // server-relative path and, if that web does not exist, falls back to the
            // parameterless OpenWeb. The returned web has unsafe updates enabled, and the SPSite
            // created here is reachable only through its Site property.
            SPWeb spWeb = null;
            // Create the SPSite
            SPSite spSite = new SPSite(strFullUrl);

            spSite.AllowUnsafeUpdates = true;

            spWeb = spSite.OpenWeb(GetServerRelUrlFromFullUrl(strFullUrl));

            // Both lookups are followed by the same null and existence checks, so the method
            // either returns an existing web or throws.
            if (spWeb == null)
            {
                throw new NullReferenceException(string.Format("Web '{0}'", strFullUrl));
            }
            //No subweb indicate the url of SPSite is equal with the SPWeb.
            if (!spWeb.Exists)
            {
                spWeb = spSite.OpenWeb();
            }

            if (spWeb == null)
            {
                throw new NullReferenceException(string.Format("Web '{0}'", strFullUrl));
            }

            if (!spWeb.Exists)
            {
                throw new SPException(string.Format("The web does not exists - '{0}'", strFullUrl));
            }

            spWeb.AllowUnsafeUpdates = true;

            return spWeb;
        }

        private string GetServerRelUrlFromFullUrl(string strUrl)
        {
            // Get the first occurence of '//'. 
            int startIndex = strUrl.IndexOf("//");
            if (startIndex < 0 || startIndex == (strUrl.Length - 2))
            {
                throw new ArgumentException();
            }

            // The server url itself
            int endIndex = strUrl.IndexOf('/', startIndex + 2);
            if (endIndex < 0)
            {
                return "/";
            }

            string str = strUrl.Substring(endIndex);
            if (str.Length > 1 && str[str.Length - 1] == '/')
            {
                return str.Substring(0, str.Length - 1);
            }
            return str;
        }

        #endregion

        #region Security Methods
        /// <summary>
        /// Stops the target web from inheriting role definitions. CopyRoleDefinitions and
        /// KeepRoleAssignments are passed straight to RoleDefinitions.BreakInheritance.
        /// </summary>
        private SBBaseResponse BreakInheritance(string reqParam)
        {
            string serializedReq = reqParam;
            SBBreakInheritanceRequest request = Json.Deserialize<SBBreakInheritanceRequest>(serializedReq);
            bool copyRoleDefinitions = request.CopyRoleDefinitions;
            bool keepRoleAssignments = request.KeepRoleAssignments;
            Guid webId = request.WebID;

            bool disposeWeb = false;
            SPWeb web = SPContext.Current.Web;

            try
            {
                if (SPContext.Current.Web.ID != webId)
                {
                    web = SPContext.Current.Web.Site.OpenWeb(webId);
                    disposeWeb = true;
                }

                web.AllowUnsafeUpdates = true;
                web.RoleDefinitions.BreakInheritance(copyRoleDefinitions, keepRoleAssignments);
                SBBreakInheritanceResponse getVersionResponse = new SBBreakInheritanceResponse()
                {
                    IsSuccess = true
                };
                return getVersionResponse;

            }
            finally
            {
                if (disposeWeb)
                    DeployerHelper.DisposeWeb(web);
            }
        }
        #endregion

        #region Versionning Methods
        /// <summary>
        /// Returns the item's current field values as the first metadata entry. When the item has
        /// more than one version it also adds the version at StartIndex, and it always reports the
        /// total version count.
        /// </summary>
        private SBBaseResponse GetItemVersions(string reqParam)
        {
            string serializedReq = reqParam;
            SBGetItemVersionsRequest request = Json.Deserialize<SBGetItemVersionsRequest>(serializedReq);

            Guid webId = request.WebID;
            Guid listId = request.ListID;
            int itemId = request.ItemID;
            bool ntlmAuthentication = request.IsNTMLAuthentication;
            int startIndex = request.StartIndex;
            bool disposeWeb = false;
            SPWeb web = SPContext.Current.Web;
            try
            {
                if (SPContext.Current.Web.ID != webId)
                {
                    web = SPContext.Current.Web.Site.OpenWeb(webId);
                    disposeWeb = true;
                }

                SPList existingList = web.Lists[listId];
                SPListItem item = existingList.GetItemById(itemId);
                // This null check gives a specific message for a missing item; an exception from
                // GetItemById itself still reaches Set.
                if (item == null)
                {
                    throw new Exception("Item was null. Could not get versions.");
                }

                SBGetItemVersionsResponse getItemVersionsResponse = new SBGetItemVersionsResponse()
                {
                    ItemVersionsMetadata = new List<SBItemMetadata>()
                };

                Dictionary<string, object> Fields = new Dictionary<string, object>();
                // The flag only picks which DeployerHelper converter formats the current item's
                // field values.
                if (ntlmAuthentication)
                {
                    Fields = DeployerHelper.ConvertSPFieldValuesForDeployer(item);
                }
                else
                {
                    Fields = DeployerHelper.ConvertSPFieldValuesForDeployerWhenNTLMAuthIsFalse(item);
                }


                var itemMeta = new SBItemMetadata()
                {
                    Properties = Fields
                };

                getItemVersionsResponse.ItemVersionsMetadata.Add(itemMeta);

                // if the item has stored versions, add the field properties of the version at the start index
                SPListItemVersionCollection versions = item.Versions;
                // An out-of-range StartIndex throws in the comparison below, which is outside the
                // inner try, so the whole request fails rather than reporting a version error.
                if (versions.Count > 1)
                {
                    Dictionary<string, SPFileVersion> fileBasedVersionProperties = null;

                    // if the item is a file, gather the file-based properties.  This will be used to add
                    // a comment or file size to the version info if they are differing
                    if (item.File != null)
                    {
                        fileBasedVersionProperties = new Dictionary<string, SPFileVersion>();

                        // The file's own version at the same index is stored by its label so the
                        // list version below can take its size and check-in comment from it.
                        if (item.File.Versions.Count > startIndex)
                        {
                            fileBasedVersionProperties.Add(item.File.Versions[startIndex].VersionLabel, item.File.Versions[startIndex]);
                        }
                    }

                    // When the version at StartIndex has the same ID as the current _UIVersion, it
                    // would repeat the first entry, so only the current-item entry is returned.
                    if ((int)item["_UIVersion"] != item.Versions[startIndex].VersionId) //check for the same UI version
                    {
                        var tempItemMeta = new SBItemMetadata();

                        try
                        {
                            var teProps = DeployerHelper.ConvertSPFieldValuesForDeployer(item.Versions[startIndex]);

                            // check the file properties if the item to see if the size or version comments
                            //  between the file and underlying list item are different.  If they are, update
                            //  what will get in version metadata file.
                            if (item.File != null && fileBasedVersionProperties != null
                                && fileBasedVersionProperties.ContainsKey(item.Versions[startIndex].VersionLabel))
                            {
                                var fvItem = fileBasedVersionProperties[item.Versions[startIndex].VersionLabel];
                                long fvSize = 0;
                                try
                                {
                                    // The size comes from the "Size" property, falling back to
                                    // "vti_filesize" when "Size" is missing or not a number.
                                    fvSize = Convert.ToInt64(fvItem.Properties["Size"].ToString());
                                }
                                catch (Exception)
                                {
                                    fvSize = Convert.ToInt64(fvItem.Properties["vti_filesize"].ToString());
                                }

                                var fvComment = fvItem.CheckInComment;

                                // Only keys already present in the converted properties are
                                // overwritten, so no new keys are added to the version metadata.
                                if (teProps.ContainsKey("_CheckinComment"))
                                {
                                    teProps["_CheckinComment"] = fvComment;
                                }
                                if (teProps.ContainsKey("File_x0020_Size"))
                                {
                                    teProps["File_x0020_Size"] = fvSize;
                                }
                                if (teProps.ContainsKey("FileSizeDisplay"))
                                {
                                    teProps["FileSizeDisplay"] = fvSize;
                                }
                            }

                            tempItemMeta.Properties = teProps;

                            getItemVersionsResponse.ItemVersionsMetadata.Add(tempItemMeta);
                        }
                        catch (Exception ex)
                        {
                            // A failure while building the historical version is reported in
                            // ErrorMessage, but IsSuccess is still set to true below and the
                            // current-item entry is kept.
                            getItemVersionsResponse.ErrorMessage = ex.Message;
                            // Proceed on version errors, but report back
                        }
                    }
                }

                getItemVersionsResponse.IsSuccess = true;
                // TotalVersion counts every stored version, even though at most one historical
                // version is returned per call.
                getItemVersionsResponse.TotalVersion = item.Versions.Count;

                return getItemVersionsResponse;
            }
            finally
            {
                if (disposeWeb)
                   DeployerHelper.DisposeWeb(web);
            }
        }

        #endregion

        #endregion
    }
}
