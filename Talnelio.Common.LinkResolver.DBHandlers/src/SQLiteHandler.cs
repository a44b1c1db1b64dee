/*
 * Stores and queries link-resolver data in one SQLite database: source-to-target url mappings,
 * deployment item rows, incremental migration rows and dashboard records. Construction checks that
 * the database opens, creates absent tables, brings indices in line with
 * DBHandlerUtils.AdditionalIndexList and loads external-to-internal url pairs from the
 * alternateAccessMappings config section into _urlZoneMappings. Each operation opens its own
 * connection through GetConnection, takes the query builder cached per EcmType in
 * _dictEcmTypeToQueryBuilder (created on first use), copies the builder's query text and
 * parameters into a command and runs it. Mapping lookups run a second query when the first finds
 * nothing: a differently flagged where clause for EcmType.LiveLink and EcmType.ContentServer, or a
 * zone-rewritten url for the SPS and FileShare types, whose results are then rewritten into the
 * caller's zone.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder;
using Talnelio.Common.LinkResolver.DBHandlers.Utils;
using Talnelio.Common.SPS2007LinkResolver;
using Talnelio.Common.SPS2007LinkResolverService;
using Talnelio.LinkResolver.Common;
using Talnelio.LinkResolver.Common.DataAccess;
using Talnelio.LinkResolver.Common.HelperClasses;
using Talnelio.LinkResolver.Common.Logging;
using Talnelio.LinkResolver.Common.Models;

namespace Talnelio.Common.LinkResolver.DBHandlers
{
    /// <summary>
    /// SQLite implementation of Link resolver storage handler
    /// </summary>
    public class SQLiteHandler : IDBHandler
    {
        /// <summary>
        /// Connection string which points to the database
        /// </summary>
        private string _connectionString;

        /// <summary>
        /// Dictionary containing the external url to internal url mappings for 
        /// faster look up.
        /// </summary>
        private readonly Dictionary<Uri, Uri> _urlZoneMappings = new Dictionary<Uri, Uri>();

        /// <summary>
        /// Dictionary with key as EcmType and value as Query Builder.This is used to
        /// cache the query builder for each EcmType.
        /// </summary>
        private readonly Dictionary<EcmType, Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder>
            _dictEcmTypeToQueryBuilder =
                new Dictionary<EcmType, Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public SQLiteHandler()
            : this("Redirector.db3")
        {
        }

        /// <summary>
        /// Parameterized constructor specifying the connection string.
        /// </summary>
        /// <param name="connectionString">Connection string of the DB</param>
        public SQLiteHandler(string connectionString)
        {
            Log.LogData(LogLevel.Trace, "Initializing the SQLite connection with default setting.");

            // The argument is only a database name or path, such as "Redirector.db3" from the
            // default constructor; ConnectionStringUtils turns it into the full SQLite connection
            // string. Every later GetConnection call reuses this stored value, so it must be set
            // before anything else in the constructor touches the database.
            this._connectionString = ConnectionStringUtils.GetSQLiteConnectionString(connectionString);

            try
            {
                // Opening and at once disposing a connection makes an unreachable or unopenable
                // database file fail here, inside the constructor, rather than on the first real
                // query. The failure is then reported through the wrapping exception below.
                using (GetConnection())
                {
                }

                // Tables are checked before indices, because an index whose table does not yet
                // exist cannot be created and would only be logged as an error in AddIndices. The
                // bool returned by the table check is not looked at here, so a false result does
                // not stop construction.
                this.CheckAndCreateAdditionalTableLists();
                this.CheckAndCreateAdditionalIndex();
            }
            catch (Exception ex)
            {
                // The log entry carries the full computed connection string, which helps tell a
                // wrong path from a locked or damaged file.
                Log.LogError(
                    ex,
                    "Failed to initialize/open connection with connection string '{0}'",
                    this._connectionString);
                // Any failure while opening or updating the schema aborts construction; the
                // underlying error is kept as InnerException of this generic Exception, so callers
                // that need the SQLite error code must look one level down.
                throw new Exception("Failed to initialize/open connection.", ex);
            }

            // This is a separate try from the schema step: a broken or unreadable
            // alternateAccessMappings section is only logged, and the handler still works with an
            // empty or partly filled _urlZoneMappings. With no mappings, the zone-rewriting branch
            // in GetRegisteredItem is simply skipped.
            try
            {
                // The section is expected to be a NameValueCollection; when it is absent from the
                // configuration or is of another type, the `as` cast yields null and no mappings
                // are loaded at all.
                var alternateAccessMappings =
                    ConfigurationManager.GetSection("alternateAccessMappings") as System.Collections.Specialized.NameValueCollection;
                if (alternateAccessMappings != null)
                {
                    foreach (var key in alternateAccessMappings.Keys)
                    {
                        string value = key.ToString();
                        // The per-entry try means that one unparsable pair is logged and skipped
                        // while the remaining pairs are still loaded.
                        try
                        {
                            // Both sides are trimmed and parsed as absolute Uris; a relative or
                            // malformed value throws here and lands in the per-entry catch.
                            Uri externalUrl = new Uri(value.Trim());
                            Uri internalUrl = new Uri(alternateAccessMappings[value].Trim());
                            // Indexer assignment instead of Add: two keys that parse to equal Uris
                            // (Uri equality ignores host case) do not throw; the later pair simply
                            // replaces the earlier one.
                            _urlZoneMappings[externalUrl] = internalUrl;
                            Log.LogData(
                                LogLevel.Trace,
                                "Read mappings External url = '{0}' and Internal url = '{1}'",
                                externalUrl,
                                internalUrl);
                        }
                        catch (Exception e)
                        {
                            Log.LogError(
                                e,
                                "Failed to read entry External url '{0}' and Internal url '{1}' of alternateAccessMappings section.",
                                value,
                                alternateAccessMappings[value]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError(
                    ex,
                    "Failed to read values from AlternateAccessMappings section.",
                    ex);
            }
        }

        /// <summary>
        /// Helper function to get a SQLite Connection.
        /// </summary>
        /// <returns>SQLite Connection instance</returns>
        private SQLiteConnection GetConnection()
        {
            // Each call creates and opens a new connection that belongs to the caller, and every
            // caller in this class disposes it through using or a finally block. Open throws when
            // the file cannot be opened, which is how the constructor's probe detects a bad
            // database.
            var connection = new SQLiteConnection(this._connectionString);

            connection.Open();

            return connection;
        }

        /// <summary>
        /// Check if child tables needed for incremental migration, New deployment logic and Dashboard, Persists 
        /// </summary>
        private bool CheckAndCreateAdditionalTableLists()
        {
            // Table names are read from sqlite_master first, then each name in the three
            // DBHandlerUtils lists is looked up in them and created through AddTable when absent.
            var tableNames = new List<string>();
            string selectQuery = "SELECT name FROM sqlite_master WHERE type='table'";
            using (var con = GetConnection())
            {
                using (var command = con.CreateCommand())
                {
                    command.CommandText = selectQuery;
                    // The three creation loops run while this reader over sqlite_master is still
                    // open on con; AddTable opens its own second connection for each CREATE TABLE.
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tableNames.Add(reader.GetString(0));
                        }

                        foreach (string table in DBHandlerUtils.IncrementalMigrationTableList)
                        {
                            // The comparison ignores case because SQLite identifiers are
                            // case-insensitive, so a table stored as "listinfo" counts as present
                            // for the name "ListInfo" and is not created a second time.
                            if (tableNames.FindIndex(x => x.Equals(table, StringComparison.OrdinalIgnoreCase)) < 0)
                            {
                                // The first table that AddTable cannot create returns false at
                                // once; the rest of this list and both later lists are then not
                                // checked in this run.
                                if (AddTable(table) == false)
                                {
                                    return false;
                                }
                            }
                        }

                        // Same check for the tables used by the deployment-info methods such as
                        // RegisterItemToLrsDB and RetrieveListItemsForDeployment.
                        foreach (string table in DBHandlerUtils.NewDeploymentLogicTableList)
                        {
                            if (tableNames.FindIndex(x => x.Equals(table, StringComparison.OrdinalIgnoreCase)) < 0)
                            {
                                if (AddTable(table) == false)
                                {
                                    return false;
                                }
                            }
                        }

                        // Same check for the dashboard tables written by
                        // RegisterRecentlyOpenedProject and RegisterCommitDetails.
                        foreach (string table in DBHandlerUtils.DashboardDetailsTableList)
                        {
                            if (tableNames.FindIndex(x => x.Equals(table, StringComparison.OrdinalIgnoreCase)) < 0)
                            {
                                if (AddTable(table) == false)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            // Reached only when every listed table already existed or was created without error.
            return true;
        }

        private bool AddTable(string tablename)
        {
            // Maps a known table name, compared case-insensitively, to a fixed CREATE TABLE
            // statement. A name with no branch here leaves query empty and returns false, so a
            // table name added to one of the DBHandlerUtils lists without a matching branch stops
            // the constructor's table check at that name.
            string query = string.Empty;
            if (string.Compare(tablename, "IncrementalItemInfo", true) == 0)
            {
                // Every column is TEXT; CreatedDate is filled from a DateTime by the incremental
                // insert methods, so its stored form depends on the provider's date conversion.
                query = "CREATE TABLE IncrementalItemInfo (ListID TEXT, WebUrl TEXT, ListUrl TEXT, ItemID TEXT, UniqueProp TEXT, UniquePropVal TEXT, CreatedDate TEXT)";
            }
            else if(string.Compare(tablename,"ListInfo",true)==0)
            {
                // UniqueProp defaults to null, so an insert that names only ListID and WebURL
                // still produces a complete row.
                query = "CREATE TABLE ListInfo (ListID TEXT,WebURL TEXT,UniqueProp TEXT DEFAULT (null) )";
            }

            else if (string.Compare(tablename, "DeploymentListItemInfo", true) == 0)
            {
              // The declared types "bit" and "DateTime" are not native SQLite types; by SQLite's
              // affinity rules both columns get NUMERIC affinity, which lets the removal queries
              // below compare IsLeafItem with 1 and 0.
              query = "CREATE TABLE DeploymentListItemInfo(TargetParentGuid TEXT,EcmType TEXT,SourceUrl TEXT,TargetUrl TEXT,TargetParentUrl TEXT,IsLeafItem bit,TargetItemID TEXT, TargetItemUniqueID TEXT,TargetItemName TEXT, TargetItemPropertyValue TEXT, CreatedDate DateTime)";
            }
            else if (string.Compare(tablename, "RecentProjects", true) == 0)
            {
                // Columns are nullable except ProjectName, which has no explicit null marker but
                // also no NOT NULL constraint, so SQLite accepts null there as well.
                query = "CREATE TABLE RecentProjects(ProjectId TEXT null,ProjectName TEXT , ProjectPath TEXT null, OpenedAt  TEXT null ,MachineName  TEXT null)";
            }
            else if (string.Compare(tablename, "CommitDetails", true) == 0)
            {
                // CommitDetails is the only table here with a key: CommitId is assigned
                // automatically on insert, and GetCommitDetails appends it to each dictionary key
                // so that rows with equal project and times stay distinct.
                query = "CREATE TABLE CommitDetails(CommitId INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT , ProjectName TEXT ,ToolUsed TEXT null ,SourceECM TEXT ,TargetECM TEXT ,StartAt  TEXT null, EndAt  TEXT null, Size TEXT null, CommitedUser TEXT null,AverageMetadata TEXT null, SuccessItem TEXT null,FailedItemCount  TEXT null, ItemCount  TEXT null, FolderCount  TEXT null , FailedFolderCount  TEXT null, ItemCountWithUniquePermission  TEXT null, ItemCountWithInheritedPermission  TEXT null,  CreatedPropertyCount TEXT, UpdatedPropertyCount TEXT)";
            }
            // Unknown table name: nothing is executed and the caller sees false.
            if (String.IsNullOrEmpty(query))
            {
                return false;
            }
            // Any exception from opening the connection or running CREATE TABLE, for example
            // because the table already exists, is turned into false instead of being thrown.
            try
            {
                using (var con = GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        command.CommandText = query;
                        command.ExecuteNonQuery();
                        return true;
                    }
                }
            }
            catch
            { return false; }
        }

        /// <summary>
        /// Checks if there any non existing outdated indices in the database and removes them.
        /// Also checks if there any new index to add
        /// </summary>
        private bool CheckAndCreateAdditionalIndex()
        {
            // The filter `sql IS NOT NULL` leaves out indices that SQLite creates on its own for
            // PRIMARY KEY and UNIQUE constraints, since their sql column is NULL; such indices are
            // therefore never dropped below.
            var currentDbIndices = new List<string>();

            using (var con = this.GetConnection())
            {
                using (var command = con.CreateCommand())
                {
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'index' AND sql IS NOT NULL";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            currentDbIndices.Add(reader.GetString(0));
                        }
                    }
                }
            }

            // Set arithmetic with default, case-sensitive string equality. Example: the database
            // holds {A, B} and AdditionalIndexList is {B, C}; indicesToBeRemoved = {A},
            // existingIndices = {B}, indicesToBeAdded = {C}. Any explicitly created index not
            // named in the list is dropped, whoever created it.
            var indicesToBeRemoved = currentDbIndices.Except(DBHandlerUtils.AdditionalIndexList);
            var existingIndices = currentDbIndices.Except(indicesToBeRemoved);
            var indicesToBeAdded = DBHandlerUtils.AdditionalIndexList.Except(existingIndices);

            // Removal runs before addition; failures of single indices are logged inside the two
            // helpers, which is why this method returns true in every case that does not throw
            // from the read above.
            this.RemoveIndices(indicesToBeRemoved);
            this.AddIndices(indicesToBeAdded);

            return true;
        }

        /// <summary>
        /// Removes the indices passed as parameter
        /// </summary>
        /// <param name="indices">indices to be removed</param>
        private void RemoveIndices(IEnumerable<string> indices)
        {
            // The argument is a deferred LINQ query over in-memory lists, so Any and Count each
            // re-evaluate it; both return at once without opening a connection when there is
            // nothing to drop.
            if (!indices.Any())
            {
                return;
            }

            int total = indices.Count();
            Log.LogData(LogLevel.Trace, "Removing non used indices. Total indices={0}", total);
            using (var con = this.GetConnection())
            {
                using (var command = con.CreateCommand())
                {
                    // The counter only feeds the progress text of the log entries; it advances
                    // after a successful drop.
                    int i = 1;
                    foreach (string name in indices)
                    {
                        // One command object is reused for every DROP; a failing drop is logged
                        // and the loop goes on with the next name.
                        try
                        {
                            Log.LogData(LogLevel.Trace, "Removing index:'{0}' ({1}/{2})", name, i, total);
                            // The index name is placed unquoted into the statement, so only names
                            // that are plain SQLite identifiers can be dropped this way.
                            command.CommandText = "DROP INDEX " + name;
                            command.ExecuteNonQuery();
                            Log.LogData(LogLevel.Trace, "'{0}' index removed", name);
                            i++;
                        }
                        catch (Exception ex)
                        {
                            var message = string.Format("Error while deleting index :{0}", name);
                            Log.LogError(ex, message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add the indices passed as parameter
        /// </summary>
        /// <param name="indices">indices to be added</param>
        private void AddIndices(IEnumerable<string> indices)
        {
            // Same deferred-query handling as in RemoveIndices: nothing to add means no connection
            // is opened.
            if (!indices.Any())
            {
                return;
            }

            int total = indices.Count();
            Log.LogData(LogLevel.Trace, "Add new indices. Total indices={0}", total);
            using (var con = this.GetConnection())
            {
                using (var command = con.CreateCommand())
                {
                    int i = 1;
                    foreach (string name in indices)
                    {
                        try
                        {
                            Log.LogData(LogLevel.Trace, "Adding index:'{0}' ({1}/{2})", name, i, total);
                            // The index name encodes its target: part 1 is the column and part 2
                            // the table. Example: "IX_ColA_TableB" gives "CREATE INDEX
                            // IX_ColA_TableB ON TableB(ColA)". A name with fewer than three parts
                            // throws IndexOutOfRangeException, caught and logged below; parts
                            // after the third are ignored, so column and table names themselves
                            // cannot contain '_'.
                            var indexInfo = name.Split('_');
                            var column = indexInfo[1];
                            var table = indexInfo[2];
                            
                            // Name, table and column are formatted in unquoted, and the index
                            // covers exactly one column.
                            command.CommandText = string.Format("CREATE INDEX {0} ON {1}({2})", name, table, column);
                            command.ExecuteNonQuery();
                            Log.LogData(LogLevel.Trace, "'{0}' index added", name);
                            i++;
                        }
                        catch (Exception ex)
                        {
                            var message = string.Format("Error while creating index :{0}", name);
                            Log.LogError(ex, message);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Return target url(s) from the database for the specified source url and ecm type.
        /// </summary>
        /// <param name="sourceItemId">Source url</param>
        /// <param name="sourceUrlsWhereClause">Where clause used to select target based on source item id and ecm type.
        /// Value is usually generated from the function "BuildWhereClauseForSelect"</param>
        /// <param name="ecmType">EcmType of the request</param>
        /// <returns>Target url(s)</returns>
        private string[] GetRegisteredItem(string sourceItemId, string sourceUrlsWhereClause, EcmType ecmType)
        {
            // Collects one ResponseItem per matching row; the conversion into the returned string
            // array happens only at the end, after the connection has been closed.
            var urlMaps = new List<ResponseItem>();
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                // Builders are cached per EcmType: DBHandlerUtils.GetQueryBuilder runs only on the
                // first request for a type, and later calls reuse the same instance, including
                // whatever parameter state earlier calls left in it.
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }

                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // The select text comes from the builder for the SQLite back end and the
                        // caller's where clause is appended to it verbatim, so the clause must
                        // begin with whatever keyword the builder's text expects next.
                        command.CommandText = qb.GetSelectQuery(BackEndType.SQLite) + sourceUrlsWhereClause;

                        // SelectParameters are the values the cached builder currently holds; they
                        // are bound by name onto the new command.
                        foreach (var parameter in qb.SelectParameters)
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Column 0 is the target id; `as string` turns a non-text value
                                // such as NULL into a null TargetId instead of throwing.
                                var responseItem = new ResponseItem { TargetId = reader.GetValue(0) as string };
                                // Column 1 holds the extra data that private RegisterItem writes
                                // as UTF-8 encoded XML bytes.
                                var extraDataValue = reader.GetValue(1);
                                ExtraData extraObj;
                                try
                                {
                                    // XML is tried first; if the cast to byte[] or the XML parse
                                    // throws, the same value is handed to the binary deserializer,
                                    // receiving null when the value is not a byte array.
                                    extraObj = LinkResolverUtils.DeserializeFromXml(
                                        Encoding.UTF8.GetString((byte[])extraDataValue),
                                        typeof(ExtraData)) as ExtraData;
                                }
                                catch
                                {
                                    extraObj =
                                        LinkResolverUtils.DeserializeBinary(extraDataValue as byte[]) as ExtraData;
                                }

                                // When neither format yields an ExtraData, EntryDateTime keeps its
                                // default value and the row is still returned.
                                if (extraObj != null)
                                {
                                    responseItem.EntryDateTime = extraObj.EntryDateTime;
                                }

                                urlMaps.Add(responseItem);
                            }
                        }
                    }
                }
            }
            catch (SQLiteException ex)
            {
                // SQLite errors are logged and rethrown as a plain Exception carrying the same
                // message; this new exception is not caught again by the general catch below.
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Other errors are logged together with the source id and EcmType, then rethrown
                // unchanged so callers keep the exception type.
                var message = string.Format(
                    "Error occurred while executing the GetRegisteredItem method.Parameters: sourceItemId '{0}', EcmType '{1}'",
                    sourceItemId,
                    ecmType);
                Log.LogError(ex, message);
                throw;
            }

            // Ordering and the conversion from ResponseItem to strings are left to
            // ResponseItemHandler.GetSortedItems, which receives the EntryDateTime values read
            // above.
            return ResponseItemHandler.GetSortedItems(urlMaps);
        }

        /// <summary>
        /// Return target url(s) from the database for the specified source url and ecm type.
        /// </summary>
        /// <param name="sourceItemId">Source url</param>
        /// <param name="ecmType">EcmType of the request</param>
        /// <returns>Target url(s) as an array</returns>
        public string[] GetRegisteredItem(string sourceItemId, EcmType ecmType)
        {
            // A null or empty id returns an empty array without opening a connection.
            if (string.IsNullOrEmpty(sourceItemId))
            {
                return new string[] { };
            }

            string sourceUrlsWhereClause;
            // These two types get a where clause from the separate builder method, first with the
            // flag false; the same method is called again with true when this first lookup finds
            // nothing.
            if (ecmType == EcmType.LiveLink || ecmType == EcmType.ContentServer)
            {
                sourceUrlsWhereClause = DBHandlerUtils.BuildUrlsForWhereInQueryForLL(new List<string>() { sourceItemId }, false);
            }
            else
            {
                sourceUrlsWhereClause = DBHandlerUtils.BuildUrlsForWhereInQuery(new List<string>() { sourceItemId });
            }

            // First lookup with the id exactly as the caller passed it.
            var items = this.GetRegisteredItem(sourceItemId, sourceUrlsWhereClause, ecmType);

            // All fallbacks below run only when the first lookup returned nothing; a non-empty
            // first result is returned unchanged.
            if (items == null || items.Length == 0)
            {
                //LL is case insensitive
                if (ecmType == EcmType.LiveLink || ecmType == EcmType.ContentServer)
                {
                    // Second attempt for the same two types, differing from the first only in the
                    // flag passed to the clause builder.
                    sourceUrlsWhereClause = DBHandlerUtils.BuildUrlsForWhereInQueryForLL(new List<string>() { sourceItemId }, true);
                    items = this.GetRegisteredItem(sourceItemId, sourceUrlsWhereClause, ecmType);
                }
                else if (_urlZoneMappings.Count > 0 &&
                    (ecmType == EcmType.SPS2007 || ecmType == EcmType.SPS2010 || ecmType == EcmType.SPS2013 || ecmType == EcmType.SPS2016 || ecmType == EcmType.SPS2019 || ecmType == EcmType.FileShare)
                    )
                {
                    //SP is case sensitive
                    //1.Check if this an external url. Then try to find its internal counterpart.
                    Uri externalUri;
                    // Only an absolute url has a scheme, host and port that a mapping can match; a
                    // relative id skips the zone fallback and the empty first result is returned.
                    if (Uri.TryCreate(sourceItemId, UriKind.Absolute, out externalUri))
                    {
                        Log.LogData(LogLevel.Trace, "Trying to find the corresponding internal type url using the alternateAccessMappings provided for sourceItemId = {0} ", sourceItemId);
                        // Returns the same url with scheme, host and port taken from the matching
                        // mapping value, or null when no mapping key matches; null leaves items as
                        // the empty first result.
                        string internalUrl = this.GetInternalUrlFromExternalUrl(sourceItemId);
                        Log.LogData(LogLevel.Trace, "The found url of internal zone is '{0}' for the url '{1}' of external type and ecm type = {2}", internalUrl, sourceItemId, ecmType);
                        //2.We got the corresponding internal url now.
                        if (!string.IsNullOrEmpty(internalUrl))
                        {
                            //3. Build the where clause with internal url.
                            sourceUrlsWhereClause = DBHandlerUtils.BuildUrlsForWhereInQuery(new List<string>() { 
                                DBHandlerUtils.UrlDecode(internalUrl) 
                            });
                            //4.Then fetch the corresponding target
                            items = this.GetRegisteredItem(sourceItemId, sourceUrlsWhereClause, ecmType);
                            //5. Then depending on whether the target url points to "internal" type of zone or "external" type of zone find the corresponding 
                            //"external" url type of zone or "internal" type of zone. This is required because in the returned target url we will replace the host
                            //and port as in the current zone. Although we can always return the targe url without checking anything.
                            if (items != null && items.Length > 0)
                            {
                                if (_urlZoneMappings.Count > 0 && items != null && items.Length > 0)
                                {
                                    // Each target found through the internal url is rewritten into
                                    // the zone of the caller's url. Example: the caller used an
                                    // external host and the target was stored with an internal
                                    // host; the target then gets the external scheme, host and
                                    // port.
                                    for (int i = 0; i < items.Length; i++)
                                    {
                                        string targetUrl = items[i];
                                        Log.LogData(LogLevel.Trace, "Trying to reslove the url = '{0}' using alternateAccessMappings ", targetUrl);
                                        try
                                        {
                                            // The caller's sourceItemId, not internalUrl, is
                                            // passed on, so the zone the request arrived in
                                            // decides the zone of the result.
                                            items[i] = this.GetCorrectZoneUrl(sourceItemId, items[i]);
                                            Log.LogData(LogLevel.Trace, "The resolved url based on alternateAccessMappings is '{0}' for the target url '{1}' and  for the source url '{2}'", items[i], targetUrl, sourceItemId);
                                        }
                                        catch (Exception e)
                                        {
                                            // A target that cannot be rewritten becomes null in
                                            // place, so the array keeps its length and callers can
                                            // receive null entries.
                                            items[i] = null;
                                            Log.LogError(e, "Failed to get resolve the url of correct zone type for the url '{0}'", targetUrl);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Log.LogData(LogLevel.Trace, "No target url found even using alternateAccessMappings for the source url '{0}'", internalUrl);
                            }
                        }
                    }
                    else
                    {
                        Log.LogData(LogLevel.Trace, "The source Url '{0}' is not absolute", sourceItemId);
                    }
                }
            }
            // Returns the result of whichever attempt ran last; when no fallback applied, that is
            // the empty result of the first lookup.
            return items;
        }

        /// <summary>
        /// Gets the internal url from the external url as mentioned in the alternateAccessMappings entry.
        /// in the configuration file.
        /// </summary>
        /// <param name="externalUrl">the external type of url</param>
        /// <returns></returns>
        private string GetInternalUrlFromExternalUrl(string externalUrl)
        {
            try
            {
                // With no mappings loaded the method returns null without parsing the url.
                if (_urlZoneMappings.Count > 0)
                {
                    //1.Create a UriBuilder instance assuming the url passed is an external type of zone
                    UriBuilder externalBuilder = new UriBuilder(externalUrl);
                    //2.Iterate all the mappings to see if the passed external url any of the key actually has matching host, port and scheme
                    //if we get any of the matching key in the dictionary then we know this url is "External" type of zone
                    foreach (KeyValuePair<Uri, Uri> mapping in _urlZoneMappings)
                    {
                        if (this.IsBaseUriMatch(mapping.Key, externalBuilder))
                        {
                            //3. We know the url is external, so we want to find the corresponding internal type url.
                            //So we just replace the host, port and scheme with its counterpart value and return it.
                            externalBuilder.Scheme = mapping.Value.Scheme;
                            externalBuilder.Host = mapping.Value.Host;
                            externalBuilder.Port = mapping.Value.Port;
                            return externalBuilder.Uri.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // UriBuilder throws for text it cannot parse; that is logged and the method
                // returns null instead of throwing.
                Log.LogError(e, "Failed to find the internal url type from the url '{0}' of external type", externalUrl);
            }
            return null;
        }

        /// <summary>
        /// Determines whether the specified checkUrl is base uri match with any of the key inside the dictionary of
        /// external to internal url.
        /// </summary>
        /// <param name="checkUrl">The url to check if its an external url or not </param>
        /// <returns>
        ///   <c>true</c> if any of the key matches the checkUrl else return false signifying the
        /// checkUrl is not an "External" type of zone.
        /// </returns>
        private bool ContainsUriInMappingsKey(UriBuilder checkUrl)
        {
            // Linear scan over the keys, so the cost grows with the number of configured pairs;
            // only the base part of the url takes part in the comparison.
            foreach (Uri uri in _urlZoneMappings.Keys)
            {
                if (IsBaseUriMatch(uri, checkUrl))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified checkUrl is base uri match with any of the value inside the dictionary of
        /// external to internal url.
        /// </summary>
        /// <param name="checkUrl">The url to check.</param>
        /// <returns>
        ///   <c>true</c> if any of the value matches the check url else return false signifying the
        /// checkUrl is not an "Internal" type of zone.
        /// </returns>
        private bool ContainsUriInMappingsValue(UriBuilder checkUrl)
        {
            // Same scan over the internal urls; GetCorrectZoneUrl uses it only after the key scan
            // has found nothing.
            foreach (Uri uri in _urlZoneMappings.Values)
            {
                if (IsBaseUriMatch(uri, checkUrl))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified uri has scheme and  host and port property same in the checkUrl.
        ///If yes then we conly that we have found a possible matching url based on whether aleternatemappings is handled or not.
        ///If not found then we can only sure that the specified url is not matching to any value in
        ///altermatemapping section
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="checkUrl">The check URL.</param>
        /// <returns>
        ///   <c>true</c> if the specified URI is base URI match; otherwise, <c>false</c>.
        /// </returns>
        private bool IsBaseUriMatch(Uri uri, UriBuilder checkUrl)
        {
            //compare scheme, host and port.
            if (uri.Scheme == checkUrl.Scheme && String.Compare(uri.Host, checkUrl.Host, true) == 0 && uri.Port == checkUrl.Port)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the list item url that is a correct zone type i.e either internal or external type of zone url.
        /// </summary>
        /// <param name="sourceUrl">The source URL.</param>
        /// <param name="targetUrl">The target URL.</param>
        /// <returns>The target url in correct Zone type, else return the original url</returns>
        private string GetCorrectZoneUrl(string sourceUrl, string targetUrl)
        {
            // The source url is classified as external when its base matches a mapping key,
            // otherwise internal when it matches a mapping value, otherwise None; a base that
            // appears on both sides counts as external because keys are checked first.
            UriBuilder sourceUri = new UriBuilder(sourceUrl);
            UrlZoneType sourceUrlZoneType = UrlZoneType.None;
            if (this.ContainsUriInMappingsKey(sourceUri))
            {
                sourceUrlZoneType = UrlZoneType.ExternalZone;
            }
            else if (ContainsUriInMappingsValue(sourceUri))
            {
                sourceUrlZoneType = UrlZoneType.InternalZone;
            }
            UrlZoneType targetUrlZoneType = UrlZoneType.None;
            // The target is classified the same way, so both urls end up in one of three zone
            // states before any rewrite is chosen.
            UriBuilder targetUri = new UriBuilder(targetUrl);
            if (!string.IsNullOrEmpty(targetUrl))
            {
                if (ContainsUriInMappingsKey(targetUri))
                {
                    targetUrlZoneType = UrlZoneType.ExternalZone;
                }
                else if (ContainsUriInMappingsValue(targetUri))
                {
                    targetUrlZoneType = UrlZoneType.InternalZone;
                }
            }
            // Same zone on both sides, including None for both, needs no rewrite and returns the
            // target unchanged.
            if (sourceUrlZoneType == targetUrlZoneType)
            {
                return targetUrl;
            }

            if (sourceUrlZoneType == UrlZoneType.ExternalZone && targetUrlZoneType == UrlZoneType.InternalZone)
            {
                //External to Internal
                foreach (var mapping in _urlZoneMappings)
                {
                    if (IsBaseUriMatch(mapping.Value, targetUri))
                    {
                        string host = mapping.Key.Host;
                        string scheme = mapping.Key.Scheme;
                        int port = mapping.Key.Port;

                        var returnBuilder = new UriBuilder(targetUrl)
                        {
                            Host = host,
                            Scheme = scheme,
                            Port = port,
                        };

                        return returnBuilder.Uri.ToString();
                    }
                }
            }
            else if (sourceUrlZoneType == UrlZoneType.InternalZone && targetUrlZoneType == UrlZoneType.ExternalZone)
            {
                //Internal to External
                foreach (var mapping in _urlZoneMappings)
                {
                    // Internal source with external target: the mirror case, matching the target
                    // against mapping keys and taking scheme, host and port from the mapped
                    // internal url.
                    if (IsBaseUriMatch(mapping.Key, targetUri))
                    {
                        string host = mapping.Value.Host;
                        string scheme = mapping.Value.Scheme;
                        int port = mapping.Value.Port;

                        var returnBuilder = new UriBuilder(targetUrl)
                        {
                            Host = host,
                            Scheme = scheme,
                            Port = port,
                        };

                        return returnBuilder.Uri.ToString();
                    }
                }
            }
            // Every other combination, such as one side classified None, returns the target as it
            // was passed in.
            return targetUrl;
        }

        /// <summary>
        /// Register a new pair of url(s).Multiple request is processed in the same method for efficiency.
        /// </summary>
        /// <param name="itemUrlsObj">Contains array of the Register url requests.</param>
        /// <param name="errorInRegisterMethod">Contains the exception error message which occurs during the register url request
        /// process.If no error is occured while processing the register url request then it will be null.</param>
        /// <returns>true if the request completes.</returns>
        public bool RegisterItem(object itemUrlsObj, out Exception errorInRegisterMethod)
        {
            // Cleared first so that a successful call reports null; each per-item failure below
            // replaces it, so only the last item error survives.
            errorInRegisterMethod = null;

            try
            {
                // Anything other than a RegisterUrlRequest array fails this cast, and the
                // exception ends in the outermost catch, which wraps it.
                var itemUrls = (RegisterUrlRequest[])itemUrlsObj;
                try
                {
                    using (var con = this.GetConnection())
                    {

                        // One transaction covers the whole batch; private RegisterItem runs its
                        // inserts on trans.Connection, so they all belong to this transaction.
                        SQLiteTransaction transaction = con.BeginTransaction();
                        try
                        {
                            foreach (RegisterUrlRequest item in itemUrls)
                            {
                                // The request's EcmType value is converted per item, so one batch
                                // can hold items for different types and therefore different
                                // cached builders.
                                EcmType ecmType = LinkResolverUtils.TryGetEcmType(item.EcmType);
                                try
                                {
                                    // Items with IsURLMapRegisterRequired false are passed over in
                                    // this transactional path.
                                    if (item.IsURLMapRegisterRequired)
                                    {
                                        this.RegisterItem(ecmType, item.SourceItemId, item.TargetItemId, item.TargetParentId, item.IsLeafItem, transaction);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The failed item is reported to the caller; the other
                                    // items are still committed.
                                    errorInRegisterMethod = ex;
                                }
                            }
                            // Commit runs after the loop even when some items failed, so
                            // successful items persist while errorInRegisterMethod reports the
                            // last failure.
                            transaction.Commit();
                            return true;
                        }
                        catch
                        {
                            // Reached only when something outside the per-item catch throws, such
                            // as the commit itself; after the rollback the exception goes to the
                            // retry path below.
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Retry path: each item is registered through its own connection with no
                    // transaction, so every insert commits separately and an error in one item
                    // does not undo the others.
                    Log.LogError(ex, "Exception occured while trying to register url pair by creating Transactions. Retrying to register without creating transaction");
                    foreach (RegisterUrlRequest item in itemUrls)
                    {
                        try
                        {
                            EcmType ecmType = LinkResolverUtils.TryGetEcmType(item.EcmType);
                            this.RegisterItem(ecmType, item.SourceItemId, item.TargetItemId, item.TargetParentId, item.IsLeafItem, null);
                        }
                        catch (Exception itemException)
                        {
                            errorInRegisterMethod = itemException;
                            // The base exception is checked by type name; only a SQLite Busy error
                            // with exactly this locked-database message is rethrown, which stops
                            // the loop and ends in the outer catch. Any other per-item error is
                            // recorded and the loop continues.
                            if (itemException.GetBaseException().GetType().Name == "SQLiteException")
                            {

                                System.Data.SQLite.SQLiteException sx = (System.Data.SQLite.SQLiteException)itemException.GetBaseException();
                                if (sx.ErrorCode == (int)SQLiteErrorCode.Busy && sx.Message == "The database file is locked\r\ndatabase is locked")
                                    throw;

                            }

                        }
                    }


                }
                // True is returned whenever no exception escapes, even when errorInRegisterMethod
                // has been set, so callers must check the out value to learn about failed items.
                return true;
            }

            catch (Exception ex)
            {
                // Every escaping error is logged once here and wrapped with a fixed message; the
                // cause stays available as InnerException.
                Log.LogError(ex, "Error in RegisterItem method.");
                throw new Exception("Error in RegisterItem method.", ex);

            }
        }

        /// <summary>
        /// Register the url.
        /// </summary>
        /// <param name="ecmType">The ecm type.</param>
        /// <param name="sourceUrl">The source URL.</param>
        /// <param name="targetUrl">The target URL.</param>
        /// <param name="targetParentUrl">The target parent URL.</param>
        /// <param name="isLeafItem">if set to <c>true</c> [is leaf item].</param>
        private void RegisterItem(EcmType ecmType, string sourceUrl, string targetUrl, string targetParentUrl, bool isLeafItem,SQLiteTransaction trans=null)
        {
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                // Same lazy per-EcmType builder cache used by every other method.
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }
                // Each new mapping stores a freshly created ExtraData serialized to XML and
                // encoded as UTF-8 bytes; GetRegisteredItem reads this back to fill EntryDateTime.
                object extradata = Encoding.UTF8.GetBytes(LinkResolverUtils.SerializeToXml(new ExtraData()));
                // BuildQuery loads the values into the cached builder, and GetInsertQuery and
                // InsertParameters below read them back, so these calls must stay in this order on
                // the same builder instance.
                qb.BuildQuery(
                    sourceUrl,
                    targetUrl,
                    targetParentUrl,
                    isLeafItem,
                    extradata);

                 
                // A connection is opened here only without a transaction; the finally below
                // disposes only a connection opened here, never the transaction's connection,
                // which stays with the batch in the public RegisterItem.
                SQLiteConnection con = null;
                if (trans == null)
                    con = GetConnection();
                
                try
                {
                    
                    // With a transaction the command runs on trans.Connection; SQLite transactions
                    // belong to the connection, so the insert takes part in the open batch
                    // transaction.
                    SQLiteConnection localcon = trans == null ? con : trans.Connection;                 
           
                    using (var command = localcon.CreateCommand())
                    {
                        command.CommandText = qb.GetInsertQuery();

                        foreach (var parameter in qb.InsertParameters)
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }

                        // Zero affected rows is only logged as a warning; the call still counts as
                        // successful for the caller.
                        int retVal = command.ExecuteNonQuery();
                        if (retVal <= 0)
                        {
                            Log.LogData(
                                LogLevel.Warning,
                                string.Format(
                                    "Register unsuccessful. Parameters :- SourceUrl: {0}, targetUrl: {1}, targetParentUrl: {2}, isLeafItem: {3}",
                                    sourceUrl,
                                    targetUrl,
                                    targetParentUrl,
                                    isLeafItem));
                        }
                    }
                }
                finally
                {
                    if (con != null)
                    {
                        con.Dispose();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                // A constraint violation is treated as an already registered pair: it is logged at
                // Trace level and swallowed, so duplicates count as success and do not set
                // errorInRegisterMethod in the public RegisterItem.
                if (ex.ErrorCode == (int)SQLiteErrorCode.Constraint)
                {
                    Log.LogData(
                        LogLevel.Trace,
                        string.Format(
                            "Item with parameters:- EcmType:'{0}', SourceUrl:'{1}' and TargetUrl:'{2}' has already been registered. {3}",
                            ecmType,
                            sourceUrl,
                            targetUrl,
                            ex.Message));
                }
                else
                {
                    // Any other SQLite error is logged and rethrown as a plain Exception with the
                    // same message, which the general catch below does not intercept.
                    Log.LogError(ex, ex.Message);
                    throw new Exception(ex.Message, ex);
                }
            }
            catch (Exception ex)
            {
                // Non-SQLite errors are wrapped with the type and both urls so the batch caller
                // can tell which item failed.
                string errormessage = string.Format(
                    "Error in RegisterItem method with parameters: EcmType '{0}', SourceUrl '{1}', TargetUrl '{2}'",
                    ecmType,
                    sourceUrl,
                    targetUrl);
                Log.LogError(ex, errormessage);
                throw new Exception(errormessage, ex);
            }
        }

        /// <summary>
        /// Tries deleting by target urls from DB.
        /// </summary>
        /// <param name="ecmType">ECM type of the item to be deleted.</param>
        /// <param name="targetUrlList">List of target urls to be deleted.</param>
        /// <param name="errorMsg">Error message if return value is false.</param>
        /// <returns>Returns false in case if deletion fails.</returns>

        public bool TryDeleteByTargetUrls(EcmType ecmType, List<string> targetUrlList, string parentOfItemDeleted, ref string errorMsg)
        {
            // Initialised before the try so the catch can log the clause even when an error occurs
            // before it is built.
            var targetWhereClause = string.Empty;
            try
            {
                // The target urls become one IN-list clause that is appended to the builder's
                // delete text; the same clause is reused for the deployment table below.
                targetWhereClause = DBHandlerUtils.BuildUrlsForWhereInQuery(targetUrlList);
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }
                // Only parentOfItemDeleted is passed as real data; the empty source and target and
                // null extra data leave the parent value for DeleteByTargetUrlsParameters to bind.
                qb.BuildQuery(string.Empty, string.Empty, parentOfItemDeleted, false, null);
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        command.CommandText = qb.GetDeleteByTargetUrlsQuery() + targetWhereClause;
                        foreach (var parameter in qb.DeleteByTargetUrlsParameters)
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }
                        // The affected row count is not used; deleting nothing is not reported in
                        // any way.
                        command.ExecuteNonQuery();
                    }
                }
                // Deployment rows with the same target urls are removed next; that method catches
                // and logs its own errors, so a failure there does not reach errorMsg.
                this.TryDeleteDeploymentItemsByTargetUrls(ecmType, targetWhereClause);
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                errorMsg = ex.Message;
                // Every path returns true, so the only failure signal for callers is errorMsg,
                // which is written only in the two catch blocks and otherwise keeps the caller's
                // value.
                return true;
            }
            catch (Exception ex)
            {
                var message = string.Format("Error while Deleting TargetUrls: '{0}'", targetWhereClause);
                Log.LogError(ex, message);
                errorMsg = ex.Message;
                return true;
            }
            return true;
        }

        /// <summary>
        /// To delete items from deployment table by target urls
        /// </summary>
        /// <param name="ecmType">Source ecm type</param>
        /// <param name="itemsToBeDeleted">where clause of the target urls to be deleted</param>
        /// <returns>true if successful deletion</returns>
        [Obsolete("This method will be removed on later version")]
        public bool TryDeleteDeploymentItemsByTargetUrls(EcmType ecmType, string itemsToBeDeleted)
        {            
            // Takes a ready-made where clause rather than urls and appends it to the builder's
            // deployment delete text; no parameters are bound.
            string targetUrlsToBeDeleted = itemsToBeDeleted;
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }
                
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        command.CommandText = qb.DeleteCurrentItemFromDeploymentTable() + targetUrlsToBeDeleted;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                // Returns true on every path, and errors are only logged, so callers get no
                // indication that the deletion failed.
                return true;
            }
            catch (Exception ex)
            {
                var message = string.Format("Error while Deleting TargetUrls: '{0}'", targetUrlsToBeDeleted);
                Log.LogError(ex, message);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Try to Delete items of by parent urls.
        /// </summary>
        /// <param name="ecmType">The ecm type.</param>
        /// <param name="parentUrls">The parent urls.</param>
        /// <param name="errorMsg">The error MSG.</param>
        /// <returns></returns>
        public bool TryDeleteByParentUrls(EcmType ecmType, ICollection<string> parentUrls, ref string errorMsg)
        {
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }

                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // The parent urls go straight into an IN-list clause appended to the
                        // builder's delete text; no parameters are bound on this command.
                        command.CommandText = qb.GetDeleteByParentUrlsQuery() + DBHandlerUtils.BuildUrlsForWhereInQuery(parentUrls);
                        command.ExecuteNonQuery();
                    }
                }
                try
                {                     
                    // Removal of deployment rows for the same parents runs in its own try with an
                    // empty catch; that method sets errorMsg itself when it fails, so errorMsg can
                    // be filled even though this method goes on.
                    this.TryDeleteDeploymentItemsByParentUrls(ecmType, parentUrls, ref errorMsg);
                }
                catch
                {
                    
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                errorMsg = ex.Message;
                // Every path returns true; failure shows only through errorMsg.
                return true;
            }
            catch (Exception ex)
            {
                var message = string.Format("Error while Deleting by ParentUrls: '{0}'", parentUrls);
                Log.LogError(ex, message);
                errorMsg = ex.Message;
                return true;
            }
            return true;
        }


        /// <summary>
        /// To delete items from deployment table by parent urls
        /// </summary>
        /// <param name="ecmType">Source ecm Type</param>
        /// <param name="parentUrls">Parent url list</param>
        /// <param name="errorMsg">Error message if any</param>
        /// <returns> true if successful deletion </returns>
        [Obsolete("This method will be removed on later version")]
        public bool TryDeleteDeploymentItemsByParentUrls(EcmType ecmType, ICollection<string> parentUrls, ref string errorMsg)
        {                     
            try
            {

                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }                
                using (var con = this.GetConnection())
                {
                    // The single delete runs inside an explicit transaction with
                    // command.Transaction set, and the commit happens inside the using block right
                    // after the statement.
                    SQLiteTransaction transaction = con.BeginTransaction();
                    try
                    {
                        using (var command = con.CreateCommand())
                        {
                            command.Transaction = transaction;
                            string entireUrls = DBHandlerUtils.BuildUrlsForWhereInQuery(parentUrls);
                            string queryToExecute = qb.GetDeleteByParetUrlsDeployment() + entireUrls;
                            command.CommandText = queryToExecute;
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                    }
                    catch (Exception)
                    {
                        // On failure the transaction is rolled back and the error rethrown, so the
                        // outer catch logs it, fills errorMsg and still returns true.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                errorMsg = ex.Message;
                return true;
            }
            catch (Exception ex)
            {
                var message = string.Format("Error while Deleting by ParentUrls: '{0}'", parentUrls);
                Log.LogError(ex, message);
                errorMsg = ex.Message;
                return true;
            }
            return true;

        }

        /// <summary>
        /// Select child urls and delete them
        /// </summary>
        /// <param name="ecmType">Source Ecm Type</param>
        /// <param name="entireParentList">List of parents</param>
        /// <param name="errorMsg">Error Messagee</param>
        /// <returns>true if successful deletion </returns>
        [Obsolete("This method will be removed on later version")]
        public bool SelectAndDeleteChildUrls(EcmType ecmType, List<string> entireParentList, ref string errorMsg)
        {
            // Deletes rows for the given parents in chunks of 500 urls per IN clause, collecting
            // each chunk's child containers first, then calls itself with those children. The
            // caller's entireParentList is emptied as a side effect.
            List<string> shortParentList;
            List<string> childList = new List<string>();
            try
            {
                // Example with 1200 parents: chunks of 500, 500 and 200, after which the list is
                // empty and the loop stops.
                if (entireParentList.Count >= 500)
                {
                    shortParentList = entireParentList.GetRange(0, 500);
                }
                else
                {
                    // With fewer than 500 entries shortParentList is the same list object, not a
                    // copy, so the RemoveRange below empties both and the while condition ends the
                    // loop.
                    shortParentList = entireParentList;
                }
                while (shortParentList.Count != 0)
                {
                    string whereClause = DBHandlerUtils.BuildUrlsForWhereInQuery(shortParentList);
                    try
                    {
                        Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                        if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                        {
                            qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                            this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                        }
                        using (var con = this.GetConnection())
                        {
                            using (var command = con.CreateCommand())
                            {
                                // Children are selected before their parents' rows are deleted,
                                // because the child query reads the parent rows that the delete
                                // removes.
                                command.CommandText = qb.GetSelectChildContainersQuery(BackEndType.SQLite) + whereClause;
                                using (var reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // Only non-empty child urls are kept; they become the
                                        // parent list of the next level.
                                        var targetUrl = reader.GetString(0);
                                        if (!string.IsNullOrEmpty(targetUrl))
                                        {
                                            childList.Add(targetUrl);
                                        }
                                    }
                                }
                            }
                        }
                        // Deletes the current chunk's rows; errors there set errorMsg instead of
                        // throwing, because TryDeleteByParentUrls returns true on every path.
                        this.TryDeleteByParentUrls(ecmType, shortParentList, ref errorMsg);
                    }
                    catch (SQLiteException ex)
                    {
                        Log.LogError(ex, ex.Message);
                        // SQLite errors from the child query are logged and rethrown as a plain
                        // Exception, ending the whole recursive removal.
                        throw new Exception(ex.Message, ex);
                    }
                    catch (Exception ex)
                    {
                        var message = string.Format("SelectStatement to find child containers of {0} of ecmtype {1} failed.", whereClause, ecmType);
                        Log.LogError(ex, message);
                        throw;
                    }
                    //clean entireParentList.
                    if (entireParentList.Count >= 500)
                    {
                        // Drops the chunk just handled from the front of the list so the next
                        // chunk starts at index 0.
                        entireParentList.RemoveRange(0, 500);
                    }
                    else
                    {
                        entireParentList.RemoveRange(0, entireParentList.Count);
                    }
                    //Take up to next 500 while removed
                    shortParentList = entireParentList.Count >= 500 ? entireParentList.GetRange(0, 500) : entireParentList;
                }
                //Make sure all the children are removed.
                if (childList.Count != 0)
                {
                    // Recursion goes one level deeper per level of nested containers and stops at
                    // the first level that yields no child containers; the child list is emptied
                    // by the recursive call in the same way.
                    this.SelectAndDeleteChildUrls(ecmType, childList, ref errorMsg);
                }
            }
            catch (Exception ex)
            {
                // Errors from any chunk or deeper level are logged and rethrown here, so a failure
                // partway leaves the chunks and levels already deleted in place.
                Log.LogError(ex, ex.Message);
                throw;
            }
            return true;
        }
        /// <summary>
        /// Perform Bulk Registration by Using BulkRegister dataset And BulkRegister method
        /// </summary>
        /// <param name="dTable">datatable containg items for bulk registration</param>
        /// <param name="ecmType">source and target ecm type</param>
        /// <returns>number of registered items</returns>
        public int PerformBulkRegistration(DataTable dTable, EcmType ecmType)
        {
            throw new NotImplementedException("PerformBulkRegistration() is not implemented");
        }

        /// <summary>
        /// To Remove an item from Deployment Table
        /// </summary>
        /// <param name="listid">Library's guid</param>
        /// <param name="ecmType">Source Ecm Type</param>        
        /// <returns>returns true if removed else false</returns>
        public bool RemoveItemsFromLrsDB(string listid, EcmType ecmType)
        {
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {


                        // The builder builds the delete for the given listid and fills
                        // DeleteDeploymentTableParameters, which are bound right after.
                        command.CommandText = qb.RemoveItemFromDeploymentTable(listid);

                        foreach (var parameter in qb.DeleteDeploymentTableParameters)
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }
                        // True only when at least one row was deleted; an unknown listid gives
                        // false, not an exception.
                        return command.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                var message = string.Format("Error occurred while executing the RemoveItemsFromLrsDB method.Parameters: EcmType '{0}'", ecmType);
                Log.LogError(ex, message);
                throw;
            }
        }

        /// <summary>
        /// To Insert items to Deployment Table through SQLite Transactions.
        /// </summary>
        /// <param name="sourceitemurl">Source Url</param>
        /// <param name="itemurl">item Url</param>
        /// <param name="parenturl">parent Url</param>
        /// <param name="listid">library's id</param>
        /// <param name="ecmType">Source ecm Type</param>
        /// <param name="itemid">item id</param>
        /// <param name="targetitemuniqueid">target data id item id</param>
        /// <param name="isLeaf">Leaf flag</param>
        /// <param name="itemname">item name</param>
        /// <param name="itempropertyvalue">item property value</param>
        /// <param name="createdDate">item created Date</param>
        /// <returns>true if reload is successful else false</returns>
        public bool RegisterItemToLrsDB(string sourceitemurl, string itemurl, string parenturl, string listid, EcmType ecmType, string itemid, string targetitemuniqueid, bool isLeaf, string itemname, string itempropertyvalue, string createdDate, SQLiteTransaction transaction)
        {
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }

                // Same connection pattern as private RegisterItem: a connection of its own only
                // without a transaction, disposed in the finally, while a passed transaction keeps
                // its connection open.
                SQLiteConnection con = null;
                if (transaction == null)
                    con = this.GetConnection();

                try
                {


                    SQLiteConnection localcon = transaction == null ? con : transaction.Connection;

                    using (var command = localcon.CreateCommand())
                    {
                        // The builder receives every value and returns the insert text;
                        // InsertParametersForDeployment then holds the values from this call, so
                        // the two reads must follow each other on the same builder.
                        command.CommandText = qb.InsertItemsInfoDuringReload(parenturl, sourceitemurl, itemurl, listid, itemid, targetitemuniqueid, isLeaf, itemname, itempropertyvalue, createdDate);

                        foreach (var parameter in qb.InsertParametersForDeployment)
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }
                        // True when a row was inserted.
                        return command.ExecuteNonQuery() > 0;
                    }
                }
                finally
                {
                    if (con != null)
                    {
                        con.Dispose();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                // Unlike private RegisterItem, constraint violations are not treated specially
                // here; every SQLite error is logged and rethrown wrapped.
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                var message = string.Format("Error occurred while executing the GetRegisteredItem method.Parameters: EcmType '{0}'", ecmType);
                Log.LogError(ex, message);
                throw;
            }
        }


        /// <summary>
        /// To Insert items to Deployment Table to LRSDB
        /// </summary>
        /// <param name="sourceitemurl">Source Url</param>
        /// <param name="itemurl">item Url</param>
        /// <param name="parenturl">parent Url</param>
        /// <param name="listid">library's id</param>
        /// <param name="ecmType">Source ecm Type</param>
        /// <param name="itemid">item id</param>
        /// <param name="targetitemuniqueid">target data id item id</param>
        /// <param name="isLeaf">Leaf flag</param>
        /// <param name="itemname">item name</param>
        /// <param name="itempropertyvalue">item property value</param>
        /// <param name="createdDate">item created Date</param>
        /// <returns>true if reload is successful else false</returns>
        public bool RegisterItemToLrsDB(string sourceitemurl, string itemurl, string parenturl, string listid, EcmType ecmType, string itemid, string targetitemuniqueid, bool isLeaf, string itemname, string itempropertyvalue, string createdDate)
        {
            // Passes a null transaction, so each call opens, uses and disposes its own connection
            // and commits on its own.
            return (RegisterItemToLrsDB(sourceitemurl, itemurl, parenturl, listid, ecmType, itemid, targetitemuniqueid, isLeaf, itemname, itempropertyvalue, createdDate,null));
        }

        /// <summary>
        /// To Retrieve Items from Deployment Table 
        /// </summary>
        /// <param name="ecmType">Source Ecm Type</param>
        /// <param name="listid">Library's Guid(SPS only)</param>
        /// <param name="parenturl">Library's Site Url</param>
        /// <returns>Returns a dictionary object>which contains key(target url) and value(important values pertaining to new item to be updated ex:uniqueID,uniquePropertyValue</returns>
        public Dictionary<string, string> RetrieveListItemsForDeployment(EcmType ecmType, string listid, string parenturl)
        {
            Dictionary<string, string> requiredItemsForReload = new Dictionary<string, string>();
   
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // The builder makes the select for the given parent url and list id and
                        // fills SelectParametersForDeployment, bound right below.
                        command.CommandText = qb.GetItemsInfoForDeployment(parenturl, listid);
                        foreach (var parameter in qb.SelectParametersForDeployment)
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The dictionary key is column 0 as text; a NULL there converts to
                                // an empty string and that row is skipped by the check below.
                                var Key = reader.GetValue(0).ToString();
                                // Columns 1 to 4 are joined with ";#", e.g. "a;#b;#c;#d"; a NULL
                                // column becomes an empty segment, as in "a;#;#c;#d", so callers
                                // should split on ";#" and expect exactly four parts.
                                var Value = reader.GetValue(1).ToString() + ";#" + reader.GetValue(2).ToString() + ";#" + reader.GetValue(3).ToString() + ";#" + reader.GetValue(4).ToString();
                                if (!string.IsNullOrEmpty(Key))
                                {
                                    // Indexer assignment: when two rows share a key, the later row
                                    // replaces the earlier one instead of throwing.
                                    requiredItemsForReload[Key] = Value;
                                }

                            }
                        }
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                var message = string.Format("Error occurred while executing the GetRegisteredItem method.Parameters: EcmType '{0}'", ecmType);
                Log.LogError(ex, message);
                throw;
            }

            return requiredItemsForReload;
        }

        /// <summary>
        /// To Retrieve a particular item from the DeploymentList Info Table
        /// </summary>
        /// <param name="ecmType">Source Ecm Type</param>
        /// <param name="sourceUrl">Source item URL</param>
        /// <returns>Returns a dictionary object which contains details about the source item</returns>
        public Dictionary<string, string> RetrieveListItemsBySourceUrlForDeployment(EcmType ecmType, string sourceUrl)
        {
            Dictionary<string, string> requiredItemsForReload = new Dictionary<string, string>();

            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // The source url is lowercased with the invariant culture before the
                        // builder sees it; a null sourceUrl throws here and is rethrown by the
                        // general catch.
                        command.CommandText = qb.GetItemsInfoBySourceUrlForDeployment(sourceUrl.ToLowerInvariant());
                        foreach (var parameter in qb.SelectParametersBySourceForDeployment)
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var Key = reader.GetValue(0).ToString();
                                // Six columns, 1 to 6, are joined with ";#", so callers split the
                                // value into exactly six parts, with NULL columns as empty parts.
                                var Value = reader.GetValue(1).ToString() + ";#" + reader.GetValue(2).ToString() + ";#" + reader.GetValue(3).ToString() + ";#" + reader.GetValue(4).ToString() + ";#" + reader.GetValue(5).ToString() + ";#" + reader.GetValue(6).ToString();
                                if (!string.IsNullOrEmpty(Key))
                                {
                                    requiredItemsForReload[Key] = Value;
                                }

                            }
                        }
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                var message = string.Format("Error occurred while executing the GetRegisteredItem method.Parameters: EcmType '{0}'", ecmType);
                Log.LogError(ex, message);
                throw;
            }

            return requiredItemsForReload;
        }

        /// <summary>
        /// To check if the Entry already exist or not
        /// </summary>
        /// <param name="listid">List Guid</param>
        /// <param name="weburl">Web Url</param>
        /// <returns>true if exist else false</returns>
        public bool EntryForListExists(string listid, string weburl,string uniqueproperty)
        {
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                // Always uses the builder cached under EcmType.Incremental, whatever source system
                // the list came from.
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(EcmType.Incremental, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(EcmType.Incremental);
                    this._dictEcmTypeToQueryBuilder.Add(EcmType.Incremental, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // The cached builder must be an IncrementalMigrationQueryBuilder;
                        // otherwise the `as` cast yields null and the call throws
                        // NullReferenceException, which only SQLite-specific catching does not
                        // handle.
                        command.CommandText = (qb as IncrementalMigrationQueryBuilder).GetSpecificQueryString(IncrementalOperationType.ListEntryCountFromIIQ);

                        var qbLocal = qb as IncrementalMigrationQueryBuilder;
                        var operationType = IncrementalOperationType.ListEntryCountFromIIQ;
                        // Only list id, web url and unique property are set on the entry object;
                        // the builder reads what the count operation needs from it.
                        var entryObject = new IncrementalItemInfo();
                        entryObject.ListID = listid;
                        entryObject.WebUrl = weburl;
                        entryObject.UniqueProp = uniqueproperty;
                        foreach (var parameter in qbLocal.GetSpecificParameterList(operationType,entryObject))
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }

                        // The scalar is converted to an int; no row at all gives null, which
                        // converts to 0 and so to false.
                        return Convert.ToInt32(command.ExecuteScalar()) > 0;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                // Only SQLite errors are caught and wrapped here; every other exception reaches
                // the caller unchanged.
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
            
        }

        /// <summary>
        /// To Check if Items is already registered in Incremental Table otherwise register
        /// </summary>
        /// <param name="listid">List Guid</param>
        /// <param name="weburl">Web Url</param>
        /// <param name="listname">serverRelativeUrl list Name</param>
        /// <param name="itemid">Item Id</param>
        /// <param name="uniqueproperty">Unique Property for that list</param>
        /// <param name="uniquevalue">Unique Value for that item</param>
        /// <param name="createddate">Created Date</param>
        /// <returns></returns>
        public bool RegisterListItems(string listid, string weburl, string listname, string itemid, string uniqueproperty, string uniquevalue, string createddate)
        {
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(EcmType.Incremental, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(EcmType.Incremental);
                    this._dictEcmTypeToQueryBuilder.Add(EcmType.Incremental, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        command.CommandText = (qb as IncrementalMigrationQueryBuilder).GetSpecificQueryString(IncrementalOperationType.InsertIncrementalItem);

                        var operationType = IncrementalOperationType.InsertIncrementalItem;
                        var entryObject = new IncrementalItemInfo();
                        entryObject.ListID = listid;
                        entryObject.WebUrl = weburl;
                        // Convert.ToDateTime uses the current culture; null gives
                        // DateTime.MinValue and unparsable text throws FormatException, which is
                        // not caught here.
                        entryObject.CreatedDate = Convert.ToDateTime(createddate);
                        entryObject.ItemID = itemid;
                        entryObject.ListUrl = listname;
                        entryObject.UniqueProp = uniqueproperty;
                        entryObject.UniquePropVal = uniquevalue;
                        var qbLocal = qb as IncrementalMigrationQueryBuilder;
                        var result = qbLocal.GetSpecificParameterList(operationType, entryObject);
                        foreach (var parameter in result)
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }

                        // True when a row was inserted.
                        return command.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// To Insert Multiple Items in Incremental table
        /// </summary>
        /// <param name="items">Items to insert</param>
        /// <returns>number of rows Affected</returns>
        public int Insert(IEnumerable<IncrementalItem> items)
        {
            Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
            if (!this._dictEcmTypeToQueryBuilder.TryGetValue(EcmType.Incremental, out qb))
            {
                qb = DBHandlerUtils.GetQueryBuilder(EcmType.Incremental);
                this._dictEcmTypeToQueryBuilder.Add(EcmType.Incremental, qb);
            }
            using (var con = this.GetConnection())
            {
                // All items go into one transaction: either the whole set is committed or, on a
                // SQLite error, none of it.
                using (var transaction = con.BeginTransaction())
                {
                    using (var command = con.CreateCommand())
                    {
                        command.Transaction = transaction;
                        try
                        {
                            var rowsAffected = 0;
                            foreach (var item in items)
                            {
                                // The insert text is fetched for every item and the same command
                                // object is reused inside the transaction.
                                command.CommandText = (qb as IncrementalMigrationQueryBuilder).GetSpecificQueryString(IncrementalOperationType.InsertIncrementalItem);
                                var operationType = IncrementalOperationType.InsertIncrementalItem;
                                var entryObject = new IncrementalItemInfo();
                                entryObject.ListID = item.ListID;
                                entryObject.WebUrl = item.WebUrl;
                                // Each item's date goes through Convert.ToDateTime; a
                                // FormatException is not caught below, so the transaction is
                                // disposed without a commit, which rolls it back, and the
                                // exception reaches the caller.
                                entryObject.CreatedDate = Convert.ToDateTime(item.CreatedDate);
                                entryObject.ItemID = item.ItemID;
                                entryObject.ListUrl = item.ListUrl;
                                entryObject.UniqueProp = item.UniqueProp;
                                entryObject.UniquePropVal = item.UniquePropVal;
                                var qbLocal = qb as IncrementalMigrationQueryBuilder;
                                var result = qbLocal.GetSpecificParameterList(operationType, entryObject);
                                foreach (var parameter in result)
                                {
                                    command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                                }
                                // Affected rows are summed over all items; this sum is the return
                                // value after the commit.
                                rowsAffected += command.ExecuteNonQuery();
                            }
                            transaction.Commit();
                            return rowsAffected;
                        }
                        catch (SQLiteException ex)
                        {
                            // A SQLite error rolls back everything inserted so far and returns 0,
                            // so callers cannot tell a failure from an empty input except through
                            // the log.
                            transaction.Rollback();
                            Log.LogError(ex, ex.Message);

                            return 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one list entry (list id, web url and the list's unique property) through the
        /// InsertListInfo operation of the incremental builder and returns true when a row was
        /// inserted; only SQLite errors are wrapped.
        /// </summary>
        public bool RegisterListInfo(string listid, string weburl, string uniqueprop)
        {
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(EcmType.Incremental, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(EcmType.Incremental);
                    this._dictEcmTypeToQueryBuilder.Add(EcmType.Incremental, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        command.CommandText = (qb as IncrementalMigrationQueryBuilder).GetSpecificQueryString(IncrementalOperationType.InsertListInfo);

                        var qbLocal = qb as IncrementalMigrationQueryBuilder;
                        var operationType = IncrementalOperationType.InsertListInfo;
                        var entryObject = new IncrementalItemInfo();
                        entryObject.ListID = listid;
                        entryObject.WebUrl = weburl;
                        entryObject.UniqueProp = uniqueprop;

                        foreach (var parameter in qbLocal.GetSpecificParameterList(operationType, entryObject))
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }

                        return command.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
        }
        /// <summary>
        /// Check if Item exists in Incremental
        /// </summary>
        /// <param name="listid">List Guid</param>
        /// <param name="weburl">Web Url</param>
        /// <param name="uniqueproperty">Unique Property</param>
        /// <param name="uniquevalue">Unique Property Value</param>
        /// <returns></returns>
        public int GetRegisteredItemId(string listid, string weburl, string uniqueproperty, string uniquevalue)
        {
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(EcmType.Incremental, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(EcmType.Incremental);
                    this._dictEcmTypeToQueryBuilder.Add(EcmType.Incremental, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // The builder's item-id query is bound with list id, web url, unique
                        // property and its value taken from the entry object.
                        command.CommandText = (qb as IncrementalMigrationQueryBuilder).GetSpecificQueryString(IncrementalOperationType.GetIncrementalItemId);
                        var qbLocal = qb as IncrementalMigrationQueryBuilder;
                        var operationType = IncrementalOperationType.GetIncrementalItemId;
                        var entryObject = new IncrementalItemInfo();
                        entryObject.ListID = listid;
                        entryObject.WebUrl = weburl;
                        entryObject.UniqueProp = uniqueproperty;
                        entryObject.UniquePropVal = uniquevalue;
                        foreach (var parameter in qbLocal.GetSpecificParameterList(operationType, entryObject))
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }
                        using (var reader = command.ExecuteReader())
                        {
                            string itemId = String.Empty;
                            while (reader.Read())
                            {
                                // Column 3 of the result is read as the item id; the loop keeps
                                // overwriting it, so when several rows match, the last row read
                                // wins.
                                itemId = reader.GetString(3);
                            }
                            // No matching row leaves itemId empty and returns 0.
                            if (String.IsNullOrEmpty(itemId))
                            {
                                return 0;
                            }
                            else
                            {
                                // A non-numeric stored id makes Convert.ToInt32 throw
                                // FormatException, which is not caught here.
                                return Convert.ToInt32(itemId);
                            }
                        }
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// To Remove an item from Incremental Table
        /// </summary>
        /// <param name="listid">List Guid</param>
        /// <param name="weburl">Web Url</param>
        /// <param name="itemid">Item Id</param>
        /// <returns></returns>
        public bool UnRegisterIncrementalItem(string listid, string weburl, string itemid)
        {
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(EcmType.Incremental, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(EcmType.Incremental);
                    this._dictEcmTypeToQueryBuilder.Add(EcmType.Incremental, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // Deletes the incremental row identified by list id, web url and item id;
                        // true only when a row was deleted.
                        command.CommandText = (qb as IncrementalMigrationQueryBuilder).GetSpecificQueryString(IncrementalOperationType.DeleteIncrementalListItem);

                        var qbLocal = qb as IncrementalMigrationQueryBuilder;
                        var operationType = IncrementalOperationType.DeleteIncrementalListItem;
                        var entryObject = new IncrementalItemInfo();
                        entryObject.ListID = listid;
                        entryObject.WebUrl = weburl;
                        entryObject.ItemID = itemid;
                        foreach (var parameter in qbLocal.GetSpecificParameterList(operationType, entryObject))
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }

                        return command.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// To Remove a List from Incremental Table
        /// </summary>
        /// <param name="listid">List Guid</param>
        /// <param name="weburl">Web Url</param>
        /// <returns></returns>
        public bool UnRegisterIncrementalListInfo(string listid, string weburl)
        {
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(EcmType.Incremental, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(EcmType.Incremental);
                    this._dictEcmTypeToQueryBuilder.Add(EcmType.Incremental, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // Deletes the list entry identified by list id and web url; the item rows
                        // of that list are not touched by this call.
                        command.CommandText = (qb as IncrementalMigrationQueryBuilder).GetSpecificQueryString(IncrementalOperationType.DeleteIncrementalListInfo);

                        var qbLocal = qb as IncrementalMigrationQueryBuilder;
                        var operationType = IncrementalOperationType.DeleteIncrementalListInfo;
                        var entryObject = new IncrementalItemInfo();
                        entryObject.ListID = listid;
                        entryObject.WebUrl = weburl;
                        foreach (var parameter in qbLocal.GetSpecificParameterList(operationType, entryObject))
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }

                        return command.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
        }
        /// <summary>
        /// To Register Project to Dashboard tables
        /// </summary>
        /// <param name="projectId">Project Id</param>
        /// <param name="projecName">Project Name</param>
        /// <param name="projectPath">Project Path</param>
        /// <param name="openedAt">Opened At</param>
        /// <param name="machineName">Machine Name</param>
        /// <returns>true if successful else false</returns>
        public bool RegisterRecentlyOpenedProject(string projectId, string projecName, string projectPath,DateTime openedAt,string machineName)
        {
            // All dashboard operations share the builder cached under EcmType.DashboardDetails,
            // which must be a DashboardOperationsQueryBuilder for the casts below.
            EcmType ecmType = EcmType.DashboardDetails;
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        command.CommandText = (qb as DashboardOperationsQueryBuilder).GetSpecificQueryString(DashboardOperationType.InsertRecentProject);

                        var qbLocal = qb as DashboardOperationsQueryBuilder;
                        var operationType = DashboardOperationType.InsertRecentProject;
                        var entryObject = new Talnelio.Common.SPS2007LinkResolver.DashboardDetailsInfo();
                        entryObject.ProjectId = projectId;
                        entryObject.ProjectName = projecName;
                        entryObject.ProjectPath = projectPath;
                        // openedAt is passed as a DateTime, while the RecentProjects column is
                        // TEXT, so its stored form is whatever the provider writes for a DateTime.
                        entryObject.OpenedAt = openedAt;
                        entryObject.MachineName = machineName;

                        foreach (var parameter in qbLocal.GetSpecificParameterList(operationType, entryObject))
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }
                        // True when a row was inserted.
                        return command.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
            catch (Exception)
            {
                // Non-SQLite errors are rethrown unchanged without logging.
                throw;
            }
        }

        /// <summary>
        /// To Register CommitDetails to Dashboard tables
        /// </summary>
        /// <param name="projectName">projectName</param>
        /// <param name="toolUsed">toolUsed</param>
        /// <param name="sourceECM">sourceECM</param>
        /// <param name="targetECM">targetECM</param>
        /// <param name="startAt">startAt</param>
        /// <param name="endAt">endAt</param>
        /// <param name="size">size</param>
        /// <param name="commitedUser">commitedUser</param>
        /// <param name="averageMetadata">averageMetadata</param>
        /// <param name="successItem">successItem</param>
        /// <param name="failedItemCount">failedItemCount</param>
        /// <param name="itemCount">itemCount</param>
        /// <param name="folderCount">folderCount</param>
        /// <param name="failedFolderCount">failedFolderCount</param>
        /// <param name="itemCoumtWithUniquePermission">itemCoumtWithUniquePermission</param>
        /// <param name="itemCoumtWithInheritedPermission">itemCoumtWithInheritedPermission</param>
        /// <param name="createdPropertyCount">createdPropertyCount</param>
        /// <param name="updatedPropertyCount">updatedPropertyCount</param>
        /// <returns>true if successful else false</returns>
        public bool RegisterCommitDetails(string projectName, string toolUsed, string sourceECM, string targetECM, 
            DateTime startAt, DateTime endAt, string size, string commitedUser, string averageMetadata, 
            string successItem, string failedItemCount, string itemCount, string folderCount, 
            string failedFolderCount, string itemCoumtWithUniquePermission, string itemCoumtWithInheritedPermission,
            string createdPropertyCount, string updatedPropertyCount)
        {
            EcmType ecmType = EcmType.DashboardDetails;
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // Every field of the commit summary is copied onto the entry object;
                        // CommitId is not set here because the table assigns it on insert.
                        command.CommandText = (qb as DashboardOperationsQueryBuilder).GetSpecificQueryString(DashboardOperationType.InsertCommitDetails);

                        var qbLocal = qb as DashboardOperationsQueryBuilder;
                        var operationType = DashboardOperationType.InsertCommitDetails;
                        var entryObject = new Talnelio.Common.SPS2007LinkResolver.DashboardDetailsInfo();
                        entryObject.ProjectName = projectName;
                        entryObject.ToolUsed = toolUsed;
                        entryObject.SourceECM = sourceECM;
                        entryObject.TargetECM = targetECM;
                        entryObject.StartAt = startAt; 
                        entryObject.EndAt = endAt; 
                        entryObject.Size = size;
                        entryObject.CommitedUser = commitedUser;
                        entryObject.AverageMetadata = averageMetadata;
                        entryObject.SuccessItem = successItem;
                        entryObject.FailedItemCount = failedItemCount;
                        entryObject.ItemCount = itemCount;
                        entryObject.FolderCount = folderCount;
                        entryObject.FailedFolderCount = failedFolderCount;
                        entryObject.ItemCountWithUniquePermission = itemCoumtWithUniquePermission;
                        entryObject.ItemCountWithInheritedPermission = itemCoumtWithInheritedPermission;
                        entryObject.CreatedPropertyCount = createdPropertyCount;
                        entryObject.UpdatedPropertyCount = updatedPropertyCount;

                        foreach (var parameter in qbLocal.GetSpecificParameterList(operationType, entryObject))
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }
                        return command.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                // The log entry for a SQLite failure carries only a fixed message; the error
                // detail travels on in the wrapped exception.
                Log.LogData(LogLevel.Error, "Error occurred while executing the RegisterCommitDetails method");
                throw new Exception(ex.Message, ex);
            }
            catch (Exception)
            {
                // Other errors get the same fixed log message and are rethrown unchanged.
                Log.LogData(LogLevel.Error, "Error occurred while executing the RegisterCommitDetails method");
                throw;
            }
        }

        /// <summary>
        /// To recently Opened Projects for dashboard
        /// </summary>
        /// <param name="machineName"></param>
        /// <returns>Returns a dictionary object which contains details about recently Opened Project</returns>
        public Dictionary<string,string> GetRecentlyOpenedProjects(string machineName)
        {
            EcmType ecmType = EcmType.DashboardDetails;
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // The builder's recent-projects query is filtered by machineName, the only
                        // value set on the entry object.
                        command.CommandText = (qb as DashboardOperationsQueryBuilder).GetSpecificQueryString(DashboardOperationType.GetRecentProjects);

                        var qbLocal = qb as DashboardOperationsQueryBuilder;
                        var operationType = DashboardOperationType.GetRecentProjects;
                        var entryObject = new Talnelio.Common.SPS2007LinkResolver.DashboardDetailsInfo();
                        entryObject.MachineName = machineName;
                        foreach (var parameter in qbLocal.GetSpecificParameterList(operationType, entryObject))
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }

                        using (var reader = command.ExecuteReader())
                        {
                            Dictionary<string, string> projectsToCompare = new Dictionary<string, string>();
                            while (reader.Read())
                            {
                                // Columns are read by name, so the builder's select must return
                                // these exact column names. The key "ProjectName;#OpenedAt" gives
                                // one entry per opening time, while rows equal in both fields
                                // collapse into one.
                                var key = reader["ProjectName"].ToString() + ";#" + reader["OpenedAt"].ToString();
                                // The value "ProjectId;#ProjectPath" is split on ";#" by callers
                                // into two parts.
                                var Value = reader["ProjectId"].ToString() + ";#" + reader["ProjectPath"].ToString();
                                if (!string.IsNullOrEmpty(key))
                                {
                                    projectsToCompare[key] = Value;
                                }
                            }
                            return projectsToCompare;
                        }
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                var message = string.Format("Error occurred while executing the GetRecentProject method.");
                Log.LogError(ex, message);
                throw;
            }
        }
        /// <summary>
        /// To remove recentlyOpened Project
        /// </summary>
        /// <param name="projectPath"></param>
        /// <returns>true if successful else false</returns>
        public bool UnRegisterRecentlyOpenedProject(string projectPath)
        {
            EcmType ecmType = EcmType.DashboardDetails;
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // Deletes the recent-project rows for projectPath; true when at least one
                        // row was deleted.
                        command.CommandText = (qb as DashboardOperationsQueryBuilder).GetSpecificQueryString(DashboardOperationType.RemoveRecentProject);

                        var qbLocal = qb as DashboardOperationsQueryBuilder;
                        var operationType = DashboardOperationType.RemoveRecentProject;
                        var entryObject = new Talnelio.Common.SPS2007LinkResolver.DashboardDetailsInfo();
                        entryObject.ProjectPath = projectPath;

                        foreach (var parameter in qbLocal.GetSpecificParameterList(operationType, entryObject))
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }

                        return command.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                var message = string.Format("Error occurred while executing the RemoveItemsFromLrsDB method.Parameters: EcmType '{0}'", ecmType);
                Log.LogError(ex, message);
                throw;
            }
        }

        /// <summary>
        /// To update Recently Opened Project
        /// </summary>
        /// <param name="projectPath"></param>
        /// <param name="openedAt"></param>
        /// <param name="machineName"></param>
        /// <returns>true if successful else false</returns>
        public bool UpdateRecentlyOpenedProject(string projectPath, DateTime openedAt, string machineName)
        {
            EcmType ecmType = EcmType.DashboardDetails;
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // Updates the entry for projectPath with the new opening time and machine
                        // name; true when at least one row changed, false when the path is not
                        // recorded.
                        command.CommandText = (qb as DashboardOperationsQueryBuilder).GetSpecificQueryString(DashboardOperationType.UpdateRecentProject);

                        var qbLocal = qb as DashboardOperationsQueryBuilder;
                        var operationType = DashboardOperationType.UpdateRecentProject;
                        var entryObject = new Talnelio.Common.SPS2007LinkResolver.DashboardDetailsInfo();
                        entryObject.ProjectPath = projectPath;
                        entryObject.OpenedAt = openedAt;
                        entryObject.MachineName = machineName;

                        foreach (var parameter in qbLocal.GetSpecificParameterList(operationType, entryObject))
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }

                        return command.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                var message = string.Format("Error occurred while executing the Update Recent Projct method.Parameters: EcmType '{0}'", ecmType);
                Log.LogError(ex, message);
                throw;
            }
        }

        /// <summary>
        /// To Check if Entry exist for that path
        /// </summary>
        /// <param name="projectPath"></param>
        /// <returns>true if successful else false</returns>
        public bool CheckIfProjectExists(string projectPath)
        {
            EcmType ecmType = EcmType.DashboardDetails;
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // The query text comes from the CheckIfProjectExists operation and is
                        // bound with projectPath.
                        command.CommandText = (qb as DashboardOperationsQueryBuilder).GetSpecificQueryString(DashboardOperationType.CheckIfProjectExists);

                        var qbLocal = qb as DashboardOperationsQueryBuilder;
                        var operationType = DashboardOperationType.RemoveRecentProject;
                        var entryObject = new Talnelio.Common.SPS2007LinkResolver.DashboardDetailsInfo();
                        entryObject.ProjectPath = projectPath;

                        foreach (var parameter in qbLocal.GetSpecificParameterList(operationType, entryObject))
                        {
                            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
                        }

                        // The scalar is read as a count; no row converts to 0 and so to false.
                        return Convert.ToInt32(command.ExecuteScalar()) > 0;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                var message = string.Format("Error occurred while executing the RemoveItemsFromLrsDB method.Parameters: EcmType '{0}'", ecmType);
                Log.LogError(ex, message);
                throw;
            }
        }
        /// <summary>
        /// To Retrieve Commit Details from Dashboard Tables
        /// </summary>
        /// <returns>Returns a dictionary object which contains details about Commit</returns>
        public Dictionary<string,string> GetCommitDetails()
        {
            EcmType ecmType = EcmType.DashboardDetails;
            try
            {
                Talnelio.Common.LinkResolver.DBHandlers.QueryBuilder.IQueryBuilder qb;
                if (!this._dictEcmTypeToQueryBuilder.TryGetValue(ecmType, out qb))
                {
                    qb = DBHandlerUtils.GetQueryBuilder(ecmType);
                    this._dictEcmTypeToQueryBuilder.Add(ecmType, qb);
                }
                using (var con = this.GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        // The commit query takes no parameters, so every stored commit is
                        // returned.
                        command.CommandText = (qb as DashboardOperationsQueryBuilder).GetSpecificQueryString(DashboardOperationType.GetCommitDetails);

                        using (var reader = command.ExecuteReader())
                        {
                            Dictionary<string, string> detailsToStore = new Dictionary<string, string>();
                            while (reader.Read())
                            {
                                // The key joins ProjectName, StartAt, EndAt and the auto-assigned
                                // CommitId with ";#"; the CommitId makes each row's key unique, so
                                // no row is overwritten.
                                var key = reader["ProjectName"].ToString() +";#"+ reader["StartAt"].ToString()+";#"+ reader["EndAt"].ToString()+";#"+reader["CommitId"];
                                // The value joins fifteen columns with ";#" in a fixed order, from
                                // ToolUsed to UpdatedPropertyCount; callers depend on this order
                                // when splitting.
                                var Value = reader["ToolUsed"].ToString() + ";#" + reader["SourceECM"].ToString() + ";#" + reader["TargetECM"].ToString() + ";#" + reader["Size"].ToString() + ";#" + reader["CommitedUser"].ToString() + ";#" + reader["AverageMetadata"].ToString() + ";#" + reader["SuccessItem"].ToString() + ";#" + reader["FailedItemCount"].ToString() + ";#" + reader["ItemCount"].ToString() + ";#" + reader["FolderCount"].ToString() + ";#" + reader["FailedFolderCount"].ToString() + ";#" + reader["ItemCountWithUniquePermission"].ToString() + ";#" + reader["ItemCountWithInheritedPermission"].ToString() + ";#" + reader["CreatedPropertyCount"].ToString() + ";#" + reader["UpdatedPropertyCount"].ToString();
                                if (!string.IsNullOrEmpty(key))
                                {
                                    detailsToStore[key] = Value;
                                }
                            }
                            return detailsToStore;
                        }
                    }
                }
            }
            catch (SQLiteException ex)
            {
                Log.LogError(ex, ex.Message);
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                var message = string.Format("Error occurred while executing the GetRecentProject method.");
                Log.LogError(ex, message);
                throw;
            }
        }

        /// <summary>
        /// UnRegister registered items by target url.
        /// </summary>
        /// <param name="registerUrlRequests">Contains items to unregister.</param>
        /// <returns>Rows deleted on success;otherwise 0.</returns>
        public int UnRegisterByTargetUrl(IEnumerable<object> registerUrlRequests)
        {
            var totalRowsDeleted = 0;
            // Works only when the runtime object is a sequence of RegisterUrlRequest, such as an
            // array of them; any other sequence gives null, nothing is deleted and 0 is returned.
            var requests = registerUrlRequests as IEnumerable<RegisterUrlRequest>;
            if (requests != null)
            {
                // Requests with an empty SourceItemId or TargetParentId are dropped, and both
                // values are url-decoded before they reach the SQL text; SourceItemId is the value
                // matched against the TargetUrl columns below.
                var allUrlMapItems = requests
                    .Where(item => !string.IsNullOrEmpty(item.SourceItemId)
                     && !string.IsNullOrEmpty(item.TargetParentId))
                     .Select(request => new
                     {
                         SourceItemId = DBHandlerUtils.UrlDecode(request.SourceItemId),
                         TargetParentId = DBHandlerUtils.UrlDecode(request.TargetParentId),
                         request.IsLeafItem
                     })
                     .ToArray();

                // Grouping by parent lets one DELETE per parent cover all its children in one IN
                // list. Example: two leaf requests under P1 and one under P2 give two leaf deletes
                // per table.
                var leafItems = allUrlMapItems.Where(item => item.IsLeafItem).GroupBy(item => item.TargetParentId);
                var nonLeafItems = allUrlMapItems.Where(item => !item.IsLeafItem).GroupBy(item => item.TargetParentId);

                // One connection and one command serve every group, without a transaction, so each
                // DELETE commits by itself; an error midway leaves earlier deletes applied and
                // propagates to the caller, since nothing here catches it.
                using (var con = GetConnection())
                {
                    using (var command = con.CreateCommand())
                    {
                        foreach (var itemsByParent in leafItems)
                        {
                            var currentParentId = itemsByParent.Key;
                            var eachItemTargetUrl = itemsByParent.Select(i => i.SourceItemId);

                            // Leaf groups run first and delete only exact rows; non-leaf groups
                            // below also remove everything stored beneath each folder.
                            totalRowsDeleted += RemoveUrlMapItemsByTargetUrl(command, eachItemTargetUrl, currentParentId, isLeafItem: true);
                            totalRowsDeleted += RemoveDeploymentListItemsByTargetUrl(command, eachItemTargetUrl, currentParentId, isLeafItem: true);
                        }

                        foreach (var itemsByParent in nonLeafItems)
                        {
                            var currentParentId = itemsByParent.Key;
                            var eachItemTargetUrl = itemsByParent.Select(i => i.SourceItemId);

                            totalRowsDeleted += RemoveUrlMapItemsByTargetUrl(command, eachItemTargetUrl, currentParentId);
                            totalRowsDeleted += RemoveDeploymentListItemsByTargetUrl(command, eachItemTargetUrl, currentParentId);
                        }
                    }
                }
            }
            // Total rows removed from both tables, including rows removed beneath folders.
            return totalRowsDeleted;
        }

        private int RemoveUrlMapItemsByTargetUrl(System.Data.IDbCommand command, IEnumerable<string> targetUrls, string parentId, bool isLeafItem = false)
        {
            int result = 0;
            // An empty url group returns 0 without running a statement.
            if (!targetUrls.Any())
            {
                return result;
            }

            string sql;

            if (isLeafItem)
            {
                // Values are escaped and placed inline. Example: parent "P" and urls "a" and "b'c"
                // give "... TargetParentId='P' AND TargetUrl IN ('a','b''c')".
                sql = string.Format("DELETE FROM UrlMap WHERE IsLeafItem=1 AND TargetParentId='{0}' AND TargetUrl IN ('{1}')", EscapeSqlValue(parentId), string.Join("','", targetUrls.Select(EscapeSqlValue)));
                command.CommandText = sql;
                result += command.ExecuteNonQuery();
                return result;
            }

            // For folders the folder rows themselves are deleted first; the count tells whether
            // any of the group's folders were stored at all.
            sql = string.Format("DELETE FROM UrlMap WHERE IsLeafItem=0 AND TargetParentId='{0}' AND TargetUrl IN ('{1}')", EscapeSqlValue(parentId), string.Join("','", targetUrls.Select(EscapeSqlValue)));
            command.CommandText = sql;
            var remainingValue = command.ExecuteNonQuery();
            result += remainingValue;
            //when 0 no need to execute other delete as there is not match anyway.
            if (remainingValue == 0)
            {
                return result;
            }

            // Each url of the group is treated as a folder, whose descendant rows are removed by
            // prefix.
            foreach (var targetparentId in targetUrls)
            {
                command.CommandText = "DELETE FROM UrlMap WHERE substr(TargetParentId, 1, length(@Folder)) = @Folder";
                // The folder value is bound as a parameter rather than inlined, and the parameter
                // is cleared again before the next statement.
                result += ExecuteWithFolder(command, targetparentId);
            }

            return result;
        }

        private int RemoveDeploymentListItemsByTargetUrl(System.Data.IDbCommand command, IEnumerable<string> targetUrls, string parentId, bool isLeafItem = false)
        {
            int result = 0;
            // An empty url group returns 0 without running a statement, mirroring the UrlMap
            // removal above.
            if (!targetUrls.Any())
            {
                return result;
            }

            string sql;

            if (isLeafItem)
            {
                // Same inline form as the UrlMap leaf delete, but on DeploymentListItemInfo, where
                // the parent column is named TargetParentUrl.
                sql = string.Format("DELETE FROM DeploymentListItemInfo WHERE IsLeafItem=1 AND TargetParentUrl='{0}' AND TargetUrl IN ('{1}')", EscapeSqlValue(parentId), string.Join("','", targetUrls.Select(EscapeSqlValue)));
                command.CommandText = sql;
                result += command.ExecuteNonQuery();
                return result;
            }

            // Folder rows are removed first; a count of 0 means none of these folders is stored
            // and the descendant pass is skipped.
            sql = string.Format("DELETE FROM DeploymentListItemInfo WHERE IsLeafItem=0 AND TargetParentUrl='{0}' AND TargetUrl IN ('{1}')", EscapeSqlValue(parentId), string.Join("','", targetUrls.Select(EscapeSqlValue)));
            command.CommandText = sql;
            var remainingValue = command.ExecuteNonQuery();
            result += remainingValue;
            //when 0 no need to execute other delete as there is not match anyway.
            if (remainingValue == 0)
            {
                return result;
            }

            // Each url of the group is used as a folder whose descendant deployment rows are
            // removed by prefix.
            foreach (var targetparentId in targetUrls)
            {
                // As above, the trailing "/" keeps sibling folders that share a name prefix out of the match.
                command.CommandText = "DELETE FROM DeploymentListItemInfo WHERE substr(TargetParentUrl, 1, length(@Folder)) = @Folder";
                result += ExecuteWithFolder(command, targetparentId);
            }

            return result;
        }

        /// <summary>
        /// Runs the command with @Folder set to the folder url and a trailing "/", compared as
        /// plain text (no LIKE wildcards), then clears the parameter again.
        /// </summary>
        private static int ExecuteWithFolder(System.Data.IDbCommand command, string folderUrl)
        {
            // The parameter is created from the command itself, so this works with any IDbCommand
            // implementation.
            var folder = command.CreateParameter();
            folder.ParameterName = "@Folder";
            folder.Value = folderUrl + "/";
            command.Parameters.Add(folder);
            int rows = command.ExecuteNonQuery();
            // The command object is shared with the inline DELETEs and with the next folder, so
            // clearing prevents @Folder parameters from piling up on it across calls.
            command.Parameters.Clear();
            return rows;
        }

        /// <summary>
        /// Escapes a value to be placed inside a single quoted SQLite string literal.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubling each single quote is the SQL escape for a quoted literal: O'Neil becomes
            // O''Neil inside '...'. Null stays null, which string.Format and string.Join render as
            // empty text, giving for example TargetParentId=''.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
