/*
 * Writes metadata onto SharePoint list items through the client object model, and reads list items
 * back into deployment entries. UpdateItemProperties splits a prepared property dictionary into
 * user fields, date-time fields held as UTC ticks, and the remaining values, then hands all three
 * to UpdateProps in one request. UpdateProps opens its own authenticated context, turns each group
 * into field values, adds page-layout fields when canvas content is written, and commits the
 * changes with one update. RetrieveListItems reads a list in chunks, and RegisterDataToLrs turns
 * each item into a DeploymentListItem, using GetPropertyBagxml to pull the source identifier out
 * of the item's MetaInfo text.
 */
namespace Talnelio.Common.SP2013OnlineHandler
{
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.Publishing;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Xml;
    using Talnelio.Common;
    using Talnelio.Common.Branding;
    using Talnelio.Common.MSOHandler;
    using Talnelio.Common.OnlineCommonUtils;
    using Talnelio.Common.PnPCoreHandler;
    using Talnelio.Common.Security;
    using Talnelio.Common.SPOMigration.ServiceAndDataContract;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SPS2007Handler;
    using Talnelio.Common.SPS2007LicenseService;
    using Talnelio.Common.SPS2007LinkResolverService;
    using Talnelio.Common.SPWebServicesHelper;
    using Talnelio.O365.SandboxedContracts;
    using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
    using Talnelio.SP2013Online.Utils;
    using FieldUserValue = Microsoft.SharePoint.Client.FieldUserValue;
    using ListItem = Microsoft.SharePoint.Client.ListItem;
    using ListItemCollection = Microsoft.SharePoint.Client.ListItemCollection;

    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        /// <summary>
        /// Failures reported by UpdateProps are only logged and not thrown; reCommitProperties
        /// comes from PrepareOMItemUpdatePropDict and is passed straight back to the caller.
        /// </summary>
        public void UpdateItemProperties(MSOList spList, ListItem spItem, ClientRuntimeContext clientContext, Dictionary<string, object> properties, string webUrl, FileSystemObjectType itemType, string propertyBagMetaInfo, bool uselinkresolverservice, bool overrite, out bool reCommitProperties, bool isRetryItem)
        {
            bool allDayEvent = false;
            // Only Events lists read fAllDayEvent; a value that does not parse as a boolean leaves
            // allDayEvent false.
            if (spList.ServerTemplate == Talnelio.Common.MSOHandler.SPListTemplateType.Events && properties.ContainsKey("fAllDayEvent"))
            {
                bool.TryParse(Convert.ToString(properties["fAllDayEvent"]), out allDayEvent);
            }
            // The out parameter must be assigned before it is passed on; the next call overwrites
            // it through its own out argument.
            reCommitProperties = false;

            var props = DERemoteUtilityInternal.PrepareOMItemUpdatePropDict(spList, propertyBagMetaInfo, spItem, itemType, properties, allDayEvent, false, NetworkConfig.SharePointType, null, uselinkresolverservice, out reCommitProperties, true);
            // A key counts as a date-time when a list property with the same OrigName has type
            // DateTime. Each value is stored as ticks, and null becomes 0, which UpdateProps reads
            // as "no value": it clears the field only when the field is optional.
            var propsToUpdateDateTime = props.Where(f => spList.Properties.Any(s => s.OrigName.Equals(f.Key) && s.Type == PropertyType.DateTime)).ToDictionary(f => f.Key, f => f.Value != null ? ((DateTime)f.Value).Ticks : 0);
            var userTypeProps = DERemoteUtilityInternal.PrepareOMItemUpdatePropDictForUserProperty(spList, properties, (ClientContext)clientContext);

            // Removing user and date-time keys from props puts each field in exactly one group.
            // UpdateProps writes user fields first, then props, then dates, so a key left in two
            // groups would be written twice and the later write would win.
            foreach (KeyValuePair<string, object> pair in userTypeProps)
            {
                props.Remove(pair.Key);
            }

            foreach (var prop in propsToUpdateDateTime)
            {
                props.Remove(prop.Key);
            }

            Guid deployerWebgUid;
            string siteCollectionUrl;
            O365WebUtils.GetWebIdSiteCollectionSiteUrl(webUrl, out deployerWebgUid, out siteCollectionUrl);

            // The three groups travel separately because UpdateProps converts each group in its
            // own way: lookup ids, parsed strings, and time-zone converted dates.
            SBUpdatePropsRequest updateRequest = new SBUpdatePropsRequest
            {
                WebID = deployerWebgUid,
                DocID = spItem.Id,
                ListID = spList.ID,
                UpdateType = "SystemUpdate",
                DocUrl = null,
                ItemProperties = props,
                AllDayEvent = allDayEvent,
                DateTimeItemProperties = propsToUpdateDateTime,
                UserTypeProperties = userTypeProps
            };

            // The map tells UpdateProps, for each OrigName, whether the field is required.
            // ToDictionary throws on a duplicate OrigName. A key that is absent from the map makes
            // UpdateProps fail inside its try block, so it is returned as an unsuccessful
            // response.
            SBUpdatePropsResponse updateResponse = UpdateProps(spList.Properties.ToDictionary(item => item.OrigName, item => item.Required), siteCollectionUrl, webUrl, updateRequest, overrite, isRetryItem);

            if (!updateResponse.IsSuccess)
            {
                LogWriteLine(LogLevel.ER, "Failed to update the document propertiesusing partial trusted solution. Error: {0} {1}", updateResponse.ErrorMessage, updateResponse.StackTrace);
            }

            //Assign To Fix - Begin
            foreach (KeyValuePair<string, object> pair in props)
            {
                // AssignedTo can only be here if it stayed in props after the user-type keys were
                // removed. It is written a second time through the caller's own context and item,
                // with its own update and round trip, after UpdateProps has committed.
                if (pair.Key == "AssignedTo")
                {
                    spItem[pair.Key] = pair.Value;
                    ClientContextHandler.UpdateItem(spItem, overrite);
                    clientContext.Load(spItem);
                    clientContext.ExecuteQueryWithIncrementalRetry();
                }
            }
            //Assign To Fix - End
        }

