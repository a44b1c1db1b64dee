/*
 * Stores, reads and removes rows of the DeploymentListItemInfo table. Inserts go through Dapper,
 * which fills each @placeholder from the same-named property of an item, and the batch insert
 * wraps all rows in one transaction that is rolled back if an exception occurs. GetItems reads
 * through a read-only connection from the injected IDataAccess. The removal methods work instead
 * on an IDbCommand that the caller supplies, resetting its parameters and text on each call, so
 * the caller controls the connection and any transaction around them.
 */
namespace Talnelio.Common.LinkResolver.DBHandlers.Services
{
    using Dapper;

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Linq;
    using Talnelio.Common.LinkResolverService.Interfaces;
    using Talnelio.Common.LinkResolverService.Models;

    public class DeploymentListDataAccess
    {
        #region Fields
        /// <summary>
        /// Insert and GetItems take a fresh connection from this and dispose it when the call ends.
        /// </summary>
        private readonly IDataAccess _dataAccess;
        #endregion

        #region Constructors
        public DeploymentListDataAccess(IDataAccess dataAccess)
        {
            this._dataAccess = dataAccess;
        }
        #endregion

        #region Methods
        public int Insert(IDeploymentListItem item)
        {
            using (var conn = this._dataAccess.GetConnection())
            {
                string query = "INSERT INTO DeploymentListItemInfo (TargetParentGuid,EcmType,SourceUrl,TargetUrl,TargetParentUrl, TargetItemID, TargetItemUniqueID,IsLeafItem, TargetItemName, TargetItemPropertyValue, CreatedDate)"
                                + " VALUES(@TargetParentGuid,@EcmType,@SourceUrl,@TargetUrl,@TargetParentUrl,@TargetItemID,@TargetItemUniqueID,@IsLeafItem,@TargetItemName,@TargetItemPropertyValue,@CreatedDate)";

                return conn.Execute(query, item);
            }
        }

