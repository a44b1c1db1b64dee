/*
 * Declares the WCF contract for three record stores: deployment-list entries, incremental list
 * items and per-list info. Each store offers single and batch register or insert calls, plus
 * removal and lookup. Lists are identified by string ids throughout. Every member is a remote
 * operation, and ISPOMigrationApiService inherits the contract.
 */
namespace Talnelio.Common.SPS2007SPOMigrationApiService
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using Talnelio.Common.SPOMigration.ServiceAndDataContract;

    [ServiceContract(Namespace = "http://Talnelio.Common.DeltaService", SessionMode = SessionMode.Allowed)]
    public interface IDeltaService
    {
        #region DeploymendList
        /// <summary>
        /// Deletions can target entries by list id, by url, by list id with parent url, or by
        /// passing the items themselves; each form returns an int.
        /// </summary>
        [OperationContract]
        int DeleteDeploymentItemsByListId(string listId);

        [OperationContract]
        int DeleteDeploymentItemsByUrl(string url);

        [OperationContract]
        int DeleteDeploymentItemsByListIdAndParentUrl(string listId, string parentUrl);

        [OperationContract]
        int DeleteItemFromDeploymentList(DeploymentListItem item);

        [OperationContract]
        int DeleteItemsFromDeploymentList(IEnumerable<DeploymentListItem> items);

        [OperationContract]
        IEnumerable<DeploymentListItem> GetDeploymentItemsByListId(string listId);

        [OperationContract]
        IEnumerable<DeploymentListItem> GetDeploymentItemsByListIdAndParentUrl(string listId, string parentUrl);

        /// <summary>
        /// Lookup by source url also takes a parent url, just as the list-id query pairs list id
        /// with parent url.
        /// </summary>
        [OperationContract]
        IEnumerable<DeploymentListItem> GetDeploymentListItemsBySourceUrl(string sourceUrl, string parentUrl);

        [OperationContract]
        int InsertDeploymentListItem(DeploymentListItem item);

        [OperationContract]
        int InsertDeploymentListItems(IEnumerable<DeploymentListItem> items);

        /// <summary>
        /// Takes the list id under the parameter name listGuid, still as a string.
        /// </summary>
        [OperationContract]
        int GetListItemCount(string listGuid);
        #endregion

        #region Incremental List
        [OperationContract]
        bool RegisterIncrementalItem(IncrementalListItem item);

        [OperationContract]
        int RegisterIncrementalItems(IEnumerable<IncrementalListItem> item);

        /// <summary>
        /// Single removal keys on list id plus item id, while the batch form takes whole
        /// IncrementalListItem records.
        /// </summary>
        [OperationContract]
        bool UnRegisterIncrementalItem(string listId, int itemId);

        [OperationContract]
        int UnRegisterIncrementalItems(IEnumerable<IncrementalListItem> items);

        [OperationContract]
        IEnumerable<IncrementalListItem> GetIncrementalItems();

        /// <summary>
        /// Resolves an int from four strings: list id, web url, a property name and the value that
        /// property must match.
        /// </summary>
        [OperationContract]
        int GetIncrementalTargetItemId(string listId, string webUrl, string uniqueProp, string uniqueValue);
        #endregion

        #region ListInfo
        [OperationContract]
        bool RegisterListInfo(ListInfoItem item);

        [OperationContract]
        int RegisterListInfoItems(IEnumerable<ListInfoItem> item);

        [OperationContract]
        bool UnRegisterListInfoItem(string listId);

        /// <summary>
        /// Batch removal takes plain list-id strings, whereas batch registration takes full
        /// ListInfoItem records.
        /// </summary>
        [OperationContract]
        int UnRegisterListInfoItems(IEnumerable<string> items);

        [OperationContract]
        IEnumerable<ListInfoItem> GetListInfoItems();

        /// <summary>
        /// Checks by list id together with a property name.
        /// </summary>
        [OperationContract]
        bool EntryForListExists(string listId, string uniqueProp);
        #endregion
    }
}
