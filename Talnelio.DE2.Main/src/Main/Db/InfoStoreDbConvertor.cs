/*
 * Upgrades a project database file in place. The constructor opens the file and, if it is in an
 * older SQL Server Compact format, upgrades it into the original path and keeps a backup. The
 * class also reads and writes the 'dbversion' row of the Version table and runs the data
 * conversions. ConvertDbToCurrentVersion backs up the file, then enters a chain of
 * ConvertVersion26_x steps at the one matching the stored version. Each step does its own changes
 * and, on success, calls the next, so entering at 26.1 runs 26.1 through 26.4. All steps share the
 * _dbBoundary opened in the constructor, some also opening OleDb connections from its connection
 * string, and failures are logged and returned as false.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.XmlStore;

namespace Talnelio.DE2.Main.Db
{
    public class InfoStoreDbConvertor : IDisposable
    {
        public const string HandleSeparatorKey = @"HandleSeperator";
        public const string HandleInvalidValKey = @"HandleInvalidVal";
        public const string HandleInvalidDefaultValKey = @"HandleInvalidDefaultVal";

        /// <summary>
        /// WriteDbVersion stores VersionDataValue under this key, and NeedToConvert parses the
        /// value as a number, so it must stay a plain decimal string.
        /// </summary>
        private const string VersionDataKey = "dbversion";
        private const string VersionDataValue = "2.8";

        protected bool _disposed;
        protected string _fileName;

        private readonly DbBoundary _dbBoundary;

        public InfoStoreDbConvertor(string fileName)
        {
            _fileName = fileName;
            // The back-end type is read from the file header once, so the retry after an upgrade
            // opens the file with the same type.
            DbBoundaryUtils.BackEndDbType dbType = DbBoundaryUtils.GetDbTypeFromFileHeader(_fileName);
            try
            {
                _dbBoundary = DbBoundaryUtils.GetDbBoundary(_fileName, InfoProjectHelper.GetDbPassword(), dbType);
            }
            catch (SqlCeInvalidDatabaseFormatException)
            {
                string backupFilename = _fileName + ".SQLCE30.bak";
                // Picks a free backup name: for "p.tde" it tries "p.tde.SQLCE30.bak", then
                // "p.tde.SQLCE30 (1).bak", "(2)" and so on until no file exists, so earlier
                // backups are never overwritten.
                if (File.Exists(backupFilename))
                {
                    int i = 1;
                    do
                    {
                        backupFilename = string.Format("{0}.SQLCE30 ({1}).bak", _fileName, i++);
                    } while (File.Exists(backupFilename));
                }
                // The copy must exist before the original is deleted, because the upgrade writes a
                // new database at the freed original path.
                File.Copy(_fileName, backupFilename);
                File.Delete(_fileName);
                // The source connection points at the backup; max database size and temp file max
                // size are given in megabytes.
                SqlCeEngine engine = new SqlCeEngine(string.Format("Data Source=\"{0}\"{1}{2};max database size=4091;temp file max size=4091", backupFilename,
                                                                   string.Format(";password='{0}'",
                                                                                 InfoProjectHelper.GetDbPassword()),
                                                                   ";mode=Read Write"));
                engine.Upgrade(string.Format("Data Source=\"{0}\"{1}{2};max database size=4091;temp file max size=4091", _fileName,
                                             string.Format(";password='{0}'", InfoProjectHelper.GetDbPassword()),
                                             ";mode=Read Write"));
                // Reopens the upgraded file at its original path with the type detected earlier.
                _dbBoundary = DbBoundaryUtils.GetDbBoundary(_fileName, InfoProjectHelper.GetDbPassword(), dbType);
            }
            Log.SetSeparateLogFile("DbConvertor", "DbConvertor");
        }

        /// <summary>
        /// Deletes every 'dbversion' row and inserts a single row holding VersionDataValue inside
        /// one boundary transaction, then closes the boundary connection. Delete then insert leaves
        /// exactly one row even if several existed.
        /// </summary>
        public void WriteDbVersion()
        {
            Log.WriteLine(LogLevel.FLOW, this, "Start writing DB Version {0}", VersionDataValue);
            _dbBoundary.BeginTransaction();
            DbSchemaTable versionTable = _dbBoundary.DbSchema[@"Version"];
            DbSchemaColumn dataKeyColumn = versionTable[@"DataKey"];
            DbSchemaColumn dataValueColumn = versionTable[@"DataValue"];
            string query = string.Format(@"SELECT * FROM {0} WHERE {0}.{1} = @dataKey", versionTable, dataKeyColumn);
            using (IDbCommand selectCommand = _dbBoundary.CreateDataCommand(query))
            {
                selectCommand.Parameters.Add(_dbBoundary.CreateDataParameter(dataKeyColumn, @"@dataKey", VersionDataKey));
                using (IDataReader reader = selectCommand.ExecuteReader())
                {
                    using (DataTable table = _dbBoundary.ConvertReaderToDataTable(reader))
                    {
                        // The rows are already copied into table, so closing the reader frees the
                        // connection for the delete and insert below.
                        reader.Close();
                        if (table.Rows.Count > 0)
                        {
                            query = string.Format("DELETE FROM {0} WHERE {0}.{1} = @dataKey", versionTable, dataKeyColumn);
                            using (IDbCommand deleteCommand = _dbBoundary.CreateDataCommand(query))
                            {
                                deleteCommand.Parameters.Add(_dbBoundary.CreateDataParameter(dataKeyColumn, @"@dataKey",
                                                                                             VersionDataKey));
                                deleteCommand.ExecuteNonQuery();
                            }
                        }
                        query = String.Format("INSERT INTO {0} ({1}, {2}) VALUES ( @dataKey, @dataValue )", versionTable,
                                               dataKeyColumn, dataValueColumn);
                        using (IDbCommand updateCommand = _dbBoundary.CreateDataCommand(query))
                        {
                            updateCommand.Parameters.Add(_dbBoundary.CreateDataParameter(dataKeyColumn, @"@dataKey", VersionDataKey));
                            updateCommand.Parameters.Add(_dbBoundary.CreateDataParameter(dataValueColumn, @"@dataValue", VersionDataValue));
                            updateCommand.ExecuteNonQuery();
                        }
                        // Commit is reached only when both the delete and the insert succeeded.
                        _dbBoundary.CommitTransaction();
                        _dbBoundary.CloseConnection();
                        Log.WriteLine(LogLevel.FLOW, this, "End writing DB Version {0}", VersionDataValue);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the highest value stored under 'dbversion', or 0.0 when no such row exists.
        /// Values are parsed with invariant culture, so "26.1" reads as 26.1 on any system locale;
        /// a non-numeric value throws FormatException to the caller.
        /// </summary>
        public double GetDbVersion()
        {
            DbSchemaTable versionTable = _dbBoundary.DbSchema[@"Version"];
            DbSchemaColumn dataKeyColumn = versionTable[@"DataKey"];
            DbSchemaColumn dataValueColumn = versionTable[@"DataValue"];

            string query = string.Format(@"SELECT * FROM {0} WHERE {0}.{1} = @dataKey", versionTable, dataKeyColumn);

            double maxVersion = 0.0;
            using (IDbCommand selectCommand = _dbBoundary.CreateDataCommand(query))
            {
                selectCommand.Parameters.Add(_dbBoundary.CreateDataParameter(dataKeyColumn, @"@dataKey", VersionDataKey));
                using (IDataReader reader = selectCommand.ExecuteReader())
                {
                    using (DataTable table = _dbBoundary.ConvertReaderToDataTable(reader))
                    {
                        reader.Close();
                        foreach (DataRow row in table.Rows)
                        {
                            double tempversion =
                                double.Parse(row[dataValueColumn.ColumnName].ToString(), CultureInfo.InvariantCulture);
                            if (tempversion > maxVersion)
                            {
                                maxVersion = tempversion;
                            }
                        }
                        _dbBoundary.CloseConnection();
                    }
                }
            }

            return maxVersion;
        }

        /// <summary>
        /// Returns false when any SPS2003File row has deploysourceinfostore equal to infoStoreName,
        /// and true when none do. A null name is sent as an empty string, so it matches rows
        /// holding an empty value.
        /// </summary>
        public bool CanConvertToCurrentVersion(string infoStoreName)
        {
            OleDbCommand CommParams = new OleDbCommand("select count(*) from SPS2003File where deploysourceinfostore = ?");
            CommParams.Parameters.AddWithValue("@infoStoreName", (object)infoStoreName ?? string.Empty);
            CommParams.Connection = new OleDbConnection(_dbBoundary.ConnectionString);
            CommParams.Connection.Open();
            int rows = (int)CommParams.ExecuteScalar();
            CommParams.Connection.Close();

            if (rows > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the project file to a backup beside it, then picks the entry step by the exact
        /// stored version. Version 26.0 and any value not listed return false without converting;
        /// 26.1 to 26.4 enter the chain at their own step and run every later one.
        /// </summary>
        public bool ConvertDbToCurrentVersion(double dbVersion)
        {
            string backupProjectFileName = _fileName;
            // Swaps the text after the last dot: "proj.tde" with version 26.1 gives extension
            // "tde" and becomes "proj.PreConvert26_1.bak.tde". The copy overwrites an earlier
            // backup made for the same version.
            string extension = backupProjectFileName.Substring(backupProjectFileName.LastIndexOf('.') + 1);
            backupProjectFileName = backupProjectFileName.Replace(extension, string.Format("PreConvert{0}.bak.tde", dbVersion.ToString().Replace('.', '_')));
            File.Copy(_fileName, backupProjectFileName, true);

            bool succeeded = false;
            if (dbVersion == 26.0)
            {
                succeeded = false;
            }
            else if (dbVersion == 26.1)
            {
                succeeded = ConvertVersion26_1();
            }
            else if (dbVersion == 26.2)
            {
                succeeded = ConvertVersion26_2();
            }
            else if (dbVersion == 26.3)
            {
                succeeded = ConvertVersion26_3();
            }
            else if (dbVersion == 26.4)
            {
                succeeded = ConvertVersion26_4();
            }

            return succeeded;
        }

        /// <summary>
        /// Rewrites XmlRoot extra data, then continues to 26.2 and down the chain only if that
        /// succeeded. Any exception escaping the chain is logged and turned into false.
        /// </summary>
        protected bool ConvertVersion26_1()
        {
            try
            {
                bool succeeded = ConvertVersion26_1XmlRootFolders();
                if (succeeded)
                {
                    succeeded = ConvertVersion26_2();
                }
                return succeeded;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.ERROR, this, "Failed converting project to v.26.0 (DB version 26.1). project file: {0}", _fileName, ex);
                return false;
            }
        }

        /// <summary>
        /// Replaces the binary ExtraData of each XmlRoot row with a serialized
        /// XmlRootFolderExtraDataNew that carries the old connection, download flag and
        /// credentials. An empty XmlRoot table counts as success, and a failure outside per-row
        /// deserialization logs and returns false.
        /// </summary>
        protected bool ConvertVersion26_1XmlRootFolders()
        {
            OleDbConnection connection = null;
            try
            {
                //
                // open data base connection
                //
                connection = new OleDbConnection(_dbBoundary.ConnectionString);
                connection.Open();

                //
                // Get all XmlRootfolders
                //
                DbSchemaTable xmlRootTable = _dbBoundary.DbSchema[@"XmlRoot"];
                DbSchemaColumn idColumn = xmlRootTable[@"ID"];
                DbSchemaColumn extraDataColumn = xmlRootTable[@"ExtraData"];

                SqlSelectStatement select = new SqlSelectStatement(new DbSchemaColumn[] { idColumn, extraDataColumn }, xmlRootTable);
                DataSet dataset = _dbBoundary.Query(select);
                if (dataset.Tables[0].Rows.Count == 0)
                {
                    return true;
                }
                foreach (DataRow row in dataset.Tables[0].Rows)
                {
                    int id = int.Parse(row[0].ToString());
                    object extraData = row[1];
                    // Only binary values are converted; rows whose ExtraData is null or DBNull are
                    // left as they are.
                    if (extraData != null && extraData != DBNull.Value && extraData is byte[])
                    {
                        // Created before deserializing, so a row whose old data fails to
                        // deserialize, or is not an XmlRootFolderExtraData, is still written back
                        // with default field values.
                        XmlRootFolderExtraDataNew newData = new XmlRootFolderExtraDataNew();
                        //
                        // Deserialize the extra data
                        //
                        try
                        {
                            XmlRootFolderExtraData oldData = Utils.DeserializeBinary(extraData as byte[]) as XmlRootFolderExtraData;
                            if (oldData != null)
                            {
                                newData.Connection = oldData.Connection;
                                newData.FullDownload = oldData.FullDownload;
                                newData.Password = oldData.Password;
                                newData.Username = oldData.Username;
                                newData.CustomOptionsData = @"";
                            }
                        }
                        catch (Exception ex)
                        {
                            // A deserialization error is only logged, and the row is still
                            // updated, rather than failing the whole step.
                            Log.WriteLine(this, "Errors in conversion of extra Data", ex);
                        }

                        //
                        // serialize new data and update DB
                        //
                        var serializedData = Utils.SerializeBinary(newData);
                        // Each row is updated by ID on its own without a transaction, so rows
                        // updated before a later failure stay updated.
                        string query = string.Format(@"UPDATE {0} SET {1} = @extraData WHERE {0}.{2} = @id", xmlRootTable, extraDataColumn, idColumn);
                        using (IDbCommand deleteCommand = _dbBoundary.CreateDataCommand(query))
                        {
                            deleteCommand.Parameters.Add(_dbBoundary.CreateDataParameter(extraDataColumn, @"@extraData", serializedData));
                            deleteCommand.Parameters.Add(_dbBoundary.CreateDataParameter(idColumn, @"@id", id));
                            deleteCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.ERROR, this, "Failed converting project to v.26.0 (DB version 26.1). project file: {0}", _fileName, ex);
                return false;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            return true;
        }


        /// <summary>
        /// Converts every ExtraData column to XML, then runs the 26.3 step only if that succeeded.
        /// </summary>
        protected bool ConvertVersion26_2()
        {
            try
            {
                //
                // Version 26.0:
                // 1) Convert data in ExtraData fields to XML
                //
                bool succeeded = ConvertVersion26_2ExtraData();
                if (succeeded)
                {
                    succeeded = ConvertVersion26_3();
                }
                return succeeded;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.ERROR, this, "Failed converting project to v.26.0 (DB version 26.1). project file: {0}", _fileName, ex);
                return false;
            }
        }

        /// <summary>
        /// Inside one boundary transaction, visits each schema table that has both ID and ExtraData
        /// columns and rewrites every binary ExtraData value as the UTF-8 bytes of its XML
        /// serialization. Any failure rolls back all tables changed so far and returns false, so
        /// the step is all or nothing.
        /// </summary>
        protected bool ConvertVersion26_2ExtraData()
        {
            OleDbConnection connection = null;
            _dbBoundary.BeginTransaction();
            try
            {
                //
                // open data base connection
                //
                connection = new OleDbConnection(_dbBoundary.ConnectionString);
                connection.Open();

                //
                // foreach of the tables that has an extra data column
                //
                foreach (DbSchemaTable table in _dbBoundary.DbSchema.Tables)
                {
                    DbSchemaColumn idColumn = table[@"ID"];
                    DbSchemaColumn extraDataColumn = table[@"ExtraData"];

                    if (extraDataColumn != null && idColumn != null)
                    {
                        //
                        // get all rows 
                        //
                        SqlSelectStatement select = new SqlSelectStatement(new DbSchemaColumn[] { idColumn, extraDataColumn }, table);
                        // Loads only ID and ExtraData, so row[1] is ExtraData; changed rows are
                        // written back by UpdateChanges after the row loop.
                        DataSet dataset = _dbBoundary.Query(select, true);
                        if (dataset.Tables[0].Rows.Count == 0)
                        {
                            continue;
                        }

                        //
                        // go over each row, check if it has ExtraData that needs to be converted to XML, and do so
                        //
                        foreach (DataRow row in dataset.Tables[0].Rows)
                        {
                            object extraData = row[1];
                            if (extraData != DBNull.Value && extraData is byte[])
                            {
                                object deserializedData;
                                try
                                {
                                    //
                                    // try to deserialize the extra data. if this is possible it means this has yet to be updated
                                    // if it cannot be deserialized and is already XML, we will
                                    // skip to the next row
                                    //

                                    deserializedData = Utils.DeserializeBinary(extraData as byte[]);
                                }
                                catch
                                {
                                    // A value that fails binary deserialization counts as already
                                    // converted only when, read as UTF-8, it starts with this XML
                                    // declaration; this lets a rerun skip rows an earlier run
                                    // converted. Any other failure is rethrown and rolls back the
                                    // whole step.
                                    if (extraData is byte[])
                                    {
                                        if (Encoding.UTF8.GetString((byte[])extraData).StartsWith(@"<?xml version=""1.0"" encoding=""utf-16""?>"))
                                        {
                                            continue;
                                        }
                                    }
                                    throw;
                                }
                                // Converted XML is stored as UTF-8 bytes, which is how the check
                                // above reads it back.
                                row[1] = Encoding.UTF8.GetBytes(Utils.SerializeToXml(deserializedData));
                            }
                        }
                        // Writes this table's modified rows back inside the open transaction.
                        _dbBoundary.UpdateChanges(dataset);
                    }
                }
                _dbBoundary.CommitTransaction();
            }
            catch (Exception ex)
            {
                _dbBoundary.RollbackTransaction();
                Log.WriteLine(LogLevel.ERROR, this, "Failed converting project to v.26.0 (DB version 26.2). project file: {0}", _fileName, ex);
                return false;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Rewrites ModifySPS2003PropertySetCommand parameters, then runs 26.4 only if that
        /// succeeded.
        /// </summary>
        protected bool ConvertVersion26_3()
        {
            try
            {
                bool succeeded = ConvertVersion26_3_ModifyPropertySetCommands();
                if (succeeded)
                {
                    succeeded = ConvertVersion26_4();
                }
                return succeeded;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.ERROR, this, "Failed converting project to v.26.4 (DB version 26.3). project file: {0}", _fileName, ex);
                return false;
            }
        }

        /// <summary>
        /// For each ModifySPS2003PropertySetCommand, reads its parameters and maps each old
        /// property name to the ID of the matching property type in the folder's children property
        /// set. It then replaces the parameters with folder ID, section ID and the new IDs. No
        /// transaction spans commands, so commands rewritten before a failure stay rewritten; a
        /// failure logs and returns false.
        /// </summary>
        protected bool ConvertVersion26_3_ModifyPropertySetCommands()
        {
            OleDbConnection connection = null;
            try
            {
                connection = new OleDbConnection(_dbBoundary.ConnectionString);
                OleDbCommand command = new OleDbCommand(String.Format(@"select * from Commands where Type = 'ModifySPS2003PropertySetCommand'"), connection);
                DataTable commandDatatable = new DataTable();
                OleDbDataAdapter adapter = new OleDbDataAdapter(command);
                // The adapter opens and closes the connection itself around Fill, so the
                // connection stays closed until the writes below.
                adapter.Fill(commandDatatable);
                DataTable commandParamsDatatable = new DataTable();
                DataTable identifierDatatable = new DataTable();
                
                foreach (DataRow row in commandDatatable.Rows)
                {
                    // The shared tables are cleared before each fill; otherwise rows of the
                    // previous command would come first and shift the positional reads.
                    commandParamsDatatable.Clear();
                    ArrayList queries = new ArrayList();
                    ArrayList oldIdentifiers = new ArrayList();
                    ArrayList newIdentifiers = new ArrayList();
                   
                    object id = row["ID"];
                    OleDbCommand commandParamsCommand = new OleDbCommand(@"select * from CommandParameters where commandID = ?", connection);
                    commandParamsCommand.Parameters.AddWithValue("@commandID", id);
                    OleDbDataAdapter commandParamsAdapter = new OleDbDataAdapter(commandParamsCommand);
                    commandParamsAdapter.Fill(commandParamsDatatable);

                    // Parameters are read by position: row 0 is the folder ID, row 1 the section
                    // ID, and from row 2 every fourth row is a property name. With 10 rows, rows 2
                    // and 6 are taken, giving two names; fewer than two rows throws and fails the
                    // step.
                    string folderID = commandParamsDatatable.Rows[0]["Val"].ToString();
                    string sectionID = commandParamsDatatable.Rows[1]["Val"].ToString();
                    for (int i = 2; i < commandParamsDatatable.Rows.Count; i += 4)
                    {
                        oldIdentifiers.Add(commandParamsDatatable.Rows[i]["Val"].ToString());
                    }

                    OleDbCommand folderCommand = new OleDbCommand(@"select * from TargetSPS2003List where FolderID = ?", connection);
                    folderCommand.Parameters.AddWithValue("@folderID", (object)folderID ?? string.Empty);
                    OleDbDataAdapter identifierAdapter = new OleDbDataAdapter(folderCommand);
                    identifierDatatable.Clear();
                    identifierAdapter.Fill(identifierDatatable);
                    // Takes the children property set from the first list row of the folder; a
                    // folder with no row throws and fails the step.
                    object propSetID = identifierDatatable.Rows[0]["ChildrenPropertySet"];

                    foreach (string oldIdentifer in oldIdentifiers)
                    {
                       // Each name is looked up in that property set and replaced by the first
                       // match's ID; a name with no match throws.
                       identifierDatatable.Clear();
                       OleDbCommand identifierCommand = new OleDbCommand("select * from TargetSPS2003FilePropertyType where PropertySetID = ? and Name = ? ", connection);
                       identifierCommand.Parameters.AddWithValue("@propertySetID", propSetID);
                       identifierCommand.Parameters.AddWithValue("@name", (object)oldIdentifer ?? string.Empty);
                       OleDbDataAdapter newIdentifierAdapter = new OleDbDataAdapter(identifierCommand);
                       newIdentifierAdapter.Fill(identifierDatatable);
                       newIdentifiers.Add(identifierDatatable.Rows[0]["ID"].ToString());
                    }

                    // The delete and inserts are only built here and run after every lookup for
                    // this command succeeded, so a failed lookup leaves that command's old
                    // parameters in place.
                    OleDbCommand deleteParamsCommand = new OleDbCommand("delete * from CommandParameters where CommandID=?", connection);
                    deleteParamsCommand.Parameters.AddWithValue("@commandID", id);
                    queries.Add(deleteParamsCommand);
                    // New layout: Seq 0 holds the folder ID, Seq 1 the section ID, then one row
                    // per new ID from Seq 2 upward, so two names give Seq 2 and 3.
                    queries.Add(CreateCommandParameterInsert(connection, id, "0", folderID));
                    queries.Add(CreateCommandParameterInsert(connection, id, "1", sectionID));
                    int parameterSequence = 2;
                    foreach (string ui in newIdentifiers)
                    {
                        queries.Add(CreateCommandParameterInsert(connection, id, string.Format("'{0}'", parameterSequence), ui));
                        parameterSequence++;
                    }

                    connection.Open();
                    foreach (object query in queries)
                    {
                        ((OleDbCommand)query).ExecuteNonQuery();
                    }
                    connection.Close();
                }


            }catch (Exception ex){
                Log.WriteLine(LogLevel.ERROR, this, "Failed converting project to v.26.0 (DB version 26.2). project file: {0}", _fileName, ex);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Builds an insert for one CommandParameters row without running it. The sequence text
        /// goes straight into the SQL, so callers pass a literal such as "0" or "'2'". Command ID
        /// and value are positional OleDb parameters, and a null value is sent as an empty string.
        /// </summary>
        private static OleDbCommand CreateCommandParameterInsert(OleDbConnection connection, object commandID, string sequence, string value)
        {
            OleDbCommand insertCommand = new OleDbCommand(string.Format("insert into CommandParameters (CommandID, Seq, Val) values (?, {0}, ?)", sequence), connection);
            insertCommand.Parameters.AddWithValue("@commandID", commandID);
            insertCommand.Parameters.AddWithValue("@val", (object)value ?? string.Empty);
            return insertCommand;
        }

        /// <summary>
        /// Last step of the chain; its result becomes the result of every earlier step.
        /// </summary>
        protected bool ConvertVersion26_4()
        {
            try
            {
                return ConvertVersion26_4_UpdateInfoStoresList();
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.ERROR, this, "Failed converting project to v.26.5 (DB version 26.4). project file: {0}", _fileName, ex);
                return false;
            }
        }

        /// <summary>
        /// Adds a TargetInfoStore row to Version and changes a SourceInfoStore row from
        /// SPS2003InfoStore to SPS2007InfoStore. The insert has no existence check, so each run
        /// adds a row.
        /// </summary>
        protected bool ConvertVersion26_4_UpdateInfoStoresList()
        {
            OleDbConnection connection = null;

            try
            {
                connection = new OleDbConnection(_dbBoundary.ConnectionString);
                connection.Open();

                var cmd = new OleDbCommand("INSERT INTO Version (DataKey, DataValue) VALUES ('TargetInfoStore', 'SPS2007InfoStore')", connection);
                cmd.ExecuteNonQuery();
                // Matches only the old source value, so a project whose source is already
                // something else is left unchanged.
                cmd = new OleDbCommand("UPDATE Version SET DataKey='SourceInfoStore', DataValue='SPS2007InfoStore' WHERE DataKey='SourceInfoStore' AND DataValue='SPS2003InfoStore';", connection);
                cmd.ExecuteNonQuery();

                connection.Close();

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.ERROR, this, "Failed converting project to v.26.5 (DB version 26.4). project file: {0}", _fileName, ex);
                return false;
            }
        }

        /// <summary>
        /// True when the given version is below VersionDataValue: 2.5 gives true, while 2.8 or
        /// higher gives false. Parsing with en-US keeps the "2.8" constant readable whatever the
        /// system culture is.
        /// </summary>
        public bool NeedToConvert(double version)
        {
            var cultureInfo = new CultureInfo("en-US");
            if (double.Parse(VersionDataValue, cultureInfo) > version)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the whole Version table into a DataKey to DataValue Hashtable, or returns null
        /// when the schema has no Version table. A repeated DataKey makes Hashtable.Add throw
        /// ArgumentException.
        /// </summary>
        protected Hashtable GetVersionData()
        {
            DbSchemaTable versionTable = _dbBoundary.DbSchema[@"Version"];
            if (versionTable == null)
            {
                return null;
            }
            Hashtable versionData = new Hashtable();
            SqlSelectStatement select = new SqlSelectStatement(versionTable);
            DataSet dataset = _dbBoundary.Query(select);
            foreach (DataRow row in dataset.Tables[0].Rows)
            {
                versionData.Add(row["DataKey"], row["DataValue"]);
            }
            dataset.Dispose();
            return versionData;
        }

        /// <summary>
        /// Handles columns PropertyValue1 to PropertyValue10 of filePropertyTableName. For each
        /// value whose property type in propertyTypeTableName is MultipleChoice and which contains
        /// ';', it replaces every ';' with the braced token literal. The connection must already be
        /// open.
        /// </summary>
        protected static void HandleStringSeparatorInTable(string filePropertyTableName, string propertyTypeTableName, OleDbConnection connection)
        {
            // {0} is the column number 1 to 10, pairing PropertyValueN with propertytypeidN.
            string baseQuery = @"SELECT  p.ID,PropertyValue{0} FROM " + filePropertyTableName + " p , " + propertyTypeTableName + @" AS t WHERE t.ID = propertytypeid{0}  AND t.Type = 'MultipleChoice' AND PropertyValue{0}  Like ('%;%')";
            string updateQuery = @"UPDATE " + filePropertyTableName + @" SET PropertyValue{0} = '{1}' WHERE ID = {2}";


            ArrayList queries = new ArrayList();
            OleDbCommand selectCommand = new OleDbCommand();
            selectCommand.Connection = connection;

            // Updates are only collected while reading and run after every reader is closed, so no
            // update uses the connection while a reader is still open on it.
            for (int i = 1; i <= 10; i++)
            {
                string version = i.ToString();
                selectCommand.CommandText = string.Format(baseQuery, version, "{cf538766-e845-4b9c-9214-00a8d2824b99}");
                OleDbDataReader reader = selectCommand.ExecuteReader();
                while (reader.Read())
                {
                    // Single quotes are doubled because the value is placed inside a quoted SQL
                    // literal: "O'Neil;x" becomes 'O''Neil{token}x'.
                    queries.Add(String.Format(updateQuery, version, reader.GetValue(1).ToString().Replace("'", "''").Replace(";", "{cf538766-e845-4b9c-9214-00a8d2824b99}"), reader.GetValue(0)));
                }
                reader.Close();
            }

            foreach (string query in queries)
            {
                selectCommand.CommandText = query;
                selectCommand.ExecuteNonQuery();
            }
            selectCommand.Dispose();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes _dbBoundary on the first call only; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _dbBoundary.Dispose();
                _disposed = true;
            }
        }
        #endregion
    }
}
