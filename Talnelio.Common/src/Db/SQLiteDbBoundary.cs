#region Using Statements
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using System.Data.SQLite;
using Talnelio.Common.Db.SqlOM;
#endregion

namespace Talnelio.Common.Db
{
	/// <summary>
	/// A boundary wrapper to <c>System.Data.SQLite</c> based databases, allow data access and manipulation.
	/// </summary>
	public class SQLiteDbBoundary : DbBoundary
	{

		#region Member Fields

		private SQLiteConnection _cnn;
		private SQLiteConnection _externalCnn;

		#endregion

		#region Constructors

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="dbFilePath">Path to the database file.</param>
        /// <param name="dbPassword">Password to unlock the database.</param>
		public SQLiteDbBoundary(string dbFilePath, string dbPassword)
            : this(dbFilePath, null, null, dbPassword)
		{
		}

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="dbFilePath">Path to the database file.</param>
        /// <param name="user">User to connect with.</param>
        /// <param name="password">User's password.</param>
        /// <param name="dbPassword">Password to unlock the database.</param>
        /// <remarks>
        /// The connection enlists in no ambient transaction: under Mono a WCF channel that can't connect
        /// (the licensing service's, at the commit) leaves one behind, which no one commits.
        /// </remarks>
		public SQLiteDbBoundary(string dbFilePath, string user, string password, string dbPassword)
			: base(string.Format("Data Source={0};Version=3;password={1};Enlist=False", dbFilePath, dbPassword))
		{
		    BackendDb = DbBoundaryUtils.BackEndDbType.SqLite;
		}

        /// <summary>
        /// Create a new instance with a given connection.
        /// </summary>
        /// <remarks>
        /// The given connection will not be closed when the <see cref="DbBoundary.Dispose"/>
        /// method is invoked. The caller is response to close / dispose it.
        /// </remarks>
        /// <param name="existingConnection">The connection to use.</param>
        /// <exception cref="ArgumentNullException"><paramref name="existingConnection"/>
        /// cannot be null.</exception>
        public SQLiteDbBoundary(SQLiteConnection existingConnection)
        {
            if (existingConnection == null)
            {
                throw new ArgumentNullException("A null value can not be used as an SQLite connection!");
            }
            _connectionString = existingConnection.ConnectionString;
            this._cnn = existingConnection;
            this._externalCnn = existingConnection;
        }

        #endregion

        #region Public / Overridden Methods/ Properties

        /// <summary>
        /// Executes the given SELECT SQL statement against the database. 
        /// </summary>
        /// <param name="select">An SQL select statement.</param>
        /// <returns>A <see cref="DataSet"/> containing the query results.</returns>
        /// <exception cref="DbBoundaryException">May throw a <see cref="DbBoundaryException"/>.</exception> 
        public override DataSet Query(SqlSelectStatement select)
        {
            return Query(select, null, null, false);
        }

        /// <summary>
        /// Executes the given SELECT SQL statement against the database. 
        /// </summary>
        /// <param name="select">An SQL select statement.</param>
        /// <param name="saveDataAdapter">Should the inner used <see cref="SQLiteDataAdapter"/> 
        /// should be saved for a later update.</param>
        /// <returns>A <see cref="DataSet"/> containing the query results.</returns>
        /// <exception cref="DbBoundaryException">May throw a <see cref="DbBoundaryException"/>.</exception> 
        public override DataSet Query(SqlSelectStatement select, bool saveDataAdapter)
        {
            return Query(select, null, null, saveDataAdapter);
        }

        /// <summary>
        /// Queries the database.
        /// </summary>
        /// <param name="select">SQL select statement.</param>
        /// <param name="ds">A data set to fill with the resulting data.</param>
        /// <param name="destTableName">The name of the table to fill in the dest data set.</param>
        /// <returns>The given <paramref name="ds"/>.</returns>
        /// <exception cref="DbBoundaryException">May throw a <see cref="DbBoundaryException"/>.</exception> 
        public override DataSet Query(SqlSelectStatement select, DataSet ds, string destTableName)
        {
            return Query(select, ds, destTableName, false);
        }

