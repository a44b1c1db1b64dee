/*
 * Loads an SPS2003 info store's folder and file hierarchy from the database, and saves virtual
 * servers and their included paths back to it. InitCache reads every row of the folders and files
 * tables once and indexes them by parent folder ID and by containing folder ID. LoadFolder then
 * walks that index recursively from a list's root row, building folders and files (through
 * LoadFile) and registering them in the handler's ID maps. Extra-data blobs are read as UTF-8 XML
 * first and as binary if that fails, and any embedded source XML is turned into a generator
 * through GetGeneratorType. InitCache must run before LoadFolder, which reads
 * _foldersByParentIdCache without a null check, and ClearLocalCache releases the row caches
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.SPS2007Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.Common;
using CalneNia;
using Talnelio.Common.Commands;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Db handler for SPS2003
    /// </summary>
    public partial class SPS2003DbHandler : InfoStoreDbHandler, IItemContainer
    {
        /// <summary>
        /// Returns null when the XML is empty, has no root element, or has a root named
        /// "SourceInfo" or "Info". Otherwise the root element name is resolved as a type in the
        /// CalneNia assembly, ignoring case. Any failure, including malformed XML
        /// or an unknown type, is logged and gives null, so callers must handle null.
        /// </summary>
        private Type GetGeneratorType(string sourceXml)
        {
            try
            {
                if (string.IsNullOrEmpty(sourceXml))
                    return null;
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(sourceXml);
                if (doc.DocumentElement == null) return null;
                if (doc.DocumentElement.Name == "SourceInfo" || doc.DocumentElement.Name == "Info") return null;
                var typeName = doc.DocumentElement.Name;
                // For a root element named Foo this builds "CalneNia.Foo,CalneNia". The two true
                // arguments make GetType throw when the type is missing, so an unknown name ends
                // in the catch below rather than returning null here.
                return Type.GetType(string.Format("CalneNia.{0},CalneNia", typeName), true, true);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Verbose, LogName, "Failed To get generator type", ex);
                return null;
            }
        }

        /// <summary>
        /// Input: query and init cache 
        /// Process : import folders and files
        /// </summary>
        private void InitCache()
        {
            // The folder DataSet doubles as the loaded flag. Once it is set, later calls return at
            // once and reuse the rows already read, until ClearLocalCache sets it back to null.
            if (_foldersCache != null) return;

            #region Folders

            _foldersCache = new DataSet();

            // The cache key includes the info store title, so each store keeps its own prepared
            // SELECT. The command is built and cached only on the first call for that store.
            var cacheKey = "SelectAllFromFoldersTableCommand" + _infoStore.Title;
            var selectFoldersCommand = DbBoundary.TryGetDataCommand(cacheKey);
            if (selectFoldersCommand == null)
            {
                var selectFoldersCmdTxt = string.Format("SELECT * FROM {0}", _foldersTable);

                selectFoldersCommand = DbBoundary.CreateDataCommand(selectFoldersCmdTxt);

                DbBoundary.AddCommandToCache(cacheKey, selectFoldersCommand);
            }

            using (var folderReader = selectFoldersCommand.ExecuteReader())
            {
                // The whole reader is copied into a DataTable named after the folders table, so
                // the index built below can use plain DataRow access after the reader is closed.
                var folderTable = DbBoundary.ConvertReaderToDataTable(folderReader, _foldersTable.TableName);
                folderReader.Close();
                DbBoundary.AddDataTableToDataSet(folderTable, _foldersCache);
            }

            _foldersByParentIdCache = new Dictionary<int, List<DataRow>>();

            var folderParentIdColumnName = _folderParentFolderIdColumn.ColumnName;
            // Groups folder rows by parent ID so LoadFolder can find a folder's children without
            // scanning the table. Rows with parent IDs 1, 1 and 2 give {1: [row1, row2], 2:
            // [row3]}, keeping table order within each list.
            foreach (DataRow folderRow in _foldersCache.Tables[0].Rows)
            {
                var parentId = ConvertToInt(folderRow[folderParentIdColumnName]);
                List<DataRow> parentList;

                // A missing key and a null list both lead to a fresh list being stored, so every
                // key present afterwards maps to a non-null list.
                if (!_foldersByParentIdCache.TryGetValue(parentId, out parentList) || parentList == null)
                {
                    parentList = new List<DataRow>();
                    _foldersByParentIdCache[parentId] = parentList;
                }
                parentList.Add(folderRow);
            }

            #endregion

            #region Files 

            // The files section mirrors the folders section and reuses the same command variable
            // for the cached SELECT on the files table.
            _filesCache = new DataSet();

            cacheKey = "SelectAllFromFilesTableCommand" + _infoStore.Title;
            selectFoldersCommand = DbBoundary.TryGetDataCommand(cacheKey);
            if (selectFoldersCommand == null)
            {
                var selectFilesCmdTxt = string.Format("SELECT * FROM {0}", _filesTable);

                selectFoldersCommand = DbBoundary.CreateDataCommand(selectFilesCmdTxt);

                DbBoundary.AddCommandToCache(cacheKey, selectFoldersCommand);
            }
            using (var fileReader = selectFoldersCommand.ExecuteReader())
            {
                var fileTable = DbBoundary.ConvertReaderToDataTable(fileReader, _filesTable.TableName);
                fileReader.Close();
                DbBoundary.AddDataTableToDataSet(fileTable, _filesCache);
            }

            // Indexes file rows by the ID of their containing folder. LoadFolder looks up its own
            // folder ID here to find the files it must build.
            _filesByFolderIdCache = new Dictionary<int, List<DataRow>>();
            var fileFolderIdColumnName = _fileFolderIdColumn.ColumnName;
            foreach (DataRow fileRow in _filesCache.Tables[0].Rows)
            {
                var careId = ConvertToInt(fileRow[fileFolderIdColumnName]);
                List<DataRow> careList;

                if (!_filesByFolderIdCache.TryGetValue(careId, out careList) || careList == null)
                {
                    careList = new List<DataRow>();
                    _filesByFolderIdCache[careId] = careList;
                }
                careList.Add(fileRow);
            }

            #endregion
        }

        /// <summary>
        /// Clears all the caches in the local cache.
        /// Use this method in the end of LoadChildren
        /// </summary>
        private void ClearLocalCache()
        {
            // Only the files DataSet is tested, so a call made when nothing has been cached
            // returns without touching the other fields.
            if (_filesCache == null) return;

            _filesByFolderIdCache.Clear();
            _filesByFolderIdCache = null;

            _foldersByParentIdCache.Clear();
            _foldersByParentIdCache = null;

            _foldersCache.Dispose();
            _foldersCache = null;

            _filesCache.Dispose();
            _filesCache = null;

            // Requests a full garbage collection once the row caches are dropped, so the memory
            // held by the folder and file tables can be reclaimed before later work.
            GC.Collect();
        }

        /// <summary>
        /// Recursively Loads all sub folders and files of a folder from DB.
        /// 
        /// </summary>
        /// <param name="list"></param>
        /// <param name="parent">Parent folder (null if no parent)</param>
        /// <param name="folderRow"></param>
        /// <param name="numFilesDone"></param>
        /// <returns>Loaded folder</returns>
        private SPS2003Folder LoadFolder(SPS2003BaseList list, SPS2003Folder parent, DataRow folderRow, ref int numFilesDone)
        {
            // These are the defaults kept when the row has no readable extra data: an empty unique
            // ID, not migrated through the migration API, and no source XML, metadata defaults or
            // deploy source.
            var infoItemUniqueId = string.Empty;
            bool migrationApiMigratedItem = false;
            SPS2003Folder folder;
            string sourceXml = null;
            List<MetaDataDefaults> metaDataDefaults = null;
            CompositeInfoItem deploySource = null;

            // Read item extra-data
            if (_folderExtraDataColumn != null && folderRow[_folderExtraDataColumn.ColumnName] != System.DBNull.Value)
            {
                SPS2003FolderExtraData extraData;

                try
                {
                    // read as string
                    extraData = Utils.DeserializeFromXml<SPS2003FolderExtraData>(Encoding.UTF8.GetString((byte[])folderRow[_folderExtraDataColumn.ColumnName]));
                }
                catch
                {
                    // if failes read as binary
                    Log.WriteLine(LogLevel.Exception, LogName, "Failed deserializing extradata of folder from Xml");
                    // The binary fallback reads the same column bytes. A result that is not an
                    // SPS2003FolderExtraData becomes null through the as cast, and the block below
                    // is then skipped. If both attempts throw, the exception leaves LoadFolder,
                    // and a recursive caller records it as a failed sub-folder.
                    extraData = Utils.DeserializeBinary(folderRow[_folderExtraDataColumn.ColumnName] as byte[]) as SPS2003FolderExtraData;
                }

                if (extraData != null)
                {
                    if (!String.IsNullOrEmpty(extraData.DeploySourceUrl))
                    {
                        // Resolves the deploy source by fetching the source info store named in
                        // the extra data and indexing it with the stored URL. The result must be a
                        // CompositeInfoItem or the cast throws.
                        deploySource = (CompositeInfoItem)_infoStore.InfoProject.GetInfoStoreByType(extraData.DeploySourceInfoStore, InfoStoreLocation.Source)[extraData.DeploySourceUrl];
                    }

                    migrationApiMigratedItem = extraData.IsMigrationAPIMigratedItem;
                    infoItemUniqueId = extraData.InfoItemUniqueId;
                    sourceXml = extraData.SourceXml;
                    metaDataDefaults = extraData.MetaDataDefault;
                }
            }

            // A null parent marks the list's root row. Instead of creating a new folder, the list
            // object itself is filled in, so the value returned is the list.
            if (parent == null)
            {
                folder = list;
                list.DeploySource = deploySource;
            }
            else
            {
                var mUrl = folderRow[_folderUrlColumn.ColumnName].ToString();
                var mDisplayName = folderRow[_folderNameColumn.ColumnName].ToString();
                var folderSpsId = folderRow[_folderSpsIdColumn.ColumnName].ToString();

                folder = new SPS2003Folder(mUrl, mDisplayName, folderSpsId, parent, deploySource);
            }

            //extradata
            folder.IsMigrationAPIMigratedItem = migrationApiMigratedItem;
            folder.InfoItemUniqueId = infoItemUniqueId;

            // source xml 
            if (!string.IsNullOrEmpty(sourceXml))
            {
                // The generator type is resolved before the try so that both deserialization
                // attempts use it. A null type, from a SourceInfo or Info root or a name that
                // cannot be resolved, leaves SourceXml unset.
                Type type = GetGeneratorType(sourceXml);
                try
                {
                    // Try to oonvert xml using legacy method
                    if (type != null) folder.SourceXml = Utils.DeserializeFromXml(sourceXml, type) as SourceXmlGenerator;
                }
                catch (Exception e)
                {
                    // Try to deserialize using new method 
                    Log.WriteLine(LogLevel.Exception, LogName, "Error while deserializing folder extra data from DB", e);
                    // The custom deserializer is tried only after the standard one throws. If it
                    // throws as well, the exception leaves LoadFolder.
                    if (type != null) folder.SourceXml = Utils.DeserializeFromXmlCustom(sourceXml, type) as SourceXmlGenerator;
                }
            }

            // The folder ID is parsed from the row's text, so a non-numeric value throws here.
            // This ID is the key for the child folders, the files and the ID maps below.
            var folderId = int.Parse(folderRow[_folderIdColumn.ColumnName].ToString());

            // properties
            var folderPropertiesData = folderRow[_folderPropertiesColumn.ColumnName] as byte[];
            // Properties are built with the parent as context; for the root row that parent is
            // null.
            if (folderPropertiesData != null) BuildItemPropertiesFromData(parent, folder, folderPropertiesData);

            // Set info-item ID
            if (!(folder is SPS2003BaseList))
            {
                // Don't need to update the ID field of the list as it is its "list guid" that is in fact a unique ID
                // and not comparable with ID's of the folders
                folder.Id = folderId;
            }

            // Registering both directions lets later code go from a folder object to its database
            // ID and back.
            _folderToId.Add(folder, folderId);
            _idToFolder.Add(folderId, folder);

            // Mark folder as deleted
            if (int.Parse(folderRow[_folderIsDeletedColumn.ColumnName].ToString()) != 0)
                MarkItemAsDeleted(folder);

            // The thread's current command, if there is one, supplies the progress indicator and
            // stop signal checked in both loops below. With no command, loading runs to the end
            // without progress updates.
            var command = CommandManager.ThreadCommand;

            // is exist any fold with this parent ?
            if (_foldersByParentIdCache.TryGetValue(folderId, out List<DataRow> subFolderRows) &&
                subFolderRows != null && subFolderRows.Count > 0)
            {
                // Each child row is loaded by recursion with this folder as its parent, so the
                // whole subtree is built depth-first before this folder's own files are read.
                foreach (var candle in subFolderRows)

                {
                    // A stop signal ends the sub-folder loop. The files loop checks the same
                    // signal, so once it is raised this folder's files are skipped too.
                    if (command != null && command.RequiresProgressStatusIndicator &&
                        command.CurrentSubIndicator.StopSignaled)
                        break;


                    // _numDone is post-incremented, so the fraction reflects the count before this
                    // item. With 30 of 120 items done it reports 0.25.
                    if (command != null && command.RequiresProgressStatusIndicator)
                        command.CurrentSubIndicator.Update((double)_numDone++ / _numTotal,
                            "Loading folder " + folder.Url);

                    // A failure in one sub-folder, including anything thrown deeper in its
                    // subtree, is reported and logged, and the loop moves on to the next sibling.
                    try
                    {
                        LoadFolder(list, folder, candle, ref numFilesDone);
                    }
                    catch (Exception ex)
                    {
                        var erEntryId = Utils.GetStringOrNullRepresentation(
                            Utils.GetFirstNonEmptyObject(candle[_folderIdColumn.ColumnName],
                                (candle[_folderUrlColumn.ColumnName])));
                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error,
                            "Failed loading sub-folder: {0}",
                            erEntryId);
                        Log.WriteLine(LogLevel.Warning, LogName, "LoadFolder: Failed loading sub-folder {0} from DB", erEntryId, ex);
                    }
                }
            }

            // read files of this folder

            if (_filesByFolderIdCache != null && _filesByFolderIdCache.ContainsKey(folderId))
            {
                // store parents in temporary dictionary
                var parentUrls = new Dictionary<SPS2003File, string>();

                // Rows come from the index built by InitCache. The ContainsKey test above keeps
                // folders that have no files out of this loop.
                foreach (var fileRow in _filesByFolderIdCache[folderId])
                {
                    if (command != null && command.RequiresProgressStatusIndicator &&
                        command.CurrentSubIndicator.StopSignaled) break;

                    SPS2003File file;
                    var erEntryId = Utils.GetStringOrNullRepresentation(fileRow[_fileUrlColumn.ColumnName]);
                    try
                    {
                        // A file that fails to build is reported and skipped. Its extra data,
                        // progress step, file count and properties are then never processed.
                        file = LoadFile(folder, fileRow);
                    }
                    catch (Exception ex)
                    {
                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading file: {0}", erEntryId);
                        Log.WriteLine(LogLevel.Warning, LogName, "LoadFolder: Failed loading file {0} from DB", erEntryId, ex);
                        continue; // file not loaded, no children to load
                    }

                    if (_fileExtraDataColumn != null && fileRow[_fileExtraDataColumn.ColumnName] != System.DBNull.Value)
                    {
                        SPS2003FileExtraData extraData;

                        try
                        {
                            // read as string
                            extraData = Utils.DeserializeFromXml<SPS2003FileExtraData>(Encoding.UTF8.GetString((byte[])fileRow[_fileExtraDataColumn.ColumnName]));
                        }
                        catch
                        {
                            // if failes read as binary
                            Log.WriteLine(LogLevel.Exception, LogName, "Failed deserializing extradata of file from Xml");
                            // As with folders, a binary result of the wrong type becomes null,
                            // which leaves the file with only the values LoadFile gave it.
                            extraData = Utils.DeserializeBinary(fileRow[_fileExtraDataColumn.ColumnName] as byte[]) as SPS2003FileExtraData;
                        }

                        if (extraData != null)
                        {
                            file.IsMigrationAPIMigratedItem = extraData.IsMigrationAPIMigratedItem;
                            file.InfoItemUniqueId = extraData.InfoItemUniqueId;
                            file.ExecuteDeleteBeforeCommit = extraData.DummyFileItem;
                            file.ExistingItemID = extraData.ExistingItemID;
                            // Parent links are only collected here and resolved after the loop,
                            // because the parent file may sit in a row that has not been loaded
                            // yet.
                            if (extraData.ParentItemUrl != null)
                                parentUrls[file] = extraData.ParentItemUrl;
                            file.VersionComments = extraData.VersionComments;
                            // migration api links to other file
                            if (!String.IsNullOrEmpty(extraData.LinkedItemUrl))
                                _fileToLinkedItemUrl[file] = extraData.LinkedItemUrl;
                            
                            if (extraData.Attachments != null && extraData.Attachments.Length > 0)
                                file.AddAttachments(extraData.Attachments);
                            
                            if (!String.IsNullOrEmpty(extraData.PageZones))
                                file.PageZones = extraData.PageZones;

                            if (!String.IsNullOrEmpty(extraData.ProgId))
                                file.ProgId = extraData.ProgId;

                            // source xml 
                            if (!string.IsNullOrEmpty(extraData.SourceXml))
                            {
                                Type type = GetGeneratorType(extraData.SourceXml);
                                try
                                {
                                    // Try to oonvert xml using legacy method
                                    if (type != null) file.SourceXml = Utils.DeserializeFromXml(extraData.SourceXml, type) as SourceXmlGenerator;
                                }
                                catch (Exception e)
                                {
                                    // Try to deserialize using new method 
                                    Log.WriteLine(LogLevel.Exception, LogName, "Error while deserializing file extra data from DB", e);
                                    if (type != null) file.SourceXml = Utils.DeserializeFromXmlCustom(extraData.SourceXml, type) as SourceXmlGenerator;
                                }
                            }

                            // adds webparts data
                            if (extraData.PageWebParts != null && extraData.PageWebParts.Length > 0)
                                file.AddWebPartsToFile(extraData.PageWebParts);
                        }
                    }

                    if (command != null && command.RequiresProgressStatusIndicator)
                        command.CurrentSubIndicator.Update((double) _numDone++ / _numTotal, "Loading " + folder.Url);

                    // numFilesDone is passed by ref through the recursion, so it counts the files
                    // loaded across the whole tree, not just this folder. Files that failed to
                    // load are not counted.
                    numFilesDone++;

                    // properties
                    var filePropertiesData = fileRow[_filePropertiesColumn.ColumnName] as byte[];
                    // Properties are built with the containing folder.
                    if (filePropertiesData != null) BuildItemPropertiesFromData(folder, file, filePropertiesData);
                }

                // set all parents
                foreach (var kvp in parentUrls)
                {
                    // This runs only after every file in this folder has been built, so a parent
                    // URL can be found through the folder's indexer. The explicit cast throws if
                    // the indexer returns an item that is not an SPS2003File, and that exception
                    // is not caught inside this method.
                    var file = kvp.Key;
                    string url = kvp.Value;
                    // this may be a folder as well, but SPS2003File will handle that as well.
                    SPS2003File parentFile = (SPS2003File)folder[url];
                    file.ParentItem = parentFile;
                }
            }

            // set metadata defaults 
            if (metaDataDefaults != null && metaDataDefaults.Count > 0) folder.MetaDataDefaults = metaDataDefaults;
            return folder;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="fileRow"></param>
        /// <returns></returns>
        private SPS2003File LoadFile(SPS2003Folder folder, DataRow fileRow)
        {
            // Whether the deploy source column is empty decides between a plain new file and one
            // that references an existing item in a source info store.
            var deploySource = fileRow[_fileDeploySourceColumn.ColumnName];
            var deploySourceInfoStore = fileRow[_fileDeploySourceInfoStoreColumn.ColumnName];

            var version = fileRow[_fileVersionColumn.ColumnName];
            // An empty or DBNull version becomes null, so the file is built with no version rather
            // than an empty string.
            if (version == null || version == DBNull.Value || version.ToString().Length == 0)
                version = null;

            // Any non-zero IsDeleted value counts as deleted. The text is parsed, so a non-numeric
            // value throws, and LoadFolder then reports the file as failed.
            var deleted = int.Parse(fileRow[_fileIsDeletedColumn.ColumnName].ToString()) != 0;

            SPS2003File file;
            if (deploySource == null || deploySource == DBNull.Value || deploySource.ToString().Length == 0)
            {
                var fileSpsId = fileRow[_fileSpsIdColumn.ColumnName].ToString();

                file = new SPS2003File(folder, fileRow[_fileUrlColumn.ColumnName].ToString(), fileRow[_fileNameColumn.ColumnName].ToString(), null, folder.ChildrenPropertySet, (string)version, fileSpsId, string.Empty, deleted, false);
            }
            else
            {
                var infoStoreType = deploySourceInfoStore.ToString();

                
                // Existing-item: Retrieve existing InfoItem reference 
                var sourceInfoStore = _infoStore.InfoProject.GetInfoStoreByType(infoStoreType, InfoStoreLocation.Source);

                var s = deploySource.ToString();
                // The stored deploy source takes one of three forms. A bare URL is looked up
                // directly; "<dbId>|##|<typeName>" is looked up by database ID;
                // "<version>\r\n<url>" is looked up by URL and version. The "|##|" marker is
                // tested first, so a string containing both markers is treated as the ID form.
                int serializedTypeStart = s.IndexOf("\r\n");
                int folderSerializationStart = s.IndexOf("|##|");
                InfoItem sourceItem;
                if (serializedTypeStart == -1 && folderSerializationStart == -1)
                {
                    sourceItem = sourceInfoStore[s];
                }
                else if (folderSerializationStart != -1)
                {
                    // For "42|##|Some.Type" this gives "Some.Type", which is resolved in the
                    // assembly that defines the source store's class. An empty name leaves type
                    // null.
                    var itemType = s.Substring(folderSerializationStart + 4);
                    Type type = null;
                    if (!string.IsNullOrEmpty(itemType))
                    {
                        type = sourceInfoStore.GetType().Assembly.GetType(itemType);
                    }
                    // The text before the marker must parse as an int, such as 42, or int.Parse
                    // throws. The lookup then goes through the source store's own DB handler.
                    var dbID = int.Parse(s.Substring(0, folderSerializationStart));
                    sourceItem = sourceInfoStore.InfoProject.StoresDbHandlers[sourceInfoStore].GetInfoItemByDbId(dbID, type) as InfoItem;
                }
                else
                {
                    // For "3.0\r\n/a/doc.txt" the version is "3.0" and the URL is "/a/doc.txt";
                    // the +2 skips both characters of the line break.
                    string itemVersion = s.Substring(0, serializedTypeStart);
                    string itemUrl = s.Substring(serializedTypeStart + 2);
                    sourceItem = sourceInfoStore.GetItemByUrlAndVersion(itemUrl, itemVersion);
                }
                
                var fileSpsId = fileRow[_fileSpsIdColumn.ColumnName].ToString();

                // Create file
                file = new SPS2003File(folder, fileRow[_fileUrlColumn.ColumnName].ToString(), fileRow[_fileNameColumn.ColumnName].ToString(), sourceItem, folder.ChildrenPropertySet, (string)version, fileSpsId, string.Empty, deleted, false);
            }

            // The file ID is read with ConvertToInt and registered in _idToFile before any deleted
            // mark is applied.
            var dbId = ConvertToInt(fileRow[_fileIdColumn.ColumnName]);                        

            file.Id = dbId;
            _idToFile.Add(dbId, file);

            if (deleted) MarkItemAsDeleted(file);

            return file;
        }

        #region Update helpers

        /// <summary>
        /// Starts each update with an empty deleted-items set before the base update runs, so
        /// deletions recorded in an earlier update are not carried over.
        /// </summary>
        public override void Update(bool updateStatusBar, bool optimize)
        {
            _deletedItems = new HashSet<InfoItem>();

            base.Update(updateStatusBar, optimize);
        }

        /// <summary>
        /// Update query for the item.
        /// </summary>
        protected override void SaveItem(InfoItem item)
        {
            // The tests run in order, so SPS2003BaseList objects, which the loader treats as
            // folders, fall into the SPS2003Folder branch. Any other item type throws
            // DEUnexpectedException.
            if (item is SPS2003VirtualServer)
                SaveVirtualServer((SPS2003VirtualServer)item);
            else if (item is SPS2003Site) SaveSite((SPS2003Site)item);
            else if (item is SPS2003Folder) SaveFolder((SPS2003Folder)item);
            else if (item is SPS2003File) SaveFile((SPS2003File)item);
            else throw new DEUnexpectedException();
        }

        /// <summary>
        /// Save virtual server to db
        /// </summary>
        /// <param name="vServer"></param>
        private void SaveVirtualServer(SPS2003VirtualServer vServer)
        {
            int newId;

            var dbExtraData = new SPS2003VirtualServerExtraData(vServer);

            // Extra data is stored as the UTF-8 bytes of its XML form, which is the same encoding
            // the loaders try first when reading folder and file extra data.
            object dbExtraData1 = Encoding.UTF8.GetBytes(Utils.SerializeToXml(dbExtraData));

            // The INSERT and its parameters are built once per store title; later calls only set
            // the four values.
            var cacheKey = "InsertVirtualServerCommand" + _infoStore.Title;
            var updateVServerCommand = DbBoundary.TryGetDataCommand(cacheKey);
            if (updateVServerCommand == null)
            {
                var updateVServerCmdTxt = string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}) VALUES ( @name, @url, @virtualServerGuid, @extraData)", _virtualServersTable, _virtualServerNameColumn, _virtualServerUrlColumn, _virtualServerGuidColumn, _virtualServerExtraDataColumn);

                updateVServerCommand = DbBoundary.CreateDataCommand(updateVServerCmdTxt);

                updateVServerCommand.Parameters.Add(DbBoundary.CreateDataParameter(_virtualServerNameColumn, "@name"));
                updateVServerCommand.Parameters.Add(DbBoundary.CreateDataParameter(_virtualServerUrlColumn, "@url"));
                updateVServerCommand.Parameters.Add(DbBoundary.CreateDataParameter(_virtualServerGuidColumn, "@virtualServerGuid"));
                if (dbExtraData1 != null)
					updateVServerCommand.Parameters.Add(DbBoundary.CreateDataParameter(_virtualServerExtraDataColumn, "@extraData"));

                DbBoundary.AddCommandToCache(cacheKey, updateVServerCommand);
            }

            DbBoundary.SetDataParameterValue(updateVServerCommand, "@name", vServer.Name);
            DbBoundary.SetDataParameterValue(updateVServerCommand, "@url", vServer.Url);
            DbBoundary.SetDataParameterValue(updateVServerCommand, "@virtualServerGuid", vServer.Guid.ToString());
            if (dbExtraData1 != null)
				DbBoundary.SetDataParameterValue(updateVServerCommand, "@extraData", dbExtraData1);

            updateVServerCommand.ExecuteNonQuery();

            try
            {
                // The identity of the row just inserted becomes the server's ID. If it cannot be
                // read, the failure is logged with the URL and rethrown, so the server keeps its
                // old ID and no included paths are written.
                newId = DbBoundary.SelectIdentity();
            }
            catch (Exception)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Failed retrieving virtual server ID for {0}", vServer.Url);
                throw;
            }

            var logLevel = LogLevel.Verbose;
            // An ID that is already in the map raises the log level to Warning. The map entry is
            // then overwritten with this server either way.
            var wasAlreadyInDb = _idToVirtualServer.ContainsKey(newId);
            if (wasAlreadyInDb)
            {
                logLevel = LogLevel.Warning;
                if (_idToVirtualServer.ContainsKey(newId))
                {
                    // We should never get two different site objects with teh same ID
                    Log.WriteLine(logLevel, LogName, "SaveVirtualServer: A virtual server already exists for this ID: {0}", GetObjectLogString(vServer));
                }
            }

            Log.WriteLine(logLevel, LogName, "SaveVirtualServer: Saved {0} with ID {1}", GetObjectLogString(vServer), newId);

            _idToVirtualServer[newId] = vServer;
            // The ID must be set before SaveIncludedPaths runs, because that method writes it into
            // each path row.
            vServer.Id = newId; // Update site ID

            SaveIncludedPaths(vServer);
        }

        /// <summary>
        /// Save included paths to db
        /// </summary>
        /// <param name="vServer"></param>
        private void SaveIncludedPaths(SPS2003VirtualServer vServer)
        {
            // A null path array and an empty one both mean there is nothing to write.
            if (vServer.IncludedPaths == null ||
                vServer.IncludedPaths.Length == 0)
            {
                return;
            }

            foreach (var path in vServer.IncludedPaths)
            {
                try
                {
                    // The command is fetched from the cache on every iteration but built only the
                    // first time for this store title.
                    var cacheKey = "InsertIntoIncludedPathsTableCommand" + _infoStore.Title;
                    var updatePathCommand =
                        DbBoundary.TryGetDataCommand(cacheKey);
                    if (updatePathCommand == null)
                    {
                        var updatePathCommandText =
                            string.Format(
                                "INSERT INTO {0} ({1}, {2}) VALUES ( @includedPathVirtualServerId, @includedPathPath )",
                                _includedPathsTable,
                                _includedPathVirtualServerIdColumn,
                                _includedPathPathColumn);

                        updatePathCommand = DbBoundary.CreateDataCommand(updatePathCommandText);

                        updatePathCommand.Parameters.Add(DbBoundary.CreateDataParameter(_includedPathVirtualServerIdColumn,
                            "@includedPathVirtualServerId"));

                        updatePathCommand.Parameters.Add(DbBoundary.CreateDataParameter(_includedPathPathColumn,
                            "@includedPathPath"));

                        DbBoundary.AddCommandToCache(cacheKey, updatePathCommand);
                    }

                    DbBoundary.SetDataParameterValue(updatePathCommand, "@includedPathVirtualServerId",
                        vServer.Id);
                    // Each path is stored as its name and prefix type joined by a newline. A path
                    // named "/sites" gives "/sites\n" followed by the text of its PrefixType
                    // value.
                    DbBoundary.SetDataParameterValue(updatePathCommand, "@includedPathPath",
                        path.Name + "\n" + path.PrefixType.ToString());

                    updatePathCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // A failing path is recorded in the failed-items report and logged, and the
                    // loop continues with the remaining paths.
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error,
                        "Failed saving included path '{0}' on virtual server '{1}'", path.Name,
                        vServer.DisplayName);
                    Log.WriteLine(LogLevel.Warning, LogName, "SaveIncludedPaths: Failed saving included path {0} to DB", path.Name, ex);
                }
            }
        }
        #endregion
    }
}
