/*
 * Runs short command codes against SharePoint and writes each outcome as JSON into a Label. Set
 * picks a private handler by code and turns any exception a handler throws into a failed
 * SBBaseResponse. Most handlers deserialize their own JSON request type. When the request names a
 * web other than SPContext.Current.Web, they open that web and dispose it in a finally block; the
 * context web itself is never disposed. The handlers that write turn on AllowUnsafeUpdates on the
 * target web before saving. GetSBVersion reads no request data.
 */
namespace MiviNia
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Talnelio.O365.SandboxedContracts;
    using System.Web.UI.WebControls;
    using System.Collections;

    public partial class RequestHandler
    {
        /// <summary>
        /// Set method that accepts the command, input param string and output param string
        /// </summary>
        public void Set(string command, string reqParam, Label tbDescription)
        {
            // An empty or null command returns before the try block, so the label keeps its
            // previous text and no JSON is written.
            if (String.IsNullOrEmpty(command))
            {
                return;
            }

            // UD = UpateSystemDetails, 
            // UDF = UpdateSPFile, 
            // GV = GetItemVersions, 
            // GWM = GetWebMetadata, 
            // GR = GetStringResources, 
            // BI = BreakInheritance, 
            // CL = CreateListFromTemplate, 
            // CP = CheckPermissions, 
            // MI = ModerateItem, 
            // GZP = GetZoneInfoProgId, 
            // GSBV = GetSBVersion
            SBBaseResponse result = null;

            try
            {
                // Codes are compared case-insensitively with the invariant culture, so "gv" and
                // "GV" both reach GetItemVersions; the first matching branch wins.
                if (String.Compare(command, "UD", true, CultureInfo.InvariantCulture) == 0)
                {
                    // UD goes to SystemUpdateSPFile while UDF goes to UpdateSPFile; each
                    // deserializes a different request type from the same reqParam.
                    result = SystemUpdateSPFile(reqParam);
                }
                else if (String.Compare(command, "UDF", true, CultureInfo.InvariantCulture) == 0)
                {
                    result = UpdateSPFile(reqParam);
                }
                else if (String.Compare(command, "GV", true, CultureInfo.InvariantCulture) == 0)
                {
                    result = GetItemVersions(reqParam);
                }
                else if (String.Compare(command, "GWM", true, CultureInfo.InvariantCulture) == 0)
                {
                    result = GetWebMetadata(reqParam);
                }
                else if (String.Compare(command, "GR", true, CultureInfo.InvariantCulture) == 0)
                {
                    result = GetStringResources(reqParam);
                }
                else if (String.Compare(command, "BI", true, CultureInfo.InvariantCulture) == 0)
                {
                    result = BreakInheritance(reqParam);
                }
                else if (String.Compare(command, "CL", true, CultureInfo.InvariantCulture) == 0)
                {
                    result = CreateListFromTemplate(reqParam);
                }
                else if (String.Compare(command, "CP", true, CultureInfo.InvariantCulture) == 0)
                {
                    result = CheckPermissions(reqParam);
                }
                else if (String.Compare(command, "MI", true, CultureInfo.InvariantCulture) == 0)
                {
                    result = ModerateItem(reqParam);
                }
                else if (String.Compare(command, "GZP", true, CultureInfo.InvariantCulture) == 0)
                {
                    result = GetZoneInfoProgId(reqParam);
                }
                else if (String.Compare(command, "GSBV", true, CultureInfo.InvariantCulture) == 0)
                {
                    // GSBV is the only code that ignores reqParam.
                    result = GetSBVersion();
                }
                else
                {
                    // An unknown code produces a failed response naming the command instead of
                    // throwing.
                    result = new SBBaseResponse()
                    {
                        IsSuccess = false,
                        ErrorMessage = String.Format("Could not find the command '{0}' to execute in Sandboxed Solution. Please make sure that the command exists and that the solution file uploaded in the Solution Gallery is the latest one.", command)
                    };
                }
            }
            catch (Exception ex)
            {
                // result is still null when the handler itself threw, because the assignment never
                // completed, so a bare SBBaseResponse is created before the exception's message
                // and stack trace are copied in.
                result = result ?? new SBBaseResponse();
                result.IsSuccess = false;
                result.ErrorMessage = ex.Message;
                result.StackTrace = ex.StackTrace;
            }
            finally
            {
                try
                {
                    // Runs after a success, an unknown code or a caught exception alike, so once
                    // the try block is entered the label normally receives the serialized
                    // response.
                    string strReturn = Json.Serialize(result);
                    tbDescription.Text = strReturn;
                }
                catch (Exception ex)
                {
                    // If serialization or the label assignment throws, the same response object
                    // has its error fields replaced by this exception and serialization is tried
                    // once more; an exception from that second attempt leaves Set.
                    result = result ?? new SBBaseResponse();
                    result.IsSuccess = false;
                    result.ErrorMessage = ex.Message;
                    result.StackTrace = ex.StackTrace;
                    string strReturn = Json.Serialize(result);
                    tbDescription.Text = strReturn;
                }
            }
        }

        /// <summary>
        /// Copies the major and minor values from SBVersion into a successful response.
        /// </summary>
        private SBBaseResponse GetSBVersion()
        {
            SBVersionResponse result = new SBVersionResponse();
            result.IsSuccess = true;
            result.Version = SBVersion.Version;
            result.MinorVersion = SBVersion.MinorVersion;
            return result;
        }

        #region Permissions

        /// <summary>
        /// Reads two property-bag entries of the file at PageUrl in the web named by WebId. The
        /// returned array always has two slots: index 0 holds vti_cachedzones and index 1 holds
        /// vti_progid, and a property that is absent leaves its slot null.
        /// </summary>
        private SBBaseResponse GetZoneInfoProgId(string reqParam)
        {
            string reqStringParam = reqParam;
            SBGetZoneInfoProgIdRequest request = Json.Deserialize<SBGetZoneInfoProgIdRequest>(reqStringParam);

            bool webCreated = false;
            SPWeb tempWeb = SPContext.Current.Web;
            try
            {
                string[] strArrData = new string[2];
                // The request web is opened only when its ID differs from the context web;
                // webCreated records that, so the finally block disposes only a web this method
                // opened.
                if (tempWeb.ID != request.WebId)
                {
                    tempWeb = tempWeb.Site.OpenWeb(request.WebId);
                    webCreated = true;
                }
                string strFileUrl = request.PageUrl;
                SPFile spFile = tempWeb.GetFile(strFileUrl);
                if (spFile.Properties["vti_cachedzones"] != null)
                    strArrData[0] = spFile.Properties["vti_cachedzones"].ToString();
                if (spFile.Properties["vti_progid"] != null)
                    strArrData[1] = spFile.Properties["vti_progid"].ToString();
                return new SBGetZoneInfoProgIdResponse() { IsSuccess = true, retString = strArrData };
            }
            finally
            {
                if (webCreated)
                    DeployerHelper.DisposeWeb(tempWeb);
            }
        }

        /// <summary>
        /// Builds and returns a successful SPCheckPermissionsResponse. A malformed request string
        /// still throws during deserialization and is reported as a failure by Set.
        /// </summary>
        private SBBaseResponse CheckPermissions(string reqParam)
        {
            string reqStringParam = reqParam;
            SPCheckPermissionsRequest request = Json.Deserialize<SPCheckPermissionsRequest>(reqStringParam);

            SPWeb tempWeb = SPContext.Current.Web;
            try
            {
                SPCheckPermissionsResponse response = new SPCheckPermissionsResponse();
                response.IsSuccess = true;
                return response;
            }
            finally
            {
                if (tempWeb != SPContext.Current.Web)
                    DeployerHelper.DisposeWeb(tempWeb);
            }
        }

        #endregion

        #region List

        /// <summary>
        /// Creates a list in the web at SiteUrl from a template name and returns the new list's
        /// Guid. The target web is matched by comparing URLs case-insensitively rather than by ID,
        /// so a URL that differs only by a trailing slash counts as another web and leads to an
        /// OpenWeb call.
        /// </summary>
        private SBBaseResponse CreateListFromTemplate(string reqParam)
        {
            string reqStringParam = reqParam;
            SBCreateListRequest request = Json.Deserialize<SBCreateListRequest>(reqStringParam);

            bool webCreated = false;
            SPWeb tempWeb = SPContext.Current.Web;
            Guid listGuid;
            try
            {
                if (String.Compare(tempWeb.Url, request.SiteUrl, true, CultureInfo.InvariantCulture) != 0)
                {
                    tempWeb = tempWeb.Site.OpenWeb(request.SiteUrl);
                    webCreated = true;
                }

                // AllowUnsafeUpdates is switched on just for the template call and switched back
                // off once it returns.
                tempWeb.AllowUnsafeUpdates = true;
                listGuid = DeployerHelper.CreateListFromTemplate(tempWeb, request.Title, request.Description, request.TemplateName);
                tempWeb.AllowUnsafeUpdates = false;

                SBCreateListResponse response = new SBCreateListResponse();
                response.IsSuccess = true;
                response.ListGuid = listGuid;
                return response;
            }
            finally
            {
                if (webCreated)
                    DeployerHelper.DisposeWeb(tempWeb);
            }
        }

        #endregion

        #region Meta data

        /// <summary>
        /// Returns the configuration number, template ID and name, and the regional time zone ID of
        /// the web named by WebId, opening that web only when it is not the context web.
        /// </summary>
        private SBBaseResponse GetWebMetadata(string reqParam)
        {
            string reqStringParam = reqParam;
            SBGetWebMetadataRequest request = Json.Deserialize<SBGetWebMetadataRequest>(reqStringParam);

            bool webCreated = false;
            SPWeb tempWeb = SPContext.Current.Web;
            try
            {
                if (tempWeb.ID != request.WebId)
                {
                    tempWeb = tempWeb.Site.OpenWeb(request.WebId);
                    webCreated = true;
                }

                SBGetWebMetadaResponse response = new SBGetWebMetadaResponse()
                {
                    ConfiguationId = tempWeb.Configuration,
                    WebTemplateId = tempWeb.WebTemplateId,
                    WebTemplateName = tempWeb.WebTemplate,
                    TimeZone = tempWeb.RegionalSettings.TimeZone.ID
                };
                response.IsSuccess = true;

                return response;
            }
            finally
            {
                if (webCreated)
                    DeployerHelper.DisposeWeb(tempWeb);
            }
        }

        #endregion

        #region ResourceStrings

        /// <summary>
        /// Looks up resource strings for every requested language ID and returns them as a map from
        /// the language number's decimal string to a key-to-text map. Each language gets the same
        /// sixteen keys: six default group names and descriptions, then the ten keys in MOSSKeys.
        /// </summary>
        private SBBaseResponse GetStringResources(string reqParam)
        {
            string reqStringParam = reqParam;
            SBGetResourceStringsRequest request = Json.Deserialize<SBGetResourceStringsRequest>(reqStringParam);

            int[] langCols = request.Languages;
            Dictionary<string, Dictionary<string, string>> rsData = new Dictionary<string, Dictionary<string, string>>();
            // An empty Languages array yields an empty Resources map with success; a null array
            // throws here and Set reports it. CultureInfo.GetCultureInfo throws for an ID that
            // names no culture, which fails the whole request.
            foreach (int lang in langCols)
            {
                Dictionary<string, string> langStrings = new Dictionary<string, string>();
                // The outer map is written by indexer rather than Add, so a language repeated in
                // the request replaces its earlier entry instead of throwing; the inner map is
                // fresh on each pass, so its Add calls cannot collide.
                rsData[lang.ToString()] = langStrings;

                string defaultVisitorGrpName = Microsoft.SharePoint.SPResource.GetString(CultureInfo.GetCultureInfo(lang), "DefaultVisitorGroupName", new object[0]);
                string defaultVisitorGrpDesc = Microsoft.SharePoint.SPResource.GetString(CultureInfo.GetCultureInfo(lang), "DefaultVisitorGroupDescription", new object[0]);
                langStrings.Add("DefaultVisitorGroupName", defaultVisitorGrpName);
                langStrings.Add("DefaultVisitorGroupDescription", defaultVisitorGrpDesc);

                string defaultMemberGrpName = Microsoft.SharePoint.SPResource.GetString(CultureInfo.GetCultureInfo(lang), "DefaultMemberGroupName", new object[0]);
                string defaultMemberGrpDesc = Microsoft.SharePoint.SPResource.GetString(CultureInfo.GetCultureInfo(lang), "DefaultMemberGroupDescription", new object[0]);
                langStrings.Add("DefaultMemberGroupName", defaultMemberGrpName);
                langStrings.Add("DefaultMemberGroupDescription", defaultMemberGrpDesc);

                string defaultOwnerGrpName = Microsoft.SharePoint.SPResource.GetString(CultureInfo.GetCultureInfo(lang), "DefaultOwnerGroupName", new object[0]);
                string defaultOwnerGrpDesc = Microsoft.SharePoint.SPResource.GetString(CultureInfo.GetCultureInfo(lang), "DefaultOwnerGroupDescription", new object[0]);
                langStrings.Add("DefaultOwnerGroupName", defaultOwnerGrpName);
                langStrings.Add("DefaultOwnerGroupDescription", defaultOwnerGrpDesc);

                #region 读取MOSS原本的资源值
                string[] MOSSKeys = new string[10]{"GuestTitle_V2UPGRADE", "GuestDesc_V2UPGRADE",
                       "ReaderTitle_V2UPGRADE", "ReaderDesc_V2UPGRADE","ContributorTitle_V2UPGRADE",
                       "ContributorDescs_V2UPGRADE","DesignerTitle_V2UPGRADE","DesignerDesc_V2UPGRADE",
                       "AdminTitle_V2UPGRADE","AdminDesc_V2UPGRADE"};
                // Each key is fetched with the same culture as the group strings above and is
                // stored under its own name.
                foreach (string key in MOSSKeys) {
                    langStrings.Add(key, Microsoft.SharePoint.SPResource.GetString(CultureInfo.GetCultureInfo(lang), key, new object[0]));
                        }
                
               #endregion
            }

            SBGetResourceStringsResponse response = new SBGetResourceStringsResponse();
            response.Resources = rsData;
            response.IsSuccess = true;

            return response;
        }

        #endregion

        #region Documents

        /// <summary>
        /// Applies system values to one list item: taxonomy values, content type, author, editor,
        /// created and modified dates and business data fields. It then saves with the update
        /// method named in the request. The response echoes the created and modified dates as
        /// local-time strings, or empty strings when a date was sent as -1.
        /// </summary>
        private SBBaseResponse SystemUpdateSPFile(string reqParam)
        {
            string reqStringParam = reqParam;
            SBUpdateSystemPropsRequest request = Json.Deserialize<SBUpdateSystemPropsRequest>(reqStringParam);

            bool webCreated = false;
            SPWeb tempWeb = SPContext.Current.Web;

            Guid webId = request.WebID, listId = request.ListID;
            // listItemId is a copy of DocID; the item is looked up by ID only when DocUrl is
            // empty.
            int docId = request.DocID, listItemId = docId;
            string authorId = request.AuthorID, editorId = request.EditorID;
            long dateCreated = request.DateCreated, dateModified = request.DateModified;
            string updateType = request.UpdateType;
            Dictionary<string, string> taxonomyFieldsWithValue = request.TaxonomyFieldsWithValue;
            int moderationStatus = request.ModerationStatus;
            string contentType = request.ContentType;
            Dictionary<string, string> businessDataFieldsWithValue = request.BusinessDataFieldsWithValue;

            string strModifiedDate = string.Empty, strCreatedDate = string.Empty;

            try
            {
                if (SPContext.Current.Web.ID != webId)
                {
                    tempWeb = SPContext.Current.Web.Site.OpenWeb(webId);
                    webCreated = true;
                }

                tempWeb.AllowUnsafeUpdates = true;

                SPListItem spListItem;
                //If request pass the doc Url, we will use the Doc URL to get the ListItem we want to update bcause we can not get any info from APP that can stand for the current file, we we should be care about the source file's extension
                if (!string.IsNullOrEmpty(request.DocUrl))
                    spListItem = tempWeb.GetListItem(request.DocUrl);
                else
                    spListItem = tempWeb.Lists[listId].GetItemById(listItemId);

                // Users are resolved against the context web rather than tempWeb, and only a
                // non-null result is written to Author or Editor, so an unresolved ID leaves the
                // existing value in place.
                SPUser userDataFieldValueAuthor = DeployerHelper.ResolveOrAddUserFromID(SPContext.Current.Web, authorId);
                SPUser userDataFieldValueEditor = DeployerHelper.ResolveOrAddUserFromID(SPContext.Current.Web, editorId);

                //First manage the taxonomy fields, then set the ContentType field
                try
                {
                    // Exceptions from this block are swallowed: a failing taxonomy key stops the
                    // remaining pairs and also skips the content type step, while the request
                    // still reports success.
                    if (taxonomyFieldsWithValue != null && taxonomyFieldsWithValue.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> keyValPair in taxonomyFieldsWithValue)
                            spListItem[keyValPair.Key] = keyValPair.Value;
                    }
                    //ContentType filed
                    if (!string.IsNullOrEmpty(contentType))
                    {
                        //we should use fields from the ContentType to set value
                        SPContentType spContentType = tempWeb.Lists[listId].ContentTypes[contentType];
                        // Both the content type object and its Id are written; the type is looked
                        // up by name in the list's own content types, and an unknown name ends in
                        // the swallowed catch.
                        spListItem["ContentType"] = spContentType;
                        spListItem["ContentTypeId"] = spContentType.Id;
                    }
                }
                catch { }

                //Editor
                if (userDataFieldValueEditor != null)
                    spListItem[Microsoft.SharePoint.SPBuiltInFieldId.Editor] = userDataFieldValueEditor;

                //Author
                if (userDataFieldValueAuthor != null)
                    spListItem[Microsoft.SharePoint.SPBuiltInFieldId.Author] = userDataFieldValueAuthor;

                //Created
                if (dateCreated != -1)
                {
                    // DateCreated is a tick count read as UTC, with -1 meaning leave Created
                    // alone; the web's regional time zone converts it before storing, and the same
                    // local value is formatted with the current culture for the response.
                    DateTime createdDate = new DateTime(dateCreated, DateTimeKind.Utc);
                    strCreatedDate = tempWeb.RegionalSettings.TimeZone.UTCToLocalTime(createdDate).ToString();

                    spListItem[Microsoft.SharePoint.SPBuiltInFieldId.Created] = tempWeb.RegionalSettings.TimeZone.UTCToLocalTime(createdDate);
                }

                //Modified
                if (dateModified != -1)
                {
                    // Modified follows the same tick, -1 and time zone rules as Created.
                    DateTime modifiedDate = new DateTime(dateModified, DateTimeKind.Utc);
                    strModifiedDate = tempWeb.RegionalSettings.TimeZone.UTCToLocalTime(modifiedDate).ToString();

                    spListItem[Microsoft.SharePoint.SPBuiltInFieldId.Modified] = tempWeb.RegionalSettings.TimeZone.UTCToLocalTime(modifiedDate);
                }

                #region busdata

                // A null dictionary, a name that is not a business data field (the as-cast then
                // gives null), or a parse failure throws into the empty catch, which also abandons
                // the remaining pairs. For each field, the parsed value is read back through the
                // field's Title and copied into its RelatedField.
                try
                {
                    foreach (KeyValuePair<string, string> keyValPair in businessDataFieldsWithValue)
                    {
                        SPField spField = tempWeb.Lists[listId].Fields[keyValPair.Key];
                        SPBusinessDataField busField = spField as Microsoft.SharePoint.SPBusinessDataField;
                        busField.ParseAndSetValue(spListItem, keyValPair.Value);
                        spListItem[busField.RelatedField] = spListItem[spField.Title];
                    }
                }
                catch { }

                #endregion


                // A missing update type means UpdateOverwriteVersion. A value matching none of the
                // three names calls no save method, and the response still reports success.
                if (String.IsNullOrEmpty(updateType))
                    updateType = "UpdateOverwriteVersion";

                // what type of update should be done (Update, UpdateOverwriteVersion, SystemUpdate)
                if (updateType == "UpdateOverwriteVersion")
                {
                    spListItem.UpdateOverwriteVersion();
                }
                else if (updateType == "Update")
                {
                    spListItem.Update();
                }
                else if (updateType == "SystemUpdate")
                {
                    // SystemUpdate(false) saves without adding a new version.
                    spListItem.SystemUpdate(false);
                }

                SBUpdateSystemPropsResponse response = new SBUpdateSystemPropsResponse();
                response.IsSuccess = true;
                response.ModifiedDate = strModifiedDate;
                response.CreatedDate = strCreatedDate;
                return response;
            }
            finally
            {
                if (webCreated)
                    DeployerHelper.DisposeWeb(tempWeb);
            }
        }

        /// <summary>
        /// Writes named field values to one list item, optionally switching its content type first,
        /// then saves once with SystemUpdate(false). Values arrive in three dictionaries: general
        /// properties, dates as ticks, and user fields as lists of user IDs. The dates are merged
        /// into the general properties before anything is written. When a content type switch is
        /// found, fields of the new type are written as sent; other fields, outside all-day
        /// handling, skip null or empty values.
        /// </summary>
        private SBBaseResponse UpdateSPFile(string reqParam)
        {
            string reqStringParam = reqParam;
            SBUpdatePropsRequest request = Json.Deserialize<SBUpdatePropsRequest>(reqStringParam);

            bool webCreated = false;
            SPWeb tempWeb = SPContext.Current.Web;

            Guid webId = request.WebID, listId = request.ListID;
            int docId = request.DocID, listItemId = docId;
            string updateType = request.UpdateType;
            Dictionary<string, object> itemProperties = request.ItemProperties;
            bool allDayEvent = request.AllDayEvent;
            Dictionary<string, long> dateTimeItemProperties = request.DateTimeItemProperties;
            Dictionary<string, object> userTypeProperties = request.UserTypeProperties;

            try
            {
                if (SPContext.Current.Web.ID != webId)
                {
                    tempWeb = SPContext.Current.Web.Site.OpenWeb(webId);
                    webCreated = true;
                }

                tempWeb.AllowUnsafeUpdates = true;

                SPListItem spListItem;
                //If request pass the doc Url, we will use the Doc URL to get the ListItem we want to update bcause we can not get any info from APP that can stand for the current file, we we should be care about the source file's extension
                if (!string.IsNullOrEmpty(request.DocUrl))
                    spListItem = tempWeb.GetListItem(request.DocUrl);
                else
                    spListItem = tempWeb.Lists[listId].GetItemById(listItemId);

                SPFieldCollection newContentTypeFields = null;

                //The origin data type of the DateTimeItemProperties is Long, so we should convert it back.
                foreach (var keyValuePair in dateTimeItemProperties)
                {
                    // Ticks are read as local time with no time zone conversion, unlike the UTC
                    // handling in SystemUpdateSPFile. A key present in both dictionaries makes Add
                    // throw, failing the request before any field is written.
                    DateTime newVal = new DateTime(keyValuePair.Value, DateTimeKind.Local);
                    itemProperties.Add(keyValuePair.Key, newVal);

                }

                #region Save the properties

                // The first pass only looks for a ContentType entry. Its value is matched
                // case-sensitively against the names of the parent list's content types; on a
                // match the ContentTypeId is set and that type's fields are kept for the second
                // pass, and with no match newContentTypeFields stays null.
                foreach (var keyValPair in itemProperties)
                {
                    //Special dealing about the content type.
                    if (keyValPair.Key.Equals("ContentType"))
                    {
                        //Get the specific content type.
                        string contentTypeName = keyValPair.Value.ToString();
                        foreach (Microsoft.SharePoint.SPContentType ct in spListItem.ParentList.ContentTypes)
                        {
                            if (!ct.Name.Equals(contentTypeName))
                                continue;
                            else
                            {
                                //Prepare New content type fields if the content type found
                                newContentTypeFields = ct.Fields;
                                //Set the specific item's content type
                                spListItem["ContentTypeId"] = ct.Id;
                                break;
                            }
                        }
                        // Scanning stops after the ContentType entry whether or not a matching
                        // type was found.
                        break;
                    }
                }

                // The second pass writes every other entry; without a new content type each value
                // is assigned as is, null included.
                foreach (var keyValPair in itemProperties)
                {
                    if (keyValPair.Key.Equals("ContentType"))
                        continue;
                    else
                    {
                        //If the new content type not set, just save the properties, will cause errors when the field is from other content type.
                        if (newContentTypeFields == null)
                            spListItem[keyValPair.Key] = keyValPair.Value;
                        else
                        {
                            // isFieldName is set as soon as the key matches an internal name in
                            // the new content type, before the value is written; an exception
                            // during that write is swallowed, and because the flag is already true
                            // the fallback below is not tried.
                            bool isFieldName = false;

                            try
                            {
                                //Check the field is in the new content type, if it is, save it, 
                                for (int i = 0; i < newContentTypeFields.Count; i++)
                                {

                                    if (newContentTypeFields[i].InternalName == keyValPair.Key)
                                    {
                                        //If the field is one of the new content type, just save it. because the file has no big change in forms between Document, Document Set and others.
                                        isFieldName = true;
                                        //206 Error on All-Day Events: StartTime and EndTime were Stored on Server end-user Time Zone.
                                        if (allDayEvent)
                                        {
                                            // For all-day events the start moves forward and the
                                            // end moves back by ten hours, so a start at 00:00 is
                                            // stored as 10:00 and an end at 23:59 as 13:59. The
                                            // cast needs a DateTime, such as the values merged
                                            // from the tick dictionary.
                                            if (keyValPair.Key == "EventDate")
                                            {
                                                DateTime propValue = (DateTime)keyValPair.Value;
                                                spListItem[keyValPair.Key] = propValue.Add(new TimeSpan(0, 10, 0, 0));
                                            }
                                            else if (keyValPair.Key == "EndDate")
                                            {
                                                DateTime propValue = (DateTime)keyValPair.Value;
                                                spListItem[keyValPair.Key] = propValue.Subtract(new TimeSpan(0, 10, 0, 0));
                                            }
                                            else
                                                spListItem[keyValPair.Key] = keyValPair.Value;
                                        }
                                        else
                                            spListItem[keyValPair.Key] = keyValPair.Value;

                                        break;
                                    }
                                }
                            }
                            catch (Exception ce) { }
                            //If the item field is not id new content type.
                            if (!isFieldName)
                            {
                                //For the all day events special field
                                if (allDayEvent)
                                {
                                    // Same ten-hour shift for fields outside the new content type;
                                    // here a value that is not a DateTime makes the cast throw out
                                    // of the method.
                                    if (keyValPair.Key == "EventDate")
                                    {
                                        DateTime propValue = (DateTime)keyValPair.Value;
                                        spListItem[keyValPair.Key] = propValue.Add(new TimeSpan(0, 10, 0, 0));
                                    }
                                    else if (keyValPair.Key == "EndDate")
                                    {
                                        DateTime propValue = (DateTime)keyValPair.Value;
                                        spListItem[keyValPair.Key] = propValue.Subtract(new TimeSpan(0, 10, 0, 0));
                                    }
                                    else
                                        spListItem[keyValPair.Key] = keyValPair.Value;
                                }
                                //If the field value not null and string value not null, we can set the field value to the source item, 
                                //else if we set the null value to the item, and field can not accept this null value, the task will be failed, 
                                //so we just force to skip the set operation, the field will be set the default value.
                                else
                                {
                                    if (keyValPair.Value != null && !string.IsNullOrEmpty(keyValPair.Value.ToString()))
                                        spListItem[keyValPair.Key] = keyValPair.Value;
                                }
                            }
                        }
                    }
                }

                #endregion


                // Each user field value is expected as an ArrayList of IDs. One ID writes a single
                // SPFieldUserValue, while zero or several write a collection. A value that is not
                // an ArrayList, null included, writes an empty collection, and a non-numeric ID
                // makes int.Parse throw.
                foreach (var keyValPair in userTypeProperties)
                {
                    SPFieldUserValueCollection fieldValues = new SPFieldUserValueCollection();
                    ArrayList userIds = keyValPair.Value as ArrayList;
                    if (userIds != null)
                    {
                        if (userIds.Count == 1)
                        {
                            spListItem[keyValPair.Key] = new SPFieldUserValue() { LookupId = int.Parse(userIds[0].ToString()) };

                            continue;
                        }
                        else
                        {
                            foreach (var id in userIds)
                                fieldValues.Add(new SPFieldUserValue() { LookupId = int.Parse(id.ToString()) });
                        }
                    }

                    spListItem[keyValPair.Key] = fieldValues;
                }

                // All writes are saved in one SystemUpdate(false), which does not add a version.
                spListItem.SystemUpdate(false);

                SBUpdatePropsResponse response = new SBUpdatePropsResponse();
                response.IsSuccess = true;
                return response;
            }
            finally
            {
                if (webCreated)
                    DeployerHelper.DisposeWeb(tempWeb);
            }
        }

        /// <summary>
        /// Resolves the target item and editor and converts the modified ticks, then passes them
        /// with the publish flag, moderation status, comments and taxonomy values to the item-level
        /// ModerateItem overload. This only happens when the update type is empty or
        /// UpdateOverwriteVersion; any other type returns success without touching the item.
        /// </summary>
        private SBBaseResponse ModerateItem(string reqParam)
        {
            string reqStringParam = reqParam;
            SBUpdateModerationStatusRequest request = Json.Deserialize<SBUpdateModerationStatusRequest>(reqStringParam);

            bool webCreated = false;
            SPWeb tempWeb = SPContext.Current.Web;

            Guid webId = request.WebID, listId = request.ListID;
            int docId = request.DocID, listItemId = docId;
            string authorId = request.AuthorID, editorId = request.EditorID;
            long dateCreated = request.DateCreated, dateModified = request.DateModified;
            string updateType = request.UpdateType;
            bool publish = request.Publish;
            // The status number is turned into text and parsed into SBModerationStatusType;
            // Enum.Parse accepts any numeric string, so a number with no named member is kept
            // rather than rejected.
            SBModerationStatusType moderationStatus = (SBModerationStatusType)Enum.Parse(typeof(SBModerationStatusType), request.ModerationStatus.ToString());
            string moderationComments = request.ModerationComments;
            Dictionary<string, string> taxonomyFieldsWithValue = request.TaxonomyFieldsWithValue;

            try
            {
                if (SPContext.Current.Web.ID != webId)
                {
                    tempWeb = SPContext.Current.Web.Site.OpenWeb(webId);
                    webCreated = true;
                }

                tempWeb.AllowUnsafeUpdates = true;

                SPListItem spListItem;
                //If request pass the doc Url, we will use the Doc URL to get the ListItem we want to update bcause we can not get any info from APP that can stand for the current file, we we should be care about the source file's extension
                if (!string.IsNullOrEmpty(request.DocUrl))
                    spListItem = tempWeb.GetListItem(request.DocUrl);
                else
                    spListItem = tempWeb.Lists[listId].GetItemById(listItemId);

                SPUser editor = DeployerHelper.ResolveOrAddUserFromID(SPContext.Current.Web, editorId);

                // With dateModified at -1 the value stays default(DateTime), and the overload
                // receives it unchanged.
                DateTime modifiedDate = new DateTime();
                if (dateModified != -1)
                {
                    DateTime modifiedTime = new DateTime(dateModified, DateTimeKind.Utc);
                    modifiedDate = tempWeb.RegionalSettings.TimeZone.UTCToLocalTime(modifiedTime);
                }

                if (String.IsNullOrEmpty(updateType))
                    updateType = "UpdateOverwriteVersion";

                // what type of update should be done (Update, UpdateOverwriteVersion, SystemUpdate)
                if (updateType == "UpdateOverwriteVersion")
                {
                    ModerateItem(spListItem, request.DocUrl, publish, moderationStatus, moderationComments, modifiedDate, editor, taxonomyFieldsWithValue);
                }

                SBUpdateModerationStatusResponse response = new SBUpdateModerationStatusResponse();
                response.IsSuccess = true;
                return response;
            }
            finally
            {
                if (webCreated)
                    DeployerHelper.DisposeWeb(tempWeb);
            }
        }

        private void UpdateOverwriteVersion(SPListItem spItem)
        {
            UpdateOverwriteVersion(spItem, false);
        }

        /// <summary>
        /// Chooses how to save. For a versioned list that is not a document library, and unless
        /// forced, a published item not in Draft status or any item at draft level uses
        /// SystemUpdate(false). Everything else, including checked-out items and document
        /// libraries, uses UpdateOverwriteVersion, or SystemUpdate through UpdateInternal when the
        /// list forces check-out.
        /// </summary>
        private void UpdateOverwriteVersion(SPListItem spItem, bool forceUsingUpdateOverwriteVersion)
        {
            bool updateCore = false;

            if (spItem.ParentList.BaseType != SPBaseType.DocumentLibrary && spItem.ParentList.EnableVersioning && !forceUsingUpdateOverwriteVersion)
            {
                switch (spItem.Level)
                {
                    case SPFileLevel.Published:

                        // Without ModerationInformation, the raw _ModerationStatus value is
                        // compared as text with the number of the Draft status.
                        if (spItem.ModerationInformation == null)
                        {
                            if (String.Compare(spItem["_ModerationStatus"].ToString(), ((int)SPModerationStatusType.Draft).ToString(), true, CultureInfo.InvariantCulture) == 0)
                                updateCore = false;
                            else
                                updateCore = true;
                        }
                        else
                        {
                            if (spItem.ModerationInformation.Status != SPModerationStatusType.Draft)
                                updateCore = true;
                        }

                        break;
                    case SPFileLevel.Draft:

                        updateCore = true;

                        break;
                    // Checked-out and any other levels leave updateCore false.
                    case SPFileLevel.Checkout:
                    default:
                        break;
                }
            }

            if (updateCore)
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
                    spItem.UpdateOverwriteVersion();
            }
        }

        /// <summary>
        /// Saves with SystemUpdate(false); UpdateOverwriteVersion sends force-checkout lists here.
        /// </summary>
        private void UpdateInternal(SPListItem listItem)
        {
            listItem.SystemUpdate(false);
        }

        /// <summary>
        /// Determines if opening and updating a file might be necessary
        /// Depends on the status and saved status of the file
        /// </summary>
        /// <param name="spItem"></param>
        /// <returns></returns>
        private bool MustItemBeTakenOfflineForPropertyUpdate(SPListItem spItem)
        {
            SPList spList = spItem.ParentList;

            // The nested negations reduce to this: true only when the item has a file and either
            // moderation is on and the item is Approved, or minor versions are on and the file is
            // at Draft level.
            if (!((spItem.File == null) ||
                (((!spList.EnableModeration) ||
                 ((spItem.ModerationInformation == null) ||
                  (spItem.ModerationInformation.Status != SPModerationStatusType.Approved))) &&
                 ((!spList.EnableMinorVersions) ||
                  (spItem.File.Level != SPFileLevel.Draft))))
               )
                return true;

            return false;
        }

        /// <summary>
        /// Opens an SPSite for the full URL, then the web at its server-relative path. If that web
        /// does not exist it falls back to the parameterless site.OpenWeb(), and it throws when no
        /// existing web is found after that. Unsafe updates are enabled on both site and web, and
        /// the SPSite created here is still open when the method returns.
        /// </summary>
        private SPWeb CreateSPWebObject(string strFullUrl, SPUser userToBeImpersonated)
        {
            SPWeb web = null;
            SPSite site = new SPSite(strFullUrl);
            site.AllowUnsafeUpdates = true;
            web = site.OpenWeb(GetServerRelUrlFromFullUrl(strFullUrl));

            if (web == null)
                throw new System.NullReferenceException(string.Format("Web '{0}'", strFullUrl));

            if (!web.Exists)
                web = site.OpenWeb();

            if (web == null)
                throw new System.NullReferenceException(string.Format("Web '{0}'", strFullUrl));

            if (!web.Exists)
                throw new Microsoft.SharePoint.SPException(string.Format("The web does not exists - '{0}'", strFullUrl));

            web.AllowUnsafeUpdates = true;

            return web;
        }

        private string GetServerRelUrlFromFullUrl(string strUrl)
        {
            int slashSlashLocation = strUrl.IndexOf("//");
            if (slashSlashLocation < 0 || slashSlashLocation == strUrl.Length - 2)
            {
                throw new System.ArgumentException();
            }

            int slashLocation = strUrl.IndexOf('/', slashSlashLocation + 2);
            if (slashLocation < 0)
            {
                return "/";
            }

            string serverRelativeUrl = strUrl.Substring(slashLocation);
            if (serverRelativeUrl.Length > 1 && serverRelativeUrl[serverRelativeUrl.Length - 1] == '/')
            {
                return serverRelativeUrl.Substring(0, serverRelativeUrl.Length - 1);
            }

            return serverRelativeUrl;
        }

        #endregion

        #region Item Permissions

        /// <summary>
        /// Breaks role definition inheritance on the web named by WebID, not on a list or item,
        /// passing the two request flags straight to RoleDefinitions.BreakInheritance.
        /// </summary>
        private SBBaseResponse BreakInheritance(string reqParam)
        {
            string reqStringParam = reqParam;
            SBBreakInheritanceRequest request = Json.Deserialize<SBBreakInheritanceRequest>(reqStringParam);

            bool copyRoleDefinitions = request.CopyRoleDefinitions, keepRoleAssignments = request.KeepRoleAssignments;
            Guid webId = request.WebID;

            bool webCreated = false;
            SPWeb tempWeb = SPContext.Current.Web;
            try
            {

                if (SPContext.Current.Web.ID != webId)
                {
                    tempWeb = SPContext.Current.Web.Site.OpenWeb(webId);
                    webCreated = true;
                }

                tempWeb.AllowUnsafeUpdates = true;

                tempWeb.RoleDefinitions.BreakInheritance(copyRoleDefinitions, keepRoleAssignments);

                SBBreakInheritanceResponse response = new SBBreakInheritanceResponse();
                response.IsSuccess = true;
                return response;
            }
            finally
            {
                if (webCreated)
                    DeployerHelper.DisposeWeb(tempWeb);
            }
        }

        #endregion

        #region Version

        /// <summary>
        /// Returns the item's current field values as the first metadata entry. When the item has
        /// more than one version, it can add a second entry for the version at StartIndex.
        /// TotalVersion reports the item's version count.
        /// </summary>
        private SBBaseResponse GetItemVersions(string reqParam)
        {
            string reqStringParam = reqParam;
            SBGetItemVersionsRequest request = Json.Deserialize<SBGetItemVersionsRequest>(reqStringParam);

            Guid webId = request.WebID, listId = request.ListID;
            int itemId = request.ItemID;
            bool isNTMLAuthentication = request.IsNTMLAuthentication;
            int startIndex = request.StartIndex;

            bool webCreated = false;
            SPWeb tempWeb = SPContext.Current.Web;
            try
            {
                if (SPContext.Current.Web.ID != webId)
                {
                    tempWeb = SPContext.Current.Web.Site.OpenWeb(webId);
                    webCreated = true;
                }

                SPList sList = tempWeb.Lists[listId];
                SPListItem item = sList.GetItemById(itemId);

                if (item == null)
                    throw new Exception("Item was null. Could not get versions.");

                SBGetItemVersionsResponse response = new SBGetItemVersionsResponse() { ItemVersionsMetadata = new List<SBItemMetadata>(0) };

                Dictionary<string, object> fieldValues = new Dictionary<string, object>();

                // The authentication flag only picks the converter for the current values; the
                // StartIndex version below always uses ConvertSPFieldValuesForDeployer.
                if (isNTMLAuthentication)
                {
                    fieldValues = DeployerHelper.ConvertSPFieldValuesForDeployer(item);
                }
                else
                {
                    fieldValues = DeployerHelper.ConvertSPFieldValuesForDeployerWhenNTLMAuthIsFalse(item);
                }

                SBItemMetadata metadata = new SBItemMetadata() { Properties = fieldValues };
                response.ItemVersionsMetadata.Add(metadata);

                //get file versions

                SPListItemVersionCollection versionCol = item.Versions;
                if (versionCol.Count > 1) // verisons off - versioncol always has some items
                {
                    //get file versions

                    Dictionary<string, SPFileVersion> oldVersions = null;

                    if (item.File != null)
                    {
                        oldVersions = new Dictionary<string, SPFileVersion>();
                        // oldVersions holds at most one file version, the one at StartIndex in the
                        // file's own version list, keyed by its label; it stays empty when
                        // StartIndex is past the end of that list.
                        if (item.File.Versions.Count > startIndex)
                            oldVersions.Add(item.File.Versions[startIndex].VersionLabel, item.File.Versions[startIndex]);
                    }

                    // A version entry is added only when the item's _UIVersion differs from that
                    // version's VersionId. A StartIndex outside item.Versions throws here, outside
                    // the inner try, and fails the request through Set.
                    if ((int)item["_UIVersion"] != item.Versions[startIndex].VersionId) // takes care of checkout versions
                    {
                        metadata = new SBItemMetadata();
                        try
                        {
                            fieldValues = DeployerHelper.ConvertSPFieldValuesForDeployer(item.Versions[startIndex]);

                            if (item.File != null)
                            {
                                // File-derived values replace the check-in comment and size fields
                                // only when the label of item.Versions[StartIndex] also names the
                                // file version kept above.
                                if (oldVersions != null && oldVersions.ContainsKey(item.Versions[startIndex].VersionLabel))
                                {
                                    SPFileVersion fileVersion = oldVersions[item.Versions[startIndex].VersionLabel];

                                    long size = 0;
                                    try
                                    {
                                        // Size comes from the Size property, falling back to
                                        // vti_filesize when that is missing or not a number; a
                                        // failure in the fallback lands in the catch below.
                                        size = Convert.ToInt64(fileVersion.Properties["Size"].ToString());
                                    }
                                    catch (Exception e)
                                    {
                                        size = Convert.ToInt64(fileVersion.Properties["vti_filesize"].ToString());
                                    }
                                    string vCheckinComment = fileVersion.CheckInComment;

                                    if (fieldValues.ContainsKey("_CheckinComment"))
                                        fieldValues["_CheckinComment"] = vCheckinComment;

                                    if (fieldValues.ContainsKey("File_x0020_Size"))
                                        fieldValues["File_x0020_Size"] = size;

                                    if (fieldValues.ContainsKey("FileSizeDisplay"))
                                        fieldValues["FileSizeDisplay"] = size;
                                }
                            }

                            metadata.Properties = fieldValues;
                            response.ItemVersionsMetadata.Add(metadata);
                        }
                        catch (Exception e)
                        {
                            // A failure here keeps IsSuccess true with only the current entry, and
                            // puts the message in ErrorMessage.
                            response.ErrorMessage = e.Message;
                        }
                    }
                }

                response.IsSuccess = true;
                response.TotalVersion = item.Versions.Count;
                return response;
            }
            finally
            {
                if (webCreated)
                    DeployerHelper.DisposeWeb(tempWeb);
            }
        }
        #endregion
    }
}
