using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using Talnelio.Common.Db.SqlOM;

namespace Talnelio.Common.Db
{
	/// <summary>
	/// OleDb implementation of the <see cref="DbBoundary"/> class.
	/// </summary>
	public class OleDbBoundary : DbBoundary
	{
		private OleDbConnection _conn;
		private bool _externalConnection;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="OleDbBoundary"/> class.
		/// </summary>
		/// <param name="connectionString">The database connection string.</param>
		public OleDbBoundary(string connectionString) : base(connectionString)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="OleDbBoundary"/> class.
		/// </summary>
		/// <remarks>
		/// <see cref="OleDbBoundary"/> doesn't take the responsibility for
		/// closing and disposing <paramref name="existingConnection"/>.
		/// The caller still owns it.
		/// </remarks>
		/// <param name="existingConnection">The existing connection.</param>
		public OleDbBoundary(OleDbConnection existingConnection)
		{
			if(existingConnection == null)
			{
                throw new ArgumentNullException(Resources.kParamExistingConnectionIsNull);
			}

			_connectionString = existingConnection.ConnectionString;
			_conn = existingConnection;
			_externalConnection = true;
		}

		#endregion

		#region Overridden Methods

		/// <summary>
		/// Queries the database for a complete table, using the <see cref="DbBoundary.SqlSelectStatement"/>.
		/// </summary>
		/// <param name="select">A <see cref="DbBoundary.SqlSelectStatement"/> that represents the Query.</param>
		/// <returns>A <see cref="DataSet"/> containing the query result.</returns>
		public override DataSet Query(SqlSelectStatement select)
		{
			return Query(select, null, null, false);
		}

		/// <summary>
		/// Queries the database for a complete table, using the <see cref="DbBoundary.SqlSelectStatement"/> and
		/// holds the data adapter that was used to generate the <see cref="DataSet"/> result in an internal cache..
		/// </summary>
		/// <param name="select">A <see cref="DbBoundary.SqlSelectStatement"/> that represents the Query.</param>
		/// <param name="saveDataAdapter">Indicates whether to save a reference to the data adapter that
		/// was used to create the resulting DataSet returned by this method. The internal Hashtable maps
		/// generated DataSet to their corresponding adapters.
		/// </param>
		/// <returns>A <see cref="DataSet"/> containing the query result.</returns>
		public override DataSet Query(SqlSelectStatement select, bool saveDataAdapter)
		{
			return Query(select, null, null, saveDataAdapter);
		}

		/// <summary>
		/// Queries the database for a complete table, using the <see cref="DbBoundary.SqlSelectStatement"/>.
		/// </summary>
		/// <param name="select">A <see cref="DbBoundary.SqlSelectStatement"/> that represents the Query.</param>
		/// <param name="ds">The dataset to fill. null means 'create and fill a new dataset'</param>
		/// <param name="destTableName">Destination table name. This parameter is ignored when ds=null</param>
		/// <returns>A <see cref="DataSet"/> containing the query result</returns>
		public override DataSet Query(SqlSelectStatement select, DataSet ds, string destTableName)
		{
			return Query(select, ds, destTableName, false);
		}


