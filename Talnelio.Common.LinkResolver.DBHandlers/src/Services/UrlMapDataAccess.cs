/*
 * Writes to and deletes from the UrlMap table. Inserts take connections from an injected
 * IDataAccess and let Dapper fill each @placeholder from the same-named property of an
 * IUrlMapItem. Removals work on a caller-supplied IDbCommand and mirror those of
 * DeploymentListDataAccess, but they scope rows by TargetParentId rather than TargetParentUrl.
 * Leaf rows get an exact-match delete, and non-leaf rows get an extra prefix delete of everything
 * stored under each URL.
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

    public class UrlMapDataAccess
    {
        /// <summary>
        /// Supplies the connection that each insert opens and disposes.
        /// </summary>
        private readonly IDataAccess _dataAccess;

        public UrlMapDataAccess(IDataAccess dataAccess)
        {
            this._dataAccess = dataAccess;
        }

        /// <summary>
        /// Inserts one mapping row and returns Dapper's affected-row count.
        /// </summary>
        public int Insert(IUrlMapItem item)
        {
            using (var conn = this._dataAccess.GetConnection())
            {
                string query = @"INSERT INTO UrlMap (EcmType, SourceItemId, TargetUrl, Column1, Column2, Column3, Column4, Column5, ExtraData, TargetParentId, IsLeafItem, Column6, Column7, Column8) VALUES (@EcmType, @SourceItemId, @TargetUrl, @Column1, @Column2, @Column3, @Column4, @Column5, @ExtraData, @TargetParentId, @IsLeafItem, @Column6, @Column7, @Column8)";

                return conn.Execute(query, item);
            }
        }

        public int Insert(IEnumerable<IUrlMapItem> items)
        {
            // Null or empty input returns 0 without taking a connection.
            if (items == null || items.Count() == 0)
            {
                return 0;
            }

            using (var conn = this._dataAccess.GetConnection())
            {
                conn.Open();

                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        string query = @"INSERT INTO UrlMap (EcmType, SourceItemId, TargetUrl, Column1, Column2, Column3, Column4, Column5, ExtraData, TargetParentId, IsLeafItem, Column6, Column7, Column8) VALUES (@EcmType, @SourceItemId, @TargetUrl, @Column1, @Column2, @Column3, @Column4, @Column5, @ExtraData, @TargetParentId, @IsLeafItem, @Column6, @Column7, @Column8)";

                        // Dapper runs the insert once per item and returns the sum of affected
                        // rows.
                        int res = conn.Execute(query, items);

                        transaction.Commit();
                        return res;
                    }
                    catch
                    {
                        // If an exception occurs, the transaction is rolled back and the exception
                        // is rethrown unchanged.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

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
            if (string.IsNullOrWhiteSpace(parentId) || !targetUrls.Any())
            {
                return 0;
            }

            // Removes any parameters left on the shared command by an earlier call.
            command.Parameters.Clear();
            string query = string.Format("DELETE FROM UrlMap WHERE IsLeafItem=1 AND LOWER(TargetParentId)={0} AND LOWER(TargetUrl) IN ({1})", AddParameter(command, "@ParentId", parentId), string.Join(",", AddParameters(command, "@TargetUrl", targetUrls)));

            command.CommandText = query;
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the non-leaf rows first, then each URL's descendants, and returns both counts
        /// added together.
        /// </summary>
        public int RemoveNonLeafItemByTargetUrl(IDbCommand command, string parentId, IEnumerable<string> targetUrls)
        {
            if (string.IsNullOrWhiteSpace(parentId) || !targetUrls.Any())
            {
                return 0;
            }
            command.Parameters.Clear();
            int records = 0;
            string query = string.Format("DELETE FROM UrlMap WHERE IsLeafItem=0 AND LOWER(TargetParentId)={0} AND LOWER(TargetUrl) IN ({1})", AddParameter(command, "@ParentId", parentId), string.Join(",", AddParameters(command, "@TargetUrl", targetUrls)));
            command.CommandText = query;
            records += command.ExecuteNonQuery();

            foreach (var targetUrl in targetUrls)
            {
                command.Parameters.Clear();
                // A prefix delete for one URL that ignores parent and IsLeafItem: for 'x/y' it
                // removes rows whose lowercased TargetUrl starts with 'x/y/', but not 'x/yz' or
                // 'x/y' itself.
                query = string.Format("DELETE FROM UrlMap WHERE substr(LOWER(TargetUrl), 1, length({0} || '/')) = {0} || '/'", AddParameter(command, "@TargetUrl", targetUrl ?? string.Empty));
                command.CommandText = query;
                records += command.ExecuteNonQuery();
            }
            return records;
        }

        /// <summary>
        /// Binds a value under name, storing null as DBNull.Value, and returns the name for use in
        /// the SQL text.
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
    }
}
