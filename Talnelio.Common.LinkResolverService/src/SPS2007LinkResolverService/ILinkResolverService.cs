/*
 * Full WCF contract: it inherits every ILinkResolverServiceV2 operation and adds URL registration
 * by RegisterUrlRequest batches, deployment lookups returning TargetItemIdPair arrays, incremental
 * list and item bookkeeping keyed by IncrementalItemInfo, recent-project tracking and
 * commit-detail reporting. Most operations return a bool, and the two dashboard register calls
 * share DashboardDetailsInfo as input.
 */
namespace Talnelio.Common.SPS2007LinkResolverService
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using Talnelio.Common.LinkResolverService.Models;
    using Talnelio.Common.SPS2007LinkResolver;
    using Talnelio.LinkResolver.Common.HelperClasses;
    
    [ServiceContract(SessionMode = SessionMode.Allowed, Namespace = "http://Talnelio.Common.SPS2007LinkResolverService")]
    public interface ILinkResolverService : ILinkResolverServiceV2
    {
        [OperationContract()]
        string[] GetRegisteredItem(GetUrlRequest req);

        [OperationContract()]
        bool RegisterItem(RegisterUrlRequest[] itemUrlPairs);

        [OperationContract()]
        bool UnRegisterItem(RegisterUrlRequest[] req);

        [OperationContract()]
        bool Ping();

        /// <summary>
        /// RegisterItemToLrsDB takes eleven positional parameters, many of them strings side by
        /// side, so swapping two arguments still compiles and is sent without error; createdDate
        /// travels as a string.
        /// </summary>
        [OperationContract()]
        bool RegisterItemToLrsDB(string sourceitemurl, string itemurl, string parenturl, string listid, string ecmtype, string itemID, string targetitemuniqueid, bool isLeaf, string itemname, string itempropertyvalue, string createdDate);

        /// <summary>
        /// The two deployment lookups differ only in key: ECM type with list ID and parent URL, or
        /// ECM type with source URL.
        /// </summary>
        [OperationContract()]
        TargetItemIdPair[] RetrieveListItemsForDeployment(string ecmtype, string listid, string parenturl);

        [OperationContract()]
        TargetItemIdPair[] RetrieveListItemsBySourceUrlForDeployment(string ecmtype, string sourceUrl);

        [OperationContract()]
        bool RemoveListItemEntriesInLRSDB(string ecmtype, string listid);

        [OperationContract()]
        bool EntryForListExists(IncrementalItemInfo itemDetail);

        [OperationContract()]
        bool RegisterListItems(IncrementalItemInfo[] incrementalMigrationItems);

        /// <summary>
        /// Unlike its siblings, GetRegisteredItemId returns an int, taken from the same
        /// IncrementalItemInfo shape the register and unregister calls use.
        /// </summary>
        [OperationContract()]
        int GetRegisteredItemId(IncrementalItemInfo itemDetail); 
        
        [OperationContract()]
        bool UnRegisterIncrementalItem(IncrementalItemInfo itemDetail);

        [OperationContract()]
        bool UnRegisterIncrementalListInfo(IncrementalItemInfo listDetail);

        [OperationContract()]
        bool RegisterListInfo(IncrementalItemInfo listDetail);

        [OperationContract()]
        bool RegisterRecentlyOpenedProject(DashboardDetailsInfo dashboardDetails);

        [OperationContract()]
        bool RegisterCommitDetails(DashboardDetailsInfo dashboardDetails);

        [OperationContract()]
        List<RecentProjectsResponse> GetRecentlyOpenedProjects(string machineName);

        [OperationContract()]
        bool UnRegisterRecentlyOpenedProject(string projectPath);

        [OperationContract()]
        bool CheckIfProjectExists(string projectPath);

        /// <summary>
        /// Recent projects are keyed by projectPath in the unregister, exists and update calls,
        /// while GetRecentlyOpenedProjects is queried by machineName.
        /// </summary>
        [OperationContract()]
        bool UpdateRecentlyOpenedProject(string projectPath, DateTime openedAt, string machineName);

        [OperationContract()]
        List<CommitDetailsResponse> GetCommitDetails();
    }
}