        public int Insert(IEnumerable<IDeploymentListItem> items)
        {
            // Null or empty input returns 0 before any connection is taken.
            if (items == null || items.Count() == 0)
            {
                return 0;
            }

            using (var conn = this._dataAccess.GetConnection())
            {
                // Opened explicitly because BeginTransaction needs an open connection.
                conn.Open();

                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        string query = "INSERT INTO DeploymentListItemInfo (TargetParentGuid,EcmType,SourceUrl,TargetUrl,TargetParentUrl, TargetItemID, TargetItemUniqueID,IsLeafItem, TargetItemName, TargetItemPropertyValue, CreatedDate)"
                                + " VALUES(@TargetParentGuid,@EcmType,@SourceUrl,@TargetUrl,@TargetParentUrl,@TargetItemID,@TargetItemUniqueID,@IsLeafItem,@TargetItemName,@TargetItemPropertyValue,@CreatedDate)";

                        // Dapper runs the statement once per element and returns the summed row
                        // count, for example 3 for three items.
                        int res = conn.Execute(query, items, transaction);

                        transaction.Commit();
                        return res;
                    }
                    catch
                    {
                        // Undoes every row already inserted in this batch, then rethrows so the
                        // caller still sees the failure.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the rows under one target parent, matched on both parent GUID and parent URL,
        /// whose EcmType equals ecmType or is the literal 'ListReloadingImplementation', whatever
        /// ecmType is.
        /// </summary>
        public IEnumerable<IDeploymentListItem> GetItems(string ecmType, string targetParentGuid, string targetParentUrl)
        {
            using (var conn = this._dataAccess.GetReadOnlyConnection())
            {
                var query = "SELECT * FROM DeploymentListItemInfo WHERE TargetParentGuid=@TargetParentGuid AND TargetParentUrl=@TargetParentUrl AND (EcmType=@EcmType OR EcmType='ListReloadingImplementation')";
                // Dapper's default buffered query reads all rows into a list before the using
                // block disposes the connection, so the result is still usable after the method
                // returns.
                return conn.Query<DeploymentListItem>(query, new
                {
                    EcmType = ecmType,
                    TargetParentGuid = targetParentGuid,
                    TargetParentUrl = targetParentUrl,
                });
            }
        }

        /// <summary>
        /// Dispatches on isLeaf: leaf rows go through the exact-match delete, while non-leaf rows
        /// also take everything stored beneath their URLs.
        /// </summary>
        public int RemoveItemByTargetUrl(IDbCommand command, string parentId, IEnumerable<string> targetUrls, bool isLeaf)
        {
            if (isLeaf)
            {
                return RemoveLeafItemByTargetUrl(command, parentId, targetUrls);
            }

            return RemoveNonLeafItemByTargetUrl(command, parentId, targetUrls);
        }

        public int RemoveLeafItemByTargetUrl(IDbCommand command, string parentId, IEnumerable<string> targetUrls)
        {
            // A blank parent ID or an empty URL list deletes nothing and returns 0; a null list
            // would throw from Any().
            if (string.IsNullOrWhiteSpace(parentId) || !targetUrls.Any())
            {
                return 0;
            }

            // The caller's command may still carry parameters from an earlier statement, so they
            // are removed before new ones are added.
            command.Parameters.Clear();
            // Placeholders are generated per URL, so for ['a','b'] the text ends in IN
            // (@TargetUrl0,@TargetUrl1), with @ParentId standing for the parent. Only the column
            // side is lowered, so a row matches only when the supplied parent and URLs are already
            // lowercase.
            string query = string.Format("DELETE FROM DeploymentListItemInfo WHERE IsLeafItem=1 AND LOWER(TargetParentUrl)={0} AND LOWER(TargetUrl) IN ({1})", AddParameter(command, "@ParentId", parentId), string.Join(",", AddParameters(command, "@TargetUrl", targetUrls)));

            command.CommandText = query;
            return command.ExecuteNonQuery();
        }

        public int RemoveNonLeafItemByTargetUrl(IDbCommand command, string parentId, IEnumerable<string> targetUrls)
        {
            if (string.IsNullOrWhiteSpace(parentId) || !targetUrls.Any())
            {
                return 0;
            }
            command.Parameters.Clear();
            int records = 0;
            // First removes the non-leaf rows themselves, under the same exact-parent and
            // lowercase rules as the leaf delete.
            string query = string.Format("DELETE FROM DeploymentListItemInfo WHERE IsLeafItem=0 AND LOWER(TargetParentUrl)={0} AND LOWER(TargetUrl) IN ({1})", AddParameter(command, "@ParentId", parentId), string.Join(",", AddParameters(command, "@TargetUrl", targetUrls)));
            command.CommandText = query;
            records += command.ExecuteNonQuery();

            // Then, for each URL, removes every row beneath it regardless of parent or IsLeafItem.
            // For 'a/b', the prefix 'a/b/' has length 4, so rows whose lowercased TargetUrl begins
            // with those 4 characters are deleted, while 'a/b' itself is not.
            foreach (var targetUrl in targetUrls)
            {
                // Each pass binds its own @TargetUrl, so the previous pass's parameter is cleared
                // first.
                command.Parameters.Clear();
                // Only urls starting with 'url/' (compared as text, no LIKE wildcards) go; the slash
                // keeps 'a/bc' from matching folder 'a/b'.
                query = string.Format("DELETE FROM DeploymentListItemInfo WHERE substr(LOWER(TargetUrl), 1, length({0} || '/')) = {0} || '/'", AddParameter(command, "@TargetUrl", targetUrl ?? string.Empty));
                command.CommandText = query;
                records += command.ExecuteNonQuery();
            }
            // The sum of the non-leaf rows and all the descendants removed by every prefix pass.
            return records;
        }

        /// <summary>
        /// Binds value under name, storing null as DBNull.Value, and returns the name so it can be
        /// written into the SQL text as the placeholder; the value itself never enters the text.
        /// </summary>
        private static string AddParameter(IDbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
            return name;
        }

        private static List<string> AddParameters(IDbCommand command, string prefix, IEnumerable<string> values)
        {
            return values.Select((value, index) => AddParameter(command, prefix + index, value ?? string.Empty)).ToList();
        }
        #endregion
    }
}
