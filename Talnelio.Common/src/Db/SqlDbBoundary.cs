/*
 * Wraps a SQL Server connection for the DbBoundary base class. Constructors take a connection
 * string, an open SqlConnection, or a server and database to probe with a credential; the probe
 * caches the first connection string that opens in a static dictionary. Query, Execute and
 * ExecuteScalar first call VerifyConnection, which opens or reopens the shared _connection on a
 * ThreadHelper thread under _credential. They then bind the command to the top of
 * _transactionStack if one exists, and retry failures with growing sleeps via RetriesExhausted and
 * RenewConnection. CreateSchema builds a DbSchema from OLE DB column metadata and caches it per
 * connection string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Threading;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.Threading;
using System.Net;

namespace Talnelio.Common.Db
{
	/// <summary>
	/// Represents the boundary to a SQL server database.
	/// </summary>
	public class SqlDbBoundary : DbBoundary
	{
        /// <summary>
        /// Sleep lengths in milliseconds. RetriesExhausted picks one by the running attempt count:
        /// attempts 1, 2 and 3 use the first three, and every later attempt uses LastRetryDelay.
        /// </summary>
        private const int FirstRetryDelay = 1000;
        private const int SecondRetryDelay = 2000;
        private const int ThirdRetryDelay = 3000;
        private const int LastRetryDelay = 5000;

		/// <summary>Default number of retries after a failed query execution.</summary>
		public const int DefaultMaxRetries = 4;
        /// <summary>
        /// Keyed by server name, database name and credentials, so a string that opened is reused
        /// only for the same credentials.
        /// </summary>
        private static readonly Dictionary<string, string> _connectionStringCache = new Dictionary<string, string>();
        /// <summary>
        /// Built schemas, keyed by the full SQL connection string and shared by every instance.
        /// Access is guarded by locking the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, DbSchema> _schemaCache = new Dictionary<string, DbSchema>();
        public delegate bool OpenSqlThreadStart(string p0);

        /// <summary>Timeout (in ms) for schema creation.</summary>
        public int CreateSchemaTimeout = 180000;
        /// <summary>Initial delay(in ms) for connection open verification</summary>
        public int VerifyConnectionTimeout = 30000;
        /// <summary>
        /// Retries allowed after the first failure. With the default 4, Query runs a statement at
        /// most five times: four failures sleep for 1000, 2000, 3000 and 5000 ms, and the fifth
        /// failure throws.
        /// </summary>
        private int _maxRetries = DefaultMaxRetries;
		/// <summary>
		/// Identity the helper threads impersonate when they open connections or read the schema.
		/// The SqlConnection constructor leaves it unset.
		/// </summary>
		private NetworkCredential _credential;
        /// <summary>
        /// Single connection shared by all commands of this instance. VerifyConnectionThread
        /// creates it when it is null and reopens it when it is closed or broken.
        /// </summary>
        private SqlConnection _connection;

        /// <summary>
		/// Constructs a new instance with a SQL server connection string.
		/// </summary>
		/// <param name="connectionString">A SQL server connection string to use within the boundary.</param>
		/// <param name="netCredential">NetworkCredential to use for impersonation when opening the connection.</param>
		/// <param name="maxRetries">How many times should the connection retry.</param>
		public SqlDbBoundary(string connectionString, NetworkCredential netCredential, int maxRetries)
		{
            // A negative count falls back to the default. Zero allows a single attempt with no
            // retry.
            _maxRetries = maxRetries < 0 ? DefaultMaxRetries : maxRetries;
			if (connectionString == null) throw new ArgumentNullException(df.bxy(105622));

			// The string is kept as given. Unlike the server/database constructors, no trial
			// connection is opened here.
			_connectionString = connectionString;
			_credential = netCredential;
		}

        public SqlDbBoundary(string connectionString, NetworkCredential netCredential)
            : this(connectionString, netCredential, DefaultMaxRetries) {

        }

        /// <summary>
        /// Adopts the caller's connection. Its connection string is stored so VerifyConnection can
        /// reopen the same object after it is closed or broken.
        /// </summary>
        public SqlDbBoundary(SqlConnection existingConnection) {
            if (existingConnection == null)
                throw new ArgumentNullException(df.bxy(104535));

            // The credential stays unset on this path, so later helper threads get no credential
            // from this instance.
            _connectionString = existingConnection.ConnectionString;
            _connection = existingConnection;

        }

        /// <summary>
        /// Opens a new connection using user credentials.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="database"></param>
        public SqlDbBoundary(string server, string database, string username, string password)
            : this(server, database, UserImpersonation.CreateCredential(username, password))
        {
            // Runs after the chained constructor has already probed the server, so the probe used
            // the credential created in the chained call.
            _credential = UserImpersonation.CreateCredential(username, password);
        }


		/// <summary>
		/// Opens a new connection using Windows integrated authentication (no user credentials required).
		/// </summary>
		/// <param name="server"></param>
		/// <param name="database"></param>
        public SqlDbBoundary(string server, string database)
            : this(server, database, (NetworkCredential) CredentialCache.DefaultCredentials) {

        }

		/// <summary>
		/// Opens a new connection using user account impersonation.
		/// </summary>
		/// <param name="server"></param>
		/// <param name="database"></param>
		/// <param name="netCredential">The user security credentials.</param>
		public SqlDbBoundary(string server, string database, NetworkCredential netCredential)
		{
			_credential = netCredential;
		    // Probing can open up to three trial connections. An empty result means none of them
		    // opened.
		    _connectionString = CheckSqlPermissions(server, database, netCredential);
            // An empty string means no candidate opened, so construction fails here with a message
            // formatted from the server and database names.
            if (_connectionString.Length == 0)
                throw new NullReferenceException(string.Format(
                    df.bxy(105587), server, database));
            // Only the masked form of the string reaches the log.
            Log.WriteLine(LogLevel.High, this, df.bxy(105485), HidePassword(_connectionString));
            
		}

        /// <summary>
        /// Parses the string with SqlConnectionStringBuilder and replaces a non-empty password with
        /// asterisks. The result uses the builder's own key spelling and order, so it can differ in
        /// form from the input.
        /// </summary>
        private static string HidePassword(string connectionString) {
            if (string.IsNullOrEmpty(connectionString))
                return connectionString;
            try {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
                // A string without a password comes back re-serialized by the builder but
                // otherwise unmasked.
                if (builder.Password.Length > 0)
                    builder.Password = "*****";
                return builder.ConnectionString;
            }
            catch (Exception) {
                // A string the builder cannot parse yields an empty string rather than the raw
                // input, so none of the input is written to the log.
                return string.Empty;
            }
        }

        /// <summary>
        /// Quotes a value by the connection string rules, so a separator or delimiter in it stays
        /// part of the value; a value without one is returned unchanged.
        /// </summary>
        private static string QuoteValue(string value) {
            // The builder starts empty, so AppendKeyValuePair writes no leading separator before
            // the pair.
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Writes "v=" followed by the value. The value is wrapped in quotes when it contains
            // characters such as ';' or '=', so "a;b" is written in quoted form.
            System.Data.Common.DbConnectionStringBuilder.AppendKeyValuePair(builder, "v", value);
            // Skips the two characters "v=" and returns only the value part, quoted or not.
            return builder.ToString(2, builder.Length - 2);
        }

        /// <summary>
        /// Runs TryOpenConnection on a helper thread under _credential and waits for it with no
        /// time limit. ThrowException rethrows anything the thread raised. Any exception is logged
        /// with the password masked and reported as false, so callers only see success or failure.
        /// </summary>
        private bool OpenSqlConnection(string connectionString) {
            try {
                // The connection string is passed as the single argument to TryOpenConnection.
                ThreadHelper helper = new ThreadHelper(new Func<string,bool>(TryOpenConnection), _credential, new object[] { connectionString });
                helper.Start();
                helper.WaitForThread();
                helper.ThrowException();
                return (bool)helper.Output;
            }
            catch (Exception ex) {
                Log.WriteLine(this, df.bxy(105513), new object[] { HidePassword(connectionString), ex });
                return false;
            }

        }

        /// <summary>
        /// Tests a candidate string by opening a throwaway connection and disposing it at once. The
        /// result is true only if Open succeeded. The instance lock keeps the trial from
        /// overlapping other locked work on this object.
        /// </summary>
        private bool TryOpenConnection(string connectionString) {
#region Code
            try
            {
                lock (this) {
                    SqlConnection connection = new SqlConnection(connectionString);
                    try {
                        connection.Open();
                    } finally {
                        if (connection != null) {
                            connection.Dispose();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(this, df.bxy(103419), HidePassword(connectionString), ex);
                return false;
            }

#endregion
        }


        public override IDbConnection CreateConnection(string connectionString) {
            return new SqlConnection(connectionString);
        }

        /// <summary>
        /// Builds candidate connection strings from a template and credential suffixes and returns
        /// the first one that opens. A success is cached, so later calls with the same server,
        /// database, user and password skip the probe entirely.
        /// </summary>
        public string CheckSqlPermissions(string server, string database, NetworkCredential netCredentials) {
#region Code
            string CONN_TMPL = df.bxy(103349);
            string user = string.Empty;
            // A non-empty domain is joined in front of the user name with a fixed separator.
            // Without a domain, the bare user name is used.
            if (netCredentials.Domain.Length > 0)
                user = netCredentials.Domain + df.bxy(40608);
            user += netCredentials.UserName;
            string password = netCredentials.Password;
            // Newlines separate the parts so different splits cannot collide. For example, server
            // "a" with database "bc" and server "ab" with database "c" give different keys.
            // Including the password keeps an entry from being reused with other credentials.
            string cacheKey = server + "\n" + database + "\n" + user + "\n" + password;
            Dictionary<string, string> cache = _connectionStringCache;
            lock (cache) {
                // A cache hit returns without any trial open. A cached string therefore stays in
                // use until ClearCache empties the cache.
                if (_connectionStringCache.ContainsKey(cacheKey))
                    return _connectionStringCache[cacheKey];
            }

            // The template takes the database name at position 0 and the server name at position
            // 1.
            string connection_tmpl = string.Format(CONN_TMPL, database, server);
            bool opened = false;
            string connectionString;
            // With a user name, up to three suffixes are tried in order and the first that opens
            // wins. Without a user name, only one suffix is tried.
            if (netCredentials.UserName.Length > 0)
            {
                // This is the same suffix the no-user branch uses, and it is tried before either
                // suffix that carries the user and password.
                connectionString = connection_tmpl + df.bxy(103234);
                if (OpenSqlConnection(connectionString))
                    opened = true;
                else
                    Log.WriteLine(LogLevel.High, this, df.bxy(103269), HidePassword(connectionString));
                if (!opened)
                {
                    // The password is quoted by connection string rules, so a ';' or '=' inside it
                    // cannot end the value or add keys.
                    var uspwd = string.Format(df.bxy(103221), user, QuoteValue(password));
                    connectionString = connection_tmpl + uspwd;
                    if (OpenSqlConnection(connectionString))
                        opened = true;
                    else
                        Log.WriteLine(LogLevel.High, this, df.bxy(103269), HidePassword(connectionString));
                }
                if (!opened)
                {
                    // Same user and quoted password as the previous attempt, but placed in a
                    // different suffix format.
                    var uspwd = string.Format(df.bxy(103212), user, QuoteValue(password));
                    connectionString = connection_tmpl + uspwd;
                    if (OpenSqlConnection(connectionString))
                        opened = true;
                    else
                        Log.WriteLine(LogLevel.High, this, df.bxy(103269), HidePassword(connectionString));
                }
            }
            else
            {
                connectionString = connection_tmpl + df.bxy(103234);
                if (OpenSqlConnection(connectionString))
                    opened = true;
                else
                    Log.WriteLine(LogLevel.High, this, df.bxy(103269), HidePassword(connectionString));
            }

            // Only a string that actually opened is cached. A failure leaves no entry and returns
            // empty, so the next call probes again.
            if (opened)
            {
                cache = _connectionStringCache;
                lock (cache)
                    _connectionStringCache[cacheKey] = connectionString;
                return connectionString;
            }
            return string.Empty;

#endregion
        }

        /// <summary>
        /// Requires an existing connection. It switches the live connection to the new database,
        /// rewrites the stored string to name the new database, and rebuilds the schema for it.
        /// </summary>
        public void ChangeDatabase(string database) {
            if (_connection == null) throw new ArgumentNullException(df.bxy(103058));

            // The old and new names are framed by the same fixed prefix and suffix, so Replace
            // matches the whole key and value rather than any occurrence of the bare name.
            var oldDb = df.bxy(103045) + _connection.Database + df.bxy(41154);
            var newDb = df.bxy(103045) + database + df.bxy(41154);
            _connection.ChangeDatabase(database);
            // If the framed old name is not present in the stored string, Replace returns the
            // string unchanged.
            _connectionString = _connectionString.Replace(oldDb, newDb);
            // The schema is rebuilt under the rewritten connection string, so the schema cache
            // gets a separate entry for the new database.
            CreateSchema();
        }

		#region Query functions

        /// <summary>
        /// Counts one more failure and logs it. While the count is at most _maxRetries it sleeps
        /// and returns false, so the caller loops again. Once the count passes _maxRetries it
        /// returns true without sleeping. With _maxRetries of 0, the first failure already returns
        /// true.
        /// </summary>
        private bool RetriesExhausted(ref int attempts, string format, params object[] args) {
            attempts++;
            Log.WriteLine(this, format, args);

            if (attempts <= _maxRetries) {
                switch (attempts) {
                    case 1:
                        Thread.Sleep(FirstRetryDelay);
                        break;
                    case 2:
                        Thread.Sleep(SecondRetryDelay);
                        break;
                    case 3:
                        Thread.Sleep(ThirdRetryDelay);
                        break;
                    default:
                        Thread.Sleep(LastRetryDelay);
                        break;
                }
                return false;
            }
            return true;
        }

        /// <summary>Executes a given select command of a given data type 
        /// and returns the result in a dataset.</summary>
        /// <param name="select">SELECT statement.</param>
        /// <returns>Set of (SQL Server) database records that were fetched.</returns>
        public override DataSet Query(SqlSelectStatement select) {
            // Passes no target DataSet and no table name to the three-argument overload.
            return Query(select, null, null);
        }

        /// <summary>No data adapter is kept here, so the flag is not used.</summary>
        public override DataSet Query(SqlSelectStatement select, bool saveDataAdapter) {
            // Delegates to the single-argument overload.
            return Query(select);
        }

        /// <summary>
        /// Binds the caller's command to the shared connection and to the current transaction if
        /// one exists. The command is not disposed here, so the caller keeps ownership of it.
        /// </summary>
        public DataSet Query(ref SqlCommand sqlCommand) {
            VerifyConnection();
            sqlCommand.Connection = _connection;
            if (_transactionStack.Count > 0)
            {
                sqlCommand.Transaction = (SqlTransaction)_transactionStack.Peek();
            }

            bool succeeded = false;
            int numTries = 0;
            while (!succeeded)
            {
                try
                {
                    // A fresh DataSet on every attempt means rows from a failed attempt are
                    // dropped rather than merged into the retry.
                    DataSet dataSet = new DataSet();
                    lock (this)
                        new SqlDataAdapter(sqlCommand).Fill(dataSet);
                    succeeded = true;
                    // A success after one or more failures logs the attempt count as ordinal text.
                    if (numTries > 0)
                        Log.WriteLine(this, df.bxy(103055), Utils.GetNumericOrderText(numTries));
                    return dataSet;
                }
                catch (Exception ex) {
                    if (RetriesExhausted(ref numTries, df.bxy(103080), Utils.GetNumericOrderText(numTries), ex))
                        throw new DbBoundaryException(sqlCommand.CommandText, ex);
                }
                // Reached only after a failure that still has retries left. The connection is
                // closed and reopened before the command runs again.
                RenewConnection();
            }
            return null;
        }

        /// <summary>Executes a given select command of a given data type 
        /// and returns the result filling a dataset if it is provided or by returning a filled new one.
        /// </summary>
        /// <param name="sql">SELECT statement.</param>
        /// <param name="ds">DataSet.</param>
        /// <param name="destTableName">Query result target table name.</param>
        /// <returns>Set of (SQL Server) database records that were fetched.</returns>
        public override DataSet Query(SqlSelectStatement select, DataSet ds, string destTableName)
        {
            // Builds its own command from the statement text, so it can dispose that command in
            // the finally block whether the loop returns or throws.
            VerifyConnection();
            SqlCommand sqlCommand = null;
            try
            {
                if (_transactionStack.Count == 0)
                {
                    sqlCommand = new SqlCommand(select.ToString(), _connection);
                }
                else
                {
                    sqlCommand = new SqlCommand(select.ToString(), _connection, (SqlTransaction)_transactionStack.Peek());
                }

                bool succeeded = false;
                int numTries = 0;
                while (!succeeded)
                {
                    try
                    {
                        SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand);
                        lock (this) 
                            ds = Fill(adapter, ds, destTableName);
                        succeeded = true;
                        if (numTries > 0)
                            Log.WriteLine(this, df.bxy(103055), Utils.GetNumericOrderText(numTries));
                        return ds;
                    }
                    catch (Exception ex) {
                        if (RetriesExhausted(ref numTries, df.bxy(103028), Utils.GetNumericOrderText(numTries), ex))
                            throw new DbBoundaryException(select.ToString(), ex);
                    }

                    // The same command object is reused on the renewed connection.
                    RenewConnection();
                }
            }
            finally
            {
                // Runs on both the return and the final throw.
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
            }

            return null;
        }

        /// <summary>Executes a given select command of a given data type 
        /// and returns the result in a dataset.</summary>
        /// <param name="queriesStatements"></param>
        /// <returns></returns>
        public override DataSet Query(SqlSelectStatement[] selects) {
            VerifyConnection();
            SqlCommand sqlCommand = null;
            try
            {
                string queries = string.Empty;
                for (int i = 0; i < selects.Length; i++) {
                    SqlSelectStatement sqlStatement = selects[i];
                    // Joins every statement into one batch, each followed by a fixed separator. A
                    // null entry contributes only the separator. The adapter then adds one table
                    // per result set in batch order.
                    queries += (sqlStatement != null ? sqlStatement.ToString() : null) + df.bxy(104512);
                }

                if (_transactionStack.Count == 0)
                {
                    sqlCommand = new SqlCommand(queries, _connection);
                }
                else
                {
                    sqlCommand = new SqlCommand(queries, _connection, (SqlTransaction)_transactionStack.Peek());
                }

                bool succeeded = false;
                int numTries = 0;
                while (!succeeded)
                {
                    try
                    {
                        SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand);
                        DataSet dataSet = new DataSet();

                        // The whole batch is filled under the instance lock, so other locked calls
                        // on this object wait until every result set has been read.
                        lock (this)
                            adapter.Fill(dataSet);
                        succeeded = true;
                        if (numTries > 0)
                            Log.WriteLine(this, df.bxy(103055), Utils.GetNumericOrderText(numTries));
                        return dataSet;
                    }
                    catch (Exception ex) {
                        if (RetriesExhausted(ref numTries, df.bxy(103028), Utils.GetNumericOrderText(numTries), ex))
                            throw new DbBoundaryException(queries, ex);
                    }
                    
                    RenewConnection();
                }
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
            }
            return null;
        }

        /// <summary>Creates a text command for the given statement on the current connection and transaction.</summary>
        /// <param name="sqlStatement"></param>
        /// <returns></returns>
        public override IDbCommand CreateDataCommand(string sqlStatement)
        {
            // Ensures the connection is open before the command is bound to it. The returned
            // command is not disposed here, so the caller owns it.
            VerifyConnection();
            IDbCommand dataCommand = new SqlCommand(sqlStatement, _connection)
            {
                CommandType = CommandType.Text
            };
            if (_transactionStack.Count > 0)
                dataCommand.Transaction = _transactionStack.Peek();

            return dataCommand;
        }

		#endregion

		#region Unused, obsoleted functions
		/// <summary>
		/// Every override from here to the end of the region throws unconditionally. Callers must
		/// use the Query, Execute and ExecuteScalar paths instead.
		/// </summary>
		public override DataTable ConvertReaderToDataTable(IDataReader reader) {
			throw new Exception(df.bxy(102943));
		}

		public override DataTable ConvertReaderToDataTable(IDataReader reader, string tableName) {
			throw new Exception(df.bxy(102943));
		}
		
		public override IDataParameter CreateDataParameter(string parameterName, object paramValue) {
			throw new Exception(df.bxy(102943));
		}
        
		public override IDataParameter CreateDataParameter(DbSchemaColumn column, string parameterName, object paramValue){
			throw new Exception(df.bxy(102943));
		}

		public override IDataParameter CreateDataParameter(DbSchemaColumn column, string parameterName) {
			throw new Exception(df.bxy(102943));
		}

		public override void UpdateDataAdapter(DataSet dataSet) {
			throw new Exception(df.bxy(102943));
		}
		
		public override void ExecuteNonQuery(IDbCommand commandToExecute) {
			throw new Exception(df.bxy(102943));
		}

		public override int UpdateChanges(DataSet dataSet) {
			throw new Exception(df.bxy(102943));
		}

		public override int SelectIdentity() {
			throw new Exception(df.bxy(102943));
		}

		public override void AddDataTableToDataSet(DataTable table, DataSet dataSet) {
			throw new Exception(df.bxy(102943));
		}

		public override void AddDataTableToDataSet(DataTable dtSites, DataSet dataSet, IDbCommand commandToExecute) {
			throw new Exception(df.bxy(102943));
		}

		public override DataTable CreateTableUsingDataAdapter(IDbCommand command, DataSet dataSet, string tableName) {
			throw new Exception(df.bxy(102943));
		}

		public override DataTable CreateTableUsingDataAdapter(IDbCommand command, DataSet dataSet) {
			throw new Exception(df.bxy(102943));
		}

		#endregion Unused, obsoleted functions
        
        /// <summary>
        /// Runs a statement that returns one value. Parameters are attached once before the retry
        /// loop, so each retry sends the same parameter set on the renewed connection.
        /// </summary>
        public override Object ExecuteScalar(SqlSelectStatement statement)
        {
            VerifyConnection();
            SqlCommand command = new SqlCommand(statement.ToString(), _connection);
            if (_transactionStack.Count > 0)
            {
                command.Transaction = (SqlTransaction)_transactionStack.Peek();
            }
            AddCmdParameters(command, statement.CmdParameters);

            Object retVal;
            int numTries = 0;
            for ( ; ; ) {
                try
                {
                    // The scalar is read under the instance lock, so it does not overlap other
                    // locked calls on this object.
                    lock (this)
                        retVal = command.ExecuteScalar();
                    if (numTries > 0)
                        Log.WriteLine(this, df.bxy(102947), Utils.GetNumericOrderText(numTries));
                    return retVal;
                }
                catch(Exception ex) {
                    if (RetriesExhausted(ref numTries, df.bxy(102859), Utils.GetNumericOrderText(numTries), ex))
                        throw new DbBoundaryException(command.ToString(), ex);
                }
                
                RenewConnection();
            }
        }

        /// <summary>Executes a given command expected to change the database (update, delete and insert only).</summary>
		/// <param name="statement">SQL statment to execute.</param>
		/// <returns>Number of records affected.</returns>
		public override int Execute(SqlStatement statement)
		{
            // Same retry pattern as ExecuteScalar. The affected-row count from ExecuteNonQuery is
            // the return value.
            VerifyConnection();
            SqlCommand command = new SqlCommand(statement.ToString(), _connection);
			if (_transactionStack.Count > 0)
			{
				command.Transaction = (SqlTransaction)_transactionStack.Peek();
			}
			AddCmdParameters(command, statement.CmdParameters);

            int retVal;
            int numTries = 0;
            for ( ; ; ) {
                try
                {
                    // Logging and return happen inside the lock, so the lock is released only when
                    // the method leaves.
                    lock(this) {
                        retVal = command.ExecuteNonQuery();
                        if (numTries > 0)
                            Log.WriteLine(this, df.bxy(102809), Utils.GetNumericOrderText(numTries));
                        return retVal;
                    }
                }
                catch (Exception ex) {
                    if (RetriesExhausted(ref numTries, df.bxy(102843), Utils.GetNumericOrderText(numTries), ex))
                        throw new DbBoundaryException(command.ToString(), ex);
                }
                 
                RenewConnection();
            }
		}

		/// <summary>
		/// Requires the statement to affect exactly one row. The statement has already run when the
		/// count is checked, so rows changed by a 0- or 2-row result stay changed unless an
		/// enclosing transaction is rolled back.
		/// </summary>
		public override void ExecuteSingleRecord(SqlStatement statement)
		{
            VerifyConnection();
			if (Execute(statement) != 1)
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Turns entries of the statement's parameter table into SqlParameters. Only byte arrays,
		/// SqlBLOBData and SqlParameterExp values become parameters; any other kind of value is
		/// skipped.
		/// </summary>
		protected static void AddCmdParameters(SqlCommand cmd, Hashtable parameters)
		{
			foreach (string key in parameters.Keys) {
					object val = parameters[key];
					SqlParameter cmdParam = null;
					if (val is byte[] || val is SqlBLOBData) {
						//Byte arrays will be ALWAYS treated as BINARY data, but if you need to insert TEXT type value, 
						//use this function with a string instead of a byte array.

						byte[] data = (val is SqlBLOBData) ? ((SqlBLOBData)val).BinData : (byte[])val;
						// Binary data is sent as VarBinary with its size set to the array length.
						// A 3-byte array gives size 3, and null data gives size 0 with a DBNull
						// value.
						cmdParam = new SqlParameter(key, SqlDbType.VarBinary, (data != null ? data.Length : 0), ParameterDirection.Input, false, 0, 0, null, DataRowVersion.Current, (data != null ? (object)data : DBNull.Value));
					} else {
						if (val is SqlParameterExp) {
							object paramValue = ((SqlParameterExp)val).Value;
							// A null value is sent as SQL NULL through DBNull.
							if (paramValue == null) paramValue = DBNull.Value;
							cmdParam = new SqlParameter(key, paramValue);
						}
					}
					if (cmdParam == null) continue;
					cmd.Parameters.Add(cmdParam);
			}
		}

		/// <summary>
		/// Closes and disposes only when the connection is not already Closed. It reads
		/// _connection.State, so the connection must already exist.
		/// </summary>
		public override void CloseConnection()
		{
			if (_connection.State != ConnectionState.Closed)
			{
				_connection.Close();
				_connection.Dispose();
			}
		}

        /// <summary>
        /// Runs VerifyConnectionThread under _credential and waits up to VerifyConnectionTimeout
        /// ms. On timeout it aborts the thread, closes any connection and throws. Otherwise it
        /// rethrows whatever the thread raised.
        /// </summary>
        public override void VerifyConnection()
        {
#region Code
            ThreadHelper helper = new ThreadHelper(new ThreadStart(VerifyConnectionThread), _credential);
            helper.Start();
            // The wait covers the thread's own retries too. Their sleeps alone add up to 10000 ms
            // with the default retry count.
            if (!helper.WaitForThread(VerifyConnectionTimeout))
            {
                helper.Abort();

                if (_connection != null)
                {
                    CloseConnection();
                }

                throw new TalnelioException(df.bxy(102775));
            }

            helper.ThrowException();

#endregion
        }

        /// <summary>
        /// Opens the shared connection under impersonation and retries through RetriesExhausted. A
        /// failed impersonation is only logged, and the open proceeds under the thread's own
        /// identity.
        /// </summary>
        protected void VerifyConnectionThread() {
            using (UserImpersonation impersonation = new UserImpersonation()) {
                if (!impersonation.ImpersonateUser(_credential))
                    Log.WriteLine(this, df.bxy(102761));
            
                // Starting at 1 shifts the retry schedule. The first retry sleeps 2000 ms, and
                // with the default of 4 the connection is attempted at most four times before the
                // last error is rethrown.
                int numTries = 1;
                bool connected = false;
                while (!connected) {
                    try {
                        lock(this) {
                            if (_connection == null)
                                _connection = new SqlConnection(_connectionString);
                            // A Broken connection is closed first so that the next check reopens
                            // it.
                            if (_connection.State == ConnectionState.Broken)
                                _connection.Close();
                            // Any state other than Closed is left untouched.
                            if (_connection.State == ConnectionState.Closed) {
                                // Reassigning the stored string lets the same object reopen after
                                // RenewConnection closed it or ChangeDatabase rewrote the string.
                                _connection.ConnectionString = _connectionString;
                                _connection.Open();
                            }
                        }
                        if (numTries > 1)
                            Log.WriteLine(this, df.bxy(102658), Utils.GetNumericOrderText(numTries));
                        connected = true;
                    } catch (Exception ex) {
                        if (RetriesExhausted(ref numTries, df.bxy(102615), Utils.GetNumericOrderText(numTries), ex))
                            throw ex;
                    }
                }
            }
        }

		/// <summary>
		/// The transaction is begun on the shared connection. Commands created afterwards join it
		/// through the top of _transactionStack.
		/// </summary>
		protected override IDbTransaction GetNewTransaction() {
            return _connection.BeginTransaction();
        }
        
		/// <summary>
		/// Populates the Schema property.
		/// </summary>
		protected override void CreateSchema() {
            // The shared connection is verified first, so a connection failure is raised here
            // before any schema thread starts.
            VerifyConnection();
            ThreadHelper helper =  new ThreadHelper(new ThreadStart(CreateSchemaThread), _credential);
            helper.Start();
            // On timeout the limit is raised to 240000 ms for later calls, the thread is aborted,
            // and an exception is thrown. Otherwise any error from the thread is rethrown.
            if (!helper.WaitForThread(CreateSchemaTimeout))
            {
                CreateSchemaTimeout = 240000;
	            helper.Abort();
                throw new TalnelioException(df.bxy(102630));
            }

            helper.ThrowException();
		}

		/// <summary>
		/// Fills _dbSchema from the cache when a non-empty schema is stored for the current
		/// connection string. Otherwise it reads every column through OLE DB, groups the columns by
		/// table, and stores the result in the cache.
		/// </summary>
		protected void CreateSchemaThread()
        {
#region Sql Dictionary
            try
            {
                using (UserImpersonation impersonation = new UserImpersonation()) {
                    if (!impersonation.ImpersonateUser(_credential))
                        Log.WriteLine(this, df.bxy(102761));

                    Dictionary<string, DbSchema> cache = _schemaCache;
                    lock (cache) {
                        DbSchema sch;
                        if (_schemaCache.TryGetValue(_connectionString, out sch)) {
                            // A null or table-less cached schema is not reused, so it is rebuilt
                            // below.
                            if (sch != null && sch.Tables.Length > 0) {
                                _dbSchema = sch;
                                return;
                            }
                        }
                    }

                    // The OLE DB connection string is a fixed prefix followed by the SQL
                    // connection string.
                    using (var conn = new OleDbConnection(df.bxy(102558) + _connectionString)) {
                        conn.Open();

                        // Passing an empty restriction array returns rows for every column of
                        // every table visible to the connection.
                        var colInfoTable = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[0]);

                        _dbSchema = new DbSchema();
                        foreach (DataRow colRow in colInfoTable.Rows)
                        {
                            // The record set has one record for each column
                            //     in the schema, so we need to iterate through
                            //     the record set to get the schema information
                            //     for the entire database.

                            string tableName = colRow[df.bxy(105719)].ToString();
                            // Tables are created on the first column seen, so columns are added to
                            // a table in row order.
                            var table = _dbSchema[tableName];
                            if (table == null)
                                table = _dbSchema.AddDbTable(tableName);
                            // The provider's numeric column type is converted to both a DbType and
                            // a SqlDbType for the same column.
                            int type = (int)colRow[df.bxy(105720)];
                            DbType dbType = OleDbTypeConv.ToDbType((OleDbType)type);
                            SqlDbType sqlDbType = SqlDbTypeConv.ToSqlDbType((OleDbType)type);
                            string colName = (string) colRow[df.bxy(105698)];
                            table.Add(colName, dbType, sqlDbType);
                        }
                    }
                    cache = _schemaCache;
                    lock (cache)
                        _schemaCache[_connectionString] = _dbSchema;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
#endregion
        }

		/// <summary>Commits a previously pushed transaction on the stack.</summary>
		protected override void CommitStackTopTransaction()
		{
			((SqlTransaction)_transactionStack.Pop()).Commit();
		}

		/// <summary>Rolls back a previously pushed transaction on the stack.</summary>
		protected override void RollbackStackTopTransaction()
		{
			((SqlTransaction)_transactionStack.Pop()).Rollback();
		}

		/// <summary>
		/// Empties only the connection string cache, so the next probe for any key opens trial
		/// connections again. Cached schemas are kept.
		/// </summary>
		public static void ClearCache() {
            Dictionary<string, string> cache = _connectionStringCache;
            lock (cache)
                _connectionStringCache.Clear();
        }

		/// <summary>
		/// The setter stores the value as given, unlike the constructor, which maps negatives to
		/// the default. A negative value makes RetriesExhausted return true on the first failure.
		/// </summary>
		public int MaxRetry 
		{
			get
			{
				return _maxRetries;
			}
			set
			{
				_maxRetries = value;
			}
		}

		/// <summary>
		/// A new credential takes effect on the next helper thread that opens a connection or reads
		/// the schema.
		/// </summary>
		public NetworkCredential Credentials 
		{
			get { return _credential; }
			set {_credential = value;}
		}

		/// <summary>
		/// The loop body runs at most once because of the break. It closes and disposes a
		/// connection that is not Closed, and VerifyConnection then reopens the same object with
		/// the stored string.
		/// </summary>
		public override void RenewConnection() {
            while (_connection.State != ConnectionState.Closed) {
                _connection.Close();
                _connection.Dispose();
                break;
            }
            VerifyConnection();
        }

		/// <summary>
		/// Closes the connection if it is not Closed, then disposes it. Every error from Close or
		/// Dispose is swallowed, so disposing never throws from here.
		/// </summary>
		protected override void ConcreteDispose() {
            if (_connection != null) {
                try {
                    if (_connection.State != ConnectionState.Closed) {
                        try {
                            Thread.Sleep(10);
                            _connection.Close();
                        } catch {}
                    }
                    try {
                        _connection.Dispose();
                    } catch {}
                } catch {}
            }
        }

	}
}
