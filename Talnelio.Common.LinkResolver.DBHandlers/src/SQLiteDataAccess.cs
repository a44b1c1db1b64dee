/*
 * Sets up a SQLite backend for the link resolver. Each constructor builds a read-write and a
 * read-only connection string for one database file, then creates the tables and indices if they
 * are not already there. Every Get call opens no shared state and returns a new connection object,
 * so the caller owns it and must dispose it.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using Dapper;
using Talnelio.Common.LinkResolver.DBHandlers.Utils;
using Talnelio.LinkResolver.Common;
using Talnelio.LinkResolver.Common.Logging;

namespace Talnelio.Common.LinkResolver.DBHandlers
{
    /// <summary>
    /// Sqlite implementation
    /// </summary>
    public class SQLiteDataAccess : DataAccess
    {
        public SQLiteDataAccess() : base(BackEndType.SQLite)
        {
            Log.Information("Initializing the SQLite connection with default setting.");
            ConnectionString = ConnectionStringUtils.GetSQLiteConnectionString("Redirector.db3");
            ReadOnlyConnectionString = ConnectionStringUtils.GetReadOnlySQLiteConnectionString("Redirector.db3");
            
            // Schema errors are logged and not rethrown, so the object is still built and later
            // queries are where the problem shows up.
            try
            {
                // Tables come first, because the indices are built on them.
                CheckAndCreateTables();
                CheckAndCreateIndices();
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to create or validate table/indix");
            }
        }

        /// <summary>
        /// Works like the default constructor, but with a caller-chosen database name passed to
        /// both connection-string builders.
        /// </summary>
        public SQLiteDataAccess(string databaseName) : base(BackEndType.SQLite)
        {
            Log.Information("Initializing the SQLite connection with default setting.");
            ConnectionString = ConnectionStringUtils.GetSQLiteConnectionString(databaseName);
            ReadOnlyConnectionString = ConnectionStringUtils.GetReadOnlySQLiteConnectionString(databaseName);

            try
            {
                CheckAndCreateTables();
                CheckAndCreateIndices();
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to create or validate table/indix");
            }
        }


        public override IDbConnection GetConnection()
        {
            return GetSQLiteConnection();
        }

        /// <summary>
        /// Wraps the typed SQLite method so base-class code can use it through IDbConnection.
        /// </summary>
        public override IDbConnection GetReadOnlyConnection()
        {
            return GetReadOnlySQLiteConnection();
        }

        public SQLiteConnection GetSQLiteConnection() => new SQLiteConnection(ConnectionString);

        public SQLiteConnection GetReadOnlySQLiteConnection() => new SQLiteConnection(ReadOnlyConnectionString);
    }
}
