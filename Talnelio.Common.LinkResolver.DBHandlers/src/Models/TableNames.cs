/*
 * Names the application tables created by the CREATE TABLE statements in Queries.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.Models
{
    internal static class TableNames
    {
        #region File

        //SqlLite System tables. Not in AllTables
        internal const string SQLiteMaster = "sqlite_master";

        //App tables
        internal const string CommitDetail = "CommitDetails";
        internal const string DeploymentList = "DeploymentListItemInfo";
        internal const string IncrementalItem = "IncrementalItemInfo";
        internal const string ListInfo = "ListInfo";
        internal const string RecentProject = "RecentProjects";
        internal const string UrlMap = "UrlMap";

        /// <summary>
        /// Each entry matches one CREATE_TABLE_ constant in Queries. Adding a table means adding
        /// both the name here and its create statement there.
        /// </summary>
        internal static string[] AllTables =
        {
            CommitDetail,
            DeploymentList,
            IncrementalItem,
            ListInfo,
            RecentProject,
            UrlMap
        };
        #endregion
    }
}