        /// <summary>
        /// Works on a new context for webUrl rather than the caller's, and fetches the item again
        /// by ListID and DocID. Exceptions raised while loading, before the try block, reach the
        /// caller; later ones are turned into IsSuccess false.
        /// </summary>
        public static SBUpdatePropsResponse UpdateProps(Dictionary<string, bool> propertiesIsRequiredCollection, string siteCollectionUrl, string webUrl, SBUpdatePropsRequest updateRequest, bool overwriteupdate, bool isRetryItem)
        {
            SBUpdatePropsResponse response = new SBUpdatePropsResponse();
            ClientContext itemLevelClientContext = Admin.GetAuthenticatedClientContext(webUrl);
            Web web = itemLevelClientContext.Web;
            List spList = itemLevelClientContext.Web.Lists.GetById(updateRequest.ListID);
            var props = updateRequest.ItemProperties;
            var userTypeProps = updateRequest.UserTypeProperties;
            var propsToUpdateDateTime = updateRequest.DateTimeItemProperties;
            var listItem = spList.GetItemById(updateRequest.DocID);

            itemLevelClientContext.Load(web);
            itemLevelClientContext.Load(listItem);
            // The first round trip loads the web and the item so that the Author field can be read
            // below.
            itemLevelClientContext.ExecuteQuery();

            // The author is resolved in a second round trip. The user is needed only by the canvas
            // step, which reads its login name and display title.
            FieldUserValue mysharepointUser = (FieldUserValue)listItem["Author"];

            Microsoft.SharePoint.Client.User user = null;
            if (mysharepointUser != null)
            {
                user = itemLevelClientContext.Web.GetUserById(mysharepointUser.LookupId);
                itemLevelClientContext.Load(user);
            }
            itemLevelClientContext.ExecuteQuery();

            try
            {
                // Date strings are built first. Non-zero ticks are treated as UTC and converted
                // into the web's time zone by ToSpDateTime. Zero ticks become null only for
                // optional fields; a required field with zero ticks is left out, so its stored
                // value stays.
                Dictionary<string, string> dictDateTimeProperties = new Dictionary<string, string>();
                foreach (KeyValuePair<string, long> prop in propsToUpdateDateTime)
                {
                    if (prop.Value != 0)
                    {
                        string spDateTime = new DateTime(prop.Value, DateTimeKind.Utc).ToSpDateTime(web.RegionalSettings.TimeZone);
                        dictDateTimeProperties.Add(prop.Key, spDateTime);
                    }
                    else if (!propertiesIsRequiredCollection[prop.Key])
                    {
                        dictDateTimeProperties.Add(prop.Key, null);
                    }
                }

                foreach (KeyValuePair<string, object> pair in userTypeProps)
                {
                    // A non-empty user value is expected to be an int[] of lookup ids. With more
                    // than one id, ids of 0 or below are dropped, so {12, 0, 7} becomes two users,
                    // 12 and 7. A single id such as {5} is set as one FieldUserValue without that
                    // filter.
                    if (pair.Value != null && !string.IsNullOrEmpty(pair.Value.ToString()))
                    {
                        int[] lookupValues = pair.Value as int[];
                        if (lookupValues.Length > 1) // Multi-select lookup
                        {
                            List<FieldUserValue> multipleUsers = new List<FieldUserValue>();
                            foreach (int lookupId in lookupValues)
                            {
                                if (lookupId > 0)
                                {
                                    multipleUsers.Add(new FieldUserValue { LookupId = lookupId });
                                }
                            }
                            listItem[pair.Key] = multipleUsers.ToArray();
                        }
                        else
                        {
                            listItem[pair.Key] = new FieldUserValue { LookupId = lookupValues[0] };
                        }
                    }
                    else if (!propertiesIsRequiredCollection[pair.Key])
                    {
                        // An empty user value clears the field only when the field is optional; a
                        // required field keeps its current value.
                        listItem[pair.Key] = null;
                    }
                }

                // Set when a non-empty CanvasContent value is written. It triggers the page-layout
                // fields after all other fields are set.
                bool canvasContentColumnAvailable = false;
                foreach (KeyValuePair<string, object> pair in props)
                {
                    // Null values are skipped entirely, so a null never clears a field. An empty
                    // string or an empty URL value reaches the optional-clear branch below.
                    if (pair.Value != null)
                    {
                        // User arrays are assigned as objects directly and are not parsed from
                        // text.
                        if (pair.Value.GetType() == typeof(FieldUserValue[]))
                        {
                            listItem[pair.Key] = pair.Value;
                        }
                        else if (pair.Value != null && !string.IsNullOrEmpty(pair.Value.ToString()) && pair.Value.GetType() != typeof(FieldUrlValue))
                        {
                            // Any other non-empty value that is not a URL value is written through
                            // its string form by ParseAndSetFieldValue.
                            string value = pair.Value.ToString();
                            if (pair.Key.Equals(Talnelio.Common.SPS2007Handler.Constants.CanvasContent))
                            {
                                canvasContentColumnAvailable = true;
                                // Canvas content that lacks the canvas control marker is wrapped
                                // in fixed canvas markup. On a retry the value is used exactly as
                                // given.
                                if (!isRetryItem && !value.Contains(@"data-sp-canvascontrol"))
                                {
                                    value = @"<div><div data-sp-canvascontrol="""" data-sp-canvasdataversion=""1.0"" data-sp-controldata=""&#123;&quot;controlType&quot;&#58;4,&quot;displayMode&quot;&#58;2,&quot;id&quot;&#58;&quot;0b132ca1-1cbf-4076-85f3-9652b413983c&quot;,&quot;position&quot;&#58;&#123;&quot;zoneIndex&quot;&#58;0.5,&quot;sectionIndex&quot;&#58;1,&quot;controlIndex&quot;&#58;1,&quot;sectionFactor&quot;&#58;12,&quot;layoutIndex&quot;&#58;1&#125;,&quot;editorType&quot;&#58;&quot;CKEditor&quot;&#125;""><div data-sp-rte="""">" + value + @"</ div ></div></div></div>";
                                }
                            }
                            // Any value starting with "http", which includes "https", is
                            // URL-decoded before parsing, so "%20" in it becomes a space.
                            if (value.StartsWith("http"))
                            {
                                value = HttpUtility.UrlDecode(value);
                            }
                            listItem.ParseAndSetFieldValue(pair.Key, value);
                        }
                        else if (pair.Value != null && pair.Value.GetType() == typeof(FieldUrlValue) && !string.IsNullOrEmpty(((FieldUrlValue)pair.Value).Url))
                        {
                            // A URL value is assigned as an object only when its Url is non-empty;
                            // a URL value with an empty Url falls to the clear branch.
                            listItem[pair.Key] = pair.Value;
                        }
                        else if (!propertiesIsRequiredCollection[pair.Key])
                        {
                            listItem[pair.Key] = null;
                        }
                    }
                }

                // Dates are applied last, after the user fields and the plain fields.
                foreach (KeyValuePair<string, string> pair in dictDateTimeProperties)
                {
                    listItem[pair.Key] = pair.Value;
                }

                if (canvasContentColumnAvailable)
                {
                    // Literal braces in the markup are written as entities, so the only format
                    // placeholders for string.Format are {0} to {3}: item title, full login name,
                    // trimmed login and author display name.
                    string textCanvasContentFormat = @"<div><div data-sp-canvascontrol="""" data-sp-canvasdataversion=""1.4"" data-sp-controldata=""&#123;&quot;id&quot;&#58;&quot;cbe7b0a9-3504-44dd-a3a3-0e5cacd07788&quot;,&quot;instanceId&quot;&#58;&quot;cbe7b0a9-3504-44dd-a3a3-0e5cacd07788&quot;,&quot;title&quot;&#58;&quot;Title area&quot;,&quot;description&quot;&#58;&quot;Title Region Description&quot;,&quot;serverProcessedContent&quot;&#58;&#123;&quot;htmlStrings&quot;&#58;&#123;&#125;,&quot;searchablePlainTexts&quot;&#58;&#123;&#125;,&quot;imageSources&quot;&#58;&#123;&#125;,&quot;links&quot;&#58;&#123;&#125;&#125;,&quot;dataVersion&quot;&#58;&quot;1.4&quot;,&quot;properties&quot;&#58;&#123;&quot;title&quot;&#58;&quot;{0}&quot;,&quot;imageSourceType&quot;&#58;4,&quot;layoutType&quot;&#58;&quot;NoImage&quot;,&quot;textAlignment&quot;&#58;&quot;Left&quot;,&quot;showTopicHeader&quot;&#58;false,&quot;showPublishDate&quot;&#58;false,&quot;topicHeader&quot;&#58;&quot;&quot;,&quot;authors&quot;&#58;[&#123;&quot;id&quot;&#58;&quot;{1}&quot;,&quot;upn&quot;&#58;&quot;{2}&quot;,&quot;name&quot;&#58;&quot;{3}&quot;,&quot;role&quot;&#58;&quot;&quot;&#125;],&quot;authorByline&quot;&#58;[&quot;{1}&quot;]&#125;&#125;""></div></div>";
                    // These fixed values are written together with LayoutWebpartsContent, and only
                    // when canvas content was set.
                    listItem["ClientSideApplicationId"] = @"b6917cb1-93a0-4b97-a84d-7cf49975d4ec";
                    listItem["PageLayoutType"] = @"Article";
                    listItem["PromotedState"] = "0";
                    string loginId = string.Empty;
                    // The login id keeps only the text after the last '|', so "a|b|name" gives
                    // "name"; a login with no '|' is used unchanged.
                    if (user.LoginName.Contains('|'))
                    {
                        loginId = user.LoginName.Substring(user.LoginName.LastIndexOf('|') + 1);
                    }
                    else
                    {
                        loginId = user.LoginName;
                    }
                    listItem["LayoutWebpartsContent"] = string.Format(textCanvasContentFormat, listItem["Title"],user.LoginName, loginId, user.Title);
                }
                // No field change is sent before this ExecuteQuery, so an exception thrown earlier
                // in the try block sends nothing. overwriteupdate is passed to the update handler.
                ClientContextHandler.UpdateItem(listItem, overwriteupdate);
                itemLevelClientContext.ExecuteQuery();
                response.IsSuccess = true;
            }
            catch (Exception exExecuteAlertsLogic)
            {
                // Any conversion or commit failure is logged and reported as IsSuccess false
                // instead of being thrown.
                Logging.LogWriteLine("Failed to update list item properties", exExecuteAlertsLogic);
                response.IsSuccess = false;
            }
            return response;
        }

        /// <summary>
        /// Resolves users with EnsureUser: editorId always, and authorId only when it is non-empty.
        /// The item update and any check-in or publish go out in one final round trip. The outcome
        /// is reported through updateSuccess, and exceptions are logged instead of thrown.
        /// </summary>
        private static void UpdateSystemPropertyCSOM(ClientContext ctx, ListItem listItem, string authorId, string editorId, string createdDate, string modifiedDate, bool isDataItem, bool overwrite, bool isEnableMinorVersion, int moderationStatus, string moderationComments, CheckOutType checkOutType, out bool updateSuccess)
        {
            List<ListItemFormUpdateValue> validatedUpdateChanges = new List<ListItemFormUpdateValue>();
            updateSuccess = false;

            try
            {
                if (!string.IsNullOrEmpty(authorId))
                {
                    Microsoft.SharePoint.Client.User editor = ctx.Web.EnsureUser(editorId);
                    Microsoft.SharePoint.Client.User author = ctx.Web.EnsureUser(authorId);
                    ctx.Load(editor);
                    ctx.Load(author);
                    ctx.ExecuteQueryWithIncrementalRetry();

                    // The ids are set on the item directly. For items that are not data items, the
                    // same ids are also collected as form values under the Modified_x0020_By and
                    // Created_x0020_By field names for the validated update.
                    listItem["Editor"] = editor.Id;
                    ListItemFormUpdateValue updateEditor = null;
                    if (!isDataItem)
                    {
                        updateEditor = new ListItemFormUpdateValue { FieldName = "Modified_x0020_By", FieldValue = editor.Id.ToString() };
                    }

                    listItem["Author"] = author.Id;
                    if (!isDataItem)
                    {
                        ListItemFormUpdateValue updateAuthor = new ListItemFormUpdateValue { FieldName = "Created_x0020_By", FieldValue = author.Id.ToString() };
                        // The collected list is replaced as a whole, so it holds the editor and
                        // author values set here and nothing else.
                        validatedUpdateChanges = new List<ListItemFormUpdateValue> { updateEditor, updateAuthor };
                    }
                }
                else
                {
                    Microsoft.SharePoint.Client.User editor = ctx.Web.EnsureUser(editorId);
                    ctx.Load(editor);
                    ctx.ExecuteQueryWithIncrementalRetry();

                    listItem["Editor"] = editor.Id;
                    if (!isDataItem)
                    {
                        ListItemFormUpdateValue updateEditor = new ListItemFormUpdateValue { FieldName = "Modified_x0020_By", FieldValue = editor.Id.ToString() };
                        validatedUpdateChanges = new List<ListItemFormUpdateValue> { updateEditor };
                    }
                }

                if (!string.IsNullOrEmpty(createdDate))
                {
                    // Convert.ToDateTime parses with the current culture. A string that does not
                    // parse goes to the outer catch, and updateSuccess stays false.
                    DateTime dateTimeCreated = Convert.ToDateTime(createdDate);
                    listItem["Created"] = dateTimeCreated;
                }

                if (!string.IsNullOrEmpty(modifiedDate))
                {
                    DateTime dateTimeModified = Convert.ToDateTime(modifiedDate);
                    listItem["Modified"] = dateTimeModified;
                }

                // Data items get a plain update with overwrite set to true. Other items get a
                // validated update that carries the collected author and editor values.
                if (isDataItem)
                {
                    ClientContextHandler.UpdateItem(listItem, true);
                }
                else
                {
                    ClientContextHandler.ValidateUpdateListItem(listItem, validatedUpdateChanges, true, string.Empty);
                }

                if (listItem != null && !isDataItem && moderationStatus == (int)TSPModerationStatusType.Approved) // if "isDataItem" then it wouldn't be a part of the list and there is no sence to call checkin and publish methods.
                {
                    try
                    {
                        // Check-in is queued only when the file is checked out, and publish only
                        // when minor versions are enabled. Errors thrown while queuing are logged,
                        // and the final round trip still runs.
                        if (checkOutType != CheckOutType.None)
                        {
                            listItem.File.CheckIn(moderationComments, CheckinType.MajorCheckIn);
                        }

                        if (isEnableMinorVersion)
                        {
                            listItem.File.Publish(moderationComments);
                        }
                    }
                    catch (Exception exCheckInPublish)
                    {
                        SPSContentsManagerBase.LogWriteLine(string.Format("Error on attempt to check-in/publish the file. ServerRelativeUrl: '{0}'.", listItem.File.ServerRelativeUrl), exCheckInPublish);
                    }
                }

                // Sends the item update, check-in and publish together. A server-side failure here
                // goes to the outer catch, not to the inner check-in catch.
                ctx.ExecuteQueryWithIncrementalRetry();

                updateSuccess = true;
            }
            catch (Exception ex)
            {
                Log.WriteLine("SystemPropertyUpdate", "Failed to update system properties", ex);
            }
        }

        /// <summary>
        /// Finds the fixed key in the MetaInfo text, skips to the first '|' after it, and takes the
        /// text up to the next CRLF, removing literal "\r\n" escape sequences. For example, key +
        /// "X|&lt;a&gt;1&lt;/a&gt;\r\nrest" gives "&lt;a&gt;1&lt;/a&gt;". If there is no '|', the
        /// text starts right after the key. Returns null when MetaInfo is missing, the key is
        /// absent, or there is no CRLF, because the resulting Substring exception is caught.
        /// </summary>
        internal static string GetPropertyBagxml(ListItem ListItem)
        {
            try
            {
                var propertyBagText = default(string);
                var source = ListItem["MetaInfo"];
                if (source != null)
                {
                    var item = source.ToString();
                    var keyIndex = item.IndexOf("{DFC8691F-2432-4741-B780-3CAE3235A612}");
                    if (keyIndex != -1)
                    {
                        var afterKeyIndex = keyIndex + "{DFC8691F-2432-4741-B780-3CAE3235A612}".Length;
                        var afterKey = item.Substring(afterKeyIndex);
                        var afterBar = afterKey.Substring(afterKey.IndexOf('|') + 1);
                        propertyBagText = afterBar.Substring(0, afterBar.IndexOf("\r\n")).Replace("\\r\\n", "");
                    }
                    return propertyBagText;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #region Overriden Methods...

        /// <summary>
        /// LicenseActionDetails
        /// </summary>
        public LicenseActionDetails LicenseActionDetails { get; set; }

        /// <summary>
        /// IsDeactivated
        /// </summary>
        public bool IsDeactivated { get; set; }

        /// <summary>
        /// RefreshListBeforeCommitFile
        /// </summary>
        protected bool RefreshListBeforeCommitFile
        {
            get { return false; }
        }

        /// <summary>
        /// DeleteBeforeCommitFile
        /// </summary>
        protected bool DeleteBeforeCommitFile
        {
            get { return false; }
        }

        #endregion Overriden Methods...

        /// <summary>
        /// Sets the remote-manager flags and resolves the custom template path before choosing the
        /// API handler.
        /// </summary>
        public SP2013RemoteContentsManager(SPS2003NetworkConfiguration netConfig, ADSecurityEntityCollection globalADUserList)
            : base(netConfig, globalADUserList)
        {
            IsMOSS = true;
            IsSPRemote = true;

            // The template path is tried first as resolved against the process working directory,
            // then under the executable's folder. If neither exists, a warning is logged and the
            // path is left unchanged.
            if (System.IO.File.Exists(Path.GetFullPath(_customTemplateXml)))
            {
                _customTemplateXml = Path.GetFullPath(_customTemplateXml);
            }
            else if (System.IO.File.Exists(Path.Combine(Utils.GetExeFilePath(), _customTemplateXml)))
            {
                _customTemplateXml = Path.Combine(Utils.GetExeFilePath(), _customTemplateXml);
            }
            else
            {
                LogERWarning("Failed to load templates as CustomTemplateXml.xml file is not found at the location '{0}'.", Utils.GetExeFilePath());
            }

            // Azure authentication selects the PnP handler; otherwise the CSOM handler is used.
            if (Options.OptionUseAzureAuthentication)
            {
                SharePointApiHandler = new PnPApiHandler(this, this.ExecutionReport, this.GlobalADUserList);
            }
            else
            {
                SharePointApiHandler = new CSOMApiHandler(this, this.ExecutionReport, this.GlobalADUserList);
            }
        }
        #region Migration API Methods

        /// <summary>
        /// RetrieveListItems -READ_LIST_ITEMS_METADATA
        /// </summary>
        protected IEnumerable<DeploymentListItem> RetrieveListItems(string siteURL, string listName, DeployerOptionsValues option)
        {
            int chunkSize;
            // A missing or non-numeric RetrieveListItemEntriesChunk setting falls back to chunks
            // of 1000 items.
            if (!int.TryParse(ConfigurationManager.AppSettings["RetrieveListItemEntriesChunk"], out chunkSize))
            {
                chunkSize = 1000;//default is 1000
            }

            List<DeploymentListItem> itemEntries = new List<DeploymentListItem>();
            try
            {
                using (var clientContext = Admin.GetAuthenticatedClientContext(siteURL))
                {
                    var web = clientContext.Web;
                    // listName must be a list GUID. Any other text throws FormatException, which
                    // is caught below and returns an empty list.
                    var list = web.Lists.GetById(new Guid(listName));
                    // Only the Id is requested, because the entries below need only list.Id.
                    clientContext.Load(list, x => x.Id);
                    IEnumerable<ListItemCollection> listItemCollections = SharepointListUtils.GetListItems(clientContext, list, ExecutionReport, chunkSize);
                    long totalitemCounts = 0;
                    foreach (ListItemCollection listItems in listItemCollections)
                    {
                        // Entries from every chunk are added to one list declared outside the try
                        // block. If a later chunk fails, the entries gathered so far are still
                        // returned.
                        itemEntries.AddRange(RegisterDataToLrs(siteURL, listItems, list.Id.ToString()));
                    }
                    totalitemCounts = itemEntries.Count;
                    Log.DebugWrite(this, "{0} items inserted to database", totalitemCounts);
                    return itemEntries;
                }
            }
            catch (Exception ex)
            {
                Log.DebugWrite(ex, "Failed to register list item entries to database");
                return itemEntries;
            }
        }

        private IEnumerable<DeploymentListItem> RegisterDataToLrs(string siteurl, ListItemCollection targetItems, string listid)
        {
            // The field used to check for duplicates defaults to FileLeafRef, and its value
            // becomes ItemValue on each entry.
            string headerText = string.IsNullOrEmpty(Options.OptionTargetFieldToCheckForDuplicates) ? "FileLeafRef" : Options.OptionTargetFieldToCheckForDuplicates;
            // The unescaped site path without its trailing slash is used to cut the
            // server-relative FileRef down to the part below the site. With site path "/sites/a"
            // and FileRef "/sites/a/Docs/f.txt", the target becomes siteurl + "/Docs/f.txt".
            string sitefield = Uri.UnescapeDataString(new Uri(siteurl).AbsolutePath).TrimEnd('/');
            List<DeploymentListItem> items = new List<DeploymentListItem>();
            foreach (ListItem item in targetItems)
            {
                #region Anony Method
                int id;
                string parentfolder = string.Empty;
                string targetlocation = string.Empty;
                string newParentPath = string.Empty;
                string uniqueId = string.Empty;

                try
                {
                    string name = item["FileLeafRef"].ToString();
                    string title = string.Empty;
                    try
                    {
                        // A header field that is missing or null leaves the title empty, and the
                        // item is still kept.
                        title = item[headerText].ToString();
                    }
                    catch
                    {
                    }

                    parentfolder = item["FileRef"].ToString();
                    targetlocation = string.Format("{0}{1}", siteurl.TrimEnd('/'), parentfolder.Substring(parentfolder.IndexOf(sitefield) + sitefield.Length));
                    // The last path segment is replaced with FileLeafRef, so the target always
                    // ends in the item's leaf name.
                    targetlocation = targetlocation.Substring(0, targetlocation.LastIndexOf('/')) + "/" + name;
                    id = item.Id;
                    // The parent path is the target without its last segment; it is stored in
                    // lower case on the entry.
                    newParentPath = targetlocation.Substring(0, targetlocation.LastIndexOf('/'));
                    uniqueId = item["UniqueId"].ToString();

                    string sourceId = string.Empty;
                    string metaInfo = GetPropertyBagxml(item);

                    if (metaInfo != null)
                    {
                        try
                        {
                            // With the Migration API, a bare '&' in the metadata is escaped so the
                            // XML can load. Note that existing entities such as "&amp;" are
                            // escaped a second time.
                            if (Options.OptionMigrationApi_IsUsing)
                            {
                                Dictionary<string, string> charsToEncodeodeFix = new Dictionary<string, string>();
                                charsToEncodeodeFix.Add("&", "&amp;");
                                foreach (var pair in charsToEncodeodeFix)
                                {
                                    metaInfo = metaInfo.Replace(pair.Key, pair.Value);
                                }
                            }

                            // A MetaInfo fragment that does not load as XML leaves sourceId empty,
                            // and the entry is still created.
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(metaInfo);
                            // SourceUid is looked up as a direct child of the root element; if it
                            // is missing, SourceUrl is empty.
                            var node = xmlDoc.DocumentElement.SelectSingleNode("SourceUid");
                            var itemInfoStoreTypeNode = xmlDoc.DocumentElement.SelectSingleNode("SourceInfoStoreType");
                            sourceId = node == null ? "" : node.InnerText;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    #endregion Anony Method

                    // IsLeaf is true only for files, and false for folders and other object types.
                    DeploymentListItem entry = new DeploymentListItem()
                    {
                        SourceUrl = sourceId,
                        ParentUrl = newParentPath.ToLower(),
                        IsLeaf = item.FileSystemObjectType == FileSystemObjectType.File,
                        ItemId = id.ToString(),
                        ItemName = name,
                        ItemValue = title,
                        ItemGuid = uniqueId,
                        ListId = listid,
                        TargetUrl = targetlocation,
                    };

                    items.Add(entry);
                }
                catch
                {
                    // An item without FileLeafRef, FileRef or UniqueId, or with a path that cannot
                    // be cut, is skipped without being logged.
                    continue;
                }
            }
            return items;
        }
        #endregion Migration API Methods

        #region Activation Methods

        /// <summary>
        /// GetDomainList - This action should never called by base contents manager.
        /// </summary>
        public ReadDomainListResponse GetDomainList()
        {
            try
            {
                LogWriteLine("Trying to retrieve list of trusted domain using Remote Service");
                // The domain name comes from the configured SharePoint server credentials. On
                // error a warning is logged and the method returns null.
                return GetTrustedDomainListForSharePoint(new ReadDomainListRequest { DomainName = base.NetworkConfig.SpsServerCredentials.Domain });
            }
            catch (Exception ex)
            {
                LogERWarning("Failed to retrieve list of Trusted Domain on SharePoint", ex);
            }

            return null;
        }

        /// <summary>
        /// GetMembershipProviders - This action should never called by base contents manager.
        /// </summary>
        public IEnumerable<MembershipProvider> GetMembershipProviders()
        {
            try
            {
                LogWriteLine("Trying to retrieve list of Membership Providers on SharePoint");
                // On error a warning is logged and a shared empty array is returned, not null, so
                // callers can enumerate the result safely.
                return GetMembershipProvidersOnSharePoint();
            }
            catch (Exception ex)
            {
                LogERWarning("Failed to retrieve list of Membership Providers, not implemented in case of Online", ex);
            }
            return Talnelio.Common.Collection.EmptyArray<MembershipProvider>.Instance;
        }

        #endregion Activation Methods
    }
}
