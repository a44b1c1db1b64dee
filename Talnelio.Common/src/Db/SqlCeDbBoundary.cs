/*
 * Implements the DbBoundary operations for a SQL Server Compact database file over one
 * SqlCeConnection held in _conn, which is created lazily. The query and execute methods first call
 * VerifyConnection, which creates, renews, opens or upgrades the connection as needed. They then
 * build a SqlCeCommand enlisted in the innermost transaction of the inherited _transactionStack
 * and add parameters from the statement's CmdParameters table. The inherited _dataSetToDataAdapter
 * map ties a filled DataSet to its adapter, so UpdateDataAdapter can generate write commands and
 * UpdateChanges can push edits back, after which the entry is dropped. CreateSchema reads
 * INFORMATION_SCHEMA.COLUMNS into a DbSchema and closes the connection when done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.Db.SqlOM;


namespace Talnelio.Common.Db
{
	public class SqlCeDbBoundary : DbBoundary
	{
		#region Constants
		public const int DefaultMaxRetries = 4;
		#endregion

		#region Fields
		/// <summary>
		/// Created by VerifyConnection or RenewConnection when needed, or supplied by the caller;
		/// CloseConnection sets it to null only when it was not already closed.
		/// </summary>
		private SqlCeConnection _conn;

		public int CreateSchemaTimeout = 180 * 1000; //180 seconds
		public int VerifyConnectionTimeout = 30 * 1000; //30 seconds
		#endregion

		#region Constructors and Destructor
		public SqlCeDbBoundary(string dbFilePath, string dbPassword) : this(dbFilePath, null, null, dbPassword)
		{
		}

		/// <summary>
		/// The database file and the password that unlocks it; user and password are not used by a
		/// SQL Server Compact file.
		/// </summary>
		public SqlCeDbBoundary(string dbFilePath, string user, string password, string dbPassword)
			: base(string.Format("Data Source=\"{0}\";password='{1}'", dbFilePath, dbPassword))
		{
			BackendDb = DbBoundaryUtils.BackEndDbType.SqlCe;
		}

		/// <summary>
		/// Reuses a caller's connection and its string; if that connection is closed,
		/// VerifyConnection opens it on first use.
		/// </summary>
		public SqlCeDbBoundary(SqlCeConnection existingConnection)
		{
			if (existingConnection == null)
				throw new ArgumentNullException("existingConnection");

			_connectionString = existingConnection.ConnectionString;
			_conn = existingConnection;
		}
		#endregion

		#region DbBoundary Methods
		public override DataSet Query(SqlSelectStatement select)
		{
			return Query(select, null, null, false);
		}

		public override DataSet Query(SqlSelectStatement select, bool saveDataAdapter)
		{
			return Query(select, null, null, saveDataAdapter);
		}

		public override DataSet Query(SqlSelectStatement select, DataSet ds, string destTableName)
		{
			return this.Query(select, ds, destTableName, false);
		}

		public DataSet Query(SqlSelectStatement select, DataSet ds, string destTableName, bool saveDataAdapter)
		{
			this.VerifyConnection();
			SqlCeCommand cmd = null;
			SqlCeDataAdapter da = null;

			bool error = false;
			try
			{
				// With no transaction open the command runs on its own; otherwise it joins the
				// innermost one, the top of the stack.
				if (this._transactionStack.Count == 0)
				{
					cmd = new SqlCeCommand(select.ToString(), this._conn);
				}
				else
				{
					cmd = new SqlCeCommand(select.ToString(), this._conn, (SqlCeTransaction)this._transactionStack.Peek());
				}

				AddCmdParameters(cmd, select.CmdParameters);

				da = new SqlCeDataAdapter(cmd);
				ds = Fill(da, ds, destTableName);
				// A saved adapter stays registered under the returned set and keeps its command
				// alive, so UpdateDataAdapter and UpdateChanges can use it later; UpdateChanges
				// disposes it.
				if (saveDataAdapter) _dataSetToDataAdapter[ds] = da;
			}
			catch (Exception ex)
			{
				error = true;
				throw new DbBoundaryException(select.ToString(), ex);
			}
			finally
			{
				// The adapter is disposed on failure even when saving was asked for, because no
				// entry was registered; the command is kept whenever saving was asked for, since a
				// saved adapter still refers to it.
				if (da != null && (error || saveDataAdapter == false))
				{
					da.Dispose();
				}
				if (cmd != null && (saveDataAdapter == false))
				{
					cmd.Dispose();
				}
			}

			return ds;
		}

		public override DataSet Query(SqlSelectStatement[] selects)
		{
			this.VerifyConnection();

			// Statements are joined with ";" for the error text, so two selects give "A;B;"; each
			// statement then runs on its own with only its parameters, filling "Table", "Table1"
			// and so on.
			string sqlStatements = "";

			for (int i = 0; i < selects.Length; i++)
			{
				sqlStatements = sqlStatements + selects[i] + ";";
			}

			SqlCeCommand cmd;
			if (this._transactionStack.Count == 0)
			{
				cmd = new SqlCeCommand(sqlStatements, this._conn);
			}
			else
			{
				cmd = new SqlCeCommand(sqlStatements, this._conn, (SqlCeTransaction)this._transactionStack.Peek());
			}

			for (int i = 0; i < selects.Length; i++)
			{
				SqlSelectStatement select = selects[i];
				AddCmdParameters(cmd, select.CmdParameters);
			}

			try
			{
				SqlCeDataAdapter da = new SqlCeDataAdapter(cmd);
				DataSet ds = new DataSet();
				for (int i = 0; i < selects.Length; i++)
				{
					// Each pass replaces the text and clears the parameters, so a name used by two
					// selects binds each select's own value, not one left from the parameters
					// added above.
					cmd.CommandText = selects[i].ToString();
					cmd.Parameters.Clear();
					AddCmdParameters(cmd, selects[i].CmdParameters);
					da.Fill(ds, i == 0 ? "Table" : "Table" + i);
				}

				return ds;
			}
			catch (Exception ex)
			{
				throw new DbBoundaryException(sqlStatements, ex);
			}
		}

		public override IDbCommand CreateDataCommand(string sqlStatement)
		{
			this.VerifyConnection();

			IDbCommand cmd = new SqlCeCommand()
				{
					CommandText = sqlStatement,
					Connection = this._conn,
					CommandType = CommandType.Text
				};

			// The transaction is fixed when the command is built; a transaction begun later is not
			// picked up by this command.
			if (this._transactionStack.Count > 0)
			{
				cmd.Transaction = this._transactionStack.Peek();
			}

			return cmd;
		}

		public override void ExecuteNonQuery(IDbCommand commandToExecute)
		{
			// Wraps the command in its own transaction level, so it nests under any transaction
			// already open; if ExecuteNonQuery throws, that level is rolled back here.
			this.BeginTransaction();

			try
			{
				commandToExecute.ExecuteNonQuery();
			}
			catch
			{
				this.RollbackTransaction();
				throw;
			}

			this.CommitTransaction();
		}

		public override DataTable ConvertReaderToDataTable(IDataReader reader)
		{
			return ConvertReaderToDataTable(reader, string.Empty);
		}

		public override DataTable ConvertReaderToDataTable(IDataReader reader, string tableName)
		{
			// Columns take the reader's field types, and each row is copied through one reused
			// object array; the reader is read to its end but not closed here.
			DataTable dataTable = new DataTable("myTable");
			int length = reader.FieldCount;

			for (int i = 0; i < length; i++)
			{
				DataColumn myColumn = dataTable.Columns.Add(reader.GetName(i));
				Type indexType = reader.GetFieldType(i);
				myColumn.DataType = indexType;
			}

			object[] row = new object[length];
			while (reader.Read())
			{
				reader.GetValues(row);
				dataTable.Rows.Add(row);
			}

			// An empty or null name keeps "myTable".
			if (!string.IsNullOrEmpty(tableName))
				dataTable.TableName = tableName;

			return dataTable;
		}

		public override IDataParameter CreateDataParameter(DbSchemaColumn column, string parameterName, object paramValue)
		{
			object objValue = paramValue;
			// Only Binary columns pass non-null values through Utils.Convert; any null value, for
			// any column, is sent as DBNull.Value.
			if (column != null && column.DbType == DbType.Binary)
			{
				if (objValue != null)
					objValue = Utils.Convert(paramValue, column.DbType);
			}
			if (objValue == null)
				objValue = DBNull.Value;
			SqlCeParameter p = new SqlCeParameter(parameterName, objValue);

			if (column != null)
			{
				p.DbType = column.DbType;
				p.SqlDbType = column.SqlDbType;
			}

			return p;
		}

		public override IDataParameter CreateDataParameter(DbSchemaColumn column, string parameterName)
		{
			return this.CreateDataParameter(column, parameterName, null);
		}

		public override IDataParameter CreateDataParameter(string parameterName, object paramValue)
		{
			return this.CreateDataParameter((Db.SqlOM.DbSchemaColumn)null, parameterName, paramValue);
		}

		public override int SelectIdentity()
		{
			int newID = -1;

			// The SELECT @@IDENTITY command is built once and kept in the base command cache under
			// "selectIdentity".
			IDbCommand cmd = this.TryGetDataCommand("selectIdentity");
			if (cmd == null)
			{
				cmd = this.CreateDataCommand("SELECT @@IDENTITY");
				this.AddCommandToCache("selectIdentity", cmd);
			}

			object retObj = cmd.ExecuteScalar();

			// The result stays -1 only when ExecuteScalar returns null; a DBNull or non-numeric
			// result makes TryParse write 0, while a decimal 42 gives "42" and so 42.
			if (retObj != null)
				Int32.TryParse(retObj.ToString(), out newID);

			return newID;
		}

		public override void AddDataTableToDataSet(DataTable table, DataSet dataSet)
		{
			this.AddDataTableToDataSet(table, dataSet, null);
		}

		public override void AddDataTableToDataSet(DataTable table, DataSet dataSet, IDbCommand commandToExecute)
		{
			if (dataSet == null)
				dataSet = new DataSet();

			if (table != null)
			{
				// A table with the same name is removed first, so the incoming table replaces it
				// instead of Add throwing on a duplicate name.
				if (dataSet.Tables[table.TableName] != null)
				{
					dataSet.Tables.Remove(table.TableName);
				}
				dataSet.Tables.Add(table);
			}

			// The command's adapter becomes the one UpdateChanges will use for this set, replacing
			// any adapter registered before.
			if (commandToExecute != null)
			{
				SqlCeDataAdapter da = new SqlCeDataAdapter((SqlCeCommand)commandToExecute);
				this._dataSetToDataAdapter[dataSet] = da;
			}
		}

		public override void UpdateDataAdapter(DataSet dataSet)
		{
			// A set with no registered adapter is left alone without error, unlike UpdateChanges.
			if (this._dataSetToDataAdapter.ContainsKey(dataSet) == false)
			{
				return;
			}

			SqlCeDataAdapter da = (SqlCeDataAdapter)this._dataSetToDataAdapter[dataSet];
			// The builder derives insert, update and delete commands from the adapter's select
			// command; the adapter is changed only when an update command comes back.
			SqlCeCommandBuilder cb = new SqlCeCommandBuilder(da);

			SqlCeCommand updateCommand = cb.GetUpdateCommand();
			SqlCeCommand deleteCommand = cb.GetDeleteCommand();
			SqlCeCommand insertCommand = cb.GetInsertCommand();

			if (updateCommand != null)
			{
				da.UpdateCommand = updateCommand;
				da.DeleteCommand = deleteCommand;
				da.InsertCommand = insertCommand;
			}
		}

		public override DataTable CreateTableUsingDataAdapter(IDbCommand command, DataSet dataSet)
		{
			return this.CreateTableUsingDataAdapter(command, dataSet, string.Empty);
		}

		public override DataTable CreateTableUsingDataAdapter(IDbCommand command, DataSet dataSet, string tableName)
		{
			if (string.IsNullOrEmpty(tableName))
				tableName = "MyTable";

			DataTable dataTable = new DataTable(tableName);

			SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter((SqlCeCommand)command);
			// The adapter is registered under dataSet, yet the filled table is returned without
			// being added to that set.
			this._dataSetToDataAdapter[dataSet] = dataAdapter;

			dataAdapter.Fill(dataTable);

			return dataTable;
		}

		public override int UpdateChanges(DataSet dataSet)
		{
			if (this._dataSetToDataAdapter.ContainsKey(dataSet) == false)
			{
				throw new ArgumentException("Tried to perform an update on a dataset which wasn't aquired using a DataAdapter", "dataSet");
			}

			SqlCeDataAdapter da = (SqlCeDataAdapter)this._dataSetToDataAdapter[dataSet];
			try
			{
				// Only the first table's changes are written; an empty set throws here, and the
				// finally still removes the entry.
				return da.Update(dataSet, dataSet.Tables[0].TableName);
			}
			finally
			{
				// The entry is dropped and the adapter disposed whether Update succeeds or throws,
				// so a second call on the same set throws ArgumentException until an adapter is
				// registered again.
				this._dataSetToDataAdapter.Remove(dataSet);
				if (da != null)
				{
					da.Dispose();
				}
			}
		}

		public override object ExecuteScalar(SqlSelectStatement statement)
		{
			this.VerifyConnection();

			SqlCeCommand cmd = new SqlCeCommand(statement.ToString(), this._conn);

			if (this._transactionStack.Count > 0)
			{
				cmd.Transaction = (SqlCeTransaction)this._transactionStack.Peek();
			}

			AddCmdParameters(cmd, statement.CmdParameters);

			try
			{
				return cmd.ExecuteScalar();
			}
			catch (Exception ex)
			{
				throw new DbBoundaryException(statement.ToString(), ex);
			}
		}

		public override int Execute(SqlStatement statement)
		{
			this.VerifyConnection();

			SqlCeCommand cmd = new SqlCeCommand(statement.ToString(), this._conn);

			if (this._transactionStack.Count > 0)
			{
				cmd.Transaction = (SqlCeTransaction)this._transactionStack.Peek();
			}

			AddCmdParameters(cmd, statement.CmdParameters);

			try
			{
				return cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				throw new DbBoundaryException(statement.ToString(), ex);
			}
		}

		public override void ExecuteSingleRecord(SqlStatement statement)
		{
			int records = this.Execute(statement);

			// Both 0 and more than 1 rows throw, e.g. an update matching 2 rows reports (2); the
			// statement has already run, so those changes remain unless an enclosing transaction
			// is rolled back.
			if (records != 1)
			{
				throw new InvalidOperationException(string.Format("Invalid number of records affected ({0}) using the following statement: {1}.", records, statement));
			}
		}

		public override void CloseConnection()
		{
			if (this._conn != null)
			{
				// A connection already closed is kept, not disposed, and VerifyConnection reopens
				// that same object.
				if (this._conn.State != ConnectionState.Closed)
				{
					this._conn.Close();
					this._conn.Dispose();
					this._conn = null;
				}
			}
		}

		public override void VerifyConnection()
		{
			if (this._conn == null)
			{
				this._conn = new SqlCeConnection(_connectionString);
			}

			// RenewConnection opens its new connection, so the closed check below then returns at
			// once.
			if (this._conn.State == ConnectionState.Broken)
			{
				this.RenewConnection();
			}

			// Open, connecting or executing states need nothing more; only a closed connection
			// goes on to be opened.
			if (this._conn.State != ConnectionState.Closed)
				return;

			// The connection string is restored from _connectionString when the connection's own
			// string is empty.
			if (string.IsNullOrEmpty(this._conn.ConnectionString))
				this._conn.ConnectionString = _connectionString;

			try
			{
				this._conn.Open();
			}
			catch (SqlCeInvalidDatabaseFormatException ex)
			{
				// An older file format is upgraded in place by SqlCeEngine and opened once more; a
				// failure on that second open propagates.
				Log.WriteLine(LogLevel.Debug, this, "Database version mismatch, trying to upgrade it.", ex);
				using (SqlCeEngine engine = new SqlCeEngine(_conn.ConnectionString))
				{
					engine.Upgrade();
				}
				this._conn.Open();
			}
		}

		public override void RenewConnection()
		{
			if (this._conn != null)
			{
				switch (this._conn.State)
				{
					case ConnectionState.Closed:
						break;

					default:
						// Any state other than Closed is closed and disposed before the
						// replacement is created.
						this._conn.Close();
						this._conn.Dispose();
						break;
				}
			}
			this._conn = new SqlCeConnection(_connectionString);
			this._conn.Open();
		}
		#endregion

		#region Overrides and internal methods
		protected static void AddCmdParameters(SqlCeCommand cmd, Hashtable parameters)
		{
			// Only byte[], SqlBLOBData and SqlParameterExp values become parameters; values of any
			// other type are passed over.
			foreach (string key in parameters.Keys)
			{
				object curValue = parameters[key];

				SqlCeParameter p = null;

				if (curValue is byte[] || curValue is SqlBLOBData)
				{
					byte[] data = curValue is SqlBLOBData ? ((SqlBLOBData)curValue).BinData : (byte[])curValue;

					// Binary data is sent as VarBinary sized to its length, so 10 bytes give size
					// 10; null data gives size 0 and DBNull.
					p = new SqlCeParameter(key, SqlDbType.VarBinary, data != null ? data.Length : 0, ParameterDirection.Input, false, 0, 0, null, DataRowVersion.Current,
						data != null ? data : (object)DBNull.Value);
				}
				else if (curValue is SqlParameterExp)
				{
					object value = ((SqlParameterExp)curValue).Value;
					if (value == null) value = DBNull.Value;
					p = new SqlCeParameter(key, value);
				}

				if (p != null)
				{
					cmd.Parameters.Add(p);
				}
			}
		}

		protected override IDbTransaction GetNewTransaction()
		{
			// Begins a transaction on the current connection, which must already exist and be
			// open.
			return this._conn.BeginTransaction();
		}

		protected override void CreateSchema()
		{
			this.VerifyConnection();

			IDbCommand cmd = new SqlCeCommand(@"select TABLE_NAME, COLUMN_NAME, DATA_TYPE, NUMERIC_PRECISION, NUMERIC_SCALE, CHARACTER_MAXIMUM_LENGTH, PRIMARY_KEY from INFORMATION_SCHEMA.COLUMNS", this._conn);

			try
			{
				_dbSchema = new DbSchema();
				using (IDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						string tableName = reader["TABLE_NAME"].ToString();
						// Tables and columns whose names start with "__" are skipped, ignoring
						// case.
						if (tableName.StartsWith("__", true, CultureInfo.CurrentCulture))
							continue;

						DbSchemaTable table = _dbSchema[tableName];
						if (table == null)
						{
							// The table is added before its column type is checked, so a table
							// whose columns are all skipped still appears in the schema.
							table = _dbSchema.AddDbTable(tableName);
						}

						string dataTypeName = reader["DATA_TYPE"].ToString();
						if (dataTypeName == null)
							continue;

						// int, smallint and bigint all map to Int64, and float maps to Decimal.
						System.Data.DbType dbType = System.Data.DbType.String;
						switch (dataTypeName)
						{
							case "nchar":
								dbType = System.Data.DbType.String;
								break;
							case "nvarchar":
								dbType = System.Data.DbType.String;
								break;
							case "ntext":
								dbType = System.Data.DbType.String;
								break;
							case "int":
								dbType = System.Data.DbType.Int64;
								break;
							case "decimal":
								dbType = System.Data.DbType.Decimal;
								break;
							case "smallint":
								dbType = System.Data.DbType.Int64;
								break;
							case "bigint":
								dbType = System.Data.DbType.Int64;
								break;
							case "float":
								dbType = System.Data.DbType.Decimal;
								break;
							case "bit":
								dbType = System.Data.DbType.Boolean;
								break;
							case "binary":
								dbType = System.Data.DbType.Binary;
								break;
							case "varbinary":
								dbType = System.Data.DbType.Binary;
								break;
							case "datetime":
								dbType = System.Data.DbType.DateTime;
								break;
							case "uniqueidentifier":
								dbType = System.Data.DbType.Guid;
								break;
							case "image":
								dbType = System.Data.DbType.Binary;
								break;
							default:
								// An unlisted type skips the column; this continue moves on to the
								// next reader row.
								continue;
						}


						// NVarChar stays when the type name matches no SqlDbType member; parsing
						// ignores case, so "nvarchar" gives NVarChar.
						System.Data.SqlDbType sqlDbType = System.Data.SqlDbType.NVarChar;
						try
						{
							sqlDbType = (System.Data.SqlDbType)Enum.Parse(typeof(System.Data.SqlDbType), dataTypeName, true);
						}
						catch (System.Exception)
						{
						}

						string colName = (string)reader["COLUMN_NAME"];

						if (colName.StartsWith("__", true, CultureInfo.CurrentCulture) == false)
						{
							// Only a column named exactly "ID" is left out; the comparison is
							// case-sensitive, so "Id" is kept.
							if (colName.Equals("ID") == false)
							{
								table.Add(colName, dbType, sqlDbType);
							}
						}
					}
				}
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
			}

			// The connection is closed after the schema load, and the next VerifyConnection
			// reopens it.
			this._conn.Close();
		}

		/// <summary>
		///To be used only from within the CommitTransaction method
		/// </summary>
		protected override void CommitStackTopTransaction()
		{
			((SqlCeTransaction)this._transactionStack.Pop()).Commit();
		}

		/// <summary>
		/// To be used only from within the RollbackTransaction method
		/// </summary>
		protected override void RollbackStackTopTransaction()
		{
			//This check is relatively important, as there's exception raised on attempt to rollback when the
			//transaction doesn't exist
			if (this._transactionStack.Count > 0)
			{
				((SqlCeTransaction)this._transactionStack.Pop()).Rollback();
			}
		}

		/// <summary>
		/// Close and Dispose each run in their own catch, so neither failure escapes disposal;
		/// _conn itself is left set.
		/// </summary>
		protected override void ConcreteDispose()
		{
			if (this._conn != null)
			{
				try
				{
					if (this._conn.State != ConnectionState.Closed)
					{
						try
						{
							this._conn.Close();
						}
						catch { }
					}

					try
					{
						this._conn.Dispose();
					}
					catch { }
				}
				catch { }
			}
		}

		/// <summary>
		/// Returns a new unopened connection that is not stored in _conn.
		/// </summary>
		public override IDbConnection CreateConnection(string connectionString)
		{
			return new SqlCeConnection(connectionString);
		}
		#endregion
	}
}
