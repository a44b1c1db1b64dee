/*
 * Creates SharePoint site groups, supports incremental migration, reads Active Directory entities
 * in chunks, and retrieves content types and site columns. For incremental runs,
 * FetchAndFillTargetListItems pages through a target list and records each item's ID and
 * unique-field value in the delta service. UpdateTargetItemPropertiesIncremental later looks up
 * that recorded ID by the source item's value and overwrites the existing target item in place.
 * GetActiveDirectoryMember starts a reader and stores it in _adReadManager, with per-domain counts
 * in _domainToEntityCount. GetNextChunk reads both fields, so it depends on that call having run
 * first.
 */
namespace Talnelio.Common.SP2013OnlineHandler
{
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.Publishing;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Security.Policy;
    using System.Security.Permissions;
    using System.Web;
    using System.Data.SqlClient;
    using System.Data;
    using System.Linq.Expressions;
    using System.Xml.XPath;
    using System.Xml.Serialization;
    using Microsoft.SharePoint.Client.Taxonomy;
    using HtmlAgilityPack;
    using RestSharp;
    using Microsoft.Online.SharePoint.TenantAdministration;
    using Talnelio.SP2013Online.Utils;
    using Talnelio.Common.SPS2003Handler.Security;
    using Talnelio.Common.MSOHandler;
    using Talnelio.Common.LinkResolver;
    using Talnelio.Common.SPS2007Handler;
    using Constants = Talnelio.Common.SPS2003Handler.Constants;
    using Item = Talnelio.Common.SPS2003Handler.Item;
    using ItemCollection = Talnelio.Common.SPS2003Handler.ItemCollection;
    using ListItem = Talnelio.Common.SPS2003Handler.ListItem;
    using Property = Talnelio.Common.SPS2003Handler.Property;
    using SPSContentsManagerBase = Talnelio.Common.SPS2003Handler.SPSContentsManagerBase;
    using SPSContentsManager = Talnelio.Common.SPS2003Handler.SPSContentsManager;
    using ISPRemoteContentsManager = Talnelio.Common.SPS2003Handler.ISPRemoteContentsManager;
    using SPSUtils = Talnelio.Common.SPS2003Handler.SPSUtils;
    using Talnelio.Common.Branding;
    using Field = Talnelio.Common.SPS2003Handler.Field;
    using Talnelio.Common.ActiveDirectory;
    using Talnelio.Common.SPS2007SPOMigrationApiService;
    using Talnelio.Common.SP2013OnlineHandler;
    
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        /// <summary>
        /// Creates one site group at siteUrl unless a group with the same title already exists. The
        /// owner is chosen by ownerType. defaultUserLoginName is only written to the log.
        /// </summary>
        public void AddGroup(string siteUrl, string groupName, string ownerIdentifier, string ownerType,
                                          string defaultUserLoginName, string description)
        {
            try
            {
                LogWriteLine("Trying to add new Group '{0}' to Site '{1}' with parameters:" +
                    "OwnerIdentifier: '{2}' - OwnerType: '{3}' - " +
                    "DefaultUserLoginName: '{4}' - Description: '{5}'", groupName, siteUrl, ownerIdentifier, ownerType,
                    defaultUserLoginName, description);
                var ctx = Talnelio.SP2013Online.Utils.Admin.GetAuthenticatedClientContext(siteUrl);
                Web web = ctx.Web;

                // Loading the current user and the site groups in one request means one round trip
                // covers both the duplicate check and the default owner.
                ctx.Load(web, website => website.CurrentUser, website => website.SiteGroups);
                ctx.ExecuteQueryWithIncrementalRetry();

                // The title match ignores case, so an existing "members" group makes a request for
                // "Members" a no-op that returns without error.
                if (web.SiteGroups.ToList().Where(x => String.Compare(x.Title, groupName, StringComparison.OrdinalIgnoreCase) == 0).Any())
                {
                    LogWriteLine("Group '{0}' already exists in target web '{1}'. Skipping adding this group",
                        groupName, siteUrl);

                    return;
                }

                var currUser = web.CurrentUser;
                var groups = web.SiteGroups;

                GroupCreationInformation groupInfo = new GroupCreationInformation
                {
                    Description = description,
                    Title = groupName
                };

                // Add only queues the creation on the context. Nothing reaches the server until
                // the ExecuteQuery call after Update.
                Microsoft.SharePoint.Client.Group newGroup = groups.Add(groupInfo);

                // ownerType is matched case-insensitively against "group" and "user". Any other
                // value, or a group identifier that is not numeric, leaves Owner unassigned.
                if (String.Compare(ownerType, "group", true, CultureInfo.InvariantCulture) == 0)
                {
                    int g;
                    // The identifier is a numeric group ID. For example, "12" makes site group 12
                    // the owner, while "abc" fails TryParse and no owner is set.
                    if (!String.IsNullOrEmpty(ownerIdentifier) && Int32.TryParse(ownerIdentifier, out g))
                    {
                        Microsoft.SharePoint.Client.Group ownerGroup = groups.GetById(g);
                        newGroup.Owner = ownerGroup;
                    }
                }
                else if (String.Compare(ownerType, "user", true, CultureInfo.InvariantCulture) == 0)
                {
                    // An empty identifier makes the context's authenticated user the owner. This
                    // is the path the self-owned case of the overload below relies on.
                    if (String.IsNullOrEmpty(ownerIdentifier))
                    {
                        newGroup.Owner = currUser;
                    }
                    else
                    {
                        // EnsureUser resolves the login name and adds the user to the site if
                        // needed, so an owner who is not yet a site member can still be assigned.
                        User userToEnsure = web.EnsureUser(ownerIdentifier);
                        newGroup.Owner = userToEnsure;
                    }
                }

                // Group creation, owner assignment and this update all go to the server in the
                // single batch executed two lines below.
                newGroup.Update();

                ctx.Load(newGroup);
                ctx.ExecuteQueryWithIncrementalRetry();

                LogWriteLine("Succeed to create the new Group '{0}'", groupName);
            }
            catch (Exception ex)
            {
                LogWriteLine(
                    "Failed to add group for site: '{0}' group name: '{1}'",
                    siteUrl, groupName, ex);

                throw ex;
            }
        }

