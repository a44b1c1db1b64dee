/*
 * SQL text for the info table, a store of named values in which each row also records when it was
 * last updated.
 */
namespace Talnelio.O365ActiveDirectory.DatabaseHandler.Constants {
    public static class TableInfo {
        public const string TableName = "info";
        public const string SelectQuery = "SELECT value FROM info";
        public const string SelectTenantId = SelectQuery + " WHERE name='tenant_id'";
        public const string SelectByNameQuery = SelectQuery + " WHERE name='{0}'";
        public const string SelectLastUpdatedQuery = "SELECT last_updated_on FROM info WHERE name='{0}'";
        /// <summary>
        /// Affects zero rows when the name is absent, and the handler then falls back to
        /// InsertByNameQuery.
        /// </summary>
        public const string UpdateByNameQuery = "UPDATE info SET value=@Value, last_updated_on=CURRENT_TIMESTAMP WHERE name=@Key";
        public const string InsertByNameQuery = "INSERT INTO info (name, value) VALUES (@Key, @Value)";
    }
}
