/*
 * Holds the SQL text for the link resolver's local database: table creation, index creation,
 * inserts, selects and deletes on DeploymentListItemInfo and UrlMap, plus catalog queries. Named
 * statements bind @-parameters supplied by callers. The {0}/{1} templates are filled with
 * string.Format before they run. GetTableNames and GetIndexNames choose the SQL Server CE or
 * SQLite catalog query for a backend. Any other backend gets an ArgumentException.
 */
using System;
using Talnelio.LinkResolver.Common;

namespace Talnelio.Common.LinkResolver.DBHandlers.Models
{
    internal static class Queries
    {
        #region public


        //Queries for SqlLite

        internal const string GET_INDICES = "SELECT name FROM sqlite_master WHERE type = 'index' AND sql IS NOT NULL";

        /// <summary>
        /// Format arguments are index name, table name and column list. For example,
        /// TARGET_URL_URL_MAP, UrlMap and TargetUrl give CREATE INDEX IX_TargetUrl_UrlMap ON
        /// UrlMap(TargetUrl).
        /// </summary>
        internal const string CREATE_INDEX = "CREATE INDEX {0} ON {1}({2})";

        /// <summary>
        /// Same text as GET_INDICES. The sql IS NOT NULL filter drops the automatic indexes SQLite
        /// creates for primary keys, because their sql column is null.
        /// </summary>
        internal const string SQLITE_GET_INDICES = "SELECT name FROM sqlite_master WHERE type = 'index' AND sql IS NOT NULL";

        /// <summary>
        /// Lists SQLite tables, including the system tables that TableNames keeps out of AllTables.
        /// </summary>
        internal const string SQLITE_GET_TABLES = "SELECT name FROM sqlite_master WHERE type='table'";

        //Create Table statements
        internal const string CREATE_TABLE_INCREMENTAL = "CREATE TABLE IncrementalItemInfo (ListID TEXT, WebUrl TEXT, ListUrl TEXT, ItemID TEXT, UniqueProp TEXT, UniquePropVal TEXT, CreatedDate TEXT DateTime DEFAULT CURRENT_TIMESTAMP)";

        /// <summary>
        /// UniqueProp defaults to null when an insert omits it.
        /// </summary>
        internal const string CREATE_TABLE_LIST_INFO = "CREATE TABLE ListInfo (ListID TEXT,WebURL TEXT,UniqueProp TEXT DEFAULT (null) )";

        /// <summary>
        /// CreatedDate fills itself with CURRENT_TIMESTAMP only when an insert omits the column.
        /// INSERT_DEPLOYMENT_LIST always supplies it.
        /// </summary>
        internal const string CREATE_TABLE_DEPLOYMENT_LIST = "CREATE TABLE DeploymentListItemInfo(TargetParentGuid TEXT,EcmType TEXT,SourceUrl TEXT,TargetUrl TEXT,TargetParentUrl TEXT,IsLeafItem bit,TargetItemID TEXT, TargetItemUniqueID TEXT,TargetItemName TEXT, TargetItemPropertyValue TEXT, CreatedDate DateTime DEFAULT CURRENT_TIMESTAMP)";

        internal const string INSERT_DEPLOYMENT_LIST = "INSERT INTO DeploymentListItemInfo (TargetParentGuid,EcmType,SourceUrl,TargetUrl,TargetParentUrl, TargetItemID, TargetItemUniqueID,IsLeafItem, TargetItemName, TargetItemPropertyValue, CreatedDate) VALUES(@TargetParentGuid,@EcmType,@SourceUrl,@TargetUrl,@TargetParentUrl,@TargetItemID,@TargetItemUniqueID,@IsLeafItem,@TargetItemName,@TargetItemPropertyValue,@CreatedDate)";

