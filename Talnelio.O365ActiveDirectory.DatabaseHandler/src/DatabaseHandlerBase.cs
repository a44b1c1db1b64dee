/*
 * Abstract Dapper-based access to synced directory entities and to named settings, over
 * connections that a subclass supplies. Writes use GetConnection and reads use
 * GetConnectionReadOnly, so a subclass can route them to different connections. The batch writes
 * run their statement once per element inside one transaction, so a batch is applied in full or
 * not at all. Settings such as the tenant ID and the delta tokens live as rows in the info table.
 * The tenant ID is cached in memory once it has been read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Talnelio.O365ActiveDirectory.DatabaseHandler.Constants;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

namespace Talnelio.O365ActiveDirectory.DatabaseHandler {
    public abstract class DatabaseHandlerBase {
        public abstract IDbConnection GetConnection();
        public abstract IDbConnection GetConnectionReadOnly();

        public DatabaseHandlerBase() {
            // Lets Dapper map snake_case columns such as display_name onto properties such as
            // DisplayName. This is a process-wide static setting.
            DefaultTypeMap.MatchNamesWithUnderscores = true;
            // PrepareDatabase is virtual and is called from the base constructor, so an override
            // runs before the subclass constructor body has set that subclass's own fields.
            PrepareDatabase();
        }

        public virtual void PrepareDatabase() {}

        public int AddEntities(IEnumerable<SecurityEntity> values) {
            using (var connection = GetConnection()) {
                connection.Open();
                using (var transaction = connection.BeginTransaction()) {
                    try {
                        // Dapper runs the insert once for each element and sums the affected rows.
                        // An empty sequence inserts nothing and returns 0.
                        int operation = connection.Execute(TableEntities.InsertEntitiesQuery, values, transaction);
                        transaction.Commit();
                        return operation;
                    }
                    catch (Exception) {
                        // Any failure undoes every row inserted so far, then rethrows the original
                        // exception.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        public int AddDeltaEntities(IEnumerable<DeltaSecurityEntity> values) {
            using (var connection = GetConnection()) {
                connection.Open();
                using (var transaction = connection.BeginTransaction()) {
                    try {
                        int operation = connection.Execute(TableEntities.InsertDeltaEntitiesQuery, values, transaction);
                        transaction.Commit();
                        return operation;
                    }
                    catch (Exception) {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        public int UpdateDeltaEntities(IEnumerable<DeltaSecurityEntity> values) {
            using (var connection = GetConnection()) {
                connection.Open();
                using (var transaction = connection.BeginTransaction()) {
                    try {
                        // Elements whose id has no matching row change nothing and add nothing to
                        // the returned count.
                        int operation = connection.Execute(TableEntities.UpdateDeltaEntitiesQuery, values, transaction);
                        transaction.Commit();
                        return operation;
                    }
                    catch (Exception) {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        public int DeleteAllEntities() {
            using (var connection = GetConnection()) {
                // Runs without a transaction. Dapper opens the closed connection for this one
                // call.
                return connection.Execute(TableEntities.DeleteQuery);
            }
        }

        public IEnumerable<SecurityEntity> GetSecurityEntities() {
            using (var connection = GetConnectionReadOnly()) {
                // Dapper buffers results by default, so all rows are read before the connection is
                // disposed.
                return connection.Query<SecurityEntity>(TableEntities.SelectEntitiesQuery);
            }
        }

        public SecurityEntity GetSecurityEntityById(string id) {
            using (var connection = GetConnectionReadOnly()) {
                // Returns null when no row has this id.
                return connection.QueryFirstOrDefault<SecurityEntity>(TableEntities.SelectEntityByIdQuery, new { Id = id });
            }
        }

        public IEnumerable<DeltaSecurityEntity> GetSecurityEntityDelta(DateTime lastSyncDate) {
            using (var connection = GetConnectionReadOnly()) {
                // Includes soft-deleted rows, so callers also see removals made since
                // lastSyncDate.
                return connection.Query<DeltaSecurityEntity>(TableEntities.SelectEntityDelta, new { LastSyncDate = lastSyncDate });
            }
        }

        public void EnsureCorrectTenant(string tenantId) {
            string host = tenantId;
            if (host.StartsWith("http")) {
                Uri hostUri = new Uri(host);
                host = hostUri.Host;
            }
            if(!TenantId.Split(';').Contains(host, StringComparer.OrdinalIgnoreCase))
                throw new Exception($"Tenant '{tenantId}' rejected. Only tenant '{TenantId}' is accepted.");
        }

        /// <summary>
        /// A null or empty cache forces a database read on every get.
        /// </summary>
        string _tenantId = null;
        public string TenantId {
            get {
                if (string.IsNullOrEmpty(_tenantId))
                    _tenantId = GetInfoValue("tenant_id");
                return _tenantId;
            }
            set {
                // Writes to the database before updating the cache, so a failed write leaves the
                // cached value unchanged.
                SetInfoValue(new KeyValuePair<string, string>("tenant_id", value));
                _tenantId = value;
            }
        }

        private string GetInfoValue(string name) {
            string query = TableInfo.SelectQuery + " WHERE name=@Name";
            using (var connection = GetConnectionReadOnly()) {
                // Returns null when no row has this name.
                return connection.QueryFirstOrDefault<string>(query, new { Name = name });
            }
        }

        /// <summary>
        /// Runs the update first and inserts only when it changed no row, so through this method
        /// each name keeps a single row.
        /// </summary>
        private void SetInfoValue(KeyValuePair<string,string> pair) {
            using (var connection = GetConnection()) {
                // Update the value and its date, or else add it
                if (connection.Execute(TableInfo.UpdateByNameQuery, pair) < 1) {
                    connection.Execute(TableInfo.InsertByNameQuery, pair);
                }
            }
        }

        public string DeltaUserToken {
            get {
                // Unlike TenantId, this is read from the database on every get.
                return GetInfoValue("user_token");
            }
            set {
                SetInfoValue(new KeyValuePair<string, string>("user_token", value));
            }
        }

        public string DeltaGroupToken {
            get {
                return GetInfoValue("group_token");
            }
            set {
                SetInfoValue(new KeyValuePair<string, string>("group_token", value));
            }
        }
        
        public DateTime GetLastUpdated(string key) {
            string query = "SELECT last_updated_on FROM info WHERE name=@Name";

            using (var connection = GetConnectionReadOnly()) {
                // A missing name yields DateTime.MinValue, the default for the value type, rather
                // than null.
                return connection.QueryFirstOrDefault<DateTime>(query, new { Name = key });
            }
        }

        /// <summary>
        /// Held only in memory. This class does not store it in the info table.
        /// </summary>
        public AzureConfigurations AzureConfigurations { get; set; }

    }
}