		/// <summary>
		/// Queries the database for a complete table, using the <see cref="DbBoundary.SqlSelectStatement"/> and
		/// holds the data adapter that was used to generate the <see cref="DataSet"/> result in an internal cache.
		/// </summary>
		/// <param name="select">A <see cref="DbBoundary.SqlSelectStatement"/> that represents the Query.</param>
		/// <param name="ds">The dataset to fill. null means 'create and fill a new dataset'</param>
		/// <param name="destTableName">Destination table name. This parameter is ignored when ds=null</param>
		/// <param name="saveDataAdapter">Indicates whether to save a reference to the data adapter that
		/// was used to create the resulting DataSet returned by this method. The internal Hashtable maps
		/// a generated DataSet to its corresponding adapter.
		/// </param>
		/// <returns>A <see cref="DataSet"/> containing the query result</returns>
        public DataSet Query(SqlSelectStatement select, DataSet ds, string destTableName, bool saveDataAdapter)
		{
			VerifyConnection();

			OleDbDataAdapter adapter = null;

			OleDbCommand cmd = null;

			// if this fails with an exception, we will dispose the data adapter
			// if saveDataAdapter is false.
			bool failed = false;

			try
			{
				// With an open transaction the command must join the innermost one, the top of the
				// stack, or the provider rejects it on a connection that has a pending
				// transaction.
				if(_transactionStack.Count == 0)
				{
					cmd = new OleDbCommand(select.ToString(),_conn);
				}
                else
                {
                    cmd = new OleDbCommand(select.ToString(), _conn,
                        (OleDbTransaction)_transactionStack.Peek());
                }

				AddCmdParameters(cmd, select.CmdParameters);

				adapter = new OleDbDataAdapter(cmd);

                // Fill may return a new DataSet when ds is null, so the result is reassigned and
                // used as the cache key below.
                ds = Fill(adapter, ds, destTableName);

				if (saveDataAdapter)
				{
					// The cache is keyed by DataSet instance, so a later query saving an adapter
					// for the same DataSet replaces the earlier entry.
					_dataSetToDataAdapter[ds] = adapter;
				}
			}
			catch(Exception ex)
			{
				failed = true;
				// rethrow this exception so it could be handled
				// by the caller.
				throw new DbBoundaryException(select.ToString(), ex);
			}
			finally
			{
				// if saveDataAdapter=false, this data adapter wouldn't be added to
				// _dataSetToDataAdapter hashtable. So we have to dispose it
				// in order to avoid resource leakage.
				if(adapter != null)
				{
					// If we catch an exception and saveDataAdapter is set to false
					// dispose the adapter.
					if(failed || !saveDataAdapter )
					{
						adapter.Dispose();
					}
				}

				// The command is kept when the adapter is cached, because the cached adapter still
				// runs it as its select command for later updates and command building.
				if(cmd != null)
				{
					if(!saveDataAdapter)
					// There is really no need to keep a reference on the command used
					// to fill the data adapter.
					// DataAdapters are typically added to the DataAdapterCache and we want to cache
					// the least number of objects possible to decrease memory overhead.
					{
						cmd.Dispose();
					}
				}
			}
            return ds;
		}

        /// <remarks>
        /// MSDN: If multiple result sets are filled into separate DataTable objects, 
        /// an additional Select command will be executed to retrieve column information 
        /// such as uniqueness and auto-increment status. This column information helps 
        /// ensure the uniqueness of rows. The Fill method adds this information by using 
        /// the SchemaOnly property of the command. Because of this, the command is executed twice 
        /// against the server: once with SchemaOnly to return the schema and index information, 
        /// and a second time to return the data. If you can count on unique rows, you can turn off 
        /// the additional requests by setting the SchemaOnly property of the command to false 
        /// and the FillLoadOption property to OverwriteChanges. However, if the query may include 
        /// nonunique rows in the result set, you should leave the SchemaOnly property of the command to true. 
        /// If this is set to false, a primary key needs to be explicitely defined in one of the selects.
        /// </remarks>
        public override DataSet Query(SqlSelectStatement[] selects)
        {
            VerifyConnection();

            // Statements are joined with semicolons into one batch, so two selects give "A;B;" and
            // the DataSet receives one table per result set, in order.
            string sqlStrings = "";
            foreach (SqlSelectStatement select in selects)
            {
                sqlStrings += select + ";";
            }

            OleDbCommand cmd;

            if (_transactionStack.Count == 0)
            {
                cmd = new OleDbCommand(sqlStrings, _conn);
            }
            else
            {
                cmd = new OleDbCommand(sqlStrings, _conn,
                    (OleDbTransaction)_transactionStack.Peek());
            }

            // Parameters from every select are added to the one command in select order; OLE DB
            // binds parameters by position, so this order has to match the placeholder order in
            // the joined text.
            foreach (SqlSelectStatement aSelect in selects)
            {
                AddCmdParameters(cmd, aSelect.CmdParameters);
            }

            try
            {
                OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                DataSet ds = new DataSet();
                // The adapter and command are not disposed here, and no adapter is cached, so
                // edits to this DataSet cannot be written back through UpdateChanges.
                adapter.Fill(ds);
                return ds;
            }
            catch (Exception ex)
            {
                throw new DbBoundaryException(sqlStrings, ex);
            }
        }