        internal const string SELECT_DEPLOYMENT_ITEMS = "SELECT * FROM DeploymentListItemInfo WHERE TargetParentGuid=@TargetParentGuid AND TargetParentUrl=@TargetParentUrl AND (EcmType=@EcmType OR EcmType='ListReloadingImplementation')";

        /// <summary>
        /// {0} is the parent URL and {1} the list of target URLs. The template supplies only the
        /// outer quotes, so several values must arrive already joined as a',' b. Columns are
        /// wrapped in LOWER, so values must be lowercase, as DeleteByTargetUrlRequestItem produces
        /// them.
        /// </summary>
        internal const string DELETE_LEAF_BY_TARGET_URL_DEPLOYMENT_LIST = @"DELETE FROM DeploymentListItemInfo WHERE IsLeafItem=1 AND LOWER(TargetParentUrl)='{0}' AND LOWER(TargetUrl) IN ('{1}')";

        /// <summary>
        /// Same shape as the leaf delete, but removes only container rows (IsLeafItem=0).
        /// </summary>
        internal const string DELETE_NONLEAF_BY_TARGET_URL_DEPLOYMENT_LIST = @"DELETE FROM DeploymentListItemInfo WHERE IsLeafItem=0 AND LOWER(TargetParentUrl)='{0}' AND LOWER(TargetUrl) IN ('{1}')";

        /// <summary>
        /// Matches every row below the given URL at any depth, but not the URL itself. With {0} =
        /// /sites/a/lib, it matches /sites/a/lib/f1 and /sites/a/lib/f1/x.docx, but not
        /// /sites/a/lib or /sites/a/library.
        /// </summary>
        internal const string DELETE_CHILD_ITEMS_BY_TARGET_URL_DEPLOYMENT_LIST = @"DELETE FROM DeploymentListItemInfo WHERE LOWER(TargetUrl) LIKE '{0}/%'";

        internal const string CREATE_TABLE_RECENT_PROJ = "CREATE TABLE RecentProjects(ProjectId TEXT null,ProjectName TEXT , ProjectPath TEXT null, OpenedAt  TEXT null ,MachineName  TEXT null)";

        /// <summary>
        /// CommitId is assigned by SQLite through AUTOINCREMENT. Every count column is stored as
        /// TEXT.
        /// </summary>
        internal const string CREATE_TABLE_COMMIT_DETAIL = @"CREATE TABLE CommitDetails(CommitId INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT , ProjectName TEXT ,ToolUsed TEXT null ,SourceECM TEXT ,TargetECM TEXT ,StartAt  TEXT null, EndAt  TEXT null, Size TEXT null, CommitedUser TEXT null,AverageMetadata TEXT null, SuccessItem TEXT null,FailedItemCount  TEXT null, ItemCount  TEXT null, FolderCount  TEXT null , FailedFolderCount  TEXT null, ItemCountWithUniquePermission  TEXT null, ItemCountWithInheritedPermission  TEXT null,  CreatedPropertyCount TEXT, UpdatedPropertyCount TEXT)";

        /// <summary>
        /// SourceItemId, TargetUrl and TargetParentId compare without case. The (SourceItemId,
        /// TargetUrl) primary key therefore rejects a second row that differs from an existing one
        /// only in letter case.
        /// </summary>
        internal const string CREATE_TABLE_URL_MAP =
            @"CREATE TABLE UrlMap (EcmType varchar(50), SourceItemId varchar(4000) COLLATE NOCASE, TargetUrl varchar(4000) COLLATE NOCASE, Column1 varchar(300), Column2 varchar(300), Column3 varchar(300), Column4 varchar(300), Column5 varchar(300), ExtraData binary(2000), TargetParentId  varchar(4000) COLLATE NOCASE, IsLeafItem bit, Column6 varchar(1000), Column7 varchar(1000), Column8 varchar(1000),CONSTRAINT pk_UrlMap PRIMARY KEY (SourceItemId, TargetUrl))";

        internal const string SELECT_ALL_URL_MAP = "SELECT * FROM UrlMap";

