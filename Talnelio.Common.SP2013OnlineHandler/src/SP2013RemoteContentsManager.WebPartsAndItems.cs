/*
 * Reads and registers SharePoint Online content for a migration. It fetches a page's web part zone
 * data, a term set's terms, list items and attachments, mostly by passing calls on to helper
 * utilities. The main routine reads one folder of a list: it builds CAML filter parameters,
 * queries item properties, retries without lookup columns when the lookup threshold is exceeded,
 * and turns each returned row into an Item collected in one dictionary. Registering and
 * unregistering items first maps each request to a deployment list item for a migration database
 * call, then calls the link resolver service. A comparer at the end orders security groups
 * relative to their owner.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.OnlineCommonUtils;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.O365.SandboxedContracts;
using Talnelio.SP2013Online.Utils;

using ADEntity = Talnelio.Common.SPS2007Handler.ADEntity;
using Folder = Talnelio.Common.SPS2003Handler.Folder;
using Group = Talnelio.Common.SPS2003Handler.Security.SPGroup;
using Item = Talnelio.Common.SPS2003Handler.Item;
using ListItem = Talnelio.Common.SPS2003Handler.ListItem;
using Site = Talnelio.Common.SPS2003Handler.Site;





namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Summary description for SP2013RemoteContentsManager.
    /// </summary>
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        #region + 13=>16 Functions +

        /// <summary>
        /// Returns the helper's string array for the page, or the default of two empty strings when
        /// the lookup reports failure or anything throws. Errors are logged, never rethrown, so
        /// callers must check for empty strings rather than catch exceptions.
        /// </summary>
        public override string[] GetZoneInfoProgId(string siteUrl, string pageUrl)
        {
            var retVal = new string[] { "", "" };
            try
            {
                LogWriteLine("Retrieving Page Zone info and Prog Id of page '{0}'", pageUrl);
                Guid siteCollectionId;
                string siteCollectionSiteUrl;
                // The zone lookup needs the site collection's id and URL, so both are resolved
                // from the web URL before the call.
                O365WebUtils.GetWebIdSiteCollectionSiteUrl(siteUrl, out siteCollectionId, out siteCollectionSiteUrl);
                var res = O365WebUtils.GetZoneInfoProgId(siteCollectionSiteUrl, siteUrl, pageUrl, siteCollectionId);
                if (!res.IsSuccess)
                {
                    LogWriteLine("Failed retrieving Page Zone info and Prog Id of page '{0}'", pageUrl);
                    return retVal;
                }
                retVal = res.retString;
                return retVal;
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed retrieving Page Zone info and Prog Id of page '{0}'", pageUrl, ex);
                return retVal;
            }
        }

        /// <summary>
        /// Add Web Parts to Page
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="pageUrl"></param>
        /// <param name="webParts"></param>
        /// <param name="newWebParts">The new created web parts with web part info after add (get from source web parts manager)</param>
        /// <param name="warning">Contains a warning message if any occurred during add web part process.</param>
        /// <returns></returns>
        public override bool AddWebPartsToPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, out TzSPWebPartCollection newWebParts, out string warning)
        {
            throw new NotImplementedException("AddWebPartsToPage not implemented");
        }

        /// <summary>
        /// Add Web Parts to Wiki Page
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="pageUrl"></param>
        /// <param name="webParts"></param>
        /// <param name="isEnterpriseWikiSite"></param>
        /// <param name="replaceExistingPageContent"></param>
        /// <param name="newWebParts"></param>
        /// <param name="warning"></param>
        /// <returns></returns>
        public override bool AddWebPartsToWikiPage(string siteUrl, string pageUrl, TzSPWebPartCollection webParts, bool isEnterpriseWikiSite, bool replaceExistingPageContent, out TzSPWebPartCollection newWebParts, out string warning)
        {
            throw new NotImplementedException("AddWebPartsToWikiPage not implemented");
        }

        /// <summary>
        /// Remove Web Parts from page
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="pageUrl"></param>
        /// <returns></returns>
        public override bool RemoveExistingWebParts(string siteUrl, string pageUrl)
        {
            throw new NotImplementedException("RemoveExistingWebParts not implemented");
        }


        /// <summary>
        /// Update the QuickLaunch Bar
        /// </summary>
        /// <param name="commitSite"></param>
        /// <param name="quickLaunch"></param>
        /// <param name="inheritCurrentNavigation"></param>
        /// <param name="includeSubSiteNavigation"></param>
        /// <param name="includePageNavigation"></param>
        /// <param name="excludedCurrentNavUrlsWithGuid"> the navigation that will be kept only the urls registered in gb</param>
        public override void UpdateQuickLaunch(Site commitSite, string quickLaunch, bool inheritCurrentNavigation, bool includeSubSiteNavigation, bool includePageNavigation, Hashtable excludedCurrentNavUrlsWithGuid)
        {
        }


        /// <summary>
        /// Update the TopNavigation Bar. navigation will have a number of links represented as "text1,url1|text2,url2|...|textN,urlN"
        /// </summary>
        /// <param name="commitSite"></param>
        /// <param name="topNavigationBar"></param>
        /// <param name="includeSubSiteNavigation"></param>
        /// <param name="excludedUrlsWithGuid"> the navigation that will be kept only the urls registered in gb</param>
        public override List<string> UpdateTopNavigationBar(Site commitSite, string topNavigationBar,
            bool includeSubSiteNavigation, bool includePageNavigation, bool onTopNavigationBar, bool inheritParentNavigationBar, 
            bool isParentDeploySourceNull, Hashtable excludedUrlsWithGuid)
        {
            throw new NotImplementedException("UpdateTopNavigationBar not implemented");
        }


        /// <summary>
        /// Passes every argument unchanged to UpdateTermStoreInfo and returns its list as is.
        /// </summary>
        public override List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName)
        {
            return UpdateTermStoreInfo(listUrl, terms, listName, propName);
        }

        /// <summary>
        /// Retrieves terms of a specified term set
        /// </summary>
        /// <param name="siteUrl">Site URL</param>
        /// <param name="sspId">SSP (Term Store) ID</param>
        /// <param name="termSetId">Term Set ID</param>
        /// <param name="anchorId">Anchor (root win TermSet) ID</param>
        /// <returns>List of terms</returns>
        public override List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId)
        {
            // The utility's result is copied into a List so the override's return type is met.
            return DERemoteUtilityInternal.GetTermsOfTermSet(siteUrl, sspId, termSetId, anchorId).ToList();
        }

        #endregion + 13=>16 Functions +


        /// <summary>
        /// Gets issue items
        /// </summary>
        /// <param name="list"></param>
        /// <param name="listName"></param>
        /// <param name="query"></param>
        /// <param name="rowLimit"></param>
        /// <returns></returns>
        public override XmlNode GetIssuesItems(SPList list, string listName, string query, uint rowLimit)
        {
            throw new NotImplementedException("GetIssuesItems not implemented");
        }

        /// <summary>
        /// The CAML query, view fields and query options nodes go to the API handler as given; no
        /// filtering or paging happens here.
        /// </summary>
        public override XmlNode GetListItems(Site site, string listName, string viewName, XmlNode ndQuery,
            XmlNode ndViewFields, string rowLimit, XmlNode ndQueryOptions, string strWebId)
        {
            return SharePointApiHandler.GetListItems(site, listName, viewName, ndQuery, ndViewFields, rowLimit, ndQueryOptions, strWebId);
        }


        public override Item GetListItem(Item item)
        {
            return SharePointApiHandler.GetListItem(item);
        }

        /// <summary>
        /// Calls through the overridable GetListItem, so a subclass that overrides GetListItem also
        /// changes what this method returns.
        /// </summary>
        public virtual Item GetListItemBase(Item item)
        {
            return GetListItem(item);
        }

        /// <summary>
        /// Reads the items of one list folder into a dictionary filled by the post-processing
        /// helpers, then reads permissions if asked. It gives back an empty dictionary when the
        /// query returns null. For a document library read for folders only (readOnlyFolders true,
        /// tempReadOnlyFolders false) no query runs, so the result stays empty.
        /// </summary>
        public Dictionary<string, Item> GetItemsAndPropertiesCore(SPList list, Folder folder,
            PropertyCollection props, bool readVersions, bool readOnlyFolders, bool readSecurity,
            string folderUrl, string folderServerRelativeUrl, bool tempReadOnlyFolders, bool readDiscussionItems)
        {
            try
            {
                //OnPremise As Online
                if (Options.OptionIsTargetOnPremiseAsOnline)
                    return base.GetItemsAndPropertiesCore(list, folder, props, readVersions,
                        readOnlyFolders, readSecurity, folderUrl, folderServerRelativeUrl,
                        tempReadOnlyFolders, readDiscussionItems);

                // These collections are shared accumulators. The per-item helper fills them during
                // the loop, and the issue and discussion helpers consume them once the loop ends.
                var createdBy = new Dictionary<string, Dictionary<string, int>>();
                var readIssuesItems = new Dictionary<string, ItemCollection>();
                List<string> vargetUsers = new List<string>();
                Dictionary<string, Item> huge = new Dictionary<string, Item>();
                // Issue lists count as versioned, which switches both the CAML filters and the
                // per-item post-processing to their issue behaviour.
                bool isTargetVersioned = IsIssueList(list);
                // Becomes true only after the retry without lookup columns, so post-processing
                // knows lookup values are absent from the rows.
                bool userSkipLookupColumns = false;
                List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();

                // A document library's files are queried unless only its folders are wanted.
                if (list.BaseType != SPBaseType.DocumentLibrary || (list.BaseType == SPBaseType.DocumentLibrary &&
                    (tempReadOnlyFolders || !readOnlyFolders)))
                {
                    Log.WriteLine(LogLevel.Debug, "SPRemoteHandler", "Reading Items in Folder '{0}'", folderUrl);


                    // Prepare values for caml filter
                    List<CAMLFilterParamter> camlFilters = new List<CAMLFilterParamter>();
                    // Tells the query helper how to combine the filters; NONE fits the single
                    // FSObjType filter used for non-issue lists.
                    Condition conditionStrategy = Condition.NONE;
                    if (isTargetVersioned)
                    {
                        // With versions wanted, the only filter is ID > 0, which does not exclude
                        // non-current rows. Otherwise IsCurrent = 1 is combined by AND with ID >
                        // 0, so only current rows are kept.
                        if (readVersions)
                        {
                            conditionStrategy = Condition.GREATER_THAN;
                            camlFilters.Add(new CAMLFilterParamter()
                            {
                                Name = "ID",
                                Condition = Condition.GREATER_THAN,
                                Type = FieldDataType.Integer,
                                Value = "0"
                            });
                        }
                        else
                        {
                            conditionStrategy = Condition.AND;
                            camlFilters.Add(new CAMLFilterParamter()
                            {
                                Name = "IsCurrent",
                                Condition = Condition.EQUAL_TO,
                                Type = FieldDataType.BOOLEAN,
                                Value = "1"
                            });
                            camlFilters.Add(new CAMLFilterParamter()
                            {
                                Name = "ID",
                                Condition = Condition.GREATER_THAN,
                                Type = FieldDataType.Integer,
                                Value = "0"
                            });
                        }
                    }
                    else
                    {
                        // For non-issue lists the filter picks folders ("1") in a temporary
                        // folder-only pass, and non-folder items ("0") in every other pass.
                        camlFilters.Add(new CAMLFilterParamter()
                        {
                            Name = "FSObjType",
                            Condition = Condition.EQUAL_TO,
                            Type = FieldDataType.BOOLEAN,
                            Value = tempReadOnlyFolders ? "1" : "0"
                        });
                    }

                    //Get list items with parameters (cmaml, paging)
                    try
                    {
                        // A null view-field list is passed on the first attempt; only the retry
                        // narrows the fields.
                        items = SharePointApiHandler.GetListItemsProperties(list.ParentSite.Url, list.Guid, folderServerRelativeUrl, camlFilters, conditionStrategy, null);
                    }
                    catch (Exception ex)
                    {
                        // The retry depends on this exact message text. Any other failure, or a
                        // failure of the retry itself, leaves the method.
                        if (ex.Message.Contains("The query cannot be completed because the number of lookup columns it contains exceeds the lookup column threshold"))
                        {
                            // Get all properties view fields except lookup types
                            List<string> viewFields = SPSContentsManager.PropertiesToPassOnQueryViewFields(list, props, false, true);
                            // The retry reuses the same filters and strategy and adds only the
                            // view fields, which exclude lookup-type properties.
                            Log.WriteLine(LogLevel.Warning, "SPRemoteHandler", "Failed Getting ListItems.Reason : '{0}'. Attempting to get listitem skipping lookup properties", ex.Message);
                            items = SharePointApiHandler.GetListItemsProperties(list.ParentSite.Url, list.Guid, folderServerRelativeUrl, camlFilters, conditionStrategy, viewFields);
                            userSkipLookupColumns = true;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }

                // A null result from the query helper ends the read early, so permissions are not
                // read in this case.
                if (items == null)
                {
                    return new Dictionary<string, Item>();
                }

                if (items.Count > 0)
                {
                    // Replies found while walking the rows are gathered here and matched to their
                    // discussions only after every row has been seen.
                    Dictionary<string, DiscussionItem> replesToDiscussionItems = new Dictionary<string, DiscussionItem>();

                    for (int j = 0; j < items.Count; j++)
                    {
                        Dictionary<string, object> ht;
                        ht = items[j];
                        // Every row must carry an "ID" key, or a KeyNotFoundException ends the
                        // read.
                        string thisId = ht["ID"].ToString();

                        // The item URL is built from the folder URL and the row index: row 2 in
                        // folder "Docs/A" becomes "Docs/A/2", with the row's ID. The row's values
                        // are then applied to the new item.
                        Item item = CreateListItemFromDictionary(new ListItem("", folderUrl + "/" + j.ToString(),
                            thisId, list), ht);

                        // A library's document read with its versions gives one item per version.
                        if (readVersions && !(item is Folder) && list.BaseType == SPBaseType.DocumentLibrary)
                            HandleItemVersions(list, huge, item, null, false, true);
                        else if (IncludeFolderDuringRead(list.Url, item, folder))
                        {
                            // The helper may change readVersions, and the returned value replaces
                            // it, so later rows and the discussion step see the updated flag.
                            readVersions = PostProcessingOfReadedItem(list, readVersions, createdBy, readIssuesItems, vargetUsers, huge, isTargetVersioned, 
                                userSkipLookupColumns, replesToDiscussionItems, item);
                        }
                   }

                    // Issue items and user names gathered across all rows are handled in one pass
                    // after the loop.
                    IssueRelatedHandlingDuringRead(readIssuesItems, vargetUsers, isTargetVersioned);                    

                    // Runs last so every reply collected in the loop can be attached to its
                    // discussion item.
                    DiscussionRelatedHandlingDuringRead(list, readVersions, huge, replesToDiscussionItems);

                }
                // Items read with their security take their permissions (an inheriting one none).
                if (readSecurity)
                    GetItemsPermissions(huge);
                // Keys and values are those added by the version and post-processing helpers; this
                // method adds none itself.
                return huge;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override FileDetailsCollection GetAttachmentCollection(ListItem item)
        {
            return SharePointApiHandler.GetAttachmentCollection(item);
        }

        #region +GetMetaDataDefaults+

        public override List<MetaDataDefaults> GetMetaDataDefaults(SPList list, string folderName)
        {
            return null;
        }

        #endregion

        #region +Registration Functions+

        /// <summary>
        /// Any failure of the connectivity test is rethrown as SPRemoteHandlerException carrying
        /// the original exception and its message.
        /// </summary>
        public bool TestConnectivity()
        {
            try
            {
                return LinkResolverServiceClient.TestConnectivity(true);
            }
            catch (Exception ex)
            {
                throw new SPRemoteHandlerException(ex, ex.Message);
            }
        }

        /// <summary>
        /// The migration database insert is attempted first; its failure is logged and swallowed.
        /// The method's return value comes only from the link resolver registration, which runs in
        /// every case.
        /// </summary>
        public override bool RegisterItem(RegisterUrlRequest[] itemUrlPairs, string sourceUrl)
        {
            try
            {
                var deploymentItems = GetDeploymentListItemFromRegisterUrlRequest(itemUrlPairs);
                var result = DeltaServiceClient.Fetch(x => x.InsertDeploymentListItems(deploymentItems), true);
            }

            catch (Exception ex)
            {
                LogWriteLine("Failed to insert items in migration db", ex);
            }

            // Runs even when the database insert failed, so the link resolver and the database can
            // disagree about which items are registered.
            return LinkResolverServiceClient.RegisterItem(itemUrlPairs, sourceUrl, true);
        }

        /// <summary>
        /// Mirrors RegisterItem: a failed database delete is only logged, and the result comes
        /// solely from the link resolver.
        /// </summary>
        public override bool UnRegisterItem(RegisterUrlRequest[] itemUrls, string sourceUrl)
        {
            try
            {
                var deploymentItems = GetDeploymentListItemFromRegisterUrlRequest(itemUrls);
                var result = DeltaServiceClient.Fetch(x => x.DeleteItemsFromDeploymentList(deploymentItems), true);
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed to delete items from migration db", ex);
            }

            return LinkResolverServiceClient.UnRegisterItem(itemUrls, sourceUrl, true);
        }

        /// <summary>
        /// Maps each request field by field into a deployment list item, keeping the order of the
        /// input array.
        /// </summary>
        private IEnumerable<DeploymentListItem> GetDeploymentListItemFromRegisterUrlRequest(RegisterUrlRequest[] itemUrlPairs)
        {
            var deploymentItems = new List<DeploymentListItem>();
            foreach (RegisterUrlRequest rPair in itemUrlPairs)
            {
                // TargetUrl falls back to the source id when no target id was given. A request
                // with SourceItemId "a/b" and an empty TargetItemId gets TargetUrl "a/b".
                deploymentItems.Add(new DeploymentListItem
                {
                    SourceUrl = rPair.SourceItemId,
                    IsLeaf = rPair.IsLeafItem,
                    ParentUrl = rPair.TargetParentId,
                    ListId = rPair.ParentGuid,
                    TargetUrl = (String.IsNullOrEmpty(rPair.TargetItemId)) ? rPair.SourceItemId : rPair.TargetItemId,
                    ItemId = rPair.CommittedItemID,
                    ItemGuid = rPair.CommittedItemUniqueID,
                    ItemValue = rPair.ItemPropertyValue,
                    ItemName = rPair.ItemName,
                });
            }
            return deploymentItems;
        }

        #endregion


        /// <summary>
        /// The taxonomy field is created through the list's parent site URL and the list GUID; the
        /// handler's boolean result is returned unchanged.
        /// </summary>
        protected override bool CreateTaxonomyField(SPList list, Property prop)
        {
            return new TaxonomyHandler().CreateTaxonomyFieldInList(list.ParentSite.Url, list.Guid, prop);
        }

        private delegate Guid ConcreteCreateListFromListTemplateDelegate(string siteUrl, string title, string templateName);

        private delegate CreateWebResponse ConcreteCreateWebDelegate(CreateWebRequest request);

        private delegate bool ConcreteSetSiteTitleAndDescriptionDelegate(string siteUrl, string title, string description, bool inheritNavigation);

        private delegate void SetSiteGroupAssociationDelegate(string siteUrl, int groupId, int groupAssociation);

        private delegate void SetSiteGroupCreationDelegate(string siteUrl, int groupId);

        private delegate bool UpdateListPropertiesDelegate(string xml, string listVersion);

        private delegate bool UpdateListViewsDelegate(string siteUrl, Guid listId, SPHandlerViewCollection spHandlerViewCollection, ListHandleViews listHandleViews);
    }

    public class GroupComaprer : IComparer<Group>
    {
        #region IComparer<Group> Members

        /// <summary>
        /// Returns 0 when the two groups are equal by the == operator, and 1 when y is x's owner,
        /// so an owned group sorts after its owner. Every other pair, including one where x owns y,
        /// returns -1.
        /// </summary>
        public int Compare(Group x, Group y)
        {
            if (x == y)
                return 0;
            if (x.Owner == y)
                return 1;

            return -1;
        }

        #endregion
    }
}