        ///<summary>
        /// Execute multiple statements in single run with the same Db connection
        ///</summary>
        ///<param name="selects">The statements that need to be executed</param>
        /// <example> This sample demonstrates how to use the Query method.
        /// <code>
        /// DataSet ds = this.Query(
        ///     new SqlSelectStatement(new SqlTable("MySchedule",SqlTable.WithNoLock))
        ///             .Where(new CmpParameterExp("Task","=")));
        /// </code>
        /// </example>
        public override DataSet Query(SqlSelectStatement[] selects)
        {
            VerifyConnection();
            string sql = "";

            // The statements are joined with ';' into one batch. A null entry contributes only its
            // ';'. Each statement becomes its own table in the result, in order. Parameters from
            // all statements share one command, so their names must not collide.
            foreach (SqlSelectStatement select in selects)
                sql = sql + (select == null ? null : select.ToString()) + ";";
            SQLiteCommand cmd;
            // Commands join the innermost open transaction, the top of the stack. Without this
            // they would run outside the transaction the caller began.
            if (this._transactionStack.Count == 0)
            {
                //create a new command
                cmd = new SQLiteCommand(sql, this._cnn);
            }
            else
            {
                //create a new command and abide by the transaction topmost
                cmd = new SQLiteCommand(sql, _cnn, (SQLiteTransaction)this._transactionStack.Peek());
            }

            foreach (SqlSelectStatement select in selects)
                if (select != null)
                    AddCmdParameters(cmd, select.CmdParameters);

            DataSet ds;

            try
            {
                SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(cmd);
                //execute and fill
                ds = new DataSet();
                dataAdapter.Fill(ds);
                return ds;
            }
            catch (Exception e)
            {
                throw new DbBoundaryException(sql, e);
            }
        }

        /// <summary>
        /// Creates a data command
        /// </summary>
        /// <param name="sqlStatement">The text to run</param>
        /// <returns>A <see cref="SQLiteCommand"/> as an <see cref="IDbCommand"/> value</returns>
        /// <exception cref="DbBoundaryException">May throw a <see cref="DbBoundaryException"/>.</exception> 
        public override IDbCommand CreateDataCommand(string sqlStatement)
        {
            VerifyConnection();
            IDbCommand cmd = new SQLiteCommand
            {
                CommandText = sqlStatement,
                Connection = this._cnn,
                CommandType = CommandType.Text
            };

            // The command joins the transaction that is current when it is created. A cached
            // command keeps that transaction even after it has been committed or rolled back.
            if (_transactionStack.Count > 0)
            {
                cmd.Transaction = _transactionStack.Peek();
            }

            return cmd;
        }

