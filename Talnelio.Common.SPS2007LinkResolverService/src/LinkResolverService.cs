/*
 * Exposes a WCF service that maps source item URLs to target URLs and keeps incremental-migration,
 * dashboard and deployment records, all through static database backends. The constructor calls
 * InitializeServiceBackend, which reads the BackEndType app setting and fills the shared fields:
 * one local handler for writes, plus ordered lists of handlers and data accesses for reads.
 * Lookups mostly walk those lists in order and stop at the first backend that returns something,
 * while most writes go only to the local handler. Several reads parse record strings joined with
 * ";#" back into response objects. Failures in the main link operations are logged and sent to the
 * client as FaultException<ExceptionDetail>.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceModel;

using Talnelio.LinkResolver.Common;
using Talnelio.LinkResolver.Common.DataAccess;
using Talnelio.LinkResolver.Common.HelperClasses;
using Talnelio.Common.LinkResolverService.Interfaces;
using Talnelio.LinkResolver.Common.Logging;
using Talnelio.LinkResolver.Common.Models;
using Talnelio.Common.LinkResolver.DBHandlers;
using Talnelio.Common.LinkResolver.DBHandlers.Utils;
using Talnelio.Common.SPS2007LinkResolver;

using RestSharp;

namespace Talnelio.Common.SPS2007LinkResolverService
{
    /// <summary>
    /// With InstanceContextMode.Single, WCF uses one service instance for the whole host, so the
    /// constructor and its backend setup run once per host rather than once per call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class LinkResolverService : ILinkResolverService, ILinkResolverServiceV2
    {
        #region fields and constructor

        /// <summary>
        /// Local handler that receives every write done through IDBHandler; it is also the first
        /// element of _dbHandlers.
        /// </summary>
        private static IDBHandler _dbHandler;
        /// <summary>
        /// Local data access used by the on-premise registration methods; it stays null under the
        /// SqlCe backend, so those methods return false there.
        /// </summary>
        private static DataAccess _dbAccess;

        /// <summary>
        /// Ordered handlers searched by the read methods; the local one comes first, followed by
        /// any extra databases found at startup.
        /// </summary>
        private static IEnumerable<IDBHandler> _dbHandlers;
        /// <summary>
        /// Ordered data accesses used for unregistering and deployment lookups; the list is empty
        /// under SqlCe.
        /// </summary>
        private static IEnumerable<DataAccess> _dbAccesses;

        public LinkResolverService()
        {
            // If the BackEndType setting is missing or unsupported this throws, so the service
            // cannot be constructed.
            InitializeServiceBackend();
        }

        #endregion


        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string[] GetRegisteredItem(GetUrlRequest req)
        {
            // Returned only when no target type finds anything, so the caller gets an empty array
            // rather than null.
            string[] targetItemURLs = new string[0];
            Log.LogData(LogLevel.Information, "Get request for item with id '{0}' of Ecm '{1}'", req.SourceItemId, req.EcmType);

            EcmType[] targetEcms;

            try
            {
                // if the incoming URL string is null or empty return an empty string array
                if (string.IsNullOrEmpty(req.SourceItemId))
                {
                    return new string[0];
                }

                // Since the incoming URL may have been encoded twice, we need to decode twice.
                var sourceItemUrl = req.SourceItemId.UrlDecode().UrlDecode();
                sourceItemUrl = sourceItemUrl.HtmlDecode();
                // The request's EcmType picks the ordered list of types to try; the search stops
                // at the first type that yields any URLs. For "Navigation", a match stored as
                // SPSNavigationTermSet is found only after SPSNavigationTerm comes back empty.
                if (req.EcmType == "Navigation")
                {
                    targetEcms = new[] { 
                        EcmType.SPSNavigationTerm, 
                        EcmType.SPSNavigationTermSet, 
                        EcmType.SPSNavigationLink 
                    };
                }
                else if (req.EcmType == "WebPart")
                {
                    targetEcms = new[] { 
                        EcmType.SPSWebPart, 
                        EcmType.SPSNavigationTerm, 
                        EcmType.SPSNavigationTermSet, 
                        EcmType.SPSNavigationLink 
                    };
                }
                else if (string.IsNullOrEmpty(req.EcmType))
                {
                    // An empty EcmType searches every listed type, from the most specific to the
                    // generic ones.
                    targetEcms = new[] { 
                        EcmType.SPSWebPart, 
                        EcmType.SPSNavigationTerm, 
                        EcmType.SPSNavigationTermSet, 
                        EcmType.SPSNavigationLink,
                        EcmType.SPSSitePage, 
                        EcmType.SPSListJump, 
                        EcmType.SPSListPage,
                        EcmType.SPSSiteServerRelative,
                        EcmType.SPSSite,
                        EcmType.Generic,
                        EcmType.SPSBlogHome                        
                    };
                }
                else
                {
                    // Any other string must name a single type; it is converted here and checked
                    // in the loop below.
                    targetEcms = new[] { LinkResolverUtils.TryGetEcmType(req.EcmType) };
                }

                foreach (var ecmType in targetEcms)
                {
                    // An unrecognised type string turns into an ArgumentException, which the catch
                    // below sends to the client as a fault.
                    if (ecmType == EcmType.NotSet)
                    {
                        throw new ArgumentException(string.Format("The parameter EcmType has invalid value '{0}'.", req.EcmType), "EcmType");
                    }

                    var regItemsConcurrentCol = new ConcurrentBag<string[]>();
                    // All backends are queried in parallel for the current type. Break keeps later
                    // iterations from being started, but handlers that are already running can
                    // still add results, so URLs from more than one backend may be merged.
                    Parallel.ForEach(_dbHandlers,
                            (handler, loopstate) =>
                            {
                                var regItems = handler.GetRegisteredItem(sourceItemUrl, ecmType);
                                if (regItems != null && regItems.Any())
                                {
                                    regItemsConcurrentCol.Add(regItems);
                                    loopstate.Break();
                                }
                            });

                    // Results from every handler that matched are flattened into one list; their
                    // order depends on which parallel calls finished first.
                    var regItemsList = new List<string>();

                    foreach (var item in regItemsConcurrentCol)
                    {
                        regItemsList.AddRange(item);
                    }

                    // A non-empty result for this type ends the search; otherwise the next type in
                    // targetEcms is tried.
                    if (regItemsList.Any())
                    {
                        return regItemsList.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "GetRegisteredItem method parameters: ItemSourceUrl '{0}', EcmType '{1}'", req.SourceItemId, req.EcmType);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            Log.LogData(LogLevel.Information, "Response from Link Resolver Service '{0}'", targetItemURLs.Length);

            return targetItemURLs;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]        
        public bool RegisterItem(RegisterUrlRequest[] itemUrlPairs)
        {
            // Collects the valid, decoded pairs so they can be written to the local handler in one
            // batch after validation.
            List<RegisterUrlRequest> btchItemUrlPairs = new List<RegisterUrlRequest>();

            try
            {
                Log.LogData(LogLevel.Information, "Starting Item Registration.");
                foreach (RegisterUrlRequest itemUrl in itemUrlPairs)
                {
                    // Null entries in the request array are skipped without logging.
                    if (itemUrl != null)
                    {
                        Log.LogData(LogLevel.Information,
                            "Add request for item with sourceId '{0}', targetId '{1}' and ecmType '{2}'." +
                            "User Identity '{3}'",
                            itemUrl.SourceItemId, itemUrl.TargetItemId, itemUrl.EcmType, System.Security.Principal.WindowsIdentity.GetCurrent().Name);
                        try
                        {
                            // A single pair with an unrecognised type aborts the whole request
                            // before anything is written, because the batch is stored only after
                            // this loop.
                            if (LinkResolverUtils.TryGetEcmType(itemUrl.EcmType) == EcmType.NotSet)
                            {
                                throw new ArgumentException(string.Format("The parameter EcmType has invalid value '{0}'.", itemUrl.EcmType), "EcmType");
                            }

                            // Pairs with a missing source or target are logged and left out of the
                            // batch, and the rest continue.
                            if (string.IsNullOrEmpty(itemUrl.SourceItemId) || string.IsNullOrEmpty(itemUrl.TargetItemId))
                            {
                                Log.LogData(LogLevel.Information, "Skipped registration of item as source url or target url is empty");
                                continue;
                            }
                            //as url is encoded few times, decoding it.
                            itemUrl.SourceItemId = itemUrl.SourceItemId.UrlDecode();
                            itemUrl.TargetItemId = itemUrl.TargetItemId.UrlDecode();
                            itemUrl.TargetParentId = itemUrl.TargetParentId.UrlDecode();
                            
                            btchItemUrlPairs.Add(itemUrl);
                        }
                        catch (Exception ex)
                        {
                            Log.LogError(ex, "RegisteredItem method parameters: ItemSourceUrl '{0}', ItemTargetUrl '{1}', EcmType '{2}'.",
                                itemUrl.SourceItemId, itemUrl.TargetItemId, itemUrl.EcmType);
                            throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                        }
                    }
                }

                Exception lastError;
                // The batch goes only to the local handler. An error reported through lastError is
                // rethrown and reaches the client as a fault, even if res is already set.
                bool res = _dbHandler.RegisterItem(btchItemUrlPairs.ToArray(), out lastError);

                if (lastError != null)
                {
                    throw lastError;
                }

                // The setting is compared case-insensitively, so "True" also turns on the central
                // registration.
                if (ConfigurationManager.AppSettings["UseExtensionForRedirection"].ToLower() == "true")
                {
                    // Runs only after the local write has succeeded; it does not change the value
                    // returned.
                    RegisterItemsToCentralDB(btchItemUrlPairs);
                }
                

                Log.LogData(LogLevel.Information, "Item registered successfully");

                return res;
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Some urlpairs are not registered successfully. Please check log for details. Last Error Message:" + ex.Message);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Sends each registered source/target pair to the redirection API. Errors are logged and
        /// never reach the caller, so central registration cannot fail a local registration.
        /// </summary>
        private void RegisterItemsToCentralDB(List<RegisterUrlRequest> urls)
        {
            try
            {
                //API calls
                string url = ConfigurationManager.AppSettings["RedirectionApiUrl"];
                // Adds a trailing slash if it is missing, so a base URL configured with or without
                // one resolves to the same ".../api" root.
                if (!url.EndsWith("/"))
                    url = url + "/";
                url = url + "api";
                IRestClient client = new RestClient(url);

                for (int i = 0; i < urls.Count; i++)
                {
                    RegisterUrlRequest urlPair = urls[i];
                    RedirectionExtensionModel model = new RedirectionExtensionModel();
                    model.SourceUrl = urlPair.SourceItemId;
                    model.TargetUrl = urlPair.TargetItemId;

                    var request = new RestRequest("redirectionrules/SaveUrlToDatabase");
                    request.AddJsonBody(model);

                    // The post is asynchronous and its callback does nothing: responses are not
                    // checked and this method does not wait for them.
                    client.PostAsync<bool>(request, (response, handle) => { });
                }

            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Url not registered in central DB. Please check log for details. Last Error Message:" + ex.Message);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UnRegisterItem(RegisterUrlRequest[] itemUrls)
        {
            try
            {
                Log.LogData(LogLevel.Information, "Unregistering items. User Identity '{0}'", System.Security.Principal.WindowsIdentity.GetCurrent().Name);

                long count = 0;

                // Every data access removes the matching target URLs in parallel. Interlocked.Add
                // keeps the shared counter correct when several backends finish at the same time.
                Parallel.ForEach(_dbAccesses, (handler, loopstate) => {
                    Interlocked.Add(ref count, handler.RemoveByTargetUrl(itemUrls));
                });

                Log.LogData(LogLevel.Information, "'{0}' items were unregistered", count);

                // True if at least one row was removed in any backend; under SqlCe the list is
                // empty, so the count stays 0 and this is false.
                return count > 0;
            }
            catch (Exception e)
            {
                Log.LogError(e, "UnRegistration Failed");
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
            }
        }


        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool Ping()
        {
            return true;
        }

        #region Link Resolver Service Extension for incremental migration

        /// <summary>
        /// Checks the backends in order and returns true at the first one that knows the list
        /// entry.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool EntryForListExists(IncrementalItemInfo itemDetail)
        {
            bool result = false;
            foreach (var dbHandler in _dbHandlers)
            {
                result = dbHandler.EntryForListExists(itemDetail.ListID, itemDetail.WebUrl, itemDetail.UniqueProp);

                if (result == true)
                    return true;
            }
            return false;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RegisterListItems(IncrementalItemInfo[] incrementalMigrationItems)
        {

            // CreatedDate is turned into the round-trip "o" string. Select is lazy, so this
            // mapping runs only when Insert enumerates the items.
            var items = incrementalMigrationItems.Select(
                item => new IncrementalItem
                {
                    CreatedDate = item.CreatedDate.ToString("o"),
                    ItemID = item.ItemID,
                    ListID = item.ListID,
                    ListUrl = item.ListUrl,
                    UniqueProp = item.UniqueProp,
                    UniquePropVal = item.UniquePropVal,
                    WebUrl = item.WebUrl
                });
            // Items are written only to the local handler; true means at least one row was
            // inserted.
            return _dbHandler.Insert(items) > 0;
        }

        /// <summary>
        /// Searches the backends in order for the stored item ID. The first non-zero ID wins, and 0
        /// means no backend knows the item.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int GetRegisteredItemId(IncrementalItemInfo itemDetail)
        {
            foreach (var handler in _dbHandlers)
            {
                try
                {
                    var itemID = handler.GetRegisteredItemId(itemDetail.ListID, itemDetail.WebUrl, itemDetail.UniqueProp, itemDetail.UniquePropVal);
                    if (itemID != 0)
                        return itemID;
                }
                catch { }
            }
            return 0;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UnRegisterIncrementalItem(IncrementalItemInfo itemDetail)
        {
            bool result = false;
            foreach (var dbHandler in _dbHandlers)
            {
                // The non-short-circuit |= calls every backend, so the entry is removed wherever
                // it exists, and the result is true if any removal succeeded.
                result |= dbHandler.UnRegisterIncrementalItem(itemDetail.ListID, itemDetail.WebUrl, itemDetail.ItemID);
            }
            return result;
        }


        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UnRegisterIncrementalListInfo(IncrementalItemInfo listDetail)
        {
            bool result = false;
            foreach (var dbHandler in _dbHandlers)
            {
                // Same pattern as item removal: every backend runs, and true means at least one
                // reported success.
                result |= dbHandler.UnRegisterIncrementalListInfo(listDetail.ListID, listDetail.WebUrl);
            }
            return result;
        }


        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RegisterListInfo(IncrementalItemInfo listDetail)
        {
            // List information is registered only in the local handler.
            return _dbHandler.RegisterListInfo(listDetail.ListID, listDetail.WebUrl, listDetail.UniqueProp);
        }
        #endregion

        #region interfaces methods for adding[RegisterRecentlyOpenedProject],getting,Updating,Deleting and checking the projects.

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RegisterRecentlyOpenedProject(DashboardDetailsInfo dashboardDetails)
        {
            return _dbHandler.RegisterRecentlyOpenedProject(dashboardDetails.ProjectId, dashboardDetails.ProjectName, dashboardDetails.ProjectPath, dashboardDetails.OpenedAt, dashboardDetails.MachineName);
        }

        #endregion
        #region interfaces methods for adding[RegisterCommitDetails],getting,Updating,Deleting and checking the projects.

        /// <summary>
        /// Method to register commit details of a project in dashboard database
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RegisterCommitDetails(DashboardDetailsInfo dashboardDetails)
        {
            Log.LogData(LogLevel.Information, "RegisterCommitDetails method execution started");
            try
            {
                bool status = _dbHandler.RegisterCommitDetails(dashboardDetails.ProjectName, dashboardDetails.ToolUsed, dashboardDetails.SourceECM, dashboardDetails.TargetECM, dashboardDetails.StartAt, dashboardDetails.EndAt, dashboardDetails.Size, dashboardDetails.CommitedUser, dashboardDetails.AverageMetadata, dashboardDetails.SuccessItem, dashboardDetails.FailedItemCount, dashboardDetails.ItemCount, dashboardDetails.FolderCount, dashboardDetails.FailedFolderCount, dashboardDetails.ItemCountWithUniquePermission, dashboardDetails.ItemCountWithInheritedPermission, dashboardDetails.CreatedPropertyCount, dashboardDetails.UpdatedPropertyCount);
                Log.LogData(LogLevel.Information, "RegisterCommitDetails method execution Successfull");
                return status;
            }
            catch (Exception ex)
            {
                // Failures are logged at Information level and reported as false instead of a
                // fault.
                Log.LogData(LogLevel.Information, "Error occured on RegisterCommitDetails method execution:" + ex.Message);
                return false;
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<RecentProjectsResponse> GetRecentlyOpenedProjects(string machineName)
        {
            var recentProjectList = new List<RecentProjectsResponse>();
            // Each record comes back as two ";#"-joined strings: the key holds name and opened
            // time, the value holds project ID and path.
            foreach (KeyValuePair<string, string> project in _dbHandler.GetRecentlyOpenedProjects(machineName))
            {
                string[] projectKeyArray = project.Key.Split(new string[] { ";#" }, StringSplitOptions.None);
                var projectName = projectKeyArray[0];
                // Convert.ToDateTime uses the current culture, so the stored date text must match
                // the server's culture format.
                var openedAt = Convert.ToDateTime(projectKeyArray[1]);

                string[] projectValueArray = project.Value.Split(new string[] { ";#" }, StringSplitOptions.None);
                var projectId = projectValueArray[0];
                var projectPath = projectValueArray[1];
                // Machinename is taken from the request parameter rather than from the stored
                // record.
                recentProjectList.Add(new RecentProjectsResponse() { ProjectId = projectId, ProjectName = projectName, ProjectPath = projectPath, OpenedAt = openedAt, Machinename = machineName });
            }
            return recentProjectList;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UnRegisterRecentlyOpenedProject(string projectPath)
        {
            return _dbHandler.UnRegisterRecentlyOpenedProject(projectPath);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UpdateRecentlyOpenedProject(string projectPath, DateTime openedAt, string machineName)
        {
            return _dbHandler.UpdateRecentlyOpenedProject(projectPath, openedAt, machineName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool CheckIfProjectExists(string projectPath)
        {
            return _dbHandler.CheckIfProjectExists(projectPath);
        }

        /// <summary>
        /// Method to Get commit details from dashboard database
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<CommitDetailsResponse> GetCommitDetails()
        {
            var commitDetailsListList = new List<CommitDetailsResponse>();
            // The key holds project name, start, end and commit ID. The value holds fifteen fields
            // in a fixed order that must match the order the handler writes them in.
            foreach (KeyValuePair<string, string> commitDetail in _dbHandler.GetCommitDetails())
            {
                string[] commitDetailKeyArray = commitDetail.Key.Split(new string[] { ";#" }, StringSplitOptions.None);
                var projectName = commitDetailKeyArray[0];
                var startAt = Convert.ToDateTime(commitDetailKeyArray[1]);
                var endAt = Convert.ToDateTime(commitDetailKeyArray[2]);
                // The commit ID is parsed as an Int32; text that is not numeric throws a
                // FormatException.
                var commitId = Convert.ToInt32(commitDetailKeyArray[3]);

                string[] commitDetailValueArray = commitDetail.Value.Split(new string[] { ";#" }, StringSplitOptions.None);
                var toolUsed = commitDetailValueArray[0];
                var sourceECM = commitDetailValueArray[1];
                var targetECM = commitDetailValueArray[2];
                // The size and all count fields below stay as text, exactly as stored.
                var size = commitDetailValueArray[3];
                var commitedUser = commitDetailValueArray[4];
                var averageMetadata = commitDetailValueArray[5];
                var successItem = commitDetailValueArray[6];
                var failedItemCount = commitDetailValueArray[7];
                var itemCount = commitDetailValueArray[8];
                var folderCount = commitDetailValueArray[9];
                var failedFolderCount = commitDetailValueArray[10];
                var itemCountWithUniquePermission = commitDetailValueArray[11];
                var itemCountWithInheritedPermission = commitDetailValueArray[12];
                var createdPropertyCount = commitDetailValueArray[13];
                var updatedPropertyCount = commitDetailValueArray[14];
                commitDetailsListList.Add(new CommitDetailsResponse { CommitId = commitId, ProjectName = projectName, ToolUsed = toolUsed, SourceECM = sourceECM, TargetECM = targetECM, StartAt = startAt, EndAt = endAt, Size = size, CommitedUser = commitedUser, AverageMetadata = averageMetadata, SuccessItem = successItem, FailedItemCount = failedItemCount, ItemCount = itemCount, FolderCount = folderCount, FailedFolderCount = failedFolderCount, ItemCountWithUniquePermission = itemCountWithUniquePermission, ItemCountWithInheritedPermission = itemCountWithInheritedPermission, CreatedPropertyCount = createdPropertyCount, UpdatedPropertyCount = updatedPropertyCount });
            }
            return commitDetailsListList;
        }
        #endregion

        public bool RegisterItemToLrsDB(string sourceitemurl, string itemurl, string parenturl, string listid, string ecmtype, string itemid, string targetitemuniqueid, bool isLeaf, string itemname, string itempropertyvalue, string createdDate)
        {
            // Enum.Parse here is case-sensitive and throws on a name it does not know; there is no
            // NotSet fallback as in the other operations.
            EcmType ecmType = (EcmType)Enum.Parse(typeof(EcmType), ecmtype);
            return _dbHandler.RegisterItemToLrsDB(sourceitemurl, itemurl, parenturl, listid, ecmType, itemid, targetitemuniqueid, isLeaf, itemname, itempropertyvalue, createdDate);
        }


        public TargetItemIdPair[] RetrieveListItemsForDeployment(string ecmtype, string listid, string parenturl)
        {
            // Returns the deployment rows of a list under a parent URL, taken from the first
            // backend that has any.
            Log.Information("RetrieveListItemsForDeployment - Fetching deployment list items. Parent Url ='{0}', ListId ='{1}'and EcmType ='{2}'", parenturl, listid, ecmtype);

            EcmType ecmType = (EcmType)Enum.Parse(typeof(EcmType), ecmtype);

            Dictionary<string, string> itmsForDep = new Dictionary<string, string>();
            List<TargetItemIdPair> result = new List<TargetItemIdPair>(itmsForDep.Count);

            try
            {
                foreach (var handler in _dbHandlers)
                {
                    //fetch items for deployment from all insatnces.. but only from the first one that has any items
                    itmsForDep = handler.RetrieveListItemsForDeployment(ecmType, listid, parenturl);

                    if (itmsForDep.Count > 0)
                        break;
                }

                foreach (var pair in itmsForDep)
                {
                    // Each value holds item ID, unique ID, name and value joined by ";#"; the key
                    // is the target item URL.
                    string[] values = pair.Value.Split(new string[] { ";#" }, StringSplitOptions.None);
                    string itemID = values[0];
                    string itemUniqueId = values[1];
                    string itemName = values[2];
                    string itemValue = values[3];
                    result.Add(new TargetItemIdPair()
                    {
                        TargetItemUrl = pair.Key,
                        ItemID = itemID,
                        TargetItemUniqueID = itemUniqueId,
                        ItemName = itemName,
                        ItemValue = itemValue
                    });
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "LinkResolverService - error occured while getting list item for deployment");
                // The error is logged and rethrown unchanged, so the client sees the original
                // exception rather than a FaultException<ExceptionDetail>.
                throw;
            }           

            return result.ToArray();
        }

        /// <summary>
        /// Like the parent-URL variant, but the lookup is by source URL and each record carries the
        /// target web URL and parent item as well.
        /// </summary>
        public TargetItemIdPair[] RetrieveListItemsBySourceUrlForDeployment(string ecmtype, string sourceUrl)
        {
            Log.Information("RetrieveListItemsBySourceUrlForDeployment - Fetching deployment list items. sourceUrl='{0}'and EcmType ='{1}'", sourceUrl, ecmtype);

            EcmType ecmType = (EcmType)Enum.Parse(typeof(EcmType), ecmtype);

            Dictionary<string, string> itmsForDep = new Dictionary<string, string>();
            List<TargetItemIdPair> result = new List<TargetItemIdPair>(itmsForDep.Count);

            try
            {
                foreach (var handler in _dbHandlers)
                {
                    //fetch items for deployment from all insatnces.. but only from the first one that has any items
                    itmsForDep = handler.RetrieveListItemsBySourceUrlForDeployment(ecmType, sourceUrl);

                    if (itmsForDep.Count > 0)
                        break;
                }

                foreach (var pair in itmsForDep)
                {
                    // Values have six ";#" fields, starting with the full target web URL and
                    // ending with the parent item.
                    string[] values = pair.Value.Split(new string[] { ";#" }, StringSplitOptions.None);
                    string fullWeb =  values[0];
                    string itemID = values[1];
                    string itemUniqueId = values[2];                    
                    string itemName = values[3];
                    string itemValue = values[4];
                    string parentItem = values[5];
                    // The dictionary key is the source URL here, and the first field becomes the
                    // target URL.
                    result.Add(new TargetItemIdPair()
                    {
                        SourceItemUrl = pair.Key,
                        TargetItemUrl = fullWeb,
                        ItemID = itemID,
                        TargetItemUniqueID = itemUniqueId,
                        ItemName = itemName,
                        ItemValue = itemValue,
                        ItemParent = parentItem
                    });
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "LinkResolverService - error occured while getting list item by source url for deployment");
                throw;
            }

            return result.ToArray();
        }

        public bool RemoveListItemEntriesInLRSDB(string ecmtype, string listid)
        {
            EcmType ecmType = (EcmType)Enum.Parse(typeof(EcmType), ecmtype);
            bool result = false;
            foreach (var dbHandler in _dbHandlers)
            {
                // The handler call comes before || so every backend is cleaned even after an
                // earlier one returned true.
                result = dbHandler.RemoveItemsFromLrsDB(listid, ecmType) || result;
            }

            return result;
        }

        #region Internal helper method

        /// <summary>
        /// Initializes the Link Resolver Services Backend.
        /// It is either a Db or Dal, as defined in the AppSettings section of the configuration file.
        /// UseDataAccess = true/false is the main configuration for the resolving engine
        /// </summary>
        private static void InitializeServiceBackend()
        {
            // The setting is parsed case-insensitively. An unknown name makes Enum.Parse throw,
            // and a known but unsupported value reaches the default branch.
            var backEndTypeString = ConfigurationManager.AppSettings["BackEndType"];

            if (!string.IsNullOrEmpty(backEndTypeString))
            {
                var backEndType = (BackEndType)Enum.Parse(typeof(BackEndType), backEndTypeString, true);

                switch (backEndType)
                {
                    case BackEndType.SqlCe:
                        // SqlCe has a single handler and no data access, so lookups use that
                        // handler alone and the DataAccess-based methods find nothing.
                        _dbHandler = new SqlCeHandler();
                        _dbHandlers = new List<IDBHandler> { _dbHandler };
                        _dbAccesses = new List<DataAccess>();
                        break;
                    case BackEndType.SQLite:
                        _dbAccess = new SQLiteDataAccess();
                        _dbHandler = new SQLiteHandler();

                        // we place the local instance in the list first to make sure we 'skip' to the next when testing
                        var dbAccesses = new List<DataAccess> { _dbAccess };
                        var dbHandlers = new List<IDBHandler> { _dbHandler };

                        var urls = ConnectionStringUtils.GetDatabasesNameFromDataFolder();

                        foreach (var url in urls)
                        {
                            dbAccesses.Add(new SQLiteDataAccess(url));
                            dbHandlers.Add(new SQLiteHandler(url));
                        }

                        // The static fields are set only after the lists are complete, so readers
                        // never see a half-built list.
                        _dbAccesses = dbAccesses;
                        _dbHandlers = dbHandlers;
                        break;
                    default:
                        throw new Exception("Not Implemented");
                }
            }
            else
            {
                Log.LogData(LogLevel.Error, "Could not find the BackEnd type setting in the configuration file.");
                throw new Exception("Could not find the BackEnd type setting in the configuration file.");
            }
        }

        #endregion

        #region LRS ONPremise registration methods

        public bool RegisterUrlItem(IUrlMapItem item)
        {
            Log.Information("Inserting url map item. Target Url: '{0}'", item.TargetUrl);
            // The null-conditional makes the comparison lifted: with no local data access, null >
            // 0 is false, so the method returns false rather than throwing.
            bool result = _dbAccess?.UrlMap.Insert(item) > 0;
            Log.Information("Target Url: '{0}' inserted to url map", item.TargetUrl);
            return result;
        }

        public bool RegisterUrlItems(IEnumerable<IUrlMapItem> items)
        {
            // Count() enumerates the sequence once for logging, and Insert enumerates it again.
            int count = items.Count();
            Log.Information("Inserting '{0}' items to url map", count);
            // Stays null when there is no local data access; the lifted comparison below then
            // yields false.
            int? result = _dbAccess?.UrlMap.Insert(items);
            Log.Information("'{0}' items inserted to url map", result);
            return result > 0;
        }

        public bool RegisterDeploymentItem(IDeploymentListItem item)
        {
            Log.Information("Inserting deployment list item. Target Url: '{0}'", item.TargetUrl);
            // Same lifted comparison as RegisterUrlItem: without a local data access the result is
            // false.
            bool result = _dbAccess?.DeploymentList.Insert(item) > 0;
            Log.Information("Target Url: '{0}' inserted to deployment list item", item.TargetUrl);
            return result;
        }

        public bool RegisterDeploymentItems(IEnumerable<IDeploymentListItem> items)
        {
            int count = items.Count();
            Log.Information("Inserting '{0}' items to deployment list", count);
            // Writes to the local data access only; a null result means no local data access and
            // makes the method return false.
            int? result = _dbAccess?.DeploymentList.Insert(items);
            Log.Information("'{0}' items inserted to deployment list", result);
            return result > 0;
        }

        public IEnumerable<IDeploymentListItem> GetDeploymentItems(string ecmType, string targetParentGuid, string targetParentUrl)
        {
            Log.Information("Fetching deployment list items. TargetParentGuid='{0}' and TargetParentUrl='{1}' and EcmType ='{2}'", 
                targetParentGuid, targetParentUrl, ecmType);

            // An empty default means that, with no data accesses configured, the caller gets an
            // empty sequence.
            var result = Enumerable.Empty<IDeploymentListItem>();

            foreach (var dbAccess in _dbAccesses)
            {
                // this will only return the items from the first instance that has any items in the list.
                result = dbAccess.DeploymentList.GetItems(ecmType, targetParentGuid, targetParentUrl);

                // Count() enumerates the returned sequence, which may run the query again if
                // GetItems returns a lazy sequence.
                if (result.Count() > 0  )
                    break;
            }

            // Result is counted once more for the log entry, then returned as-is to the caller.
            Log.Information("Found '{0}' items in deployment list. TargetParentGuid='{1}' and TargetParentUrl='{2}' and EcmType ='{3}'", 
                result.Count(), targetParentGuid, targetParentUrl, ecmType);

            return result;
        }

        #endregion
    }
}
