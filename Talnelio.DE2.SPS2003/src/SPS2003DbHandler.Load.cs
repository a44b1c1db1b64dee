/*
 * Reads one info store's contents from the project database into memory, stage by stage. The
 * stages are: the cache, languages, string resources, site templates, extra online information,
 * security entities, site relations, network configurations, virtual servers with their sites,
 * ACLs, permissions and mappers. Each stage after the cache runs in its own try/catch, so a
 * failure is written to the failed-items execution report and the log while later stages still
 * run. Between stages the thread's command is checked for a stop signal, and the load returns
 * early when it is set. The first virtual server fills _sitesDataSet, which later servers and the
 * global site templates reuse before it is disposed. The file-to-URL links gathered in
 * _fileToLinkedItemUrl are resolved only after every server has loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.SPS2003.DataAccess;

namespace Talnelio.DE2.SPS2003
{
    public partial class SPS2003DbHandler : InfoStoreDbHandler, IItemContainer
    {
        /// <summary>
        /// Stages run in a fixed order. The datasets built by the two relation stages stay open
        /// through the virtual server stage and are disposed in its finally block. The Options
        /// update at the end runs only when no stop signal cut the load short.
        /// </summary>
        protected override void ConcreteLoad()
        {
            // This is null when no command runs on this thread. Each stop check tests null and
            // RequiresProgressStatusIndicator first, so CurrentSubIndicator is read only when a
            // progress indicator is in use.
            Command cmd = CommandManager.ThreadCommand;


            // Unlike every later stage, a failure here is not reported and skipped. It is wrapped
            // in a TalnelioException and ends the whole load.
            try
            {
                InitCache();
            }
            catch (Exception e)
            {
                throw new TalnelioException("Failed reading project database", e);
            }

            // A stop signal returns quietly. Stages already run keep what they loaded, but
            // ClearLocalCache and the target Options update at the end are skipped.
            if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                return;

            // LogName is read once here and reused by every catch below.
            string logName = LogName;
            try
            {
                LoadLanguages();
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all languages");
                Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed loading languages from DB", e);
            }

            if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                return;

            try
            {
                LoadStringResources();
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading resources");
                Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed loading string resources from DB",
                              e);
            }

            if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                return;

            try
            {
                LoadSiteTemplates();
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all site templates");
                Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed loading site templates from DB", e);
            }

            if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                return;

            // Only SPS2013Online stores run this stage. Its failure is reported under the server
            // version number wording.
            if (_infoStore.InfoStoreType == InfoStoreType.SPS2013Online)
            {
                try
                {
                    LoadSPOnlineExtraInformation();
                }
                catch (Exception e)
                {
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading server version number");
                    Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed loading server version number from DB",
                                  e);
                }

                if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                    return;
            }

            // One try covers both the entity load and the dummy-user read. If LoadSecurityEntities
            // throws, DummyUsers is left unassigned for this load.
            try
            {
                LoadSecurityEntities();

                // The dummy-user list and the server version are read only for the target store.
                if (_infoStore.Location == InfoStoreLocation.Target)
                {
                    List<string> dummyUsers = null;
                    try
                    {
                        // The query matches every InfoStores row whose Location is 'Target'. The
                        // loop below keeps the last non-null ExtraData it sees, so if several rows
                        // match, the last one read wins. A later null row does not clear an
                        // earlier value.
                        string dummySQL =
                            string.Format("SELECT ExtraData FROM InfoStores WHERE Location = 'Target'", Array.Empty<object>());
                        using (IDbCommand command5 = DbBoundary.CreateDataCommand(dummySQL))
                        {
                            using (IDataReader reader5 = command5.ExecuteReader())
                            {
                                string extraData = string.Empty;
                                while (reader5.Read())
                                {
                                    var extraObject = reader5.GetValue(0);
                                    if (extraObject != DBNull.Value)
                                    {
                                        // ExtraData is stored as bytes and decoded as UTF-8 XML
                                        // text before deserialization.
                                        extraData = Encoding.UTF8.GetString((Byte[])extraObject);
                                    }
                                }
                                if (!string.IsNullOrEmpty(extraData))
                                {
                                    var infoStoreExtraData = Utils.DeserializeFromXml<InfoStoreExtraData>(extraData);
                                    dummyUsers = infoStoreExtraData.DummyUsersList;
                                }
                            }
                        }
                        // This runs after the dummy-user read. If deserialization throws,
                        // ServerVersionNumber is not set. If int.Parse rejects the version string,
                        // any dummy users already read are still kept.
                        _infoStore.ServerVersionNumber = int.Parse(InfoStoreUtility.GetSPInfoStoreVersion(_infoStore.InfoStoreType));
                    }
                    catch (Exception)
                    {
                        //throw will be thrown by XmlSerializer, in case of error
                    }

                    // A missing or failed read falls back to an empty list, so DummyUsers is
                    // non-null for a target store whenever this line is reached.
                    _infoStore.InfoStoreSecurity.DummyUsers = dummyUsers ?? new List<string>(0);
                }
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all security entities");
                Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed loading entities from DB", e);
            }

            if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                return;

            try
            {
                // This stage fills _dsSiteToSiteEntities, which stays alive until the finally
                // block after the virtual servers.
                CreateSecuritySiteToEntityRelations();
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed generating relations between sites and entities");
                Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed creating SiteToEntity relations", e);
            }

            if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                return;

            try
            {
                // This stage fills _dsSitesToSiteColumns when a sites-columns table exists. The
                // same finally block disposes it.
                CreateSiteToSiteColumnsRelation();
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed generating relations between sites and site columns");
                Log.WriteLine(LogLevel.Debug, logName, "InfoStoreDbHandler.ConcreteLoad: FAILED creating site to site columns relations", e);
            }

            if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                return;

            try
            {
                LoadNetworkConfigurations();
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all network configurations");
                Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed loading Network configurations from DB", e);
            }

            if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                return;

            try
            {
                // Cached command names end with the store title, so each store keeps its own
                // command in DbBoundary. The first load creates and caches the command, and later
                // loads reuse it.
                var cmdName =  "SelectAllVirtualServersCommand" + _infoStore.Title;
                var command = DbBoundary.TryGetDataCommand(cmdName);
                if (command == null)
                {
                    string virtualServersSQL = string.Format("SELECT {0}.* FROM {1}", _virtualServersTable, _virtualServersTable);
                    command = DbBoundary.CreateDataCommand(virtualServersSQL);
                    DbBoundary.AddCommandToCache(cmdName, command);
                }

                using (IDataReader virtualServersReader = command.ExecuteReader())
                {
                    // The reader is copied into a DataTable and closed before the count query and
                    // the per-server queries run. Those queries therefore never execute while this
                    // reader is still open.
                    using (DataTable virtualServersTable = DbBoundary.ConvertReaderToDataTable(virtualServersReader))
                    {
                        virtualServersReader.Close();

                        var cmdName1 = "SelectCountFilesCommand" + _infoStore.Title;
                        var command1 = DbBoundary.TryGetDataCommand(cmdName1);
                        if (command1 == null)
                        {
                            string countFilesSQL = string.Format("SELECT count(1) FROM {0}", _filesTable);
                            command1 = DbBoundary.CreateDataCommand(countFilesSQL);
                            DbBoundary.AddCommandToCache(cmdName1, command1);
                        }
                        // This counts the rows of the files table across all servers. numFilesDone
                        // is passed by reference into each server, so the count carries over from
                        // one server to the next.
                        int numTotalFiles = ConvertToInt(command1.ExecuteScalar());

                        int numFilesDone = 0;
                        foreach (DataRow virtualServerRow in virtualServersTable.Rows)
                        {
                            // This uses break rather than return, so the global templates, the
                            // dataset disposal and the link resolution below still run after a
                            // stop.
                            if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                                break;

                            // This call sits outside the per-server try. LoadIncludedPaths catches
                            // its own per-row errors, but a failure of its query reaches the outer
                            // catch and ends the loading of all remaining servers.
                            IEnumerable<Prefix> includedPaths = LoadIncludedPaths(virtualServerRow);

                            try
                            {
                                // A server that throws is reported by its URL, and the loop moves
                                // on to the next server.
                                LoadVirtualServer(virtualServerRow, includedPaths, numTotalFiles, ref numFilesDone);
                            }
                            catch (Exception e)
                            {
                                string virtualServerUrl = Utils.GetStringOrNullRepresentation(virtualServerRow[_virtualServerUrlColumn.ColumnName]);

                                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading virtual server: {0}", virtualServerUrl);
                                Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed loading Virtual Server {0}",
                                    virtualServerUrl, e);
                            }
                        }
                    }
                }

                try
                {
                    // LoadGlobalSiteTemplates reads _sitesDataSet, which LoadVirtualServer creates
                    // on its first call. It only runs when at least one root was loaded.
                    if (_infoStore.Roots.Count > 0)
                    {
                        LoadGlobalSiteTemplates();
                    }
                }
                catch (Exception e)
                {
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all Global Site Templates");
                    Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed loading Global Site Templates", e);
                }

                // The dataset is disposed only after both the servers and the global templates
                // have used it. Setting the field to null makes the next LoadVirtualServer call
                // rebuild it from the database.
                if (_sitesDataSet != null)
                {
                    _sitesDataSet.Dispose();
                }
                _sitesDataSet = null;

                if (_listsDataSet != null)
                {
                    _listsDataSet.Dispose();
                }
                _listsDataSet = null;

                // Links are resolved only after all servers are loaded, so a target in any server
                // or site can be found. A URL with no matching item gets a log warning but no
                // report entry, and that file keeps no link.
                foreach (KeyValuePair<SPS2003File, string> kvp in _fileToLinkedItemUrl)
                {
                    SPS2003File file = kvp.Key;
                    string url = kvp.Value;
                    InfoItem linkedItem = file.InfoStore[url];
                    if (linkedItem != null)
                    {
                        file.LinkToItem = linkedItem;
                    }
                    else
                    {
                        Log.WriteLine(LogLevel.Warning, logName, "Failed finding linked item, {0}, in store.", url);
                    }
                }
                // Clearing the map keeps resolved pairs from carrying over into another load.
                _fileToLinkedItemUrl.Clear();
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all virtual servers");
                Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed loading all virtual servers from DB", e);
            }
            finally
            {
                // The finally block disposes the relation datasets even when the virtual server
                // stage failed.
                if (_dsSiteToSiteEntities != null)
                {
                    _dsSiteToSiteEntities.Dispose();
                }

                if (_dsSitesToSiteColumns != null)
                {
                    _dsSitesToSiteColumns.Dispose();
                }
            }

            if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                return;

            try
            {
                LoadAcls();
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all Access Control Lists");
                Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed loading ACLs", e);
            }

            if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                return;

            try
            {
                LoadPermissions();
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all permissions");
                Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed loading permissions", e);
            }

            if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                return;

            try
            {
                base.LoadSecurityEntityMappers();
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all security entity mappers");
                Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed loading entity mappers", e);
            }

            if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                return;

            try
            {
                base.LoadPermissionMappers();
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all permission mappers");
                Log.WriteLine(LogLevel.Error, logName, "ConcreteLoad: Failed loading permission mappers", e);
            }

            // This is reached only when no stop signal ended the load early.
            ClearLocalCache();

            if (_infoStore.Location == InfoStoreLocation.Target)
            {
                // A target store publishes its type to the global Options. The store adjusts the
                // shared maximum file or folder name length from its current value.
                Options.TargetInfostore = _infoStore.InfoStoreType.ToString();
                Options.OptionMaxFileOrFolderNameLength = _infoStore.GetValidFileFolderNameLength(Options.OptionMaxFileOrFolderNameLength);
            }
        }

        /// <summary>
        /// Selects root site rows whose virtual server id is 0, with a filter of the form
        /// "&lt;server id column&gt; = 0 AND &lt;root site column&gt; = true". Each row is loaded
        /// with no parent and no server, a total of 0 and a local counter of its own. A row that
        /// fails is reported by its URL, and the loop continues.
        /// </summary>
        void LoadGlobalSiteTemplates()
        {
            DataTable dt = _sitesDataSet.Tables[0];
            string[] strArray = new string[6];
            strArray[0] = _siteVirtualServerIdColumn.ColumnName;
            strArray[1] = " = ";
            strArray[2] = 0.ToString();
            strArray[3] = " AND ";
            strArray[4] = _siteIsRootSiteColumn.ColumnName;
            strArray[5] = " = true";
            DataRow[] globalSiteTemplatesRows = dt.Select(string.Concat(strArray));
            int numFilesDone = 0;
            foreach (DataRow gsRow in globalSiteTemplatesRows)
            {
                try
                {
                    LoadSite(gsRow, null, null, 0, ref numFilesDone);
                }
                catch (Exception e)
                {
                    string gstUrl = Utils.GetStringOrNullRepresentation(gsRow[_siteUrlColumn.ColumnName]);

                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading Global Site Template '{0}'", gstUrl);
                    Log.WriteLine(LogLevel.Error, LogName, "LoadVirtualServer: Failed loading Global Site Template {0}",
                        gstUrl, e);
                }
            }
        }

        IEnumerable<Prefix> LoadIncludedPaths(DataRow virtualServerRow)
        {
            var cmdName = "SelectIncludePathsCommand" + _infoStore.Title;
            var command = DbBoundary.TryGetDataCommand(cmdName);
            if (command == null)
            {
                string includePathsSQL = string.Format("SELECT * FROM {0} WHERE {1} = @virtualServerId", _includedPathsTable, _includedPathVirtualServerIdColumn);
                command = DbBoundary.CreateDataCommand(includePathsSQL);
                command.Parameters.Add(DbBoundary.CreateDataParameter(_includedPathVirtualServerIdColumn, "@virtualServerId"));
                DbBoundary.AddCommandToCache(cmdName, command);
            }

            var includedPaths = new List<Prefix>();

            // The server id is read from the row and converted to an int before being bound to the
            // shared command.
            DbBoundary.SetDataParameterValue(command, "@virtualServerId", ConvertToInt(virtualServerRow[_virtualServerIdColumn.ColumnName]));

            using (IDataReader reader = command.ExecuteReader())
            {
                int pathOrd = reader.GetOrdinal(_includedPathPathColumn.ColumnName);

                Command cmd = CommandManager.ThreadCommand;
                while (reader.Read())
                {
                    if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                        break;

                    //Get the included path
                    string path = null;

                    try
                    {
                        path = reader.GetString(pathOrd);
                        // A stored value with a newline holds a name and a type. For example,
                        // "/docs\nWildcardInclusion" becomes Name "/docs" with type
                        // WildcardInclusion, the type parsed ignoring case. A value without a
                        // newline, such as "/docs", gets the same WildcardInclusion type. Empty
                        // entries are dropped, so blank lines do not shift the parts.
                        if (path.Contains("\n"))
                        {
                            var prefixParts = path.Split(StringSplits.NewLine, StringSplitOptions.RemoveEmptyEntries);
                            includedPaths.Add(new Prefix
                            {
                                Name = prefixParts[0],
                                PrefixType = (PrefixType)Enum.Parse(typeof(PrefixType), prefixParts[1], true)
                            });
                        }
                        else
                        {
                            includedPaths.Add(new Prefix
                            {
                                Name = path,
                                PrefixType = PrefixType.WildcardInclusion
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        // path stays null when GetString itself threw, for example on a DBNull
                        // value. In that case the printable null form is reported. Other bad rows,
                        // such as a type name that does not parse, are reported and skipped while
                        // the rest are read.
                        path = Utils.GetStringOrNullRepresentation(path);

                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading included path: {0}", path);
                        Log.WriteLine(LogLevel.Error, LogName, "LoadIncludedPaths: Failed loading included path: {0}",
                            path, e);
                    }
                }
            }

            return includedPaths;
        }
        /// <summary>
        /// Loads the whole sites, item entities and item group entities tables into a new
        /// _dsSiteToSiteEntities, then links them with two relations. Each table is copied and its
        /// reader closed before the next query runs.
        /// </summary>
        void CreateSecuritySiteToEntityRelations()
        {
            _dsSiteToSiteEntities = new DataSet();

            var cmdName = "SelectAllFromSitesTableCommand" + _infoStore.Title;
            var command = DbBoundary.TryGetDataCommand(cmdName);
            if (command == null)
            {
                string sitesSQL = string.Format("SELECT * FROM {0}", _sitesTable);
                command = DbBoundary.CreateDataCommand(sitesSQL);
                DbBoundary.AddCommandToCache(cmdName, command);
            }

            using (IDataReader reader = command.ExecuteReader())
            {
                DataTable sitesTable = DbBoundary.ConvertReaderToDataTable(reader, _sitesTable.TableName);
                reader.Close();
                DbBoundary.AddDataTableToDataSet(sitesTable, _dsSiteToSiteEntities);
            }

            var cmdName1 = "SelectAllFromItemEntitiesTableCommand" + _infoStore.Title;
            var command1 = DbBoundary.TryGetDataCommand(cmdName1);
            if (command1 == null)
            {
                string itemEntitiesSQL = string.Format("SELECT * FROM {0}", _itemEntitiesTable);
                command1 = DbBoundary.CreateDataCommand(itemEntitiesSQL);
                DbBoundary.AddCommandToCache(cmdName1, command1);
            }

            using (IDataReader reader1 = command1.ExecuteReader())
            {
                DataTable itemEntitiesTable = DbBoundary.ConvertReaderToDataTable(reader1, _itemEntitiesTable.TableName);
                reader1.Close();
                DbBoundary.AddDataTableToDataSet(itemEntitiesTable, _dsSiteToSiteEntities);
            }

            var cmdName2 = "SelectAllFromItemGroupEntitiesTableCommand" + _infoStore.Title;
            var command2 = DbBoundary.TryGetDataCommand(cmdName2);
            if (command2 == null)
            {
                string itemGroupEntitiesSQL = string.Format("SELECT * FROM {0}", _itemGroupEntitiesTable);
                command2 = DbBoundary.CreateDataCommand(itemGroupEntitiesSQL);
                DbBoundary.AddCommandToCache(cmdName2, command2);
            }

            using (IDataReader reader2 = command2.ExecuteReader())
            {
                DataTable itemGroupEntitiesTable = DbBoundary.ConvertReaderToDataTable(reader2, _itemGroupEntitiesTable.TableName);
                reader2.Close();
                DbBoundary.AddDataTableToDataSet(itemGroupEntitiesTable, _dsSiteToSiteEntities);
            }

            // The relation is named from its two column names joined by an underscore, as "<site
            // id column>_<entity site id column>".
            string relationName = _dsSiteToSiteEntities.Tables[_sitesTable.TableName].Columns[_siteIdColumn.ColumnName].ColumnName + "_" +
                                  _dsSiteToSiteEntities.Tables[_itemEntitiesTable.TableName].Columns[_itemEntitySiteIdColumn.ColumnName].ColumnName;

            // The final false creates no constraints. Entity rows whose site id matches no site
            // are therefore accepted.
            _dsSiteToSiteEntities.Relations.Add(relationName,
                                                _dsSiteToSiteEntities.Tables[_sitesTable.TableName].Columns[_siteIdColumn.ColumnName],
                                                _dsSiteToSiteEntities.Tables[_itemEntitiesTable.TableName].Columns[_itemEntitySiteIdColumn.ColumnName],
                                                false);

            // This overload creates constraints, so the item entity id column must be unique and
            // every group row's id must exist among the item entities. Otherwise Add throws, and
            // ConcreteLoad reports the whole relations stage as failed.
            _dsSiteToSiteEntities.Relations.Add(_dsSiteToSiteEntities.Tables[_itemEntitiesTable.TableName].Columns[_itemEntityIdColumn.ColumnName],
                                                 _dsSiteToSiteEntities.Tables[_itemGroupEntitiesTable.TableName].Columns[_itemGroupEntityIdColumn.ColumnName]);
        }

        /// <summary>
        /// Joins the sites-columns table with the properties table on property id. Each resulting
        /// row holds a SiteID followed by every column of the matching property.
        /// </summary>
        void CreateSiteToSiteColumnsRelation()
        {
            // Without a sites-columns table nothing is queried, and _dsSitesToSiteColumns keeps
            // its previous value.
            if (_sitesColumnsTable == null)
            {
                return;
            }

            _dsSitesToSiteColumns = QueryDataSet("SELECT " + String.Format("{0}.SiteID, {1}.* FROM {2}, {3} WHERE {4}.ID = {5}.PropertyID", _sitesColumnsTable.TableName,
                _propertiesTable.TableName, _sitesColumnsTable.TableName, _propertiesTable.TableName, _propertiesTable.TableName, _sitesColumnsTable.TableName));
        }

        // 018's SqlOM writes its keywords as hidden strings, which are no SQL here: the load's selects run as data
        // commands, as its lists' does.
        DataSet QueryDataSet(string sql)
        {
            // Runs the text as a new, uncached data command and returns a dataset holding one
            // table with its rows.
            var dataSet = new DataSet();
            using (IDataReader reader = DbBoundary.CreateDataCommand(sql).ExecuteReader())
                DbBoundary.AddDataTableToDataSet(DbBoundary.ConvertReaderToDataTable(reader), dataSet);
            return dataSet;
        }

        /// <summary>
        /// Builds one virtual server from its row and registers it in _idToVirtualServer under its
        /// database id. It then loads each root site of that server from the shared sites dataset.
        /// Errors in the extra data are ignored in favour of the defaults. A bad name, URL, GUID or
        /// id throws to ConcreteLoad, which reports this server and moves on.
        /// </summary>
        SPS2003VirtualServer LoadVirtualServer(DataRow vServerRow, IEnumerable<Prefix> prefixes, int numTotalFiles, ref int numFilesDone)
        {
            // The default limit is 50 × 1024 × 1024 = 52,428,800 bytes, kept when the row has no
            // extra data or it fails to deserialize.
            long fileSizeLimit = 50 * 1024 * 1024;
            string[] blockedExtensions = null;
            if (vServerRow[_virtualServerExtraDataColumn.ColumnName] != DBNull.Value)
            {
                try
                {
                    var extraData =
                        Utils.DeserializeFromXml<SPS2003VirtualServerExtraData>(Encoding.UTF8.GetString((byte[])vServerRow[_virtualServerExtraDataColumn.ColumnName]));
                    if (extraData != null)
                    {
                        fileSizeLimit = extraData.MaxFileSize;
                        // Extra data without blocked extensions falls back to the store's list.
                        // When the row has no extra data at all, BlockedExtensions stays null.
                        blockedExtensions = extraData.BlockedExtensions ?? LoadInfoStoreBlockedExtensions();
                    }
                }
                catch { }
            }
            // The stored URL is decoded before use. new Guid throws on text that is not a GUID,
            // which fails the whole server.
            var virtualServer = new SPS2003VirtualServer(vServerRow[_virtualServerNameColumn.ColumnName].ToString(), (SPS2003InfoStore)_infoStore,
                Utils.UrlDecode(vServerRow[_virtualServerUrlColumn.ColumnName].ToString()),
                new Guid(vServerRow[_virtualServerGuidColumn.ColumnName].ToString()), prefixes, fileSizeLimit);
            virtualServer.BlockedExtensions = blockedExtensions;

            int vsId = int.Parse(vServerRow[_virtualServerIdColumn.ColumnName].ToString());

            _idToVirtualServer.Add(vsId, virtualServer);
            virtualServer.Id = vsId;

            // A nonzero deleted flag only marks the server as deleted. Its root sites are still
            // loaded below.
            if (int.Parse(vServerRow[_virtualServerIsDeletedColumn.ColumnName].ToString()) != 0)
            {
                MarkItemAsDeleted(virtualServer);
            }

            // The first server to reach this point fills _sitesDataSet with the whole sites table,
            // and later servers and LoadGlobalSiteTemplates reuse it.
            if (_sitesDataSet == null)
            {
                _sitesDataSet = new DataSet();

                var cmdName1 = "SelectAllFromSitesTableCommand" + _infoStore.Title;
                var command1 = DbBoundary.TryGetDataCommand(cmdName1);
                if (command1 == null)
                {
                    string sitesSQL = string.Format("SELECT * FROM {0}", _sitesTable);
                    command1 = DbBoundary.CreateDataCommand(sitesSQL);
                    DbBoundary.AddCommandToCache(cmdName1, command1);
                }

                using (IDataReader sitesReader = command1.ExecuteReader())
                {
                    DataTable sitesTable = DbBoundary.ConvertReaderToDataTable(sitesReader, _sitesTable.TableName);
                    sitesReader.Close();
                    DbBoundary.AddDataTableToDataSet(sitesTable, _sitesDataSet);
                }
            }

            // Root sites are picked by this server's id, for example "<server id column> = 3 AND
            // <root site column> = true" for vsId 3. Each one is loaded with no parent. A site
            // that fails is reported together with the server's display name, and the loop goes
            // on.
            Command cmd = CommandManager.ThreadCommand;
            //read all root sites
            foreach (DataRow rootSiteRow in _sitesDataSet.Tables[0].Select(_siteVirtualServerIdColumn.ColumnName + " = " + vsId.ToString() + " AND " + _siteIsRootSiteColumn.ColumnName + " = true"))
            {
                if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                    break;
                try
                {
                    SPS2003Site site = LoadSite(rootSiteRow, null, virtualServer, numTotalFiles, ref numFilesDone);
                    if ((cmd != null) && (cmd.RequiresProgressStatusIndicator) && (cmd.CurrentSubIndicator.StopSignaled))
                    {
                        cmd.CurrentSubIndicator.Update((double)(_numDone++) / _numTotal, "Loading root site " + site.Url);
                    }
                }
                catch (Exception e)
                {
                    string siteUrl = Utils.GetStringOrNullRepresentation(rootSiteRow[_siteUrlColumn.ColumnName]);

                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading root site '{0}' for virtual server '{1}'",
                            siteUrl, virtualServer.DisplayName);
                    Log.WriteLine(LogLevel.Error, LogName, "LoadVirtualServer: Failed loading root site {0} for virtual server {1}",
                        siteUrl, virtualServer.DisplayName, e);
                }

            }
            // ConcreteLoad ignores the return value, because the server has already been
            // registered in _idToVirtualServer.
            return virtualServer;
        }
    }
}
