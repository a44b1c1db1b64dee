/*
 * Reads a document repository's SQL Server or Oracle database over OLE DB. It builds a connection
 * string from CustomOptions, finds the document storage root, and turns provider IDs into file
 * paths so stored content can be copied out. It also runs queries for single property values,
 * rendition versions, email volumes, users, groups and folder size statistics. All queries share
 * one connection that CheckConnection opens lazily; Close drops it and clears the path overrides.
 * Folder statistics are gathered recursively: GetFoldersize runs four measures, and
 * GetSubFolderSize calls GetFoldersize again for each child container, so totals build up over the
 * whole subtree.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Talnelio.Common.EcmExporter;
using com.opentext.api;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    internal class DBDownloader
    {
        /// <summary>
        /// Prefix put before every table name: empty when no schema is set, otherwise the schema
        /// plus a dot, so schema "dbo" turns "KIni" into "dbo.KIni".
        /// </summary>
        private string DbSchemaWithDot;
        /// <summary>
        /// Root that DownloadItem combines with provider data. It comes from
        /// ExternalSharedNetworkStorage when that is set, otherwise from the last DocStorage value
        /// read in Init, and it stays null if neither supplies one.
        /// </summary>
        private string _storageBasePath;
        /// <summary>
        /// The single connection reused by every query method; it is created and reopened on demand
        /// by CheckConnection.
        /// </summary>
        private OleDbConnection _conn;
        private readonly CustomOptions _customOptions;
        private readonly string _connectionString;
        /// <summary>
        /// Provider ID to full file path overrides loaded from configuration. DownloadItem uses a
        /// hit directly and skips the database; paths it resolves from the database are not added
        /// here.
        /// </summary>
        private readonly Dictionary<long, string> _pathes = new Dictionary<long, string>();

        /// <summary>
        /// Opens the connection as part of construction. A null argument throws
        /// ArgumentNullException, and giving neither server instance nor database name throws
        /// ArgumentException. Any failure in Init or Initialize is rethrown as a general exception
        /// whose inner exception holds the cause.
        /// </summary>
        public DBDownloader(CustomOptions customOptions)
        {
            if (customOptions == null)
                throw new ArgumentNullException("customOptions");
            _customOptions = customOptions;
            // Errors thrown by CreateDBConnectionString for a half-filled server and database pair
            // are raised here, outside the try, so they reach the caller without being wrapped.
            _connectionString = CreateDBConnectionString(_customOptions);
            if (string.IsNullOrEmpty(_connectionString))
                throw new ArgumentException("_connectionString");

            try
            {
                // Init sets the schema prefix, opens the connection and fixes the storage root;
                // Initialize then loads the configured provider path overrides.
                Init();
                Initialize();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed connecting to LiveLink DB", ex);
            }
        }

        /// <summary>
        /// Parses the LiveLinkStorageProviders app setting as semicolon-separated "id=path" pairs.
        /// For example "3=D:\a;7=D:\b" maps provider 3 to D:\a and provider 7 to D:\b, and a
        /// repeated id keeps its last path. An empty segment, such as one left by a trailing ';', a
        /// pair without '=' or a non-numeric id makes the parse throw, and that error is wrapped.
        /// </summary>
        private void Initialize()
        {
            try
            {
                string customPath = ConfigurationSettings.AppSettings["LiveLinkStorageProviders"];
                if (!string.IsNullOrEmpty(customPath))
                {
                    foreach (string pair in customPath.Split(';'))
                    {
                        string[] parts = pair.Split('=');
                        long key = long.Parse(parts[0]);
                        _pathes[key] = parts[1];
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to retrieve the path based on providerId ", e);
            }
        }

        /// <summary>
        /// Works out the storage root. A configured external shared storage path wins and no query
        /// is run. Otherwise every KIni row in section 'Livelink.DocStorage' is parsed, and the
        /// last value seen becomes the root.
        /// </summary>
        private void Init()
        {
            // Set before anything else because the KIni query below, and every later query, builds
            // its table names from this prefix.
            DbSchemaWithDot = string.IsNullOrEmpty(_customOptions.DBSchema) ? "" : _customOptions.DBSchema + ".";
            try
            {
                // The connection is opened even when the external storage path makes the database
                // lookup unnecessary, so a bad connection string still fails construction.
                CheckConnection();
                if (!string.IsNullOrEmpty(_customOptions.ExternalSharedNetworkStorage))
                {
                    _storageBasePath = _customOptions.ExternalSharedNetworkStorage;
                    return;
                }

                using (IDbCommand command = new OleDbCommand(string.Format(@"SELECT IniSection, IniValue FROM {0}KIni WHERE IniSection = 'Livelink.DocStorage'", DbSchemaWithDot), _conn))
                {
                    Log.WriteLine(LogLevel.Trace, "LiveLink Exporter", "KiniCommandText: {0}", command.CommandText);
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string data = reader.GetString(1);
                            try
                            {
                                // The stored IniValue text is wrapped in Java stream types so
                                // LLValue.crack can parse it into a value whose elements can be
                                // enumerated.
                                java.io.PushbackInputStream pbis = new java.io.PushbackInputStream(new java.io.StringBufferInputStream(data));
                                LLInputStream stream = new LLInputStream(pbis);
                                var value = LLValue.crack(stream);

                                LLValueEnumeration enumerator = value.enumerateValues();
                                while (enumerator.hasMoreElements())
                                {
                                    // Elements are consumed two at a time, first as a key and then
                                    // as its value; each pair overwrites _storageBasePath, so only
                                    // the final pair's value remains.
                                    string key = enumerator.nextValue().ToString();
                                    string val = enumerator.nextValue().ToString();
                                    _storageBasePath = val;
                                    Log.WriteLine(LogLevel.Trace, "DBDownloader", "Init(): StorageProviders: {0}:'{1}'", key, val);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A parse failure gets three layers of wrapping: this message, the
                                // outer DB retrieval message and the constructor's connection
                                // message.
                                throw new Exception("Failed processing DocStorage information", ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed retrieving DocStorage information from DB", ex);
            }
        }

        /// <summary>
        /// Returns null when both server instance and database name are empty, and throws
        /// ArgumentException naming the missing one when only one is set. The port comes from the
        /// LiveLinkDBPort app setting, or defaults to 1433 for SQL Server and 1521 otherwise. Only
        /// the Oracle descriptor uses it.
        /// </summary>
        private static string CreateDBConnectionString(CustomOptions customOptions)
        {
            StringBuilder builder = new StringBuilder();
            if (string.IsNullOrEmpty(customOptions.DBServerInstance) && string.IsNullOrEmpty(customOptions.DBDatabaseName))
                return null;

            if (string.IsNullOrEmpty(customOptions.DBServerInstance))
                throw new ArgumentException("DBServerInstance");

            if (string.IsNullOrEmpty(customOptions.DBDatabaseName))
                throw new ArgumentException("DBDatabaseName");

            int port;
            if (!int.TryParse(ConfigurationSettings.AppSettings["LiveLinkDBPort"], out port))
                port = customOptions.DBProvider.Equals("Microsoft SQL Server") ? 1433 : 1521;
            // Only the exact text "Microsoft SQL Server" picks this branch; any other provider
            // name, including an unknown one, builds an Oracle descriptor.
            if (customOptions.DBProvider == "Microsoft SQL Server")
            {
                // For SQL Server the database name becomes the Initial Catalog; in the Oracle
                // branch the same option is used as the SID.
                builder.Append(string.Format(@"Provider=SQLOLEDB.1;Data Source={0};Initial Catalog={1};", customOptions.DBServerInstance, customOptions.DBDatabaseName));
                // SQL authentication puts the user name and password into the string; any other
                // authentication type uses Windows integrated security here and OSAuthent=1 for
                // Oracle.
                if (customOptions.DBAuthenticationType == AuthenticationType.SQL)
                    builder.Append(string.Format(@"User Id={0};Password={1};", customOptions.DBUsername, customOptions.DBPassword));
                else
                    builder.Append(@"Integrated Security=SSPI;");
            }
            else
            { // oracle
                // "Oracle OleDB" selects OraOLEDB.Oracle; every other non-SQL Server name falls
                // back to msdaora.1. For example, server "srv", database "orcl" and no port
                // setting give HOST=srv, PORT=1521, SID=orcl.
                string oledbProvider = (customOptions.DBProvider.Equals("Oracle OleDB") ? "OraOLEDB.Oracle" : "msdaora.1");
                builder.Append(string.Format(@"Provider={0};Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST={1})(PORT={2})))(CONNECT_DATA=(SID={3})));", oledbProvider, customOptions.DBServerInstance, port, customOptions.DBDatabaseName));
                if (customOptions.DBAuthenticationType == AuthenticationType.SQL)
                    builder.Append(string.Format(@"User Id={0};Password={1};", customOptions.DBUsername, customOptions.DBPassword));
                else
                    builder.Append(@"OSAuthent=1;");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Runs the caller's query as given and converts the first column of the first row to the
        /// requested type. It returns null when there are no rows or when conversion fails, which
        /// is logged at Trace level. A type outside the four cases matches nothing, so every row is
        /// read and null is returned. Connection and query errors reach the caller.
        /// </summary>
        public object GetCustomPropertyFromDB(string query, PropertyType type, string logName)
        {
            try
            {
                CheckConnection();
                using (IDbCommand command = new OleDbCommand(query, _conn))
                {
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            object val = reader[0];
                            try
                            {
                                switch (type)
                                {
                                    case PropertyType.DateOnly:
                                        // A DBNull value cannot be converted to a date, boolean or
                                        // integer, so it lands in the catch and gives null.
                                        // LongText returns the raw value, which may be
                                        // DBNull.Value.
                                        return Convert.ToDateTime(val);
                                    case PropertyType.Boolean:
                                        return Convert.ToBoolean(val);
                                    case PropertyType.LongText:
                                        return val;
                                    case PropertyType.Integer:
                                        return Convert.ToInt32(val);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(LogLevel.Trace, logName, "Unable to cast property value \"" + (val ?? string.Empty) + "\" to given data type \"" + type.ToString() + "\". Query:\"" + query + "\".", ex);
                                return null;
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates the connection on first use or after Close has dropped it, and opens it whenever
        /// its state is not Open.
        /// </summary>
        private void CheckConnection()
        {
            if (_conn == null)
                _conn = new OleDbConnection(_connectionString);
            if (_conn.State != ConnectionState.Open)
                _conn.Open();
        }

        /// <summary>
        /// Resolves the storage path for a provider ID and copies that file to filename. A
        /// configured override is used first; otherwise the ProviderData rows for the ID are read,
        /// and the last row decides the path. A missing row gives an ArgumentException, which is
        /// thrown outside the lookup try and so is not wrapped.
        /// </summary>
        public void DownloadItem(int providerId, string filename)
        {
            string path;
            if (!_pathes.TryGetValue(providerId, out path))
            {
                try
                {
                    CheckConnection();

                    using (IDbCommand command = new OleDbCommand(string.Format("SELECT providerType, providerData FROM {0}ProviderData WHERE providerID = {1}", DbSchemaWithDot, providerId), _conn))
                    {
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string storageType = reader.GetString(0);
                                string providerData = reader.GetString(1);

                                Log.WriteLine(LogLevel.Fine, "DBDownloader", "#Diagnostic: DBDownloader.DownloadItem(): Got providerData: '{0}' for filename: '{1}' with provider id: '{2}' and ProviderType: '{3}'", providerData, filename, providerId, storageType);
                                // Needs at least one character before '<' and captures the text
                                // between the quotes after 'providerInfo'=. For example
                                // "x<'providerInfo'='12/345'>" yields "12/345". When there is no
                                // match the whole providerData string is used as the relative
                                // path.
                                Match m = Regex.Match(providerData, ".+<.*'providerInfo'='(?<providerInfo>[^']+?)'.*>?");
                                if (m.Success)
                                {
                                    Log.WriteLine(LogLevel.Fine, "DBDownloader", "#Diagnostic: DBDownloader.DownloadItem(): Sucessfully parsed the ProviderInfo: '{0}' from ProviderData: '{1}'", m.Groups["providerInfo"].Value, providerId);
                                    providerData = m.Groups["providerInfo"].Value;
                                }
                                // Path.Combine returns the second part alone when it is an
                                // absolute path, so rooted provider data ignores the storage root.
                                path = Path.Combine(_storageBasePath, providerData);
                                Log.WriteLine(LogLevel.Fine, "LiveLink Exporter", "#Diagnostic: DBDownloader.DownloadItem(): Got path: '{0}' for filename: '{1}' with provider id: '{2}'", path, filename, providerId);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Fine, "LiveLink Exporter", "#Diagnostic: DBDownloader.DownloadItem(): Error occured in getting the path to provider data for filename: '{0}' using provider id: '{1}'", filename, providerId, ex);
                    throw new Exception("Failed retrieving path based of providerId " + providerId, ex);
                }
            }
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("Path was not found based on providerId " + providerId);

            try
            {
                // File.Copy is called without overwrite, so an existing target file fails the
                // copy; that failure is logged and wrapped with both paths.
                File.Copy(path, filename);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Fine, "LiveLink Exporter", "Failed to copy file from {0} to {1}", path, filename, ex);
                throw new Exception(string.Format("Failed copying file from '{0}' to '{1}", path, filename), ex);
            }

        }

        /// <summary>
        /// Returns one array per 'ESIGNEDDOCUMENT' version row of the document, ordered by Version
        /// ascending. Each array holds values in the order of fields; for example fields {"a","b"}
        /// produce "SELECT a,b ...". On error the problem is logged at Info level and any rows
        /// already read are still returned.
        /// </summary>
        public List<object[]> GetRenditionVersions(int docId, string[] fields)
        {
            List<object[]> list = new List<object[]>();
            string query = string.Format("SELECT {0} FROM {1}dversdata WHERE docid={2} AND vertype='ESIGNEDDOCUMENT' ORDER BY Version ASC", string.Join(",", fields), DbSchemaWithDot, docId);
            try
            {
                CheckConnection();
                using (IDbCommand command = new OleDbCommand(query, _conn))
                {
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            object[] vals = new object[fields.Length];
                            reader.GetValues(vals);
                            list.Add(vals);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Info, "LiveLink Exporter", "DBDownloader.GetRenditionVersions(): ", "Error in getting rendition version attributes for query '{0}'", query, e);
            }
            return list;
        }

        public DataTable GetAllActiveEmailVolume()
        {
            DataTable activeEmailVolumeTable = new DataTable();
            // Formatted twice: the inner Format puts the schema prefix into both table names, and
            // the outer one fills the appended "{0}" with 750, giving "... and subType = 750".
            // Only owners whose KUAF row has Type 0, SpaceID 0 and Deleted 0 are included.
            string query = string.Format(string.Format(@"SELECT Name, SubType, DataId, OwnerId, VersionNum from {0}Webnodes WHERE userid in (select distinct a.id from {0}KUAF a where a.Type=0 and a.SpaceID=0 and a.Deleted=0) and  subType = ", DbSchemaWithDot) + "{0}", 750);
            try
            {
                CheckConnection();
                using (OleDbCommand query_cmd = new OleDbCommand(query, _conn))
                {
                    OleDbDataAdapter dataAdapter = new OleDbDataAdapter(query_cmd);
                    dataAdapter.Fill(activeEmailVolumeTable);
                    Log.WriteLine(LogLevel.Info, "LiveLink Exporter", "Found '{0}' number of Email Volumes.", activeEmailVolumeTable.Rows.Count);
                }
                return activeEmailVolumeTable;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Closes and drops the connection so the next query opens a new one through
        /// CheckConnection. The path overrides are cleared and are not reloaded, so later
        /// DownloadItem calls look every provider up in the database.
        /// </summary>
        public void Close()
        {
            if (_conn != null)
            {
                if (_conn.State != ConnectionState.Closed)
                    _conn.Close();
                _conn = null;
            }
            _pathes.Clear();
        }

        /// <summary>
        /// Adds four measures for one folder id to analysisReport. Each helper logs its own
        /// failures at Warning level and returns, so one failed measure does not stop the others.
        /// GetSubFolderSize calls back into this method for each child container, so one call
        /// covers the whole subtree.
        /// </summary>
        public void GetFoldersize(string id, AnalysisReport analysisReport)
        {
            try
            {
                GetDocumentSizeWithoutVersion(id, analysisReport);
                GetSubFolderSize(id, analysisReport);
                GetDocumentSizeWithVersion(id, analysisReport);
                GetDataItemSize(id, analysisReport);
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error while analyzing this folder", e);
            }
        }

        /// <summary>
        /// Sums datasize and counts items of subtype 144 whose parent is the folder, or whose owner
        /// is the folder with a parent other than -1. Only the version row matching VersionNum is
        /// joined, so each item counts once. A non-numeric id fails long.Parse and is logged;
        /// nothing is added.
        /// </summary>
        public void GetDocumentSizeWithoutVersion(string i, AnalysisReport analysisReport)
        {

            try
            {
                long folderId = long.Parse(i);
                string cmdText = @"SELECT sum(datasize),count(Dataid) FROM " + DbSchemaWithDot + "Dtree JOIN " + DbSchemaWithDot + "DVersData ON dataid = docid WHERE (parentid = " + folderId + " OR (OwnerID=" + folderId + " AND parentId!=-1))  AND subtype = 144 AND VersionNum = Version";

                string valueOfDataSize = "", valueOfCount = "";
                CheckConnection();

                using (IDbCommand command = new OleDbCommand(cmdText, _conn))
                {
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            valueOfDataSize = reader.GetValue(0).ToString();
                            valueOfCount = reader.GetValue(1).ToString();

                            // SUM over no rows gives NULL, which ToString turns into an empty
                            // string, so the size is skipped while a count of 0 still adds
                            // nothing.
                            if (!string.IsNullOrEmpty(valueOfDataSize))
                                analysisReport.SizeWithOutVersion += Convert.ToInt64(valueOfDataSize);
                            if (!string.IsNullOrEmpty(valueOfCount))
                                analysisReport.ItemCountWithoutVersion += Convert.ToDouble(valueOfCount);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error Getting Document Size Without Version count ", e);
            }

        }

        /// <summary>
        /// Selects child containers of subtypes 0, 136, 202, 204, 207 and 215 with the same
        /// parent-or-owner rule. Each one adds to FolderCount and is then measured through
        /// GetFoldersize. With the flag false, the query runs but nothing is counted or visited.
        /// </summary>
        public void GetSubFolderSize(string i, AnalysisReport analysisReport, bool iterateiterateRecursively = true) // false -1, means it will not iterate based on parent id in the folder
        {
            try
            {
                long folderId = long.Parse(i);
                string cmdText = @"SELECT  DataId FROM " + DbSchemaWithDot + "Dtree WHERE (ParentId=" + folderId + " OR (OwnerID=" + folderId + " AND parentId!=-1)) AND (subtype = 0 OR subtype = 136 OR subtype=202 OR subtype=204 OR subtype=207 OR subtype=215)";
                List<string> childFolders_dataId = new List<string>();

                CheckConnection();

                using (IDbCommand command = new OleDbCommand(cmdText, _conn))
                {
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        if (iterateiterateRecursively == true)
                        {
                            while (reader.Read())
                            {
                                childFolders_dataId.Add(reader.GetValue(0).ToString());
                                if (childFolders_dataId != null)
                                    analysisReport.FolderCount++;
                            }

                            reader.Close();

                            // Recursion starts only after the reader is closed, because nested
                            // queries share the same connection.
                            foreach (string d in childFolders_dataId)
                            {
                                GetFoldersize(d, analysisReport);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error reading root folder information  ", e);
            }

        }

        /// <summary>
        /// Same selection as GetDocumentSizeWithoutVersion but without the current-version filter,
        /// so every version row counts. For example, a document with three 10-byte versions adds 30
        /// and 3 here but 10 and 1 in the without-version measure.
        /// </summary>
        public void GetDocumentSizeWithVersion(string i, AnalysisReport analysisReport)
        {
            try
            {
                long folderId = long.Parse(i);
                string cmdText = @"SELECT sum(datasize),count(Dataid) FROM " + DbSchemaWithDot + "Dtree JOIN " + DbSchemaWithDot + "DVersData ON dataid = docid WHERE (parentid = " + folderId + " OR (OwnerID=" + folderId + " AND parentId!=-1))AND subtype = 144";
                string dataSize = "", count = "";

                CheckConnection();

                using (IDbCommand command = new OleDbCommand(cmdText, _conn))
                {
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            dataSize = reader.GetValue(0).ToString();
                            count = reader.GetValue(1).ToString();

                            if (!string.IsNullOrEmpty(dataSize))
                                analysisReport.SizeWithVersion += Convert.ToInt64(dataSize);
                            if (!string.IsNullOrEmpty(count))
                                analysisReport.ItemCountWithVersion += Convert.ToDouble(count);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error reading document size with version ", e);
            }

        }

        /// <summary>
        /// Counts children, by the same parent-or-owner rule, whose subtype is not in the excluded
        /// list and whose Name is not null, since count(Name) skips nulls. The total is added to
        /// DataItemCount.
        /// </summary>
        public void GetDataItemSize(string i, AnalysisReport analysisReport)
        {
            try
            {
                long folderId = long.Parse(i);
                string cmdText = "select count(Name) from " + DbSchemaWithDot + "DTree where (parentId= " + folderId + " OR (OwnerID=" + folderId + " AND parentId!=-1)) AND (subtype != 144 AND subtype != 136 AND subtype !=0 AND subtype !=30275 AND subtype != 137 AND subtype != 148 AND subtype !=161 AND subtype !=400 AND subtype !=223 AND subtype !=218 AND subtype != 230 AND subtype != 128 ANd subtype != 335 AND subtype != 207 AND subtype!=215 AND subtype !=202  AND subtype !=201  AND subtype != 204) ";

                CheckConnection();
                using (IDbCommand command = new OleDbCommand(cmdText, _conn))
                {
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string count = reader.GetValue(0).ToString();
                            if (!string.IsNullOrEmpty(count))
                                analysisReport.DataItemCount += Convert.ToDouble(count);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, this, "Warning: Error reading data item ", e);
            }

        }

        /// <summary>
        /// Reads users that are not deleted (KUAF Type 0). Each user gets the record ID, the Name
        /// column and a display name built from first and last name. On error the failure is logged
        /// at Info level and the users read so far are returned.
        /// </summary>
        public List<SecurityEntity> GetAllUsers()
        {

            List<SecurityEntity> users = new List<SecurityEntity>();
            try
            {
                string cmdText = "Select  FirstName, LastName, MailAddress, OwnerID, GroupID, Name, ID  from  "
                                    + DbSchemaWithDot + "KUAF Where type=0 AND Deleted=0";

                string recId, firstName, lastName, mail, groupID, defGroup, ownerID;
                CheckConnection();
                using (IDbCommand command = new OleDbCommand(cmdText, _conn))
                {
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {

                            firstName = reader.GetValue(0).ToString();
                            lastName = reader.GetValue(1).ToString();
                            mail = reader.GetValue(2).ToString();
                            ownerID = reader.GetValue(3).ToString();
                            groupID = reader.GetValue(4).ToString();
                            defGroup = reader.GetValue(5).ToString();
                            recId = reader.GetValue(6).ToString();
                            // DBNull columns become empty strings, so first name "A" with no last
                            // name gives "A " and then "A" after Trim; with neither name set the
                            // result is empty.
                            string determinedName = string.Format("{0} {1}", (string.IsNullOrEmpty(firstName) ? "" : firstName), (string.IsNullOrEmpty(lastName) ? "" : lastName)).Trim();
                            // Constructor arguments in order: record ID, the Name column (held in
                            // defGroup), display name, mail address.
                            EcmExporter.User user = new EcmExporter.User(recId.ToString(), defGroup, determinedName, mail);

                            users.Add(user);
                        }
                    }
                }
            }
            catch (Exception)
            {
                Log.WriteLine(LogLevel.Info, "", "Failed to get users)");
            }

            return users;
        }

        /// <summary>
        /// Reads groups that are not deleted (KUAF Type 1) and builds each one from its ID and Name
        /// with an empty third argument. On error the failure is logged at Info level and the
        /// groups read so far are returned.
        /// </summary>
        public List<SecurityEntity> GetAllGroups()
        {
            List<SecurityEntity> entities = new List<SecurityEntity>();
            try
            {
                string cmdText = "Select ID,OwnerID,Name from  "
                                  + DbSchemaWithDot + "KUAF WHere Type=1 AND Deleted=0";

                string id, ownerId, name;
                CheckConnection();
                using (IDbCommand command = new OleDbCommand(cmdText, _conn))
                {
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            id = reader.GetValue(0).ToString();
                            ownerId = reader.GetValue(1).ToString();
                            name = reader.GetValue(2).ToString();

                            EcmExporter.Group group = new EcmExporter.Group(id.ToString(), name, "");

                            entities.Add(group);
                        }
                    }
                }
            }
            catch (Exception)
            {
                Log.WriteLine(LogLevel.Info, "", "Failed to get groups)");
            }

            return entities;
        }
    }
}