        /// <summary>
        /// Creates a new <see cref="IDbCommand"/> object that can be used to
        /// execute a query that doesn't return a DataSet. 
        /// The <see cref="DbBoundary"/> class takes the ownership of the returned
        /// command object and caches it so that it could be disposed later.
        /// </summary>
        /// <param name="sqlStatement">The sql statement to execute</param>
        /// <returns>An IDbCommand that is associated with the current transaction (if any)</returns>
        public override IDbCommand CreateDataCommand(string sqlStatement)
        {
            IDbCommand cmd = new OleDbCommand();

            cmd.CommandText = sqlStatement;
            cmd.CommandType = CommandType.Text;
            VerifyConnection();
            cmd.Connection = _conn;

            if (_transactionStack.Count > 0)
                cmd.Transaction = _transactionStack.Peek();

            return cmd;
        }

        /// <summary>
        /// Creates an additional OleDbConnection that could be use by external 
        /// applications to be synchronized on transactions initiated by this class.
        /// </summary>
        /// <returns>An OleDbConnection with its ConnectionString property set to
        /// the given connection string.</returns>
        public override IDbConnection CreateConnection(string connectionString)
        {
            return new OleDbConnection(connectionString);
        }

		#region The One to Overload
		/// <summary>
		/// Single command to Execute; with transaction scope
		/// </summary>
		/// <param name="commandToExecute">
		/// The command object to use for execution. 
		/// This will typically come from the CommandCache cache.
		/// </param>
		public override void ExecuteNonQuery(IDbCommand commandToExecute)
		{
            // The command runs inside its own nested transaction, so it is committed here and
            // rolled back here when the command fails.
            BeginTransaction();
			try
			{
				commandToExecute.ExecuteNonQuery();
			}
			catch
			{
				RollbackStackTopTransaction();
				throw;
			}
			CommitTransaction();
		}
		#endregion The One to Overload

        /// <summary>
        /// Converts the given IDataReader into a DataTable
        /// </summary>
        /// <remarks>The given IDataReader is not closed</remarks>
        public override System.Data.DataTable ConvertReaderToDataTable(System.Data.IDataReader reader)
        {
            return ConvertReaderToDataTable(reader, string.Empty);
        }

        /// <summary>
        /// Converts the given IDataReader into a DataTable
        /// </summary>
        /// <remarks>The given IDataReader is not closed</remarks>
        public override System.Data.DataTable ConvertReaderToDataTable(System.Data.IDataReader reader, string tableName)
        {
            int numberOfColumns = reader.FieldCount;
            DataTable table;

            // The table is created as "Table" and renamed only when a non-empty name is given, so
            // an empty or null name leaves "Table".
            table = new DataTable("Table");
            for (int i = 0; i < numberOfColumns; i++)
            {
                // Column types come from the reader, so each row's values must match them when
                // added; a null field arrives as DBNull from GetValues.
                table.Columns.Add(reader.GetName(i)).DataType = reader.GetFieldType(i);
            }

            object[] values = new object[numberOfColumns];

            // The reader is read to the end of its current result set but left open for the
            // caller.
            while (reader.Read())
            {
                reader.GetValues(values);
                table.Rows.Add(values);
            }

            if (!string.IsNullOrEmpty(tableName))
            {
                table.TableName = tableName;
            }

            return table;
        }

        /// <summary>
        /// Creates a new <see cref="OleDbParameter"/>
        /// </summary>
        /// <param name="column">DbSchemaColumn object</param>
        /// <param name="parameterName">parameter name</param>
        /// <param name="paramValue">parameter value</param>
        public override IDataParameter CreateDataParameter(DbSchemaColumn column, string parameterName, object paramValue)
        {
            // Only a binary column changes the parameter; every other column type, and a null
            // column, leaves the value unconverted.
            DbType key = DbType.String;

            object val = paramValue;

            if (column != null)
            {
                if (column.DbType == DbType.Binary)
                {
                    key = column.DbType;

                    if (val != null)
                    {
                        val = Utils.Convert(paramValue, key);
                    }
                }
            }


            // A null value becomes DBNull, because a parameter with a null value is not sent to
            // the provider at all.
            if (val == null)
                val = DBNull.Value;

            return new OleDbParameter(parameterName, val);
        }

        /// <summary>
        /// Creates a new <see cref="OleDbParameter"/>
        /// </summary>
        /// <param name="column">DbSchemaColumn object</param>
        /// <param name="parameterName">parameter name</param>
        public override IDataParameter CreateDataParameter(DbSchemaColumn column, string parameterName)
        {
            return CreateDataParameter(column, parameterName, null);
        }

