// Stand-in for System.Data.SqlServerCe (SQL Server Compact): only the members the project calls.
// SQL Server Compact databases cannot be opened here, so nothing raises the format error, and an
// upgrade of an old Compact database is refused.
using System;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Raised when a SQL Server Compact database is of an older format than the engine's.
    /// </summary>
    public class SqlCeInvalidDatabaseFormatException : Exception
    {
        public SqlCeInvalidDatabaseFormatException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The SQL Server Compact engine of one database (given by its connection string).
    /// </summary>
    public class SqlCeEngine : IDisposable
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Upgrades the database to the given connection's file: SQL Server Compact is not
        /// available, so this always fails.
        /// </summary>
        public void Upgrade(string destinationConnectionString)
        {
            throw new NotSupportedException("SQL Server Compact is not available: cannot upgrade '" + _connectionString + "'.");
        }

        public void Dispose()
        {
        }
    }
}
