/*
 * Holds the schema statements that SQLiteDatabaseHandler runs at startup; IF NOT EXISTS leaves
 * existing tables and their data untouched.
 */
namespace Talnelio.O365ActiveDirectory.ServiceHost
{
    public static class SQLiteQueries
    {
        /// <summary>
        /// Rows are keyed by id; new rows default to not a group, not deleted, added, and stamped
        /// with the insert time.
        /// </summary>
        public const string CreateTableEntities = "CREATE TABLE IF NOT EXISTS 'entities' (\r\n    'id'    TEXT,\r\n\t'sid'\tTEXT,\r\n\t'name'\tTEXT,\r\n\t'display_name'\tTEXT,\r\n\t'email'\tTEXT,\r\n\t'description'\tTEXT,\r\n\t'is_group'\tINTEGER DEFAULT 0,\r\n\t'is_deleted'\tINTEGER DEFAULT 0,\r\n\t'is_added'\tINTEGER DEFAULT 1,\r\n\t'last_updated'\tTEXT DEFAULT CURRENT_TIMESTAMP,\r\n\tPRIMARY KEY('id')\r\n);";
        public const string CreateTableInfo = "CREATE TABLE IF NOT EXISTS 'info' (\r\n\t'name'\tTEXT,\r\n\t'value'\tTEXT,\r\n\t'last_updated_on' TEXT DEFAULT CURRENT_TIMESTAMP,\r\n\tPRIMARY KEY('name')\r\n)";

    }
}