        /// <summary>
        /// Creates a new <see cref="OleDbParameter"/>
        /// </summary>
        /// <remarks>The created parameter does not know about the db type</remarks>
        /// <param name="parameterName">parameter name</param>
        /// <param name="paramValue">parameter value</param>
        public override IDataParameter CreateDataParameter(string parameterName, object paramValue)
        {
            return CreateDataParameter(null, parameterName, paramValue);
        }

        /// <summary>
        /// Returns the identity value for key column type
        /// </summary>
        public override int SelectIdentity()
        {
            int result = -1;
            object oResult;
            IDbCommand tmpCmd = null;

            //check in the cache
            tmpCmd = TryGetDataCommand("selectIdentity");

            if (tmpCmd == null)
            {
                tmpCmd = CreateDataCommand("SELECT max(identity) from identity");
                AddCommandToCache("selectIdentity", tmpCmd);

            }

            oResult = tmpCmd.ExecuteScalar();

            if (null != oResult)
            {
                // convert and get result
                int.TryParse(oResult.ToString(), out result); ;
            }

            return result;
        }

		/// <summary>
		/// For this memory Dataset, add the DataTable.  If a DataAdapter 
		/// is not set for this dataset, create a new one.
		/// </summary>
        public override void AddDataTableToDataSet(System.Data.DataTable table, System.Data.DataSet dataSet)
        {
            AddDataTableToDataSet(table, dataSet, null);
        }

		/// <summary>
		/// Add a table from an opened IDbCommand and a Dataset to the indicated Dataset.
		/// If IDbCommand or Dataset does not exist, create them.
		/// </summary>
        public override void AddDataTableToDataSet(System.Data.DataTable table, 
            System.Data.DataSet dataSet,
            System.Data.IDbCommand commandToExecute)
        {
            if (dataSet == null)
                dataSet = new System.Data.DataSet();

            if (table != null)
            {
                // A table with the same name is removed first, since DataTableCollection.Add
                // throws on a duplicate name.
                if (dataSet.Tables[table.TableName] != null)
                {
                    // Table already exists so replace it with the new one
                    dataSet.Tables.Remove(table.TableName);
                }
                dataSet.Tables.Add(table);

                if (commandToExecute != null)
                {
                    OleDbDataAdapter adapter = new OleDbDataAdapter((OleDbCommand)commandToExecute);
                    _dataSetToDataAdapter[dataSet] = adapter;
                }
                // else memory dataset not associated with an adapter (may be "fabricated" on localhost)
            }
        }

        public override void UpdateDataAdapter(DataSet dataSet)
        {
            if (_dataSetToDataAdapter.ContainsKey(dataSet))
            {
                OleDbDataAdapter adapter = (OleDbDataAdapter)_dataSetToDataAdapter[dataSet];
                // The command builder derives update, delete and insert commands from the
                // adapter's select command, so that command must still be undisposed and return
                // key columns.
                OleDbCommandBuilder cmdBuilder = new OleDbCommandBuilder(adapter);

                OleDbCommand tmpCmd = cmdBuilder.GetUpdateCommand();
                OleDbCommand deleteCmd = cmdBuilder.GetDeleteCommand();
                OleDbCommand insertCmd = cmdBuilder.GetInsertCommand();
                // Delete and insert commands are only applied when an update command was produced.
                if (tmpCmd != null)
                {
                    adapter.UpdateCommand = tmpCmd;
                    adapter.DeleteCommand = deleteCmd;
                    adapter.InsertCommand = insertCmd;
                }
            }
        }

        /// <summary>
        /// Create a new table in a new or existing Dataset using an opened IDbCommand.
        /// </summary>
        public override System.Data.DataTable CreateTableUsingDataAdapter(System.Data.IDbCommand command, System.Data.DataSet dataSet)
        {
            return CreateTableUsingDataAdapter(command, dataSet, string.Empty);
        }

        /// <summary>
        /// Create a new table in a new or existing Dataset using an opened IDbCommand
        /// and gives this table the given name.
        /// </summary>
        public override System.Data.DataTable CreateTableUsingDataAdapter(System.Data.IDbCommand command, System.Data.DataSet dataSet, string tableName)
        {
            string realTableName = tableName;

            if (string.IsNullOrEmpty(realTableName))
            {
                realTableName = "Table";
            }
            DataTable table = new DataTable(realTableName);

            OleDbDataAdapter adapter = new OleDbDataAdapter((OleDbCommand)command);

            // The adapter is cached against the given DataSet even though the table is not added
            // to it; the caller links them.
            _dataSetToDataAdapter[dataSet] = adapter;
            adapter.Fill(table);
            return table;
        }

