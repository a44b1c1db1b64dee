/*
 * Keeps a schema's tables in a dictionary keyed by table name. Tables are created only through
 * AddDbTable, looked up by name through the indexer, and listed through Tables.
 */
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.Db.SqlOM
{
    public class DbSchema
    {
        // ****************************************************** members *****************
        // ********************************************************************************
        private readonly Dictionary<string, DbSchemaTable> tableMap = new Dictionary<string, DbSchemaTable>();
        // **************************************************** constructors **************
        // ********************************************************************************
        internal DbSchema() { }
        // **************************************************** constructors **************
        // ******************************************************* properties *************
        // ********************************************************************************
        public DbSchemaTable[] Tables
        {
            // Builds a new array on every read, so callers can change it without touching the
            // schema; the order follows the dictionary and is not guaranteed.
            get { return new List<DbSchemaTable>(tableMap.Values).ToArray(); }
        }

        /// <summary>
        /// Add a database table to the current schema
        /// </summary>
        /// <param name="tableName">Name of DB table to add to schema</param>
        /// <returns>The DbSchemaTable instance added to the current DbSchema</returns>
        internal DbSchemaTable AddDbTable(string tableName)
        {
            DbSchemaTable dbTable = new DbSchemaTable(tableName);
            // Keyed by the new table's TableName; adding a name already present makes
            // Dictionary.Add throw, so each name appears once.
            tableMap.Add(dbTable.TableName, dbTable);
            return dbTable;
        }
        public DbSchemaTable this[string tableName]
        {
            get
            {
                DbSchemaTable table;
                // An unknown name leaves table at its default, so the indexer returns null rather
                // than throwing.
                tableMap.TryGetValue(tableName, out table);
                return table;
            }
        }
        // ******************************************************* properties *************
    }
}