        /// <summary>
        /// Maps a migrated group onto the string-based AddGroup. An owner that is an SPGroup is
        /// passed by its SpsId as a "group" owner, and any other owner is passed by name as a
        /// "user" owner.
        /// </summary>
        protected void AddGroup(Talnelio.Common.SPS2003Handler.Site site, SPGroup csGroup)
        {
            string ownerCategory = "user";
            if (csGroup.Owner is SPGroup)
            {
                ownerCategory = "group";
            }

            // The null identifier with type "user" makes AddGroup assign web.CurrentUser as owner.
            if (csGroup.Owner.Name == csGroup.Name) // A group that owns itself is added with the current user as owner.
            {
                LogWriteLine(LogLevel.VERBOSE, "New Group (self-owned) parameters: Name - '{0}', Owner - '{1}', Description - '{2}'",
                    csGroup.Name, csGroup.Owner.Name, csGroup.Description);
                AddGroup(site.Url, csGroup.Name, null, "user", null, csGroup.Description);
                return;
            }

            LogWriteLine(LogLevel.VERBOSE, "New Group parameters: Name - '{0}', Owner ({2}) - '{1}', Description - '{3}'",
                csGroup.Name, csGroup.Owner.Name, ownerCategory, csGroup.Description);

            // The group branch passes SpsId because AddGroup parses it as an integer group ID. The
            // user branch passes the name for EnsureUser to resolve.
            string ownerIdentifier = ownerCategory == "group" ? csGroup.Owner.SpsId : csGroup.Owner.Name;

            AddGroup(site.Url, csGroup.Name, ownerIdentifier, ownerCategory, null, csGroup.Description);
        }

        /// <summary>
        /// Hides the base AddUserToSite. The site's cached user list is cleared before the user is
        /// added through SharePointApiHandler.
        /// </summary>
        new private void AddUserToSite(Talnelio.Common.SPS2003Handler.Site site, SPUser user, Talnelio.Common.MSOHandler.SPPrincipalType pType)
        {
            //Clear Cache for this site and add the given user
            MSOSPUserCollection.ClearSiteUsersCache(site.Url);
            SharePointApiHandler.AddUserToSite(
                site, user, pType);
        }