        public override int UpdateChanges(System.Data.DataSet dataSet)
        {
            if (!_dataSetToDataAdapter.ContainsKey(dataSet))
                throw new ArgumentException(Resources.kDataSetAdapterMismatch, Resources.kErrorParameterDisplay);

            OleDbDataAdapter adapter = (OleDbDataAdapter)_dataSetToDataAdapter[dataSet];
            try
            {
                // Only the first table of the DataSet is written back, under its own name, so a
                // DataSet with no tables throws here.
                return adapter.Update(dataSet, dataSet.Tables[0].TableName);
            }
            finally
            {
                // The adapter is removed and disposed whether or not the update succeeds, so each
                // cached adapter allows exactly one UpdateChanges call.
                _dataSetToDataAdapter.Remove(dataSet);
                if (adapter != null)
                {
                    adapter.Dispose();
                }
            }
        }

		/// <summary>
		/// Executes the SelectStatement and returns the first column of the first row in the
		/// resultset returned by the query.
		/// </summary>
		/// <param name="statement">SQL select statement</param>
		/// <returns>the first column of the first row of the result set</returns>
		public override object ExecuteScalar(SqlSelectStatement statement)
		{
			VerifyConnection();

			OleDbCommand cmd;

			if(_transactionStack.Count == 0)
			{
                cmd = new OleDbCommand(statement.ToString(), _conn);
			}
			else
			{
				cmd = new OleDbCommand(statement.ToString(),_conn,
					(OleDbTransaction)_transactionStack.Peek());
			}

			AddCmdParameters(cmd, statement.CmdParameters);

			try
			{
				return cmd.ExecuteScalar();
			}
			catch(Exception ex)
			{
				// rethrow this exception so it could be handled
				// by the caller.
				throw new DbBoundaryException(statement.ToString(), ex);
			}
        }

        /// <summary>
        /// Executes the SQL statement and returns the number of records affected.
        /// </summary>
        /// <param name="statement">SQL statement</param>
        /// <returns>number of records affected</returns>
        public override int Execute(SqlStatement statement)
		{
			VerifyConnection();

			OleDbCommand cmd;

			if(_transactionStack.Count == 0)
			{
				cmd = new OleDbCommand(statement.ToString(),_conn);
			}
			else
			{
				cmd = new OleDbCommand(statement.ToString(),_conn,
					(OleDbTransaction)_transactionStack.Peek());
			}

			AddCmdParameters(cmd, statement.CmdParameters);

			try
			{
                return cmd.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				// rethrow this exception so it could be handled
				// by the caller.
				throw new DbBoundaryException(statement.ToString(), ex);
			}
		}

        /// <summary>
        /// Executes an insert, update or delete statement 
        /// and validate that therr command has affected exactly one record.
        /// </summary>
        /// <param name="statement">Statement to execute</param>
        /// <exception cref="InvalidOperationException">
        /// If the executed statement has not retrun '1' as the affected rows
        /// count.
        /// </exception>
        public override void ExecuteSingleRecord(SqlStatement statement)
        {
            int affectedRows = Execute(statement);
            // Zero rows or several rows both count as failure, and the statement has already run
            // when this throws, so the caller's transaction decides whether it stays.
            if(affectedRows != 1)
            {
                throw new InvalidOperationException(
                    string.Format(Resources.kExecuteStatementResultFailure,
                    affectedRows, statement));
            }
        }
		#endregion


		#region Private Methods

        /// <summary>
        /// Close the connection
        /// </summary>
        public override void CloseConnection()
        {
            // The connection is disposed only when it is not already closed, and the field keeps
            // the disposed object; VerifyConnection then reopens it with the stored string.
            if (ConnectionState.Closed != _conn.State)
            {
                _conn.Close();
                _conn.Dispose();
            }
        }

        /// <summary>
        /// Connect to the database
        /// </summary>
        public override void VerifyConnection()
        {
            if (null == _conn)
            {
                _conn = new OleDbConnection(_connectionString);
            }
            ConnectionState tmpConnState = _conn.State;
            // A broken connection cannot be reopened, so it is replaced with a new one before the
            // closed check below.
            if (ConnectionState.Broken == tmpConnState)
            {
                RenewConnection();
            }

            if (ConnectionState.Closed == _conn.State)
            {
                // A disposed connection loses its connection string, so it is restored before
                // opening again.
                if(string.IsNullOrEmpty(_conn.ConnectionString))
                {
                    _conn.ConnectionString = _connectionString;    
                }
                
                _conn.Open();
            }
        }

