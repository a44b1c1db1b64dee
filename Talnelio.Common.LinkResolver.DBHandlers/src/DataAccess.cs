/*
 * Base for database access, where subclasses supply the connections and this class owns the
 * DeploymentList and UrlMap helpers, each given this instance. CheckAndCreateTables and
 * CheckAndCreateIndices compare what the database reports against the expected name lists and
 * create only what is missing, logging failures and moving on. RemoveByTargetUrl turns
 * registration requests into grouped delete calls on UrlMap that share one command.
 */
using System;
using System.Collections.Generic;
using Dapper;
using System.Data;
using System.Linq;
using Talnelio.Common.LinkResolver.DBHandlers.Extensions;
using Talnelio.Common.LinkResolver.DBHandlers.Models;
using Talnelio.Common.LinkResolver.DBHandlers.Services;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.LinkResolver.Common;
using Talnelio.LinkResolver.Common.Logging;

namespace Talnelio.Common.LinkResolver.DBHandlers
{
    public abstract class DataAccess : IDataAccess
    {
        public abstract IDbConnection GetConnection();

        public abstract IDbConnection GetReadOnlyConnection();

        /// <summary>
        /// The helpers are built here in the base constructor, before any derived constructor body
        /// has run.
        /// </summary>
        public DataAccess(BackEndType dbType)
        {
            DatabaseType = dbType;
            DeploymentList = new DeploymentListDataAccess(this);
            UrlMap = new UrlMapDataAccess(this);
        }

        public BackEndType DatabaseType { get; private set; }

        protected string ConnectionString { get; set; }

        protected string ReadOnlyConnectionString { get; set; }

        /// <summary>
        /// Except uses ordinal, case-sensitive equality, so a table reported in different case
        /// counts as missing. The connection is never opened here; Dapper opens and closes it for
        /// each call.
        /// </summary>
        public void CheckAndCreateTables()
        {
            // there might be some table exists for newly added columns
            //so better to retrieve the table name directly
            string[] existingTables;
            int createdTablesCount = 0;

            using (IDbConnection conn = GetConnection())
            {
                existingTables = conn.Query<string>(Queries.GetTableNames(DatabaseType)).ToArray();

                string[] tablesToCreate = TableNames.AllTables.Except(existingTables).ToArray();

                foreach (string tableName in tablesToCreate)
                {
                    Log.Information("Creating new table, table name = '{0}'", tableName);

                    try
                    {
                        string sql = string.Empty;

                        // Only names in this switch have a schema; any other name leaves sql
                        // empty, runs nothing, and is still counted and logged as created.
                        switch (tableName)
                        {
                            case "CommitDetails":
                                sql = "CREATE TABLE CommitDetails(CommitId INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT , ProjectName TEXT ,ToolUsed TEXT null ,SourceECM TEXT ,TargetECM TEXT ,StartAt  TEXT null, EndAt  TEXT null, Size TEXT null, CommitedUser TEXT null,AverageMetadata TEXT null, SuccessItem TEXT null,FailedItemCount  TEXT null, ItemCount  TEXT null, FolderCount  TEXT null , FailedFolderCount  TEXT null, ItemCountWithUniquePermission  TEXT null, ItemCountWithInheritedPermission  TEXT null,  CreatedPropertyCount TEXT, UpdatedPropertyCount TEXT)";
                                break;
                            case "DeploymentListItemInfo":
                                sql = "CREATE TABLE DeploymentListItemInfo(TargetParentGuid TEXT,EcmType TEXT,SourceUrl TEXT,TargetUrl TEXT,TargetParentUrl TEXT,IsLeafItem bit,TargetItemID TEXT, TargetItemUniqueID TEXT,TargetItemName TEXT, TargetItemPropertyValue TEXT, CreatedDate DateTime DEFAULT CURRENT_TIMESTAMP)";
                                break;
                            case "IncrementalItemInfo":
                                sql = "CREATE TABLE IncrementalItemInfo (ListID TEXT, WebUrl TEXT, ListUrl TEXT, ItemID TEXT, UniqueProp TEXT, UniquePropVal TEXT, CreatedDate TEXT DateTime DEFAULT CURRENT_TIMESTAMP)";
                                break;
                            case "ListInfo":
                                sql = "CREATE TABLE ListInfo (ListID TEXT,WebURL TEXT,UniqueProp TEXT DEFAULT (null) )";
                                break;
                            case "RecentProjects":
                                sql = "CREATE TABLE RecentProjects(ProjectId TEXT null,ProjectName TEXT , ProjectPath TEXT null, OpenedAt  TEXT null ,MachineName  TEXT null)";
                                break;
                            case "UrlMap":
                                sql = "CREATE TABLE UrlMap (EcmType varchar(50), SourceItemId varchar(4000) COLLATE NOCASE, TargetUrl varchar(4000) COLLATE NOCASE, Column1 varchar(300), Column2 varchar(300), Column3 varchar(300), Column4 varchar(300), Column5 varchar(300), ExtraData binary(2000), TargetParentId  varchar(4000) COLLATE NOCASE, IsLeafItem bit, Column6 varchar(1000), Column7 varchar(1000), Column8 varchar(1000),CONSTRAINT pk_UrlMap PRIMARY KEY (SourceItemId, TargetUrl))";
                                break;
                        }

                        if (!string.IsNullOrEmpty(sql))
                        {
                            conn.Execute(sql);
                        }

                        createdTablesCount++;
                        Log.Information("'{0}' table created successfully", tableName);
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged per table and the loop continues, so one bad
                        // statement does not stop the rest.
                        Log.Error(ex, "Failed to create table, table name ='{0}'", tableName);
                    }
                }
            }
        }

