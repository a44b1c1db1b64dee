namespace Talnelio.Common.Db
{
    /// <summary>
    /// SQL the SQLite boundary runs to read the database layout and the last identity.
    /// </summary>
    internal static class StringConstants
    {
        /// <summary>The data tables, one row per table, in a VIEW_NAME column.</summary>
        internal const string DataTablesSchemaStmnt = "SELECT name AS VIEW_NAME FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'";

        /// <summary>The columns of table {0}: VIEW_NAME is the column name, data_type its declared type.</summary>
        internal const string DataColumnSchemaStmnt = "SELECT name AS VIEW_NAME, type AS data_type FROM pragma_table_info('{0}')";

        internal const string GetIdentityStatement = "SELECT last_insert_rowid()";
    }
}
