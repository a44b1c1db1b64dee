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

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A connection to a SQL Server Compact database: SQL Server Compact is not available, so opening
    /// one always fails.
    /// </summary>
    public class SqlCeConnection : IDisposable
    {
        private readonly string _connectionString;

        public SqlCeConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        public ConnectionState State { get { return ConnectionState.Closed; } }

        public void Open()
        {
            throw new NotSupportedException("SQL Server Compact is not available: cannot open '" + _connectionString + "'.",
                new InvalidOperationException("SQL Server Compact is not available."));
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public class SqlCeParameterCollection
    {
        private readonly Collections.Generic.Dictionary<string, object> _values = new Collections.Generic.Dictionary<string, object>();

        public void Clear()
        {
            _values.Clear();
        }

        public void AddWithValue(string name, object value)
        {
            _values[name] = value;
        }
    }

    /// <summary>
    /// A command on a SQL Server Compact connection; it can only run on an open connection, which
    /// SqlCeConnection never gives.
    /// </summary>
    public class SqlCeCommand : IDisposable
    {
        private readonly SqlCeParameterCollection _parameters = new SqlCeParameterCollection();

        public SqlCeConnection Connection { get; set; }
        public CommandType CommandType { get; set; }
        public string CommandText { get; set; }
        public SqlCeParameterCollection Parameters { get { return _parameters; } }

        public int ExecuteNonQuery()
        {
            Connection.Open();
            return 0;
        }

        public SqlCeDataReader ExecuteReader()
        {
            Connection.Open();
            return new SqlCeDataReader();
        }

        public void Dispose()
        {
        }
    }

    public class SqlCeDataReader : IDisposable
    {
        public bool Read()
        {
            return false;
        }

        public object GetValue(int i)
        {
            throw new InvalidOperationException("No row.");
        }

        public bool GetBoolean(int i)
        {
            throw new InvalidOperationException("No row.");
        }

        public void Dispose()
        {
        }
    }
}