        /// <summary>
        /// Column and table come from the index name itself; the counter only feeds the progress
        /// message.
        /// </summary>
        public void CheckAndCreateIndices()
        {
            int addedIndexCount = 1;
            using (IDbConnection conn = GetConnection())
            {
                var existingIndices = conn.Query<string>(Queries.GetIndexNames(DatabaseType));
                var missingIndexNames = IndexNames.AllIndices.Except(existingIndices);
                var missingIndicesCount = missingIndexNames.Count();

                foreach (var indexName in missingIndexNames)
                {
                    try
                    {
                        Log.Information("Adding index:'{0}' ({1}/{2})", indexName, addedIndexCount, missingIndicesCount);

                        // A column or table name containing '_' would split into the wrong parts.
                        // A name with fewer than three parts throws IndexOutOfRangeException,
                        // which the catch below logs.
                        var components = indexName.Split('_');  //0 => IX , 1 => paramname, 2=> tableName

                        string indexedColumn = components[1];
                        string tableName = components[2];

                        addedIndexCount += conn.Execute(string.Format("CREATE INDEX {0} ON {1}({2})", indexName, tableName, indexedColumn));
                        Log.Information("'{0}' index added", indexName);
                        addedIndexCount++;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while creating index :{0}", indexName);
                    }
                }
            }
        }

        public DeploymentListDataAccess DeploymentList { get; private set; }

        public UrlMapDataAccess UrlMap { get; private set; }

        /// <summary>
        /// Keeps requests with a SourceItemId or TargetParentId and removes duplicates on the built
        /// item's TargetUrl + "#" + TargetParentUrl. Items are grouped by leaf flag and then by
        /// parent URL, each group becomes one RemoveItemByTargetUrl call, and the counts are
        /// summed. Example: two leaf items and one non-leaf item under one parent give two calls.
        /// </summary>
        public int RemoveByTargetUrl(IEnumerable<RegisterUrlRequest> requests)
        {
            DeleteByTargetUrlRequestItem[] deleteRequest = requests.Where(request => !string.IsNullOrEmpty(request.SourceItemId) || !string.IsNullOrEmpty(request.TargetParentId)).Select(request => new DeleteByTargetUrlRequestItem(request.SourceItemId, request.TargetParentId, request.IsLeafItem)).DistinctBy(request => request.TargetUrl + "#" + request.TargetParentUrl).ToArray();

            int affectedEntries = 0;
            using (IDbConnection conn = GetConnection())
            {
                // Opened explicitly because one command serves every group; with no requests, the
                // connection still opens and 0 is returned.
                conn.Open();
                using (IDbCommand dbCmd = conn.CreateCommand())
                {
                    foreach (var leafItemGroup in deleteRequest.GroupBy(item => item.IsLeaf))
                    {
                        bool isLeaf = leafItemGroup.Key;
                        foreach (var targetParentGroup in leafItemGroup.GroupBy(item => item.TargetParentUrl))
                        {
                            string targetParentUrl = targetParentGroup.Key;
                            var targetUrls = targetParentGroup.Select(item => item.TargetUrl);
                            affectedEntries += UrlMap.RemoveItemByTargetUrl(dbCmd, targetParentUrl, targetUrls, isLeaf);
                        }
                    }
                }
            }
            return affectedEntries;
        }
    }
}