        /// <summary>
        /// Returns true only when a matching target item was found and its fields were overwritten
        /// in place. Every other outcome returns false and lets the caller continue normally: no
        /// match, a version-only request, or any exception. With requireVersionNumberOnly set,
        /// itemVersionNumber receives the found item ID.
        /// </summary>
        public override bool UpdateTargetItemPropertiesIncremental(Talnelio.DE2.BusinessLogic.InfoItem sourceItem, string parentWeb, string parentListId, ListItem convertedItem, bool requireVersionNumberOnly, ref int itemVersionNumber)
        {
            // The Target fields to check.
            var parameterVersusSourceProperty = new Dictionary<string, string>
            {
                {"Name", "D996E646-5C05-45b7-B24A-9AFAF5B21503"}
            };
            var fieldsWeDoNotUpdate = new List<string>
            {
                "Created_x0020_By",
                "Author",
                "Created_x0020_Date",
                "Created"
            };

            string uniqueValue;


            try
            {
                var targetPropName = "";
                // When the duplicate-check option is "Name", the source property key comes from
                // the dictionary above. Any other option value is used directly as the source
                // property key.
                var targetName = Options.OptionTargetFieldToCheckForDuplicates;
                if (!parameterVersusSourceProperty.TryGetValue(targetName, out targetPropName))
                {
                    targetPropName = targetName;
                }
                // A null property value throws on ToString, which lands in the outer catch and
                // returns false.
                uniqueValue = (sourceItem.Properties[
                        targetPropName]).ToString();

                // Asks the delta service for the target item ID that RegisterItemChunkToDataBase
                // recorded for this list, web, unique field and value. A result of zero or less
                // means no match.
                int item_ID = DeltaServiceClient.Fetch<int>(x =>
                x.GetIncrementalTargetItemId(parentListId, parentWeb, Options.OptionTargetFieldToCheckForDuplicates, uniqueValue.ToString()), true);

                if (item_ID > 0)
                {
                    if (requireVersionNumberOnly)
                    {
                        itemVersionNumber = item_ID;
                        return false;
                    }

                    try
                    {
                        MSOList msol = SharePointApiHandler.ReadList(parentWeb, parentListId);
                        ClientContext ccClient = Talnelio.SP2013Online.Utils.Admin.GetAuthenticatedClientContext(parentWeb);


                        // A listId that is not a valid GUID throws here and is caught by the inner
                        // catch, which returns false.
                        var item = ccClient.Web.Lists.GetById(new Guid(parentListId)).GetItemById(item_ID);

                        ccClient.Load(item);
                        ccClient.ExecuteQueryWithIncrementalRetry();
                        Dictionary<string, object> dictAttrsParam = SPSUtils.BuildPropertiesDictionary(convertedItem);
                        bool fNeedCreateVerForFilesOrFolders = false;
                        string xmlMetaInfo = null;
                        // A MetaInfo value that cannot be converted is ignored, and xmlMetaInfo
                        // stays null.
                        if (convertedItem != null && convertedItem.Properties.GetPropertyByName("MetaInfo") != null)
                        {
                            try
                            {
                                xmlMetaInfo = Convert.ToString(convertedItem.Properties.GetPropertyByName("MetaInfo").Value);
                            }
                            catch (Exception)
                            {
                            }
                        }


                        // Builds the field-name-to-value map to write, from the converted item's
                        // properties, the list definition and the MetaInfo XML, treating the item
                        // as a file.
                        Dictionary<string, object> attrsToUpdate = DERemoteUtilityInternal.PrepareOMItemUpdatePropDict(msol, xmlMetaInfo, item,
                                                                             FileSystemObjectType.File,
                                                                             dictAttrsParam, false, false, NetworkConfig.SharePointType,
                                                                             null, Options.OptionUseLinkResolverService,
                                                                             out fNeedCreateVerForFilesOrFolders,
                                                                             true);


                        // The item is loaded again so Editor and Modified can be read before any
                        // field is changed.
                        ccClient.Load(item);
                        ccClient.ExecuteQuery();


                        object editor = null;
                        object modified = null;
                        if (item != null)
                        {
                            // Editor and Modified are captured here and written back after the
                            // loop, so the overwrite keeps the item's existing author of the last
                            // change and its timestamp.
                            editor = item["Editor"];
                            modified = item["Modified"];

                            foreach (var key in attrsToUpdate.Keys)
                            {
                                object value = attrsToUpdate[key];
                                // Null values are not written, and neither is the ContentType
                                // entry (matched in any case), so the item keeps its current
                                // content type.
                                if (value != null && value != "" && String.Compare(key, "ContentType", true) != 0)
                                {
                                    item[key] = value;
                                }
                            }
                            item["Editor"] = editor;
                            item["Modified"] = modified;
                            // UpdateOverwriteVersion saves the changes onto the current version
                            // instead of adding a new one.
                            item.UpdateOverwriteVersion();
                            ccClient.Load(item);
                            ccClient.ExecuteQuery();
                            // The converted item takes the existing target ID, so later steps
                            // refer to the item that was updated.
                            convertedItem.Id = item_ID.ToString();


                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        //in case of an exception, continue the migration process with regular circumstances
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }
        /// <summary>
        /// The answer comes only from the delta service records for this list ID and unique value;
        /// SharePoint is not queried.
        /// </summary>
        public override bool ItemExistsOffline(string parentWeb, string parentList, string parentListId, string uniqueProperty)
        {
            return DeltaServiceClient.Fetch(x => x.EntryForListExists(parentListId, uniqueProperty), true);
        }
        /// <summary>
        /// Always returns true once registration finishes. Failures surface as exceptions from the
        /// retrieval.
        /// </summary>
        public override bool FetchAndFillTargetListItems(string parentWeb, string parentListUrl, string parentListId,
            string uniqueProperty)
        {
            //Retrieve and save the list items
            RetrieveAndSaveTargetListItemsInfoIncremental(parentWeb, parentListId, parentListUrl);

            return true;
        }
        /// <summary>
        /// Registers the list with the delta service, then pages through all of its items and
        /// registers each page. Pages are numbered from 0 upward as they are read.
        /// </summary>
        private void RetrieveAndSaveTargetListItemsInfoIncremental(String parentSite, string listID, string listUrl)
        {
            //Retrieve and save the list items

            int fileID = 0;
            // With ten rows per page, a list of 25 items takes three round trips, registered as
            // chunks 0, 1 and 2.
            int rowLimit = 10;
            // RecursiveAll returns items inside folders, and the folders themselves, not just the
            // root level.
            string camlQueryStr = "<View Scope=\"RecursiveAll\"><RowLimit>" + rowLimit + "</RowLimit></View>";
            ClientContext ccClient =
                Talnelio.SP2013Online.Utils.Admin.GetAuthenticatedClientContext(parentSite);
     


            // An empty PagingInfo starts reading at the first page.
            ListItemCollectionPosition position = new ListItemCollectionPosition();
            position.PagingInfo = "";




            ListItemCollection results;

            Microsoft.SharePoint.Client.List parentList = ccClient.Web.Lists.GetById(new Guid(listID));

            // The list's web URL and unique field are recorded before any of its items are
            // registered.
            DeltaServiceClient.Fetch( x => 
            x.RegisterListInfo(new Talnelio.Common.SPOMigration.ServiceAndDataContract.ListInfoItem() {
                ListId = listID,
                WebUrl = parentSite,
                UniqueProp = Options.OptionTargetFieldToCheckForDuplicates
            }),true);


            do
            {
                CamlQuery camlQuery = new CamlQuery();
                camlQuery.ViewXml = camlQueryStr;
                camlQuery.ListItemCollectionPosition = position;
                results = parentList.GetItems(camlQuery);
                ccClient.Load(results);
                ccClient.ExecuteQueryWithIncrementalRetry();


                // fileID++ passes the current chunk number and then increments it for the next
                // page.
                RegisterItemChunkToDataBase(results,
                    fileID++,
                    listID,
                    listUrl,
                    parentSite);
                // The server returns a null position after the last page, which ends the loop.
                position = results.ListItemCollectionPosition;
            }
            while (position != null);
        }

        /// <summary>
        /// Sends one page of target items to the delta service in a single call. Each entry pairs
        /// the item ID with the value of the duplicate-check field, under the list ID and web URL.
        /// </summary>
        private void RegisterItemChunkToDataBase(Microsoft.SharePoint.Client.ListItemCollection targetItems, int chunk,
            string listid,
            string listname,
            string weburl)
        {
            string targetName = String.Empty;
            // The option is translated to the field's internal name through
            // Constants.propertyNameMapping when a mapping exists. Otherwise the option is used as
            // the field name unchanged.
            if (!Constants.propertyNameMapping.TryGetValue(Options.OptionTargetFieldToCheckForDuplicates, out targetName))
            {
                targetName = Options.OptionTargetFieldToCheckForDuplicates;
            }
            List<Talnelio.Common.SPOMigration.ServiceAndDataContract.IncrementalListItem> itemList = new List<Talnelio.Common.SPOMigration.ServiceAndDataContract.IncrementalListItem>();

            foreach (Microsoft.SharePoint.Client.ListItem item in targetItems)
            {
                Talnelio.Common.SPOMigration.ServiceAndDataContract.IncrementalListItem newitem = new Talnelio.Common.SPOMigration.ServiceAndDataContract.IncrementalListItem()
                {
                    ItemId = item.Id,
                    ListId = listid,
                    ListUrl = listname,
                    WebUrl = weburl,
                    UniqueProp = Options.OptionTargetFieldToCheckForDuplicates,
                    UniqueValue = Convert.ToString(item[targetName])
                };

                itemList.Add(newitem);

            }

            DeltaServiceClient.Fetch(x => x.RegisterIncrementalItems(itemList),true);

        }


        private string RetrieveItemsID()
        {
            return String.Empty;
        }

        private bool IncrementalUpdateItemProperties()
        {


            return true;
        }
        public IEnumerable<Talnelio.Common.SPS2007Handler.MembershipProvider> GetMembershipProvidersOnSharePoint()
        {
            return null;
        }
        /// <summary>
        /// Credentials come from the first entry in DomainsToRead, so the request must list at
        /// least one domain. Empty user name or password falls back to the global credentials, and
        /// impersonation happens only when both are present.
        /// </summary>
        public GetADEntitiesResponse GetActiveDirectoryMember(GetADEntitiesRequest request)
        {
            using (var impersonationHandle = new UserImpersonation())
            {
                String userName = request.DomainsToRead[0].UserName;
                String password = request.DomainsToRead[0].Password;

                if (String.IsNullOrEmpty(userName))
                {
                    userName = NetworkConfig.GlobalCredentials.UserName;
                }

                if (String.IsNullOrEmpty(password))
                {
                    password = NetworkConfig.GlobalCredentials.Password;
                }

                // Check impersonation.
                if (!String.IsNullOrEmpty(userName) && !String.IsNullOrEmpty(password))
                {
                    impersonationHandle.ImpersonateUser(request.DomainsToRead[0].DomainName, userName, password);
                }

                // Replaces any earlier reader and starts reading. GetNextChunk depends on both
                // fields set here.
                _adReadManager = new Talnelio.Common.ActiveDirectory.ADReadManager(request);
                _adReadManager.StartReading();

                // Resets the per-domain running totals, with capacity set to the number of
                // requested domains.
                _domainToEntityCount = new Dictionary<string, long>(request.DomainsToRead.Count);

                // Give the reader some time to collect data.
                Thread.Sleep(5000);
                return GetNextChunk();
            }
        }

        /// <summary>
        /// Each call returns at most one chunk of entities plus the pending status messages.
        /// FetchCompleted is set only when the reader is Closed and there is no chunk or the chunk
        /// holds no entities.
        /// </summary>
        public GetADEntitiesResponse GetNextChunk()
        {
            var response = new GetADEntitiesResponse();
            IADChunk chunk = _adReadManager.GetNextAvailableChunk();

            if (chunk != null)
            {
                if (!chunk.HasEntity)
                {
                    // No more entities to insert, just wait.
                    if (_adReadManager.ReadStatus == GlobalReadStatus.Closed)
                    {
                        response.FetchCompleted = true;
                    }
                }
                else
                {
                    // Entities are copied into a new list before the chunk is cleared below.
                    response.ADEntities = new List<ADEntity>(chunk.GetEntities());
                    // Match results to count. 
                    String domainName = chunk.DomainName;

                    // The count is cumulative per domain. For example, chunks of 500 and then 300
                    // from one domain make the second message report 800.
                    if (!_domainToEntityCount.ContainsKey(domainName))
                    {
                        _domainToEntityCount.Add(domainName, response.ADEntities.Count);
                    }
                    else
                    {
                        _domainToEntityCount[domainName] += response.ADEntities.Count;
                    }

                    _adReadManager.AddStatusMessage(ADStatusMessageType.Verbose,
                        String.Format("Retrieved '{0}' members of Domain '{1}'", _domainToEntityCount[domainName], domainName));
                }

                chunk.Clear();
            }
            else
            {
                if (_adReadManager.ReadStatus == GlobalReadStatus.Closed)
                    response.FetchCompleted = true;
            }

            response.ADStatusMessages = _adReadManager.GetStatusMessages();
            return response;
        }

        /// <summary>
        /// Copies status messages into the execution report. Error and Warning keep their level and
        /// any other type becomes Information. Nothing happens when the report or the messages are
        /// null.
        /// </summary>
        private void UpdateADReadStatus(IEnumerable<ADStatusMessage> messages)
        {
            if (ExecutionReport == null || messages == null) return;

            foreach (ADStatusMessage msg in messages)
            {
                var type = Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Information;
                switch (msg.MessageType)
                {
                    case ADStatusMessageType.Error:
                        type = Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Error;
                        break;
                    case ADStatusMessageType.Warning:
                        type = Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Warning;
                        break;
                }

                ExecutionReport.AddEntry(type, msg.Message);
            }
        }


        /// <summary>
        /// Gets the content types of the specified list.
        /// </summary>
        /// <param name="request">Request containing details to get the content types of the specified list.</param>
        /// <returns>
        /// Response from the list content types retrieval.
        /// </returns>
        public Talnelio.Common.SPS2007Handler.ContentTypes.GetContentTypesResponse GetAllListContentTypes(Talnelio.Common.SPS2007Handler.ContentTypes.GetListContentTypesRequest request)
        {
            return SharePointApiHandler.GetAllListContentTypes(request);
        }


        /// <summary>
        /// Gets all the Content Types of the specified site and all its parents
        /// </summary>
        /// <param name="request">Request of the Content Type retrieval</param>
        /// <returns>All the Site's Content Types</returns>
        public Talnelio.Common.SPS2007Handler.ContentTypes.GetContentTypesResponse
            GetAllSiteContentTypes(Talnelio.Common.SPS2007Handler.ContentTypes.GetSiteContentTypesRequest request)
        {
            // Stays null when AvailableContentTypes is null, in which case the method returns null
            // instead of a response.
            Talnelio.Common.SPS2007Handler.ContentTypes.GetContentTypesResponse responseContentTypes = null;

            try
            {
                // The empty-URL error is caught below and reaches the caller as a FaultException,
                // like any other error.
                if (String.IsNullOrEmpty(request.Url))
                {
                    throw new ArgumentOutOfRangeException("request.Url");
                }

                ClientContext ctx = Talnelio.SP2013Online.Utils.Admin.GetAuthenticatedClientContext(request.Url);
                
                if (ctx.Web == null)
                {
                    throw new InvalidOperationException(String.Format("Web '{0}' was not found", request.Url));
                }

                Logging.LogWriteLine("Reading Content Types from web '{0}' and its parents", request.Url);
                var responseColContentTypes = ctx.Web.AvailableContentTypes;

                if (responseColContentTypes != null)
                {
                    ctx.Load(responseColContentTypes);

                    ctx.ExecuteQueryWithIncrementalRetry();

                    responseContentTypes =
                        new Talnelio.Common.SPS2007Handler.ContentTypes.GetContentTypesResponse
                        {
                            ContentTypes =
                                SPSContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes(ctx, responseColContentTypes)
                        };
                }

                Logging.LogWriteLine("Successfully retrieved Content Types from Site '{0}' and its parents", request.Url);

                return responseContentTypes;
            }
            catch (Exception exception)
            {
                Logging.LogWriteLine("Failed reading Content Types from Site '{0}' and its parents", 
                    request.Url, exception);

                // Every failure is wrapped in a FaultException carrying ExceptionDetail, so
                // service callers receive the original message.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
            }
        }

        /// <summary>
        /// Returns the fields available to the web at siteUrl, which with AvailableFields includes
        /// those inherited from parent webs. Unlike GetAllSiteContentTypes, any failure is logged
        /// and yields an empty array instead of an exception.
        /// </summary>
        public Talnelio.Common.SPS2007Handler.ContentTypes.SPFieldData[] GetSiteColumns(string siteUrl)
        {
            List<Talnelio.Common.SPS2007Handler.ContentTypes.SPFieldData> siteColumns = null;

            try
            {
                if (String.IsNullOrEmpty(siteUrl))
                {
                    throw new ArgumentOutOfRangeException("siteUrl");
                }

                ClientContext ctx = Talnelio.SP2013Online.Utils.Admin.GetAuthenticatedClientContext(siteUrl);
                if (ctx.Web == null)
                {
                    throw new InvalidOperationException(String.Format("Web '{0}' was not found", siteUrl));
                }

                var responseColFields = ctx.Web.AvailableFields;

                if (responseColFields != null)
                {
                    ctx.Load(responseColFields);
                    ctx.ExecuteQueryWithIncrementalRetry();

                    siteColumns = SPSContentTypeUtils.CreateSPFieldDatasFromSPFields(responseColFields);
                }

                return siteColumns.ToArray();
            }
            catch (Exception exception)
            {
                Logging.LogWriteLine("Could not get Site Columns from site '{0}'", siteUrl, exception);

                return Talnelio.Common.Collection.EmptyArray<Talnelio.Common.SPS2007Handler.ContentTypes.SPFieldData>.Instance;
            }
        }
    }
}