        /// <summary>
        /// close and disposes the current connection. 
        /// create and open a new connection using the same connection string.
        /// </summary>
        /// <remarks>
        /// This function is necessary because transaction cannot be committed on 
        /// an OleDb connection that is 'about to close'.
        /// By renewing the connection, we could commit such connection.
        /// </remarks>
        public override void RenewConnection()
        {
            if (ConnectionState.Closed != _conn.State)
            {
                _conn.Close();
                _conn.Dispose();
            }
            // The replacement uses the stored string, so a connection passed in from outside is
            // swapped for one this class owns.
            _conn = new OleDbConnection(_connectionString);
            _externalConnection = false;
            _conn.Open();
        }

        protected void AddCmdParameters(OleDbCommand cmd, Hashtable parameters)
        {
            foreach (string key in parameters.Keys)
            {
                OleDbParameter param = null;
                object val = parameters[key];

                // Byte arrays and BLOB data are sent as VarBinary with their length as size; null
                // content gives size 0 and DBNull.
                if ((val is byte[])||(val is SqlBLOBData))
                {
                    byte[] content;
                    if(val is SqlBLOBData)
                    {
                        content = ((SqlBLOBData)val).BinData;
                    } 
                    else
                    {
                        content = (byte[])val;
                    }
                    param = new OleDbParameter
                        (
                        key,
                        OleDbType.VarBinary, 
                        (content == null)?0:content.Length,
                        ParameterDirection.Input,
                        false,
                        0,
                        0,
                        null,
                        DataRowVersion.Current,
                        (content == null)? DBNull.Value: (object)content
                        );
                }
                else if (val is SqlParameterExp)
                {
                    object value = ((SqlParameterExp)val).Value ;
                    if( value == null )
                    {
                        value = DBNull.Value;
                    }
                    param = new OleDbParameter(key, value);
                }

                // Values that are neither binary nor a parameter expression are skipped without a
                // parameter being added.
                if (param != null)
                {
                    cmd.Parameters.Add(param);
                }
            }
        }

        /// <summary>
        /// Create and initialize the DbSchema member variable
        /// </summary>
        protected override void CreateSchema()
        {
            VerifyConnection();

            // An empty restriction array returns columns of every table the provider exposes.
            DataTable schemaTable = _conn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Columns, new object[] { });
            _dbSchema = new DbSchema();

            foreach (DataRow row in schemaTable.Rows)
            {
                string tableName = row["TABLE_NAME"].ToString();
                DbSchemaTable aTable = _dbSchema[tableName];
                if (aTable == null)
                {
                    aTable = _dbSchema.AddDbTable(tableName);
                }
                // The provider returns DATA_TYPE as an integer code, which is cast to OleDbType
                // before mapping to DbType and SqlDbType.
                OleDbType colType = (OleDbType)(int) row["DATA_TYPE"];
                DbType dbType = OleDbTypeConv.ToDbType(colType);
                SqlDbType sqlDbType = SqlDbTypeConv.ToSqlDbType(colType);
                string colName = (string)row["COLUMN_NAME"];
                aTable.Add(colName, dbType, sqlDbType);
            }
            // The connection is closed after reading the layout, so the next operation reopens it
            // through VerifyConnection.
            _conn.Close();
        }

        /// <summary>
        /// Begin a transaction on the database level
        /// </summary>
        protected override IDbTransaction GetNewTransaction()
        {
            // The connection must already be open here, since BeginTransaction fails on a closed
            // connection.
            return _conn.BeginTransaction();
        }

        protected override void CommitStackTopTransaction()
        {
            ((OleDbTransaction)_transactionStack.Pop()).Commit();
        }

        protected override void RollbackStackTopTransaction()
        {
            ((OleDbTransaction)_transactionStack.Pop()).Rollback();
        }

        protected override void ConcreteDispose()
        {
            if (_conn != null && !_externalConnection)
            {
                // Every close and dispose error is swallowed so disposal of this object never
                // throws.
                try
                {
                    if (_conn.State != ConnectionState.Closed)
                    {
                        try
                        {
                            _conn.Close();
                        }
                        catch
                        {
                        }
                    }

                    try
                    {
                        _conn.Dispose();
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }
        }
		#endregion
	}
}