        /// <summary>
        /// Execute a non query statement on the store.
        /// The command is run with the Db's Begin Transaction and Commit methods.
        /// </summary>
        /// <param name="commandToExecute">The command to execute, should be 
        /// created by <see cref="DbBoundary.CreateDataCommand"/>.</param>
        public override void ExecuteNonQuery(IDbCommand commandToExecute)
        {
            // Do the actual query wrapping it within a transaction
            BeginTransaction();
            try
            {
                commandToExecute.ExecuteNonQuery();
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            CommitTransaction();
        }

        /// <summary>
        /// Enables the caller to convert a retrieved data reader to a data table.
        /// </summary>
        /// <param name="reader">The input reader.</param>
        /// <returns>A data table containing the same data as the input reader object.</returns>
        public override DataTable ConvertReaderToDataTable(IDataReader reader)
        {
            return ConvertReaderToDataTable(reader, string.Empty);
        }

        /// <summary>
        /// Enables the caller to convert a retrieved data reader to a data table.
        /// </summary>
        /// <param name="reader">The input reader.</param>
        /// <param name="tableName">Optional table name.</param>
        /// <returns>A data table containing the same data as the input reader object.</returns>
        public override DataTable ConvertReaderToDataTable(IDataReader reader, string tableName)
        {
            DataTable result;
            int fieldCount = reader.FieldCount; //no need to evaluate again and again
            // The placeholder name is replaced only when a non-empty tableName is given.
            result = new DataTable("/ConvertedTable/");
            //create columns
            for (int i = 0; i < fieldCount; i++)
                result.Columns.Add(reader.GetName(i)).DataType = reader.GetFieldType(i);

            // GetValues overwrites this buffer on each row. Rows.Add copies the values into the
            // new row, so one array can be reused.
            object[] row = new object[fieldCount]; //only create this object once
            while (reader.Read())
            {
                reader.GetValues(row);
                result.Rows.Add(row);
            }

            if (!string.IsNullOrEmpty(tableName))
                result.TableName = tableName;

            return result;
        }

        /// <summary>
        /// Creates a cross-boundary based data parameter.
        /// </summary>
        /// <param name="column">A reference to the schema definition for the column (if available).</param>
        /// <param name="parameterName">The name for the parameter.</param>
        /// <param name="paramValue">The value to apply in the created parameter.</param>
        /// <returns>An <see cref="SQLiteParameter"/>.</returns>
        public override IDataParameter CreateDataParameter(DbSchemaColumn column, string parameterName, object paramValue)
        {
            //converting value if needed
            object val = paramValue;
			// Only binary columns are converted before binding. Null becomes DBNull so the
			// provider binds SQL NULL.
			if(column != null && column.DbType == DbType.Binary)
			{
				if(val != null)
					val = Utils.Convert(paramValue, column.DbType);
			}

			if(val == null)
				val = DBNull.Value;
			                  
            SQLiteParameter param = new SQLiteParameter(parameterName, val);

			// The column's DbType overrides the type the provider would infer from the value.
			if(column != null)
			   param.DbType = column.DbType;

            return param;
        }

        /// <summary>
        /// Creates a cross-boundary based data parameter.
        /// </summary>
        /// <param name="column">A reference to the schema definition for the column (if available).</param>
        /// <param name="parameterName">The name for the parameter.</param>
        /// <returns>An <see cref="SQLiteParameter"/>.</returns>
        public override IDataParameter CreateDataParameter(DbSchemaColumn column, string parameterName)
        {
            return CreateDataParameter(column, parameterName, null);
        }

        /// <summary>
        /// Creates a cross-boundary based data parameter.
        /// </summary>
        /// <param name="parameterName">The name for the parameter.</param>
        /// <param name="paramValue">The value to apply in the created parameter.</param>
        /// <returns>An <see cref="SQLiteParameter"/>.</returns>
        public override IDataParameter CreateDataParameter(string parameterName, object paramValue)
        {
            return CreateDataParameter(null, parameterName, paramValue);
        }

        /// <summary>
        /// Returns the last auto generated identity value created.
        /// </summary>
        /// <returns>An <see cref="int"/> describing the last created identity value, or -1 if 
        /// an error has occurred.</returns>
        public override int SelectIdentity()
        {
            int identity = -1;
            // The identity command is created once and cached under this key. Later calls reuse it
            // with whatever transaction it was created under.
            IDbCommand cmd = this.TryGetDataCommand("SelectIdentityCmd");
            if (cmd == null)
            {
                cmd = this.CreateDataCommand(StringConstants.GetIdentityStatement);
                this.AddCommandToCache("SelectIdentityCmd", cmd);
            }

            object scalar = cmd.ExecuteScalar();
            if (scalar != null)
            {
                // Returns -1 when the scalar is null. If the value does not parse as an int,
                // TryParse sets identity to 0, so 0 is returned.
                int.TryParse(scalar.ToString(), out identity);
            }
            return identity;
        }

        /// <summary>
        /// Adds a data table to a data set.
        /// </summary>
        /// <param name="table">The data table to add.</param>
        /// <param name="dataSet">The data set to which the table will be added.</param>
        public override void AddDataTableToDataSet(DataTable table, DataSet dataSet)
        {
            AddDataTableToDataSet(table, dataSet, null);
        }

        /// <summary>
        /// Adds a data table a data set.
        /// </summary>
        /// <param name="table">The data table to add.</param>
        /// <param name="dataSet">The data set to which the table will be added.</param>
        /// <param name="commandToExecute">The command to execute (query, stored procedure etc).</param>
        public override void AddDataTableToDataSet(DataTable table, DataSet dataSet, IDbCommand commandToExecute)
        {
            if (dataSet == null)
            {
                dataSet = new DataSet();
            }
            if (table != null)
            {
                // A table with the same name already in the set is replaced, because DataSet does
                // not allow two tables with one name. The adapter is registered only when a table
                // and a command are both given. A data set created here is local, so the caller
                // does not see it.
                DataTable t = dataSet.Tables[table.TableName];
                if (t != null)
                {
                    dataSet.Tables.Remove(table.TableName);
                }
                dataSet.Tables.Add(table);

                if (commandToExecute != null)
                {
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter((SQLiteCommand)commandToExecute);
                    this._dataSetToDataAdapter[dataSet] = adapter;
                }
            }
        }

        /// <summary>
        /// Updates the data adapter, taking changes from a data set.
        /// </summary>
        /// <param name="dataSet">The data set to pull the changes from.</param>
        public override void UpdateDataAdapter(DataSet dataSet)
        {
            // Nothing is done when the data set has no saved adapter. The builder derives its
            // commands from the adapter's SELECT.
            bool newData = this._dataSetToDataAdapter.ContainsKey(dataSet);
            if (newData)
            {
                //automatically sync changes
                SQLiteDataAdapter da = (SQLiteDataAdapter)this._dataSetToDataAdapter[dataSet];
                SQLiteCommandBuilder builder = new SQLiteCommandBuilder(da);
                SQLiteCommand updateCommand = builder.GetUpdateCommand();
                SQLiteCommand deleteCommand = builder.GetDeleteCommand();
                SQLiteCommand insertCommand = builder.GetInsertCommand();
                // Update, delete and insert commands are assigned together, and only when an
                // update command could be built. The adapter is either left as it was or gets all
                // three.
                if (updateCommand != null)
                {
                    da.UpdateCommand = updateCommand;
                    da.DeleteCommand = deleteCommand;
                    da.InsertCommand = insertCommand;
                }
            }
        }

        /// <summary>
        /// Creates a data table using data adapter.
        /// </summary>
        /// <param name="command">The command to base the data adapter on.</param>
        /// <param name="dataSet">The data set in which to track the data adapter changes.</param>
        public override DataTable CreateTableUsingDataAdapter(IDbCommand command, DataSet dataSet)
        {
            return CreateTableUsingDataAdapter(command, dataSet, string.Empty);
        }

        /// <summary>
        /// Creates a data table using data adapter.
        /// </summary>
        /// <param name="command">The command to base the data adapter on.</param>
        /// <param name="dataSet">The data set in which to track the data adapter changes.</param>
        /// <param name="tableName">The name of the table.</param>
        public override DataTable CreateTableUsingDataAdapter(IDbCommand command, DataSet dataSet, string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
                tableName = "TableReferencedToDataSet";
            DataTable table = new DataTable(tableName);
            SQLiteDataAdapter da = new SQLiteDataAdapter((SQLiteCommand)command);

            // The adapter is registered before Fill runs. If Fill throws, the data set still maps
            // to this adapter.
            _dataSetToDataAdapter[dataSet] = da;

            da.Fill(table);

            return table;
        }

        /// <summary>
        /// Applies changes to the database.
        /// </summary>
        /// <param name="dataSet">The data set holding the changes to be applied.</param>
        public override int UpdateChanges(DataSet dataSet)
        {
            if (!this._dataSetToDataAdapter.ContainsKey(dataSet))
                throw new ArgumentException("Given dataset does not have an associated dataadapter!", "dataSet");

            int rowsAffected;
            SQLiteDataAdapter da = (SQLiteDataAdapter)this._dataSetToDataAdapter[dataSet];
            try
            {
                // Only the first table of the data set is written back. The set must hold at least
                // one table, and that table's name must match the one the adapter filled.
                rowsAffected = da.Update(dataSet, dataSet.Tables[0].TableName);
            }
            finally
            {
                this._dataSetToDataAdapter.Remove(dataSet);

                //make sure the da is disposed
                if (da != null)
                {
                    da.Dispose();
                }
            }

            return rowsAffected;
        }

        /// <summary>
        /// Executes the database statement, returning one <see cref="object"/> as a
        /// result.
        /// </summary>
        /// <param name="statement">An SQL statement to execute.</param>
        /// <returns>An <see cref="object"/> as the first and only result of the query.</returns>
        /// <exception cref="DbBoundaryException">May throw a <see cref="DbBoundaryException"/>.</exception> 
        public override object ExecuteScalar(SqlSelectStatement statement)
        {
            VerifyConnection();
            SQLiteCommand cmd;
            if (_transactionStack.Count == 0)
            {
                //create a new command
                cmd = new SQLiteCommand(statement.ToString(), this._cnn);
            }
            else
            {
                //create a new command and abide by the transaction topmost
                cmd = new SQLiteCommand(statement.ToString(), this._cnn,
                    (SQLiteTransaction)this._transactionStack.Peek());
            }
            AddCmdParameters(cmd, statement.CmdParameters);

            try
            {
                return cmd.ExecuteScalar();
            }
            catch (Exception e)
            {
                throw new DbBoundaryException(statement.ToString(), e);
            }
        }

        /// <summary>
        /// Executes a given non-query statement against the database.
        /// </summary>
        /// <param name="statement">An SQL statement to execute.</param>
        /// <returns>The number of records affected by the execution of the SQL statement.</returns>
        /// <exception cref="DbBoundaryException">May throw a <see cref="DbBoundaryException"/>.</exception> 
        public override int Execute(SqlStatement statement)
        {
            VerifyConnection();
            SQLiteCommand cmd;
            if (_transactionStack.Count == 0)
            {
                //create a new command
                cmd = new SQLiteCommand(statement.ToString(), this._cnn);
            }
            else
            {
                //create a new command and abide by the transaction topmost
                cmd = new SQLiteCommand(statement.ToString(), this._cnn,
                    (SQLiteTransaction)this._transactionStack.Peek());
            }
            AddCmdParameters(cmd, statement.CmdParameters);

            //execute
            int rowsAffected;
            try
            {
                rowsAffected = cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new DbBoundaryException(statement.ToString(), e);
            }
            return rowsAffected;
        }

        /// <summary>
        /// Executes the database statement, affection at most only one row.
        /// </summary>
        /// <param name="statement">An SQL statement to execute.</param>
        /// <exception cref="InvalidOperationException">Thrown when trying to execute statements, 
        /// that would normally affect more than one record.</exception> 
        public override void ExecuteSingleRecord(SqlStatement statement)
        {
            int rowsAffected = Execute(statement);
            // Zero rows counts as a failure too, not only more than one. Execute has already run
            // by then, so with no open transaction the change is not undone.
            if (rowsAffected != 1)
            {
                throw new InvalidOperationException(
                    string.Format("The given statement affected {0} records. Statement: {1}",
                                  rowsAffected, statement));
            }
        }

        /// <summary>
        /// Closes the connection 
        /// </summary>
        public override void CloseConnection()
        {
            // A connection that is already closed is kept, not disposed or cleared.
            if (this._cnn != null && this._cnn.State != ConnectionState.Closed)
            {
                this._cnn.Close();
                this._cnn.Dispose();
                this._cnn = null;
            }
        }

        /// <summary>
        /// Verifies that the connection to the database is available.
        /// If no connection is available, it is created.
        /// </summary>
        public override void VerifyConnection()
        {
            //initialize connection if needed
            if (this._cnn == null) this._cnn = new SQLiteConnection(this._connectionString);
            //handle states
            if (this._cnn.State == ConnectionState.Broken)
                RenewConnection();
            if (this._cnn.State != ConnectionState.Closed)
                return;
            // After Close, the connection string may come back empty. The stored string is
            // restored before opening.
            if (string.IsNullOrEmpty(this._cnn.ConnectionString))
                this._cnn.ConnectionString = this._connectionString;
            try
            {
                this._cnn.Open();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Closes the connection if needed, then re-creates it.
        /// </summary>
        public override void RenewConnection()
        {
            if (this._cnn != null && this._cnn.State != ConnectionState.Closed)
            {
                this._cnn.Close();
                this._cnn.Dispose();
            }
            // The new connection is opened directly, without the empty-string check in
            // VerifyConnection.
            this._cnn = new SQLiteConnection(this._connectionString);
            this._cnn.Open();
        }

        #endregion
        
        #region Protected Methods
        /// <summary>
        /// <para>Retrieves a new instance of a transaction object.</para>
        /// <para>The new instance does not <spam>begin a transaction</spam>, 
        /// only creates a new instance of a transaction object.</para>
        /// </summary>
        /// <returns>A transaction object.</returns>
        protected override IDbTransaction GetNewTransaction()
        {
            // Unlike the summary, SQLiteConnection.BeginTransaction starts the transaction
            // immediately. The connection must be open, or this throws.
            return this._cnn.BeginTransaction();
        }

        /// <summary>
        /// Generates database schema object within its given data members.
        /// </summary>
        protected override void CreateSchema()
        {
            VerifyConnection();
            _dbSchema = new DbSchema();

            string tsql = StringConstants.DataTablesSchemaStmnt;
            using (IDbCommand command = new SQLiteCommand(tsql, this._cnn))
            {
                using (IDataReader r = command.ExecuteReader())
                {
                    while (r.Read())
                    {
                        string tableName = r["VIEW_NAME"].ToString();

                        //only data tables
                        if (!tableName.StartsWith("SYSTEM_", true, CultureInfo.CurrentCulture))
                        {
                            // Reuses an existing schema table so a repeated name does not add a
                            // duplicate table.
                            DbSchemaTable schemaTable = _dbSchema[tableName] ??
                                _dbSchema.AddDbTable(tableName);

                            string csql = string.Format(StringConstants.DataColumnSchemaStmnt, tableName);
                            using (IDbCommand ccommand = new SQLiteCommand(csql, this._cnn))
                            {
                                using (IDataReader cr = ccommand.ExecuteReader())
                                {
                                    while (cr.Read())
                                    {
                                        // Column types are matched in lower case. Types outside
                                        // this list are skipped, so their columns do not appear in
                                        // the schema.
                                        string colType = cr["data_type"].ToString().ToLower();
                                        if (colType != null)
                                        {
                                            DbType cType;
                                            switch (colType)
                                            {
                                                case "nchar":
                                                case "ntext":
                                                case "nvarchar":
                                                case "char":
                                                case "decimal(15,11)":
                                                case "blob sub_type":
                                                case "blob sub_type 1":
                                                    cType = DbType.String;
                                                    break;
                                                case "int":
                                                case "integer":
                                                case "smallint":
                                                case "bigint":
                                                    // All integer widths map to Int64, matching SQLite's
                                                    // 64-bit integer storage.
                                                    cType = DbType.Int64;
                                                    break;
                                                case "bit":
                                                case "tinyint":
                                                    cType = DbType.Boolean;
                                                    break;
                                                case "money":
                                                    cType = DbType.Decimal;
                                                    break;
                                                case "datetime":
                                                    cType = DbType.DateTime;
                                                    break;
                                                case "guid":
                                                    cType = DbType.Guid;
                                                    break;
                                                case "blob":
                                                case "binary":
                                                case "timestamp":
                                                case "ufokl":
                                                    cType = DbType.Binary;
                                                    break;
                                                default:
                                                    //unknown types are left out of the schema
                                                    continue;
                                            }

                                            // Names starting with SYSTEM_, in any letter case, are
                                            // skipped here and for tables alike.
                                            string scn = cr["VIEW_NAME"].ToString();
                                            if (!scn.StartsWith("SYSTEM_", true, CultureInfo.CurrentCulture)
                                                && !scn.Equals("SYSTEM_GENERICINT_02"))
                                            {
                                                schemaTable.Add(scn, cType);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The connection opened by VerifyConnection is closed after the schema is built. The
            // next data call reopens it through VerifyConnection.
            _cnn.Close();
        }

        /// <summary>
        /// Commits the used transaction.
        /// </summary>
        protected override void CommitStackTopTransaction()
        {
            ((SQLiteTransaction)this._transactionStack.Pop()).Commit();
        }

        /// <summary>
        /// Rolls back the top of the current transaction
        /// </summary>
        protected override void RollbackStackTopTransaction()
        {
            if (this._transactionStack.Count > 0)
            {
                ((SQLiteTransaction)this._transactionStack.Pop()).Rollback();
            }
        }

        /// <summary>
        /// Disposes all resources used by the object.
        /// </summary>
        protected override void ConcreteDispose()
        {
            // dispose our used reference
            if (this._cnn != null && this._cnn != this._externalCnn)
            {
                // dispose connection
                try
                {
                    // Each step swallows its own exception, so a failed Close still lets Dispose
                    // run and Dispose never throws.
                    if (this._cnn.State != ConnectionState.Closed)
                    {
                        try { this._cnn.Close(); }
                        catch { }
                    }
                    try { this._cnn.Dispose(); }
                    catch { }
                }
                catch { }
            }
        }

        #endregion

        #region Class Specific Interface
        
        /// <summary>
        /// Creates a connection of the provider's type.
        /// </summary>
        /// <param name="connectionString">The connection string to connect with.</param>
        /// <returns>A <c>ProviderType</c> connetion object.</returns>
        public override IDbConnection CreateConnection(string connectionString)
        {
            return new SQLiteConnection(connectionString);
        }

        /// <summary>
        /// <para>Compresses the database file by issuing a <c>VACUUM</c> command.</para>
        /// <para>Appears to solve performance issues.</para>
        /// </summary>
        public override void CompressDatabase()
        {
            CompressDatabaseUsingWinApiCall();
        }

        #endregion

        #region Private Methods
        private void CompressDatabaseUsingWinApiCall()
        {
            VerifyConnection();
            using (SQLiteCommand cmd = this._cnn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA page_size";
                float pageSize = float.Parse(cmd.ExecuteScalar().ToString());
                float pageCount;
                cmd.CommandText = "PRAGMA page_count";
                pageCount = float.Parse(cmd.ExecuteScalar().ToString());

				// Initial step - compression needs at least 33% from empty pages
                if (pageCount > 0 && (pageCount / pageSize) >= 0.33)
                { 				
                	Log.WriteLine(LogLevel.Debug, this,
                 		string.Format("{0} - Started database compression at {1}ms.",
                  			DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.Millisecond)); 
                 				
                	cmd.CommandText = "VACUUM";
                    cmd.ExecuteNonQuery();
                    Log.WriteLine(LogLevel.Debug, this,
                 		string.Format("{0} - Finished database compression at {1}ms.",
                  			DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.Millisecond.ToString()));
					return;
				}
				
				// The value labelled "Empty pages" is pageCount and "Total pages" is pageSize, in
				// that order.
				Log.WriteLine(LogLevel.Normal, this, string.Format("Compression skipped - Empty pages:[{0}] Total pages:[{1}]",
					pageCount, pageSize));
            }
        }

        #endregion

        #region SqlOM specifics
        /// <summary>
        /// Shared worker behind the Query overloads. When saveDataAdapter is true, the adapter and
        /// its command stay alive and are kept against the returned data set, so UpdateDataAdapter
        /// and UpdateChanges can later write changes back. When it is false, or when anything
        /// throws, both are disposed before returning.
        /// </summary>
        public System.Data.DataSet Query(SqlSelectStatement select, DataSet ds, string destTableName, bool saveDataAdapter)
	    {
	        VerifyConnection();
	        SQLiteCommand cmd = null;
            SQLiteDataAdapter ad = null;
	        bool wentWrong = false;
	        try
	        {
	            if (_transactionStack.Count == 0)
	            {
	                //create a new command
	                cmd = new SQLiteCommand(select.ToString(), this._cnn);
	            }
	            else
	            {
	                //create a new command and abide by the transaction topmost
	                cmd = new SQLiteCommand(select.ToString(), this._cnn, (SQLiteTransaction) this._transactionStack.Peek());
	            }
	            AddCmdParameters(cmd, select.CmdParameters);
	            //fill and create the resulting dataset
	            ad = new SQLiteDataAdapter(cmd);
	            // Fill may return a different instance than the one passed in, for example a new
	            // set when ds is null. The adapter is therefore keyed on the returned set, not on
	            // the argument.
	            ds = Fill(ad, ds, destTableName);

	            if (saveDataAdapter)
	            {
	                _dataSetToDataAdapter[ds] = ad;
	            }
	        }
	        catch(Exception ex)
	        {
	            // This flag tells the finally block to dispose the adapter even when saving was
	            // requested, so a failed query never leaves a half-built adapter in the map.
	            wentWrong = true;
	            throw new DbBoundaryException(select.ToString(), ex);
	        }
	        finally
	        {
	            if (ad != null)
	            {
	                if (wentWrong || !saveDataAdapter)
	                {
                        ad.Dispose();
	                }
	            }
	            if (cmd != null)
	            {
	                // The command is kept whenever saving was requested, even after a failure. It
	                // is not disposed separately because the saved adapter still refers to it.
	                if (!saveDataAdapter)
	                {
                        cmd.Dispose();
	                }
	            }
	        }
	        return ds;
	    }

	    /// <summary>
	    /// Copies the statement's parameter table onto the command. Byte arrays and SqlBLOBData
	    /// become sized binary parameters, and SqlParameterExp values are unwrapped. Entries of any
	    /// other type are skipped, so they never reach the command. A null value or null blob is
	    /// sent as DBNull.
	    /// </summary>
	    protected static void AddCmdParameters(SQLiteCommand cmd, Hashtable parameters)
	    {
	        foreach (string key in parameters.Keys)
	        {
	            object val = parameters[key];
	            SQLiteParameter param = null;

	            if(val is byte[] ||
	                (val is SqlBLOBData))
	            {
	                byte[] bytes;
	                if ((val is SqlBLOBData))
	                    bytes = ((SqlBLOBData)val).BinData;
	                else
	                {
	                    bytes = (byte[]) val;
	                }
                    // The parameter size is the blob length, or 0 for a null blob. For example, a
                    // 1024-byte array gives Size 1024 and the bytes themselves as the value.
                    param = new SQLiteParameter(
	                    key,
	                    System.Data.DbType.Object,
						(bytes == null ? 0 : bytes.Length),
	                    System.Data.ParameterDirection.Input,
	                    false,
	                    0,
	                    0,
	                    null,
	                    System.Data.DataRowVersion.Current,
						bytes == null ? DBNull.Value : (object)bytes);
	            }
	            else if(val is SqlParameterExp)
	            {
	                object paramValue = ((SqlParameterExp) val).Value;
	                if (paramValue == null)
	                    paramValue = DBNull.Value;
	                param = new SQLiteParameter(key, paramValue);
	            }
	            if (param != null)
	                cmd.Parameters.Add(param);
	        }
	    }
	    #endregion
    }
}
