using System;
using System.Collections.Generic;
using System.Data;
using Talnelio.LinkResolver.Common.Logging;
using Talnelio.LinkResolver.Common.Models;

namespace Talnelio.LinkResolver.Common.DataAccess
{
    /// <summary>
    /// interface used to handle the database operations
    /// </summary>
    public interface IDBHandler
    {  
        #region LRS DB access methods
        
        /// <summary>
        /// return's an string array having the itemid and unique value corresponding to the source Item Id specified
        /// </summary>
        /// <param name="sourceItemId">item id of the Item from the ecm source</param>
        /// <param name="ecmType">the type of ecm</param>
        string[] GetRegisteredItem(string sourceItemId, EcmType ecmType);

        /// <summary>
        /// register's the item to the database
        /// </summary>
        /// <param name="itemUrlPairs"> contains the required item parameters</param>
        /// <param name="errorInRegisterMethod">out param which contains error details in case of an error</param>
        /// <returns>true or false depending on the operation succeded or not</returns>
        bool RegisterItem(Object itemUrlPairs, out Exception errorInRegisterMethod);

        /// <summary>
        /// On failure, errorMsg receives the error text. It is passed by ref, so the caller
        /// supplies its starting value.
        /// </summary>
        bool SelectAndDeleteChildUrls(EcmType ecmType, List<string> parentList, ref string errorMsg);

        bool TryDeleteByParentUrls(EcmType ecmType, ICollection<string> parentUrls, ref string errorMsg);
        bool TryDeleteByTargetUrls(EcmType ecmType, List<string> targetUrlList, string parentOfItemDeleted, ref string errorMsg);

        /// <summary>
        /// Returns an integer count for the DataTable rows of the given ecmType.
        /// </summary>
        int PerformBulkRegistration(DataTable dTable, EcmType ecmType);



        #region Incremental
        /// <summary>
        /// Returns an integer count for the incremental items given.
        /// </summary>
        int Insert(IEnumerable<IncrementalItem> items);
        bool EntryForListExists(string listid, string weburl, string uniqueproperty);
        bool RegisterListItems(string listid, string weburl, string listname, string itemid, string uniqueproperty, string uniquevalue, string createddate);
        bool RegisterListInfo(string listid, string weburl, string uniqueprop);
        int GetRegisteredItemId(string listid, string weburl, string uniqueproperty, string uniquevalue);
        bool UnRegisterIncrementalItem(string listid, string weburl, string itemid);
        bool UnRegisterIncrementalListInfo(string listid, string weburl);
        #endregion

        #region ListReloadingImplementation
        /// <summary>
        /// Register the Item to the Mapping DB
        /// </summary>
        /// <param name="sourceitemurl">Unique Id of the Item</param>
        /// <param name="itemurl">In the case of SPS List. Web Url of the Item</param>
        /// <param name="parenturl">Parent Url of the Item</param>
        /// <param name="listid">Parent List Name. In the case of SPS</param>
        /// <param name="ecmtype">Which Content Source</param>
        /// <param name="itemid">Item Id</param>
        /// <param name="targetitemuniqueid">Item Sort Key</param>
        /// <param name="isLeaf">Represents the Item is Leaf Item or Not</param>
        /// <param name="itemname">Item Name</param>
        /// <param name="itempropertyvalue">Item Unique Value</param>
        /// <param name="createdDate">In the case of SPS List. Created Date Item</param>
        bool RegisterItemToLrsDB(
         string sourceitemurl,
         string itemurl,
         string parenturl,
         string listid,
         EcmType ecmtype,
         string itemid,
         string targetitemuniqueid,
         bool isLeaf,
         string itemname,
         string itempropertyvalue,
         string createdDate);

        Dictionary<string, string> RetrieveListItemsForDeployment(EcmType ecmtype, string listid, string parenturl);

        Dictionary<string, string> RetrieveListItemsBySourceUrlForDeployment(EcmType ecmtype,string sourceUrl);
        
        bool RemoveItemsFromLrsDB(string listid, EcmType ecmType);

        #endregion
        #endregion
        
        #region Dashboard DB access methods
        /// <summary>
        /// returns the list of recently opened projects
        /// </summary>
        Dictionary<string, string> GetRecentlyOpenedProjects(string machineName);

        bool RegisterRecentlyOpenedProject(string projectid, string projectname, string projecturl, DateTime openedate, string machinename);

        bool CheckIfProjectExists(string projectpath);

        bool UnRegisterRecentlyOpenedProject(string projectpath);

        bool UpdateRecentlyOpenedProject(string projectpath, DateTime openedat, string machinename);

        Dictionary<string, string> GetCommitDetails();

        bool RegisterCommitDetails(string projectName, string toolUsed, string sourceECM, string targetECM, DateTime startAt, DateTime endAt, string size, string commitedUser, string averageMetadata, string successItem, string failedItemCount, string itemCount, string folderCount, string failedFolderCount, string itemCoumtWithUniquePermission, string itemCoumtWithInheritedPermission, string createdPropertyCount, string updatedPropertyCount);
        #endregion
        /// <summary>
        /// Removes registrations by target URL and returns an integer count.
        /// </summary>
        int UnRegisterByTargetUrl(IEnumerable<object> registerUrlRequests);
    }
}
