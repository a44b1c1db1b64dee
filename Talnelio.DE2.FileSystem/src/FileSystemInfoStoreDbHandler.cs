/*
 * Keeps a tree of file-system roots, folders and files in step with three database tables, and
 * hands property-set and security tables to the base handler. ConcreteLoad reads the roots,
 * folders and files tables whole into one DataSet and indexes folder rows by parent id. LoadRoot,
 * LoadFolder and LoadFile then rebuild the objects depth first, and the security tables are read
 * after that. SaveItem, ModifyItem and RemoveItem turn single items into INSERT, UPDATE and DELETE
 * statements, most of them parameterised commands cached under a key that ends with the store
 * title. Four dictionaries link objects to their row ids and are filled by both loading and
 * saving, so a parent folder must be loaded or saved before anything beneath it. The _numDone and
 * _numTotal counters, the latter set in GetLoadSize, drive the load progress.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.Collection;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.FileSystem
{
    /// <summary>
    /// Root folders carry two ids: root.Id is the ID of the roots-table row, while the ID of the
    /// root's own row in the folders table is kept only in _folderToId and _idToFolder.
    /// </summary>
    public class FileSystemInfoStoreDbHandler : InfoStoreDbHandler
    {
        #region Constructors ...
        /// <summary>
        /// Resolves every schema table and column once into readonly fields used by all queries
        /// below, and passes the property-set and security tables with their columns to the base
        /// class through the two mapping calls, whose argument order must match those methods'
        /// parameter lists.
        /// </summary>
        public FileSystemInfoStoreDbHandler(FileSystemInfoStore infoStore)
            : base(infoStore)
        {
            _rootsTable = DbBoundary.DbSchema["FileSystemRoot"];
            _rootIdColumn = _rootsTable["ID"];
            _rootNameColumn = _rootsTable["Name"];
            _rootUrlColumn = _rootsTable["URL"];
            _rootFolderIdColumn = _rootsTable["FolderID"];
            _rootFolderExtraDataColumn = _rootsTable["ExtraData"];

            _foldersTable = DbBoundary.DbSchema["FileSystemFolder"];
            _folderIdColumn = _foldersTable["ID"];
            _folderRootIdColumn = _foldersTable["RootID"];
            _folderParentFolderIdColumn = _foldersTable["ParentFolderID"];
            _folderNameColumn = _foldersTable["Name"];
            _folderPathColumn = _foldersTable["Path"];
            _folderPropertiesColumn = _foldersTable["Properties"];
            _folderPropertySetColumn = _foldersTable["PropertySetId"];

            _filesTable = DbBoundary.DbSchema["FileSystemFile"];
            _fileIdColumn = _filesTable["ID"];
            _fileFolderIdColumn = _filesTable["FolderID"];
            _fileNameColumn = _filesTable["Name"];
            _filePathColumn = _filesTable["Path"];
            _filePropertiesColumn = _filesTable["Properties"];
            _filePropertySetColumn = _filesTable["PropertySetId"];
            _fileExtraDataColumn = _filesTable["ExtraData"];

            DbSchemaTable propertySetTable = DbBoundary.DbSchema["FileSystemPropertySet"];
            DbSchemaTable propertyTypeTable = DbBoundary.DbSchema["FileSystemPropertyType"];

            SetPropertySetDbMapping(propertySetTable, propertySetTable["ID"], propertySetTable["Name"],
                                    propertySetTable["Description"], propertySetTable["ReadOnly"],
                                    propertySetTable["Composite"], propertySetTable["DefaultSet"],
                                    propertySetTable["IsHidden"], propertySetTable["CompositeType"],
                                    propertySetTable["ExtraData"], propertyTypeTable,
                                    propertyTypeTable["ID"], propertyTypeTable["PropertySetID"], propertyTypeTable["Name"],
                                    propertyTypeTable["DisplayName"], propertyTypeTable["Description"],
                                    propertyTypeTable["Type"], propertyTypeTable["ReadOnly"],
                                    propertyTypeTable["BuiltIn"], propertyTypeTable["Hidden"],
                                    propertyTypeTable["DefaultValue"], propertyTypeTable["CanAddValues"],
                                    propertyTypeTable["CanBeEmpty"], propertyTypeTable["ExtraData"], null, null, null);

            DbSchemaTable aclTable = DbBoundary.DbSchema["FileSystemAcl"];
            DbSchemaTable permissionTable = DbBoundary.DbSchema["FileSystemPermission"];
            DbSchemaTable usersTable = DbBoundary.DbSchema["FileSystemTrustedDomainsUsers"];
            DbSchemaTable groupsTable = DbBoundary.DbSchema["FileSystemTrustedDomainsGroups"];
            SetSecurityMapping(aclTable, aclTable["ID"], aclTable["CompositeType"], aclTable["CompositeId"],
                               aclTable["InheritFromParent"], permissionTable, permissionTable["ID"],
                               permissionTable["Name"], permissionTable["DisplayName"],
                               permissionTable["PermissionValue"], permissionTable["Description"],
                               permissionTable["IsReadonly"], permissionTable["IsRole"], permissionTable["ContextType"],
                               usersTable, usersTable["ID"], usersTable["UserName"], usersTable["LoginName"],
                               usersTable["Description"], usersTable["SID"], usersTable["EmailAddress"],
                               usersTable["IsGroup"], usersTable["ExtraData"], groupsTable, groupsTable["ID"],
                               groupsTable["EntityID"], groupsTable["SubEntityID"]);

            _psiRange = 0.5;
        }
        #endregion
        
        #region Methods ...

        /// <summary>
        /// Reloading an already loaded store is not supported by this handler; every call throws
        /// NotSupportedException.
        /// </summary>
        public override void Reload()
        {
            throw new NotSupportedException();
        }
        #region Load
        /// <summary>
        /// Reads each table with a single SELECT * into a shared DataSet, so the tree is rebuilt
        /// from memory instead of with one query per folder. Each security step runs in its own try
        /// block: a failure is written to the execution report and the log, and the remaining steps
        /// still run.
        /// </summary>
        protected override void ConcreteLoad()
        {
            //load roots
            string selectRootsCommandKey = "SelectFromRootTableCommand" + _infoStore.Title;
            // Commands are cached under a key ending in the store title, so each store builds its
            // SELECT text once and reuses the same command on later loads.
            IDbCommand selectRootsCommand = DbBoundary.TryGetDataCommand(selectRootsCommandKey);
            if (selectRootsCommand == null)
            {
                string selectRootsQueryString = string.Format("SELECT * FROM {0}", _rootsTable);
                selectRootsCommand = DbBoundary.CreateDataCommand(selectRootsQueryString);
                DbBoundary.AddCommandToCache(selectRootsCommandKey, selectRootsCommand);
            }

            // The DataSet and all three DataTables live only for this method; the objects built
            // from their rows stay behind in the id maps.
            using (DataSet ds = new DataSet())
            using (IDataReader rootsDataReader = selectRootsCommand.ExecuteReader())
            using (DataTable rootsTable = DbBoundary.ConvertReaderToDataTable(rootsDataReader, _rootsTable.TableName))
            {
                // The rows are already copied into the DataTable, so the reader is closed at once,
                // before the next command is executed.
                rootsDataReader.Close();
                DbBoundary.AddDataTableToDataSet(rootsTable, ds);

                _progressStatusIndicator.Update(0, "Initializing load");

                string selectNumFilesCommandKey = "SelectCountFilesTableCommand" + _infoStore.Title;
                IDbCommand selectNumFilesCommand = DbBoundary.TryGetDataCommand(selectNumFilesCommandKey);
                if (selectNumFilesCommand == null)
                {
                    string selectNumFilesQueryString = string.Format("SELECT count(1) FROM {0}", _filesTable);
                    selectNumFilesCommand = DbBoundary.CreateDataCommand(selectNumFilesQueryString);
                    DbBoundary.AddCommandToCache(selectNumFilesCommandKey, selectNumFilesCommand);
                }

                //load folders
                string selectFoldersCommandKey = "SelectFromFoldersTable" + _infoStore.Title;
                IDbCommand selectFoldersCommand = DbBoundary.TryGetDataCommand(selectFoldersCommandKey);
                if (selectFoldersCommand == null)
                {
                    string selectFoldersQueryString = string.Format("SELECT * FROM {0}", _foldersTable);
                    selectFoldersCommand = DbBoundary.CreateDataCommand(selectFoldersQueryString);
                    DbBoundary.AddCommandToCache(selectFoldersCommandKey, selectFoldersCommand);
                }

                // Folders are read before files because the relation added below needs the folders
                // table, with its key, to be in the DataSet first.
                using (IDataReader foldersDataReader = selectFoldersCommand.ExecuteReader())
                using (DataTable foldersTable = DbBoundary.ConvertReaderToDataTable(foldersDataReader, _foldersTable.TableName))
                {
                    foldersDataReader.Close();
                    DbBoundary.AddDataTableToDataSet(foldersTable, ds);
                    // The primary key on the folder ID makes that column unique, which the
                    // relation below requires of its parent column.
                    ds.Tables[_foldersTable.TableName].PrimaryKey = new DataColumn[] { ds.Tables[_foldersTable.TableName].Columns[_folderIdColumn.ColumnName] };

                    //load files
                    string selectFilesCommandKey = "SelectAllFromFilesTableCommand" + _infoStore.Title;
                    IDbCommand selectFilesCommand = DbBoundary.TryGetDataCommand(selectFilesCommandKey);
                    if (selectFilesCommand == null)
                    {
                        string selectFilesQueryString = string.Format("SELECT * FROM {0}", _filesTable);
                        selectFilesCommand = DbBoundary.CreateDataCommand(selectFilesQueryString);
                        DbBoundary.AddCommandToCache(selectFilesCommandKey, selectFilesCommand);
                    }

                    // Files are read last and joined to their folders only through the relation,
                    // never by a query per folder.
                    using (IDataReader filesDataReader = selectFilesCommand.ExecuteReader())
                    using (DataTable filesTable = DbBoundary.ConvertReaderToDataTable(filesDataReader, _filesTable.TableName))
                    {
                        filesDataReader.Close();
                        DbBoundary.AddDataTableToDataSet(filesTable, ds);

                        // This relation becomes the folders table's first child relation, which
                        // LoadFolder reads as ChildRelations[0] to get each folder's file rows, so
                        // it must stay the first one added to that table.
                        ds.Relations.Add(ds.Tables[_foldersTable.TableName].Columns[_folderIdColumn.ColumnName],
                                         ds.Tables[_filesTable.TableName].Columns[_fileFolderIdColumn.ColumnName]);
                        // Index of folder rows by ParentFolderID, built once so LoadFolder finds
                        // children with a lookup instead of a DataTable.Select per folder.
                        OneToListMap<object, DataRow> folderIdToChildFolderRows = new OneToListMap<object, DataRow>();
                        foreach (DataRow folderRow in ds.Tables[_foldersTable.TableName].Rows)
                        {
                            object parentFolderId = folderRow[_folderParentFolderIdColumn.ColumnName];
                            // Rows whose parent is DBNull are left out of the index; a row saved
                            // with parent id 0 is indexed under key 0.
                            if (parentFolderId == DBNull.Value)
                            {
                                continue;
                            }
                            folderIdToChildFolderRows.AddValue(parentFolderId, folderRow);
                        }

                        // The store type is taken from the first roots row before anything else
                        // loads; LoadRoot sets it again for each root, so with several roots the
                        // last one loaded decides, and with no roots the type is left unchanged.
                        if (rootsTable.Rows.Count > 0)
                        {
                            SetInfoStoreType(rootsTable.Rows[0]);
                        }

                        //load security entities
                        try
                        {
                            // Security entities are loaded before the roots, while ACLs and
                            // mappers come after them.
                            LoadSecurityEntities();
                        }
                        catch (Exception ex)
                        {
                            _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all security entities");
                            Log.WriteLine(LogLevel.ERROR, LogName,
                                "ConcreteLoad: Failed loading all security entities from DB", ex);
                        }

                        //load roots
                        foreach (DataRow rootRow in rootsTable.Rows)
                        {
                            // A stop request ends the loop between roots; roots already built stay
                            // loaded, and the security steps below still run.
                            if (_progressStatusIndicator.StopSignaled)
                            {
                                break;
                            }
                            try
                            {
                                // A root that throws is reported and logged, and the loop goes on
                                // with the next root.
                                LoadRoot(rootRow, ds, folderIdToChildFolderRows);
                            }
                            catch (Exception ex)
                            {
                                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading root folder");
                                Log.WriteLine(LogLevel.ERROR, LogName,
                                    "ConcreteLoad: Failed loading root folder from DB", ex);
                            }
                        }

                        //load acl's
                        try
                        {
                            // ACLs come after the roots: the ACL table keys entries by
                            // CompositeType and CompositeId, and GetInfoItemByDbId can resolve an
                            // id only once LoadRoot has filled the id maps.
                            LoadAcls();
                        }
                        catch (Exception ex)
                        {
                            _failedItemsER.AddEntry(ExecutionReportEntryType.Error,
                                "Failed loading all Access Control Lists");
                            Log.WriteLine(LogLevel.ERROR, LogName,
                                "ConcreteLoad: Failed loading all ACLs from DB", ex);
                        }

                        //load permissions
                        try
                        {
                            // Permissions are loaded after ACLs and before both mapper steps.
                            LoadPermissions();
                        }
                        catch (Exception ex)
                        {
                            _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all permissions");
                            Log.WriteLine(LogLevel.ERROR, LogName,
                                "ConcreteLoad: Failed loading all permission from DB", ex);
                        }

                        //load security entities mappers
                        try
                        {
                            // Each mapper step is wrapped like the others, so a failure in one
                            // does not stop the permission mappers from loading.
                            LoadSecurityEntityMappers();
                        }
                        catch (Exception ex)
                        {
                            _failedItemsER.AddEntry(ExecutionReportEntryType.Error,
                                "Failed loading all security entities mappers");
                            Log.WriteLine(LogLevel.ERROR, LogName,
                                "ConcreteLoad: Failed loading all security mappers from DB", ex);
                        }

                        //load permission mappers
                        try
                        {
                            LoadPermissionMappers();
                        }
                        catch (Exception ex)
                        {
                            _failedItemsER.AddEntry(ExecutionReportEntryType.Error,
                                "Failed loading all permission mappers");
                            Log.WriteLine(LogLevel.ERROR, LogName,
                                "ConcreteLoad: Failed loading all permission mappers from DB", ex);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Reads RootFolderExtraData from the row's ExtraData bytes, decoded as UTF-8 XML. A
        /// missing value, or any failure in decoding or deserialising, leaves the type at
        /// FileSystem, and a folder type outside the two handled cases leaves InfoStoreType
        /// unchanged.
        /// </summary>
        protected void SetInfoStoreType(DataRow rootRow)
        {
            var type = RootFolderType.FileSystem;
            try
            {
                var zipped = rootRow[_rootFolderExtraDataColumn.ColumnName] as byte[];
                if (zipped != null)
                {
                    var extraData = Utils.DeserializeFromXml<RootFolderExtraData>(Encoding.UTF8.GetString(zipped));
                    type = extraData.FolderType;
                }
            }
            catch { }
            switch (type)
            {
                case RootFolderType.FileSystem:
                    this._infoStore.InfoStoreType = InfoStoreType.FileSystem;
                    break;
                case RootFolderType.HyperWave:
                    this._infoStore.InfoStoreType = InfoStoreType.HyperWave;
                    break;
            }
        }

        /// <summary>
        /// Builds the root object, records it in _idToRoot under its roots-table ID, and then loads
        /// each folder row whose RootID equals that ID with a null parent, which makes LoadFolder
        /// use the root object itself. SaveFolder writes a non-zero RootID only for a root's own
        /// folder row, so normally one row matches; every other folder is reached through
        /// ParentFolderID.
        /// </summary>
        protected FileSystemRootFolder LoadRoot(DataRow rootRow, DataSet ds,
                                                OneToListMap<object, DataRow> folderIdToChildFolderRows)
        {
            RootFolderType folderType = RootFolderType.FileSystem;
            try
            {
                var zipped = rootRow[_rootFolderExtraDataColumn.ColumnName] as byte[];
                if (zipped != null)
                {
                    var extraData = Utils.DeserializeFromXml<RootFolderExtraData>(Encoding.UTF8.GetString(zipped));
                    folderType = extraData.FolderType;
                }
            }
            catch { }
            // The folder type comes from the ExtraData XML read just above, falling back to
            // FileSystem as in SetInfoStoreType; the name and URL come straight from the roots
            // row.
            FileSystemRootFolder root = new FileSystemRootFolder(folderType, rootRow[_rootNameColumn.ColumnName].ToString(), (FileSystemInfoStore)_infoStore, rootRow[_rootUrlColumn.ColumnName].ToString());
            // The same mapping as SetInfoStoreType, applied per root, so each loaded root
            // overwrites the store type set before it.
            switch (root.Type)
            {
                case RootFolderType.FileSystem:
                    this._infoStore.InfoStoreType = InfoStoreType.FileSystem;
                    break;
                case RootFolderType.HyperWave:
                    this._infoStore.InfoStoreType = InfoStoreType.HyperWave;
                    break;
            }
            // The ID goes through ToString and int.Parse, so a DBNull ID fails with
            // FormatException, and _idToRoot.Add throws if the same ID is loaded twice.
            int rootId = int.Parse(rootRow[_rootIdColumn.ColumnName].ToString());
            _idToRoot.Add(rootId, root);
            root.Id = rootId;
            // The filter is plain text built from the column name and the id; for rootId 7 it
            // reads RootID=7.
            DataRow[] rootRows = ds.Tables[_foldersTable.TableName].Select(_folderRootIdColumn.ColumnName + "=" + rootId);
            foreach (DataRow folderRow in rootRows)
            {
                if (_progressStatusIndicator.StopSignaled)
                {
                    break;
                }
                // The post-increment reports the count before this row: with _numDone at 40 and
                // _numTotal at 400 the fraction is 0.1, and _numDone becomes 41.
                _progressStatusIndicator.Update(_numDone++/(double) _numTotal,
                                                "Loading folder " + root.Name);
                LoadFolder(root, null, folderRow, ds, folderIdToChildFolderRows);
            }
            // The root's folder row keeps the name of its first save among its properties; a rename is saved in the roots row (ModifyRoot).
            root.Name = rootRow[_rootNameColumn.ColumnName].ToString();
            return root;
        }

        /// <summary>
        /// Loads one folder row and then, depth first, its child folders from the parent-id index
        /// and its files through the relation, before reading its own properties. A null parent
        /// means folderRow is the root's own row, and the existing root object is used for it
        /// rather than a new folder.
        /// </summary>
        protected FileSystemFolder LoadFolder(FileSystemRootFolder root, FileSystemFolder parent, DataRow folderRow,
                                              DataSet ds, OneToListMap<object, DataRow> folderIdToChildFolderRows)
        {
            // The property-set id must be a key of _idToPropertySet for the lookup below to find
            // the set.
            int propertySetId = int.Parse(folderRow[_folderPropertySetColumn.ColumnName].ToString());
            InfoItemPropertySet propertySet = _idToPropertySet[propertySetId];
            FileSystemFolder folder;
            if (parent == null)
            {
                folder = root;
            }
            else
            {
                string folderPath = folderRow[_folderPathColumn.ColumnName].ToString();
                string folderName = folderRow[_folderNameColumn.ColumnName].ToString();
                // AutoCalcNameUrl is false only for the constructor call, which receives the path
                // and name straight from the row.
                _infoStore.AutoCalcNameUrl = false;
                folder = new FileSystemFolder((FileSystemInfoStore)_infoStore, parent, folderPath, folderName, propertySet);
                _infoStore.AutoCalcNameUrl = true;
            }
            object folderIdObject = folderRow[_folderIdColumn.ColumnName];
            // The folder-row ID goes into both maps for every folder, the root included, so
            // SaveFolder, SaveFile and DeleteFolder can find it later; Add throws on a folder or
            // ID seen twice.
            _folderToId.Add(folder, ConvertToInt(folderIdObject));
            _idToFolder.Add(ConvertToInt(folderIdObject), folder);
            // The root keeps Id as the roots-table ID set in LoadRoot, so only non-root folders
            // take the folder-row ID.
            if (!(folder is FileSystemRootFolder))
            {
                folder.Id = ConvertToInt(folderIdObject);
            }
            // The key is the ID value exactly as read from the row, the same object type the index
            // was built with in ConcreteLoad.
            IEnumerable<DataRow> folderRows = folderIdToChildFolderRows.GetValuesCollection(folderIdObject);
            foreach (DataRow loadedChildFolderRow in folderRows)
            {
                if (_progressStatusIndicator.StopSignaled)
                {
                    break;
                }

                _numDone++;

                // Progress is reported only when _numDone is a multiple of 50, for example at 100
                // and 150 but not at 101; the shared counter keeps growing across folders and
                // files.
                if ((_numDone%50) == 0)
                {
                    _progressStatusIndicator.Update(_numDone/(double) _numTotal,
                                                    "Loading folder: " + loadedChildFolderRow[_folderPathColumn.ColumnName]);
                }
                LoadFolder(root, folder, loadedChildFolderRow, ds, folderIdToChildFolderRows);
            }
            // File rows come through the folders-to-files relation added in ConcreteLoad, which is
            // ChildRelations[0] of the folders table.
            DataRow[] filesRows = folderRow.GetChildRows(ds.Tables[_foldersTable.TableName].ChildRelations[0]);

            foreach (DataRow loadedChildFileRow in filesRows)
            {
                if (_progressStatusIndicator.StopSignaled)
                {
                    break;
                }

                _numDone++;

                if ((_numDone%50) == 0)
                {
                    _progressStatusIndicator.Update(_numDone/(double) _numTotal,
                                                    "Loading file: " + loadedChildFileRow[_filePathColumn.ColumnName]);
                }
                LoadFile(folder, loadedChildFileRow, ds);
            }

            // Properties are built only after all child folders and files exist, with
            // AutoCalcNameUrl off for the duration of the build.
            _infoStore.AutoCalcNameUrl = false;

            // The column is read by the literal name Properties; the as cast turns a DBNull value
            // into null.
            byte[] properties = folderRow["Properties"] as byte[];
            BuildItemPropertiesFromData(parent, folder, properties);

            _infoStore.AutoCalcNameUrl = true;
            return folder;
        }

        /// <summary>
        /// Builds one file under folder from its row: the object from Path, Version from the
        /// ExtraData XML and the properties from the Properties bytes. The folder's
        /// ChildrenPropertySets gains the file's property set only once, so files sharing one set
        /// list it a single time.
        /// </summary>
        protected FileSystemFile LoadFile(FileSystemFolder folder, DataRow fileRow, DataSet ds)
        {
            int propertySetId = int.Parse(fileRow[_filePropertySetColumn.ColumnName].ToString());
            InfoItemPropertySet propertySet = _idToPropertySet[propertySetId];
            string version = string.Empty;
            // A missing ExtraData value or any decoding error leaves Version as the empty string.
            try
            {
                var zippedExtraData = fileRow[_fileExtraDataColumn.ColumnName] as byte[];
                if (zippedExtraData != null)
                {
                    var extraData = Utils.DeserializeFromXml<FileSystemFileExtraData>(Encoding.UTF8.GetString(zippedExtraData));
                    version = extraData.Version;
                }
            }
            catch { }
            if (!folder.ChildrenPropertySets.Contains(propertySet))
            {
                folder.ChildrenPropertySets.Add(propertySet);
            }
            // The Name column is not read; the file is built from its path, with DateTime.MinValue
            // for both dates and 0 as the fourth argument.
            FileSystemFile file = new FileSystemFile(folder, fileRow[_filePathColumn.ColumnName].ToString(),
                                                     DateTime.MinValue, DateTime.MinValue, 0, propertySet);
            file.Version = version;
            int fileId = int.Parse(fileRow[_fileIdColumn.ColumnName].ToString());
            // Add throws if two rows carry the same file ID.
            _idToFile.Add(fileId, file);
            file.Id = fileId;
            byte[] properties = fileRow["Properties"] as byte[];
            BuildItemPropertiesFromData(folder, file, properties);
            return file;
        }
        #endregion

        #region Save
        /// <summary>
        /// Root folders are FileSystemFolder too, so they reach SaveFolder, which tells them apart;
        /// any other item type throws DEUnexpectedException.
        /// </summary>
        protected override void SaveItem(InfoItem item)
        {
            if (item is FileSystemFolder)
            {
                SaveFolder((FileSystemFolder) item);
            }
            else if (item is FileSystemFile)
            {
                SaveFile((FileSystemFile) item);
            }
            else
            {
                throw new DEUnexpectedException();
            }
        }

        /// <summary>
        /// Inserts one folder row. A root first gets a roots row whose new ID becomes root.Id and
        /// the RootID of its folder row; after the folder insert the roots row is updated with
        /// FolderID, because each row needs the other's generated ID. A non-root folder is written
        /// with RootID 0.
        /// </summary>
        protected void SaveFolder(FileSystemFolder folder)
        {
            int rootId = 0;
            if (folder is FileSystemRootFolder)
            {
                byte[] zipped = null;
                // Without an ExtraData column the value stays null; with it, the
                // RootFolderExtraData XML is stored as UTF-8 bytes, the form LoadRoot and
                // SetInfoStoreType decode.
                if (_rootFolderExtraDataColumn != null)
                {
                    zipped = Encoding.UTF8.GetBytes(Utils.SerializeToXml(new RootFolderExtraData(folder)));
                }
                string selectRootsCommandKey = "InsertIntoRootTableCommand" + _infoStore.Title;
                IDbCommand insertRootCommand = DbBoundary.TryGetDataCommand(selectRootsCommandKey);
                if (insertRootCommand == null)
                {
                    // The parameterised command is built and its parameters added only on the
                    // first save for this store; later saves just set the three values below.
                    string insertRootQueryString = string.Format(
                        "INSERT INTO {0} ({1}, {2}, {3}) VALUES ( @name, @url , @extraData)", _rootsTable, _rootNameColumn,
                        _rootUrlColumn, _rootFolderExtraDataColumn);
                    insertRootCommand = DbBoundary.CreateDataCommand(insertRootQueryString);
                    insertRootCommand.Parameters.Add(DbBoundary.CreateDataParameter(_rootNameColumn, "@name"));
                    insertRootCommand.Parameters.Add(DbBoundary.CreateDataParameter(_rootUrlColumn, "@url"));
                    insertRootCommand.Parameters.Add(DbBoundary.CreateDataParameter(_rootFolderExtraDataColumn, "@extraData"));
                    DbBoundary.AddCommandToCache(selectRootsCommandKey, insertRootCommand);
                }

                DbBoundary.SetDataParameterValue(insertRootCommand, "@name", folder.Name);
                DbBoundary.SetDataParameterValue(insertRootCommand, "@url", folder.Url);
                DbBoundary.SetDataParameterValue(insertRootCommand, "@extraData", zipped);

                insertRootCommand.ExecuteNonQuery();
                // The ID is read straight after the insert, before any other insert runs, so it
                // belongs to this roots row.
                rootId = DbBoundary.SelectIdentity();
                folder.Id = rootId;
                // Add throws if a root with this ID is already in the map.
                _idToRoot.Add(rootId,folder as FileSystemRootFolder);
            }
            // ParentFolderID is 0 when the folder has no parent or its parent has no entry in
            // _folderToId yet, so parents must be saved before their children for the link to be
            // stored.
            int folderParentFolderId = 0;
            if (folder.Parent != null && _folderToId.ContainsKey(folder.Parent as FileSystemFolder))
            {
                folderParentFolderId = _folderToId[folder.Parent as FileSystemFolder];
            }

            string insertFolderCommandKey = "InsertIntoFoldersTableCommand" + _infoStore.Title;
            IDbCommand insertFolderCommand = DbBoundary.TryGetDataCommand(insertFolderCommandKey);
            if (insertFolderCommand == null)
            {
                string insertFolderQueryString = string.Format(
                    "INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}) VALUES ( @name, @path, @folderParentFolderId, @folderRootId, @properties, @PropertySetId )",
                    _foldersTable, _folderNameColumn, _folderPathColumn, _folderParentFolderIdColumn,
                    _folderRootIdColumn, _folderPropertiesColumn, _folderPropertySetColumn);
                insertFolderCommand = DbBoundary.CreateDataCommand(insertFolderQueryString);
                insertFolderCommand.Parameters.Add(DbBoundary.CreateDataParameter(_folderNameColumn, "@name"));
                insertFolderCommand.Parameters.Add(DbBoundary.CreateDataParameter(_folderPathColumn, "@path"));
                insertFolderCommand.Parameters.Add(DbBoundary.CreateDataParameter(_folderParentFolderIdColumn, "@folderParentFolderId"));
                insertFolderCommand.Parameters.Add(DbBoundary.CreateDataParameter(_folderRootIdColumn, "@folderRootId"));
                insertFolderCommand.Parameters.Add(DbBoundary.CreateDataParameter(_folderPropertiesColumn, "@properties"));
                insertFolderCommand.Parameters.Add(DbBoundary.CreateDataParameter(_folderPropertySetColumn, "@PropertySetId"));
                DbBoundary.AddCommandToCache(insertFolderCommandKey, insertFolderCommand);
            }

            DbBoundary.SetDataParameterValue(insertFolderCommand, "@name", folder.Name);
            DbBoundary.SetDataParameterValue(insertFolderCommand, "@path", folder.Url);
            DbBoundary.SetDataParameterValue(insertFolderCommand, "@folderParentFolderId", folderParentFolderId);
            DbBoundary.SetDataParameterValue(insertFolderCommand, "@folderRootId", rootId);
            DbBoundary.SetDataParameterValue(insertFolderCommand, "@properties", GetItemPropertiesData(folder));
            // This is the id LoadFolder later looks up in _idToPropertySet.
            DbBoundary.SetDataParameterValue(insertFolderCommand, "@PropertySetId", folder.PropertySet.Id);

            insertFolderCommand.ExecuteNonQuery();

            int folderId = DbBoundary.SelectIdentity();
            // Add throws if this folder object is already mapped, so each folder can be saved only
            // once while it stays in the map.
            _folderToId.Add(folder, folderId);
            _idToFolder.Add(folderId,folder);
            if (!(folder is FileSystemRootFolder))
            {
                folder.Id = folderId;
            }
            // Back-fills the roots row with the folder-row ID; roots ID 3 and folder ID 17 give
            // FolderID 17 in roots row 3.
            if (folder is FileSystemRootFolder)
            {
                string updateRootsTableFolderCommandKey = "UpdateRootsTableFolderCommand" + _infoStore.Title;
                IDbCommand updateRootsTableFolderCommand = DbBoundary.TryGetDataCommand(updateRootsTableFolderCommandKey);
                if (updateRootsTableFolderCommand == null)
                {
                    string updateRootsTableFolderQueryString = string.Format("UPDATE {0} SET {1} = @folderId WHERE {2} = @rootId", _rootsTable, _rootFolderIdColumn, _rootIdColumn);
                    updateRootsTableFolderCommand = DbBoundary.CreateDataCommand(updateRootsTableFolderQueryString);
                    updateRootsTableFolderCommand.Parameters.Add(DbBoundary.CreateDataParameter(_rootFolderIdColumn, "@folderId"));
                    updateRootsTableFolderCommand.Parameters.Add(DbBoundary.CreateDataParameter(_rootIdColumn, "@rootId"));
                    DbBoundary.AddCommandToCache(updateRootsTableFolderCommandKey, updateRootsTableFolderCommand);
                }
                DbBoundary.SetDataParameterValue(updateRootsTableFolderCommand, "@folderId", folderId);
                DbBoundary.SetDataParameterValue(updateRootsTableFolderCommand, "@rootId", rootId);
                updateRootsTableFolderCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The parent folder must already be in _folderToId, loaded or saved, or the lookup throws
        /// KeyNotFoundException before anything is written.
        /// </summary>
        protected void SaveFile(FileSystemFile file)
        {
            int folderId = _folderToId[file.Parent as FileSystemFolder];

            string saveFileCommandKey = "SaveFileSystemFile" + _infoStore.Title;
            IDbCommand saveFileCommand = DbBoundary.TryGetDataCommand(saveFileCommandKey);
            byte[] zippedExtraData = null;
            if(_fileExtraDataColumn != null)
            {
                // The extra data carries the file's version, which LoadFile reads back from the
                // same UTF-8 XML.
                zippedExtraData = Encoding.UTF8.GetBytes(Utils.SerializeToXml(new FileSystemFileExtraData(file)));
            }
            if (saveFileCommand == null)
            {
                // Built once per store title and cached; later saves only set the six parameter
                // values.
                string query = string.Format(
                    "INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6})VALUES (@name, @path, @folderId, @properties, @propertySetId, @extraData)",
                    _filesTable, _fileNameColumn, _filePathColumn, _fileFolderIdColumn,
                    _filePropertiesColumn, _filePropertySetColumn,_fileExtraDataColumn);
                saveFileCommand = DbBoundary.CreateDataCommand(query);
                saveFileCommand.Parameters.Add(DbBoundary.CreateDataParameter(_fileNameColumn, "@name"));
                saveFileCommand.Parameters.Add(DbBoundary.CreateDataParameter(_filePathColumn, "@path"));
                saveFileCommand.Parameters.Add(DbBoundary.CreateDataParameter(_fileFolderIdColumn, "@folderId"));
                saveFileCommand.Parameters.Add(DbBoundary.CreateDataParameter(_filePropertiesColumn, "@properties"));
                saveFileCommand.Parameters.Add(DbBoundary.CreateDataParameter(_filePropertySetColumn, "@propertySetId"));
                saveFileCommand.Parameters.Add(DbBoundary.CreateDataParameter(_fileExtraDataColumn, "@extraData"));
                DbBoundary.AddCommandToCache(saveFileCommandKey, saveFileCommand);
            }

            DbBoundary.SetDataParameterValue(saveFileCommand, "@name", file.Name);
            DbBoundary.SetDataParameterValue(saveFileCommand, "@path", file.Url);
            DbBoundary.SetDataParameterValue(saveFileCommand, "@folderId", folderId);
            DbBoundary.SetDataParameterValue(saveFileCommand, "@properties", GetItemPropertiesData(file));
            DbBoundary.SetDataParameterValue(saveFileCommand, "@propertySetId", file.PropertySet.Id);
            DbBoundary.SetDataParameterValue(saveFileCommand, "@extraData", zippedExtraData);

            saveFileCommand.ExecuteNonQuery();
            int fileId = DbBoundary.SelectIdentity();
            // The indexer overwrites, so an ID already present replaces the old entry instead of
            // throwing as Add would.
            _idToFile[fileId] = file;
            file.Id = fileId;
        }

        protected override void OnAfterSave( bool updateStatusBar )
        {
            //no need to track progress status
        }

        /// <summary>
        /// Serialises the item's properties into UTF-8 XML shaped as an A element holding one p
        /// element per property, with the property id in attribute i and the value as text. Null
        /// values, empty strings and the URL, version and open-command URL properties are left out.
        /// A property whose conversion throws is reported, logged and skipped, and the rest are
        /// still written.
        /// </summary>
        private byte[] GetItemPropertiesData(InfoItem item)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                // A null encoding makes XmlTextWriter write UTF-8 and omit the encoding attribute.
                using (XmlTextWriter writer = new XmlTextWriter(memStream, null))
                {
                    writer.WriteStartElement("A");
                    foreach (KeyValuePair<InfoItemProperty, object> pair in item.Properties)
                    {
                        InfoItemProperty property = pair.Key;

                        try
                        {
                            object value = pair.Value;
                            if (value == null)
                            {
                                continue;
                            }
                            // These three properties are skipped, so they never reach the
                            // Properties column.
                            if (property.Name == InfoItemProperty.UrlPropertyName ||
                                property.Name == InfoItemProperty.VersionPropertyName||property.Name==InfoItemProperty.UrlForOpenCommandPropertyName)
                            {
                                continue;
                            }
                            String propertyValueString;
                            if (value is DateTime)
                            {
                                // Format u writes the value without converting its time zone;
                                // trailing characters found in StringSplits.ZuluTime are then
                                // trimmed off.
                                propertyValueString = ((DateTime)value).ToString("u").TrimEnd(StringSplits.ZuluTime);
                            }
                            else if (value.GetType() == typeof(string[]))
                            {
                                // String arrays become one string through Utils.Serialize with a
                                // fixed delimiter string, which any code splitting the value must
                                // match.
                                propertyValueString = Utils.Serialize((string[])value, "{cf538766-e845-4b9c-9214-00a8d2824b99}");
                            }
                            else
                            {
                                propertyValueString = value.ToString();
                            }

                            // Values whose text is empty produce no p element at all.
                            if (propertyValueString.Length == 0)
                            {
                                continue;
                            }

                            writer.WriteStartElement("p");
                            writer.WriteAttributeString("i", property.Id.ToString());
                            writer.WriteValue(propertyValueString);
                            writer.WriteEndElement();
                        }
                        catch (Exception ex)
                        {
                            _failedItemsER.AddEntry(ExecutionReportEntryType.Error,
                                                          "Failed saving file property: {0} ({1}). Property {2} ({3})",
                                                          item.DisplayName, item.Url, property.DisplayName, property.Name);
                            Log.WriteLine(LogLevel.ERROR, LogName,
                                "GetItemPropertiesData: Failed saving file {0} ({1}) property {2} ({3}) to DB",
                                item.DisplayName, item.Url, property.DisplayName, property.Name, ex);
                        }
                    }

                    writer.WriteEndElement();
                    // Flush moves the writer's buffered output into the stream before ToArray
                    // copies it.
                    writer.Flush();

                    return memStream.ToArray();
                }
            }
        }


        #endregion

        #region Modify ...
        /// <summary>
        /// Only root folders are written back; modifying any other item makes no database change.
        /// </summary>
        protected override void ModifyItem(InfoItem item)
        {
            if (item is FileSystemRootFolder)
            {
                ModifyRoot((FileSystemRootFolder) item);
            }
        }

        /// <summary>
        /// Updates only Name and URL of the roots row found by root.Id, the roots-table ID; the
        /// ExtraData column and the root's folder row are left as they are.
        /// </summary>
        protected void ModifyRoot(FileSystemRootFolder root)
        {
            int rootId = root.Id;

            string updateRootsCommandKey = "UpdateRootsTableCommand" + _infoStore.Title;
            IDbCommand updateRootCommand = DbBoundary.TryGetDataCommand(updateRootsCommandKey);
            if (updateRootCommand == null)
            {
                string query = string.Format(
                    "UPDATE {0} SET {1} = @name, {2} = @url WHERE {3} = @rootId", _rootsTable,
                    _rootNameColumn, _rootUrlColumn, _rootIdColumn);
                updateRootCommand = DbBoundary.CreateDataCommand(query);
                updateRootCommand.Parameters.Add(DbBoundary.CreateDataParameter(_rootNameColumn, "@name"));
                updateRootCommand.Parameters.Add(DbBoundary.CreateDataParameter(_rootUrlColumn, "@url"));
                updateRootCommand.Parameters.Add(DbBoundary.CreateDataParameter(_rootIdColumn, "@rootId"));
                DbBoundary.AddCommandToCache(updateRootsCommandKey, updateRootCommand);
            }

            DbBoundary.SetDataParameterValue(updateRootCommand, "@name", root.Name);
            DbBoundary.SetDataParameterValue(updateRootCommand, "@url", root.Url);
            DbBoundary.SetDataParameterValue(updateRootCommand, "@rootId", rootId);

            updateRootCommand.ExecuteNonQuery();
        }

        #endregion

        #region SaveSecurityEntity ...
        /// <summary>
        /// Only entities implementing IADSecurityEntity are saved; any other entity throws
        /// DEUnexpectedException before the base save runs.
        /// </summary>
        protected override void SaveSecurityEntity(SecurityEntity entity)
        {
            if (!(entity is IADSecurityEntity))
            {
                throw (new DEUnexpectedException("entity"));
            }

            base.SaveSecurityEntity(entity);
        }

        /// <summary>
        /// OfType keeps only SecurityPermission instances from the store's permissions and drops
        /// nulls.
        /// </summary>
        protected override IEnumerable<SecurityPermission> GetPermissionsToSave()
        {
            IEnumerable<SecurityPermission> permissions =
                _infoStore.InfoStoreSecurity.GetPermissions().OfType<SecurityPermission>();
            return permissions;
        }

        #endregion

        #region Remove ...

        /// <summary>
        /// The root check must come first: a root is also a FileSystemFolder and would otherwise go
        /// to DeleteFolder alone, leaving its roots row and its _idToRoot entry.
        /// </summary>
        protected override void RemoveItem(InfoItem item)
        {
            if (item is FileSystemRootFolder)
            {
                DeleteRoot((FileSystemRootFolder) item);
            }
            else if (item is FileSystemFolder)
            {
                DeleteFolder((FileSystemFolder) item);
            }
            else if (item is FileSystemFile)
            {
                DeleteFile((FileSystemFile) item);
            }
            else
            {
                throw new DEUnexpectedException();
            }
        }

        /// <summary>
        /// Deletes the root's folder subtree first, which needs its folder ID from _folderToId,
        /// then the roots row by root.Id, and finally the _idToRoot entry.
        /// </summary>
        protected void DeleteRoot(FileSystemRootFolder root)
        {
            DeleteFolder(root);

            int rootId = root.Id;

            string deleteRootCommandKey = "DeleteFromRootsTableCommand" + _infoStore.Title;
            IDbCommand deleteRootCommand = DbBoundary.TryGetDataCommand(deleteRootCommandKey);
            if (deleteRootCommand == null)
            {
                // The roots row is deleted by roots-table ID, which is root.Id, not the folder-row
                // ID.
                string deleteRootQueryString = string.Format("DELETE FROM {0} WHERE {1} = @rootId", _rootsTable,
                                                             _rootIdColumn);
                deleteRootCommand = DbBoundary.CreateDataCommand(deleteRootQueryString);
                deleteRootCommand.Parameters.Add(DbBoundary.CreateDataParameter(_rootIdColumn, "@rootId"));
                DbBoundary.AddCommandToCache(deleteRootCommandKey, deleteRootCommand);
            }

            DbBoundary.SetDataParameterValue(deleteRootCommand, "@rootId", rootId);

            deleteRootCommand.ExecuteNonQuery();

            _idToRoot.Remove(rootId);
        }

        /// <summary>
        /// Deletes the single row whose ID is file.Id; removing an ID that is not in _idToFile does
        /// nothing.
        /// </summary>
        protected void DeleteFile(FileSystemFile file)
        {
            int fileId = file.Id;

            string deleteCommandKey = "DeleteFileSystemFile" + _infoStore.Title;
            IDbCommand deleteCommand = DbBoundary.TryGetDataCommand(deleteCommandKey);
            if (deleteCommand == null)
            {
                string query = string.Format("DELETE FROM {0} WHERE {1} = @fileId", _filesTable, _fileIdColumn);
                deleteCommand = DbBoundary.CreateDataCommand(query);
                deleteCommand.Parameters.Add(DbBoundary.CreateDataParameter(_fileIdColumn, "@fileId"));
                DbBoundary.AddCommandToCache(deleteCommandKey, deleteCommand);
            }

            DbBoundary.SetDataParameterValue(deleteCommand, "@fileId", fileId);

            deleteCommand.ExecuteNonQuery();

            _idToFile.Remove(fileId);
        }

        /// <summary>
        /// Collects descendant folders depth first in pre-order: for A holding B and C, with D
        /// inside B, it returns B, D, C. Non-folder items are skipped, and each level builds its
        /// own list, so recursion depth equals tree depth.
        /// </summary>
        protected static IEnumerable<FileSystemFolder> AllChildFolders(FileSystemFolder folder)
        {
            var list = new List<FileSystemFolder>();
            foreach (var fsItem in folder)
            {
                var fsFolder = fsItem as FileSystemFolder;

                if (fsFolder == null)
                    continue;

                list.Add(fsFolder);
                list.AddRange(AllChildFolders(fsFolder));
            }

            return list;
        }

        /// <summary>
        /// Deletes files first and then folders, for the given folder and all its descendants,
        /// using one IN list. Example: ids 5, 8 and 9 give "5 ,8 ,9". The folder, its descendant
        /// folders and their files are removed from the id maps. Every descendant must be in
        /// _folderToId, or the lookup throws before anything is deleted.
        /// </summary>
        protected void DeleteFolder(FileSystemFolder folder)
        {
            // AllChildFolders returns a List, so the passes below see the same folders in the same
            // order.
            IEnumerable<FileSystemFolder> subFolders = AllChildFolders(folder);
            var delids = new List<int>();
            int folderId = _folderToId[folder];
            delids.Add(folderId);
            delids.AddRange(subFolders.Select(subFolder => _folderToId[subFolder]));
            int[] delidsarr = delids.ToArray();
            _folderToId.Remove(folder);
            _idToFolder.Remove(folderId);
            foreach (FileSystemFolder subFolder in subFolders)
            {
                // The ID is read from _folderToId before that entry is removed, because it is the
                // key needed to clear _idToFolder.
                _idToFolder.Remove(_folderToId[subFolder]);
                _folderToId.Remove(subFolder);
            }
            // File entries are dropped from _idToFile for the folder itself and for every
            // descendant.
            foreach (FileSystemFolder removedFolder in new[] { folder }.Concat(subFolders))
            {
                foreach (var fsItem in removedFolder)
                {
                    var fsFile = fsItem as FileSystemFile;
                    if (fsFile != null)
                        _idToFile.Remove(fsFile.Id);
                }
            }

            try
            {
                string folderIdsStr = string.Empty;
                for (int i = 0; i < delidsarr.Length; i++)
                {
                    // Each id is followed by a space and comma, so ids 5 and 8 build "5 ,8 ,"
                    // before the trim below.
                    folderIdsStr += delidsarr[i].ToString() + " ,";
                }
                if (folderIdsStr.Length > 0)
                {
                    // Cutting the last two characters removes the trailing space and comma,
                    // turning "5 ,8 ," into "5 ,8".
                    folderIdsStr = folderIdsStr.Substring(0, folderIdsStr.Length - 2);
                }
                // Files are deleted before folders, so no file row is left referring to a deleted
                // folder ID; these commands are not cached because their text changes with the id
                // list.
                string deleteFilesQuery = string.Format("DELETE FROM {0} WHERE {1} IN (SELECT {1} FROM {0} WHERE {2} IN ({3}))",
                                                        _filesTable, _fileIdColumn, _fileFolderIdColumn, folderIdsStr);
                IDbCommand deleteFilesCommand = DbBoundary.CreateDataCommand(deleteFilesQuery);
                deleteFilesCommand.ExecuteNonQuery();

                string deleteFolderQuery = string.Format("DELETE FROM {0} WHERE {1} IN ({2})", _foldersTable,
                                                         _folderIdColumn, folderIdsStr);
                IDbCommand deleteFolderCommand = DbBoundary.CreateDataCommand(deleteFolderQuery);
                deleteFolderCommand.ExecuteNonQuery();
            }
            catch (Exception exe)
            {
                throw exe;
            }
        }

        #endregion

        /// <summary>
        /// Adds the row counts of the files and folders tables to the base size and stores the sum
        /// in _numTotal for the progress fractions; base 10, 300 files and 40 folders give 350. If
        /// a count query throws, _numTotal keeps the sum reached so far and int.MaxValue is
        /// returned.
        /// </summary>
        protected override int GetLoadSize()
        {
            int count = base.GetLoadSize();

            try
            {
                DbSchemaTable[] tables = new DbSchemaTable[]
                                             {
                                                 _filesTable,
                                                 _foldersTable
                                             };

                foreach (DbSchemaTable table in tables)
                {
                    // A table missing from the schema is skipped and adds nothing to the count.
                    if (table != null)
                    {
                        // The key holds both the table and the store title, so each table's count
                        // command is cached separately.
                        string selectCountCommandKey = string.Format("SelectCount{0}Command{1}", table, _infoStore.Title);
                        IDbCommand selectCountCommand = DbBoundary.TryGetDataCommand(selectCountCommandKey);
                        if (selectCountCommand == null)
                        {
                            string selectCountQueryString = string.Format("SELECT COUNT(1) FROM {0}", table);
                            selectCountCommand = DbBoundary.CreateDataCommand(selectCountQueryString);
                            DbBoundary.AddCommandToCache(selectCountCommandKey, selectCountCommand);
                        }

                        count += ConvertToInt(selectCountCommand.ExecuteScalar());
                    }
                }

                _numTotal = count;

                return count;
            }
            catch
            {
                _numTotal = count;
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Maps a database ID back to an item; xmlItemType must be exactly one of the three types,
        /// since a subclass matches no branch and throws. Root IDs are roots-table IDs, folder IDs
        /// are folder-row IDs including a root's own folder row, and an unknown ID gives null.
        /// </summary>
        public override object GetInfoItemByDbId(int id, Type xmlItemType)
        {
            if (xmlItemType == typeof (FileSystemRootFolder) )
            {
                FileSystemRootFolder foundItem;
                
                if (_idToRoot.TryGetValue(id, out foundItem))
                {
                    return foundItem;
                }
                return null;
            }
            else if (xmlItemType == typeof (FileSystemFolder))
            {
                FileSystemFolder foundItem;

                if (_idToFolder.TryGetValue(id, out foundItem))
                {
                    return foundItem;
                }
                return null;
            }
            else if (xmlItemType == typeof (FileSystemFile))
            {
                FileSystemFile foundItem;

                if (_idToFile.TryGetValue(id, out foundItem))
                {
                    return foundItem;
                }
                return null;
            }

            throw (new DEUnexpectedException("itemType"));
        }

        #endregion

        #region GetCompositeType ...

        /// <summary>
        /// Searches the assembly of the handler's runtime type for a type whose simple name
        /// compares equal by culture-sensitive CompareTo, ignoring namespaces; the first match wins
        /// and null is returned when none matches.
        /// </summary>
        protected override Type GetCompositeType(string compositeTypeName)
        {
            Type type =
                (new List<Type>(GetType().Assembly.GetTypes())).FirstOrDefault(
                    delegate(Type t) { return t.Name.CompareTo(compositeTypeName) == 0; });
            return type;
        }

        #endregion

        #region Data members ...

        /// <summary>
        /// Resolved once in the constructor; the string form of these tables and columns is
        /// formatted directly into the SQL text of every command.
        /// </summary>
        private readonly DbSchemaTable _rootsTable;
        private readonly DbSchemaColumn _rootIdColumn;
        private readonly DbSchemaColumn _rootNameColumn;
        private readonly DbSchemaColumn _rootUrlColumn;
        private readonly DbSchemaColumn _rootFolderIdColumn;
        private readonly DbSchemaColumn _rootFolderExtraDataColumn;

        private readonly DbSchemaTable _foldersTable;
        private readonly DbSchemaColumn _folderIdColumn;
        private readonly DbSchemaColumn _folderRootIdColumn;
        private readonly DbSchemaColumn _folderParentFolderIdColumn;
        private readonly DbSchemaColumn _folderNameColumn;
        private readonly DbSchemaColumn _folderPathColumn;
        private readonly DbSchemaColumn _folderPropertiesColumn;
        private readonly DbSchemaColumn _folderPropertySetColumn;

        private readonly DbSchemaTable _filesTable;
        private readonly DbSchemaColumn _fileIdColumn;
        private readonly DbSchemaColumn _fileFolderIdColumn;
        private readonly DbSchemaColumn _fileNameColumn;
        private readonly DbSchemaColumn _filePathColumn;
        private readonly DbSchemaColumn _filePropertiesColumn;
        private readonly DbSchemaColumn _filePropertySetColumn;
        private readonly DbSchemaColumn _fileExtraDataColumn;

        /// <summary>
        /// Folder object to folders-table ID, including each root's own folder row; SaveFolder,
        /// SaveFile and DeleteFolder all look up IDs here.
        /// </summary>
        private readonly Dictionary<FileSystemFolder, int> _folderToId = new Dictionary<FileSystemFolder, int>();
        /// <summary>
        /// Keyed by roots-table ID, the same value as root.Id.
        /// </summary>
        private readonly Dictionary<int, FileSystemRootFolder> _idToRoot = new Dictionary<int, FileSystemRootFolder>();
        /// <summary>
        /// Folder-row ID to folder; a root appears here under its folder-row ID, not its roots ID.
        /// </summary>
        private readonly Dictionary<int, FileSystemFolder> _idToFolder = new Dictionary<int, FileSystemFolder>();
        /// <summary>
        /// File ID to file, filled by LoadFile and SaveFile and cleared by DeleteFile and
        /// DeleteFolder.
        /// </summary>
        private readonly Dictionary<int, FileSystemFile> _idToFile = new Dictionary<int, FileSystemFile>();

        #endregion
    }
}
