/*
 * Names the indexes kept on DeploymentListItemInfo and UrlMap, following an IX_column_table
 * pattern. AllIndices collects them, so code that walks every index needs only this array.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.Models
{
    internal static class IndexNames
    {
        #region files
        //Deployment Information
        internal const string TARGET_PARENT_GUID_DEPLOYMENT = "IX_TargetParentGuid_DeploymentListItemInfo";
        internal const string TARGET_PARENT_URL_DEPLOYMENT = "IX_TargetParentUrl_DeploymentListItemInfo";
        internal const string TARGET_URL_DEPLOYMENT = "IX_TargetUrl_DeploymentListItemInfo";
        //Url Map Indices
        internal const string SOURCE_ITEM_ID_URL_MAP = "IX_SourceItemId_UrlMap";
        internal const string TARGET_PARENT_ID_URL_MAP = "IX_TargetParentId_UrlMap";
        internal const string TARGET_URL_URL_MAP = "IX_TargetUrl_UrlMap";

        /// <summary>
        /// Holds each of the six constants once. A new index constant must also be added here, or
        /// anything iterating this array will not see it.
        /// </summary>
        internal static string[] AllIndices =
        {
            TARGET_PARENT_GUID_DEPLOYMENT,
            TARGET_PARENT_URL_DEPLOYMENT,
            TARGET_URL_DEPLOYMENT,
            SOURCE_ITEM_ID_URL_MAP,
            TARGET_PARENT_ID_URL_MAP,
            TARGET_URL_URL_MAP
        };
        #endregion
    }
}
