// Stand-in for System.Data.SqlServerCe (SQL Server Compact): only the members the project calls.
// SQL Server Compact databases cannot be opened here, so nothing raises the format error, and an
// upgrade of an old Compact database is refused. The ADO.NET classes derive from System.Data.Common's
// bases, so the data adapter and command builder are the framework's own; every command, fill or
// transaction stops at the connection, which never opens.
using System;
using System.Data.Common;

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

        /// <summary>
        /// Upgrades the database in place: refused as the other upgrade is.
        /// </summary>
        public void Upgrade()
        {
            Upgrade(_connectionString);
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
    public class SqlCeConnection : DbConnection
    {
        private string _connectionString;

        public SqlCeConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public override ConnectionState State { get { return ConnectionState.Closed; } }

        public override string Database { get { return string.Empty; } }

        public override string DataSource { get { return _connectionString; } }

        public override string ServerVersion { get { throw new InvalidOperationException("The connection is not open."); } }

        public override void Open()
        {
            throw new NotSupportedException("SQL Server Compact is not available: cannot open '" + _connectionString + "'.",
                new InvalidOperationException("SQL Server Compact is not available."));
        }

        public override void Close()
        {
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new InvalidOperationException("The connection is not open.");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new InvalidOperationException("The connection is not open.");
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand { Connection = this };
        }
    }

    /// <summary>
    /// A transaction on an open connection; SqlCeConnection never opens, so none is begun.
    /// </summary>
    public sealed class SqlCeTransaction : DbTransaction
    {
        private SqlCeTransaction()
        {
        }

        public override IsolationLevel IsolationLevel { get { return IsolationLevel.Unspecified; } }

        protected override DbConnection DbConnection { get { return null; } }

        public override void Commit()
        {
            throw new InvalidOperationException("The connection is not open.");
        }

        public override void Rollback()
        {
            throw new InvalidOperationException("The connection is not open.");
        }
    }

    public class SqlCeParameter : DbParameter
    {
        public SqlCeParameter()
        {
        }

        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public SqlCeParameter(string parameterName, SqlDbType dbType, int size, ParameterDirection direction, bool isNullable,
            byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
            : this(parameterName, value)
        {
            SqlDbType = dbType;
            Size = size;
            Direction = direction;
            IsNullable = isNullable;
            Precision = precision;
            Scale = scale;
            SourceColumn = sourceColumn;
            SourceVersion = sourceVersion;
        }

        public SqlDbType SqlDbType { get; set; }
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }
    }

    public class SqlCeParameterCollection
    {
        private readonly Collections.Generic.List<SqlCeParameter> _parameters = new Collections.Generic.List<SqlCeParameter>();

        public void Clear()
        {
            _parameters.Clear();
        }

        public SqlCeParameter Add(SqlCeParameter parameter)
        {
            _parameters.Add(parameter);
            return parameter;
        }

        public SqlCeParameter AddWithValue(string name, object value)
        {
            return Add(new SqlCeParameter(name, value));
        }
    }

    /// <summary>
    /// A command on a SQL Server Compact connection; it can only run on an open connection, which
    /// SqlCeConnection never gives.
    /// </summary>
    public class SqlCeCommand : DbCommand
    {
        private readonly SqlCeParameterCollection _parameters = new SqlCeParameterCollection();

        public SqlCeCommand()
        {
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
            : this(commandText, connection)
        {
            Transaction = transaction;
        }

        public new SqlCeConnection Connection { get; set; }
        public new SqlCeTransaction Transaction { get; set; }
        public new SqlCeParameterCollection Parameters { get { return _parameters; } }
        public override CommandType CommandType { get; set; }
        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (SqlCeConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return Transaction; }
            set { Transaction = (SqlCeTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { throw new NotSupportedException("SQL Server Compact is not available."); }
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlCeParameter();
        }

        public override int ExecuteNonQuery()
        {
            Connection.Open();
            return 0;
        }

        public override object ExecuteScalar()
        {
            Connection.Open();
            return null;
        }

        public new SqlCeDataReader ExecuteReader()
        {
            Connection.Open();
            return new SqlCeDataReader();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Connection.Open();
            throw new NotSupportedException("SQL Server Compact is not available.");
        }

        public override void Prepare()
        {
        }

        public override void Cancel()
        {
        }
    }

    /// <summary>
    /// The framework's data adapter over a SQL Server Compact command.
    /// </summary>
    public class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter(SqlCeCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }

    /// <summary>
    /// The framework's command builder; it reads the select's key columns through the command,
    /// which the closed connection refuses.
    /// </summary>
    public class SqlCeCommandBuilder : DbCommandBuilder
    {
        public SqlCeCommandBuilder(SqlCeDataAdapter adapter)
        {
            DataAdapter = adapter;
        }

        public new SqlCeCommand GetUpdateCommand()
        {
            return (SqlCeCommand)base.GetUpdateCommand();
        }

        public new SqlCeCommand GetDeleteCommand()
        {
            return (SqlCeCommand)base.GetDeleteCommand();
        }

        public new SqlCeCommand GetInsertCommand()
        {
            return (SqlCeCommand)base.GetInsertCommand();
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
        {
        }

        protected override string GetParameterName(int parameterOrdinal)
        {
            return "@p" + parameterOrdinal;
        }

        protected override string GetParameterName(string parameterName)
        {
            return "@" + parameterName;
        }

        protected override string GetParameterPlaceholder(int parameterOrdinal)
        {
            return GetParameterName(parameterOrdinal);
        }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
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