        internal const string SELECT_USING_TARGET_URL_MAP = "SELECT * FROM UrlMap WHERE TargetUrl=@TargetUrl";

        /// <summary>
        /// Binds all fourteen columns, unlike QueryBuilderBase's shorter UrlMap insert.
        /// </summary>
        internal const string INSERT_URL_MAP = @"INSERT INTO UrlMap (EcmType, SourceItemId, TargetUrl, Column1, Column2, Column3, Column4, Column5, ExtraData, TargetParentId, IsLeafItem, Column6, Column7, Column8) VALUES (@EcmType, @SourceItemId, @TargetUrl, @Column1, @Column2, @Column3, @Column4, @Column5, @ExtraData, @TargetParentId, @IsLeafItem, @Column6, @Column7, @Column8)";
        /// <summary>
        /// Removes every row for the source id, whatever its target, because SourceItemId alone is
        /// only part of the key.
        /// </summary>
        internal const string URL_MAP_DELETE_USING_SOURCE_ITEM_ID = "DELETE FROM UrlMap WHERE SourceItemId=@SourceItemId";

        /// <summary>
        /// UrlMap version of the deployment-table leaf delete. The parent is matched on
        /// TargetParentId, with the same {0}/{1} and lowercase rules.
        /// </summary>
        internal const string DELETE_LEAF_BY_TARGET_URL_URL_MAP = @"DELETE FROM UrlMap WHERE IsLeafItem=1 AND LOWER(TargetParentId)='{0}' AND LOWER(TargetUrl) IN ('{1}')";

        /// <summary>
        /// Removes only container rows (IsLeafItem=0) under the given parent.
        /// </summary>
        internal const string DELETE_NONLEAF_BY_TARGET_URL_URL_MAP = @"DELETE FROM UrlMap WHERE IsLeafItem=0 AND LOWER(TargetParentId)='{0}' AND LOWER(TargetUrl) IN ('{1}')";

        /// <summary>
        /// Same prefix match as the deployment child delete: everything beneath {0}/, not {0}
        /// itself.
        /// </summary>
        internal const string DELETE_CHILD_ITEMS_BY_TARGET_URL_URL_MAP = @"DELETE FROM UrlMap WHERE LOWER(TargetUrl) LIKE '{0}/%'";

        #endregion

        #region Query Constants

        #region SqlCe

        //Queries for SqlCe

        internal const string SQLCE_GET_TABLES = "SELECT table_name FROM information_schema.tables WHERE TABLE_TYPE <> 'VIEW'";

        /// <summary>
        /// Returns every index name in the SQL Server CE catalog, with no filter for system-created
        /// ones.
        /// </summary>
        internal const string SQLCE_GET_INDICES = "SELECT index_name FROM INFORMATION_SCHEMA.INDEXES";

        #endregion
        #endregion Query Constants

        #region Public Methods

        /// <summary>
        /// Returns the table-listing query matching the backend. It throws rather than falling
        /// back, so an unsupported backend fails here instead of running the wrong catalog query.
        /// </summary>
        internal static string GetTableNames(BackEndType type)
        {
            switch (type)
            {
                case BackEndType.SqlServerCe:
                    return SQLCE_GET_TABLES;
                case BackEndType.SqlLite:
                    return SQLITE_GET_TABLES;
                default:
                    throw new ArgumentException("Database type not supported.", nameof(type));
            }
        }

        /// <summary>
        /// Same backend switch as GetTableNames, for index names.
        /// </summary>
        internal static string GetIndexNames(BackEndType type)
        {
            switch (type)
            {
                case BackEndType.SqlServerCe:
                    return SQLCE_GET_INDICES;
                case BackEndType.SqlLite:
                    return SQLITE_GET_INDICES;
                default:
                    throw new ArgumentException("Database type not supported.", nameof(type));
            }
        }
        #endregion Public Methods
    }
}
