/*
 * Stores Xml* folders and items in relational tables: XmlRoot rows, a tree of XmlFolder rows
 * linked by ParentFolderID, per-folder links to children property sets, and XmlFile rows, each
 * with an ExtraData blob and a Properties blob. ConcreteLoad reads the roots into one DataSet. It
 * reads folders, links and files into a second DataSet joined by folder ID, then LoadRoot and
 * LoadFolder rebuild the object tree recursively while LoadFile builds each item. The save, modify
 * and remove overrides write single objects back, and every SQL command is built once and cached
 * under a name ending in the store's Title. Two dictionaries map database ids to folder and item
 * objects; load and save fill them, GetInfoItemByDbId reads them, and ClearCache must empty them
 * before the same ids can be added again.
 */
using System;
using System.Xml;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.XmlStore.Models;


namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// Handles the low level Xml store database access
    /// </summary>
    public class XmlDbHandler : InfoStoreDbHandler
    {
        /// <summary>
        /// Schema handles for the XmlRoot table, resolved once in the constructor; their string
        /// forms are formatted straight into SQL text as table and column names. LoadRoot tests the
        /// ExtraData handle for null before reading it.
        /// </summary>
        private readonly DbSchemaTable _rootsTable;
        private readonly DbSchemaColumn _rootIdColumn;
        private readonly DbSchemaColumn _rootNameColumn;
        private readonly DbSchemaColumn _rootUrlColumn;
        private readonly DbSchemaColumn _rootFolderIdColumn;
        private readonly DbSchemaColumn _rootExtraDataColumn;

        /// <summary>
        /// XmlFolder handles. SaveFolder writes a root's id into RootID only for the root's own
        /// folder row and 0 for every other folder, so LoadRoot finds the top of each tree by
        /// RootID and LoadFolder finds the rest by ParentFolderID.
        /// </summary>
        private readonly DbSchemaTable _foldersTable;
        private readonly DbSchemaColumn _folderIdColumn;
        private readonly DbSchemaColumn _folderRootIdColumn;
        private readonly DbSchemaColumn _folderParentFolderIdColumn;
        private readonly DbSchemaColumn _folderNameColumn;
        private readonly DbSchemaColumn _folderPathColumn;
        private readonly DbSchemaColumn _folderExtraDataColumn;
        /// <summary>
        /// Link table between a folder and the property sets its children may use; ConcreteLoad
        /// relates it to folders by FolderID so LoadFolder can read the links with GetChildRows.
        /// </summary>
        private readonly DbSchemaTable _folderChildrenPropertySetTable;
        private readonly DbSchemaColumn _folderChildrenPropertySetFolderIdColumn;
        private readonly DbSchemaColumn _folderChildrenPropertySetPropertySetIdColumn;

        /// <summary>
        /// XmlFile handles. A NULL PhysicalPath marks a plain XmlItem or XmlRecurrenceItem and a
        /// non-null one an XmlFile; LoadFile chooses the class from it, and the save and modify
        /// methods write it that way.
        /// </summary>
        private readonly DbSchemaTable _filesTable;
        private readonly DbSchemaColumn _fileIdColumn;
        private readonly DbSchemaColumn _fileFolderIdColumn;
        private readonly DbSchemaColumn _fileNameColumn;
        private readonly DbSchemaColumn _filePathColumn;
        private readonly DbSchemaColumn _filePhysicalPathColumn;
        private readonly DbSchemaColumn _fileVersionColumn;
        private readonly DbSchemaColumn _filePropertySetIdColumn;
        private readonly DbSchemaColumn _fileExtraDataColumn;
        private readonly DbSchemaColumn _filePropertiesColumn;

        /// <summary>
        /// Folder objects keyed by XmlFolder.ID, filled by LoadFolder and SaveFolder and read by
        /// GetInfoItemByDbId. Dictionary.Add throws on a repeated id, so loading into a map that is
        /// already filled makes each folder fail until ClearCache empties it.
        /// </summary>
        readonly
            Dictionary<int, XmlFolder>
            _idToFolder = new Dictionary<int, XmlFolder>();

        /// <summary>
        /// Items keyed by XmlFile.ID. LoadFile uses Add, which throws on a repeated id, while
        /// SaveXmlItem assigns through the indexer and overwrites any earlier entry for the same
        /// id.
        /// </summary>
        readonly
            Dictionary<int, XmlItem>
            _idToFile = new Dictionary<int, XmlItem>();

        public static string SelectXMLFolder = "SELECT Name FROM XmlFolder WHERE ParentFolderID=@ParentFolderID";
        /// <summary>
        /// Moves a folder under another parent and replaces its Properties blob in one statement,
        /// keyed by the folder ID.
        /// </summary>
        public static string UpdateXMLFolder = "UPDATE XmlFolder SET ParentFolderID=@ParentFolderID, Properties=@Properties WHERE ID=@ID;";
        public static string SelectXMLFolderById = "SELECT * FROM XmlFolder WHERE ID = @Id";
        /// <summary>
        /// Returns every file row of one folder, the same FolderID link that LoadFolder follows
        /// through the files relation.
        /// </summary>
        public static string GetFilesByFolderId = "SELECT* FROM XmlFile WHERE FolderID=@Id";
        public static string GetUsedNamesByParentFolder = "SELECT Name FROM XmlFolder WHERE ParentFolderID=@ParentFolderID";
        public static string GetSubFoldersByParentFolderId = "SELECT * FROM XmlFolder WHERE ParentFolderId=@Id";
        /// <summary>
        /// Moves one file to another folder by rewriting only its FolderID; its ExtraData and
        /// Properties blobs stay as they are.
        /// </summary>
        public static string UpdateFile = "UPDATE XmlFile SET FolderID=@FolderID WHERE ID=@ID";
        public static string GetFilesByIds = "SELECT * FROM XmlFile WHERE ID=@Id";
        /// <summary>
        /// Like UpdateXMLFolder but changes only the parent, leaving the Properties blob untouched.
        /// </summary>
        public static string UpdateXmlFolderById = "UPDATE XmlFolder SET ParentFolderID=@ParentFolderID WHERE ID=@ID";

        /// <summary>
        /// Builds an INSERT ... SELECT that copies every children property set link of folder.ID to
        /// folderId, keeping PropertySetID and ExtraData; both ids are formatted into the text as
        /// integers. For example folder.ID 4 and folderId 9 copy each XmlFolderChildrenPropertySets
        /// row of folder 4 as a new row with FolderID 9, and a source folder with no links inserts
        /// nothing.
        /// </summary>
        public static string DuplicatePropertySet(XmlFolderModel folder, int folderId)
        {
            return String.Format(
                @"INSERT INTO XmlFolderChildrenPropertySets
                    ( FolderID
                      , PropertySetID
                      , ExtraData
                    )
                SELECT
                    {0} AS FolderID
                  , PropertySetID
                  , ExtraData
                FROM
                    XmlFolderChildrenPropertySets
                WHERE
                    FolderID = {1}
                ;", folderId, folder.ID);
        }

        /// <summary>
        /// Builds an INSERT ... SELECT that copies the ACL rows of folder.ID to folderId. The type
        /// filter uses nameof, so it matches rows whose CompositeType is the simple class name
        /// XmlFolder or XmlRootFolder, the same short names GetCompositeType resolves. Each copy
        /// keeps its source CompositeType, so entries copied from a root stay typed XmlRootFolder,
        /// and rows of item types sharing the numeric CompositeId are not copied.
        /// </summary>
        public static string DuplicateACLQuery(XmlFolderModel folder, int folderId)
        {
            return string.Format(
                @"INSERT INTO XmlAcl
                    ( CompositeType
                      , CompositeId
                      , InheritFromParent
                      , AclEntry
                    )
                SELECT
                    CompositeType
                  , {0} AS CompositeId
                  , InheritFromParent
                  , AclEntry
                FROM
                    XmlAcl
                WHERE
                    CompositeId = {1}
                    AND CompositeType IN ('{2}', '{3}')
                ;", folderId, folder.ID, nameof(XmlFolder), nameof(XmlRootFolder));
        }

        /// <summary>
        /// Returns a batch that inserts a folder row and then selects last_insert_rowid(), the
        /// SQLite function giving the rowid just inserted on that connection, so one scalar
        /// execution yields the new folder ID. The backticks quote the column names.
        /// </summary>
        public static string InsertXMLFolder()
        {
            return "INSERT INTO XmlFolder(`RootID`, `ParentFolderID`, `Name`, `Path`, `ChildrenPropertySet`, `ExtraData`, `Properties`) VALUES (@RootID, @ParentFolderID, @Name, @Path, @ChildrenPropertySet, @ExtraData, @Properties); select last_insert_rowid();";
        }

        /// <summary>
        /// Resolves every table and column handle by name from DbBoundary.DbSchema, then passes the
        /// property set and security tables to the base class. Every statement built later takes
        /// its table and column names from the handles stored here.
        /// </summary>
        public XmlDbHandler(XmlInfoStore infoStore) : base(infoStore)
        {
            _rootsTable = DbBoundary.DbSchema["XmlRoot"];
            _rootIdColumn = _rootsTable["ID"];
            _rootNameColumn = _rootsTable["Name"];
            _rootUrlColumn = _rootsTable["URL"];
            _rootFolderIdColumn = _rootsTable["FolderID"];
            _rootExtraDataColumn = _rootsTable["ExtraData"];

            _foldersTable = DbBoundary.DbSchema["XmlFolder"];
            _folderIdColumn = _foldersTable["ID"];
            _folderRootIdColumn = _foldersTable["RootID"];
            _folderParentFolderIdColumn = _foldersTable["ParentFolderID"];
            _folderNameColumn = _foldersTable["Name"];
            _folderPathColumn = _foldersTable["Path"];
            _folderExtraDataColumn = _foldersTable["ExtraData"];
            _folderChildrenPropertySetTable = DbBoundary.DbSchema["XmlFolderChildrenPropertySets"];
            _folderChildrenPropertySetFolderIdColumn = _folderChildrenPropertySetTable["FolderID"];
            _folderChildrenPropertySetPropertySetIdColumn = _folderChildrenPropertySetTable["PropertySetID"];

            _filesTable = DbBoundary.DbSchema["XmlFile"];
            _fileIdColumn = _filesTable["ID"];
            _fileFolderIdColumn = _filesTable["FolderID"];
            _fileNameColumn = _filesTable["Name"];
            _filePathColumn = _filesTable["Path"];
            _filePhysicalPathColumn = _filesTable["PhysicalPath"];
            _fileVersionColumn = _filesTable["Version"];
            _filePropertySetIdColumn = _filesTable["PropertySetID"];
            _fileExtraDataColumn = _filesTable["ExtraData"];
            _filePropertiesColumn = _filesTable["Properties"];


            // The property choice, property set and property type tables are used only for the
            // mapping call below and are not kept in fields.
            DbSchemaTable propertyChoicesTable = DbBoundary.DbSchema["XmlPropertyChoice"];

            DbSchemaTable propertySetTable = DbBoundary.DbSchema["XmlPropertySet"];
            DbSchemaTable propertyTypesTable = DbBoundary.DbSchema["XmlPropertyType"];

            // Arguments are positional, so the order of tables and columns must match what the
            // base mapping expects; swapping two columns would map one under the other's meaning.
            SetPropertySetDbMapping(
                propertySetTable,
                propertySetTable["ID"],
                propertySetTable["Name"],
                propertySetTable["Description"],
                propertySetTable["ReadOnly"],
                propertySetTable["Composite"],
                propertySetTable["DefaultSet"],
                propertySetTable["IsHidden"],
                propertySetTable["CompositeType"],
                propertySetTable["ExtraData"],

                propertyTypesTable,
                propertyTypesTable["ID"],
                propertyTypesTable["PropertySetID"],
                propertyTypesTable["Name"],
                propertyTypesTable["DisplayName"],
                propertyTypesTable["Description"],
                propertyTypesTable["Type"],
                propertyTypesTable["ReadOnly"],
                propertyTypesTable["BuiltIn"],
                propertyTypesTable["Hidden"],
                propertyTypesTable["DefaultValue"],
                propertyTypesTable["CanAddValues"],
                propertyTypesTable["CanBeEmpty"],
                propertyTypesTable["ExtraData"],

                propertyChoicesTable,
                propertyChoicesTable["PropertyTypeID"],
                propertyChoicesTable["Choice"]
            );

            DbSchemaTable permissionsTable = DbBoundary.DbSchema["XmlPermission"];
            DbSchemaTable entitiesTable = DbBoundary.DbSchema["XmlEntities"];
            DbSchemaTable groupsTable = DbBoundary.DbSchema["XmlGroups"];
            DbSchemaTable aclTable = DbBoundary.DbSchema["XmlAcl"];
            // ACL, permission, entity and group tables go to the base security mapping, again by
            // position; the ACL CompositeType and CompositeId columns are the ones
            // DuplicateACLQuery filters on.
            SetSecurityMapping(
                aclTable,
                aclTable["ID"],
                aclTable["CompositeType"],
                aclTable["CompositeId"],
                aclTable["InheritFromParent"],

                permissionsTable,
                permissionsTable["ID"],
                permissionsTable["Name"],
                permissionsTable["DisplayName"],
                permissionsTable["PermissionValue"],
                permissionsTable["Description"],
                permissionsTable["IsReadonly"],
                permissionsTable["IsRole"],
                permissionsTable["ContextType"],

                entitiesTable,
                entitiesTable["ID"],
                entitiesTable["UserName"],
                entitiesTable["LoginName"],
                entitiesTable["Description"],
                entitiesTable["SID"],
                entitiesTable["EmailAddress"],
                entitiesTable["IsGroup"],
                entitiesTable["ExtraData"],

                groupsTable,
                groupsTable["ID"],
                groupsTable["EntityID"],
                groupsTable["SubEntityID"]
            );

            _psiRange = 0.5;
        }

        /// <summary>
        /// Reloading is refused: every call throws NotSupportedException.
        /// </summary>
        public override void Reload()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Loads the whole store in a fixed order: roots into their own DataSet, then folders,
        /// children property set links and files into a second DataSet joined by two relations,
        /// then permissions and security entities, then each root's tree, and ACLs last. Each of
        /// those later steps runs in its own try block, so a failure is recorded in _failedItemsER
        /// and logged and the load continues.
        /// </summary>
        protected override void ConcreteLoad()
        {
            string commandName;
            // Cache keys end with the store Title, so stores sharing one DbBoundary keep separate
            // commands; the SQL text is built only when TryGetDataCommand finds nothing under the
            // key.
            commandName = "SelectRootsCommand" + _infoStore.Title;
            IDbCommand selectRootsCommand = DbBoundary.TryGetDataCommand(commandName);
            if (selectRootsCommand == null)
            {
                string selectRootsStatement = string.Format("SELECT * FROM {0}", _rootsTable);
                selectRootsCommand = DbBoundary.CreateDataCommand(selectRootsStatement);
                DbBoundary.AddCommandToCache(commandName, selectRootsCommand);
            }

            // The roots DataSet lives for the whole load because the loop over its rows runs
            // inside this using block.
            using (DataSet dataset = new DataSet())
            {
                using (IDataReader rootReader = selectRootsCommand.ExecuteReader())
                {
                    // The reader is copied into a DataTable named after the roots table and closed
                    // at once, so no reader is open when the following commands execute.
                    DataTable roots = DbBoundary.ConvertReaderToDataTable(rootReader, _rootsTable.TableName);
                    rootReader.Close();
                    DbBoundary.AddDataTableToDataSet(roots, dataset);

                    _progressStatusIndicator.Update(0.0, "Initializing load");

                    commandName = "SelectCountFilesCommand" + _infoStore.Title;
                    IDbCommand selectCountFilesCommand = DbBoundary.TryGetDataCommand(commandName);
                    if (selectCountFilesCommand == null)
                    {
                        string selectCountFilesStatement = string.Format("SELECT count(1) FROM {0}", _filesTable);
                        selectCountFilesCommand = DbBoundary.CreateDataCommand(selectCountFilesStatement);
                        DbBoundary.AddCommandToCache(commandName, selectCountFilesCommand);
                    }
                    int filesCount = ConvertToInt(selectCountFilesCommand.ExecuteScalar());

                    // Passed by ref through LoadRoot into LoadFolder, which adds one for every
                    // item that loads completely.
                    int numFilesDone = 0;

                    commandName = "SelectFoldersCommand" + _infoStore.Title;
                    IDbCommand selectFoldersCommand = DbBoundary.TryGetDataCommand(commandName);
                    if (selectFoldersCommand == null)
                    {
                        string selectFoldersStatement = string.Format("SELECT * FROM {0}", _foldersTable);
                        selectFoldersCommand = DbBoundary.CreateDataCommand(selectFoldersStatement);
                        DbBoundary.AddCommandToCache(commandName, selectFoldersCommand);
                    }
                    // dataset2 keeps folders, links and files together so LoadFolder can navigate
                    // them with DataTable.Select and GetChildRows; the same instance is passed to
                    // every LoadRoot call.
                    using (DataSet dataset2 = new DataSet())
                    {
                        using (IDataReader foldersReader = selectFoldersCommand.ExecuteReader())
                        {
                            DataTable folders = DbBoundary.ConvertReaderToDataTable(foldersReader, _foldersTable.TableName);
                            DbBoundary.AddDataTableToDataSet(folders, dataset2);
                            foldersReader.Close();
                            // The primary key on folder ID gives the relations below a unique
                            // parent column; a repeated folder ID in the rows makes this
                            // assignment throw.
                            dataset2.Tables[_foldersTable.TableName].PrimaryKey = new DataColumn[] { dataset2.Tables[_foldersTable.TableName].Columns[_folderIdColumn.ColumnName] };


                            commandName = "SelectFolderChildrenPropertySetCommand" + _infoStore.Title;
                            IDbCommand selectFolderChildrenPropertySetCommand = DbBoundary.TryGetDataCommand(commandName);
                            if (selectFolderChildrenPropertySetCommand == null)
                            {
                                string selectFolderChildrenPropertySetStatement = string.Format("SELECT * FROM {0}", _folderChildrenPropertySetTable);
                                selectFolderChildrenPropertySetCommand = DbBoundary.CreateDataCommand(selectFolderChildrenPropertySetStatement);
                                DbBoundary.AddCommandToCache(commandName, selectFolderChildrenPropertySetCommand);
                            }

                            using (IDataReader folderChildrenPropertySetReader = selectFolderChildrenPropertySetCommand.ExecuteReader())
                            {
                                DataTable folderChildrenPropertySetTable = DbBoundary.ConvertReaderToDataTable(folderChildrenPropertySetReader, _folderChildrenPropertySetTable.TableName);
                                DbBoundary.AddDataTableToDataSet(folderChildrenPropertySetTable, dataset2);
                                folderChildrenPropertySetReader.Close();

                                // Relation from folder ID to link FolderID, named after the link
                                // table; LoadFolder reads it by that name. Relations.Add creates
                                // constraints by default, so a link row whose FolderID matches no
                                // folder makes this call throw, and since it sits outside any try
                                // block the exception leaves ConcreteLoad.
                                dataset2.Relations.Add(_folderChildrenPropertySetTable.TableName,
                                                      dataset2.Tables[_foldersTable.TableName].Columns[_folderIdColumn.ColumnName],
                                                      dataset2.Tables[_folderChildrenPropertySetTable.TableName].Columns[_folderChildrenPropertySetFolderIdColumn.ColumnName]);

                                commandName = "SelectFilesCommand" + _infoStore.Title;
                                IDbCommand selectFilesCommand = DbBoundary.TryGetDataCommand(commandName);
                                if (selectFilesCommand == null)
                                {
                                    string selectFilesStatement = string.Format("SELECT * FROM {0}", _filesTable);
                                    selectFilesCommand = DbBoundary.CreateDataCommand(selectFilesStatement);
                                    DbBoundary.AddCommandToCache(commandName, selectFilesCommand);
                                }

                                using (IDataReader filesReader = selectFilesCommand.ExecuteReader())
                                {
                                    DataTable files = DbBoundary.ConvertReaderToDataTable(filesReader, _filesTable.TableName);
                                    DbBoundary.AddDataTableToDataSet(files, dataset2);
                                    filesReader.Close();

                                    // Second relation, from folder ID to file FolderID, named
                                    // after the files table; the same constraint rule applies, so
                                    // every file row has to point at an existing folder row.
                                    dataset2.Relations.Add(_filesTable.TableName,
                                                          dataset2.Tables[_foldersTable.TableName].Columns[_folderIdColumn.ColumnName],
                                                          dataset2.Tables[_filesTable.TableName].Columns[_fileFolderIdColumn.ColumnName]);

                                    // Permissions and security entities are loaded before any
                                    // folder or item is built; a failure is reported once in the
                                    // execution report and the load goes on.
                                    try
                                    {
                                        this.LoadPermissions();
                                    }
                                    catch (Exception ex)
                                    {
                                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all permissions");
                                        Log.WriteLine(LogLevel.Normal, LogName, "ConcreteLoad: Failed loading all permissions from DB", ex);
                                    }

                                    try
                                    {
                                        LoadSecurityEntities();
                                    }
                                    catch (Exception ex)
                                    {
                                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all security entities");
                                        Log.WriteLine(LogLevel.Normal, LogName, "ConcreteLoad: Failed loading all security entities from DB", ex);
                                    }

                                    // Walks the root rows from the first DataSet; StopSignaled
                                    // ends the walk between roots, and a root that throws is
                                    // reported and skipped while the remaining roots still load.
                                    foreach (DataRow rootRow in dataset.Tables[0].Rows)
                                    {
                                        try
                                        {
                                            if (_progressStatusIndicator.StopSignaled)
                                                break;
                                            this.LoadRoot(rootRow, ref numFilesDone, dataset2);
                                        }
                                        catch (Exception ex)
                                        {
                                            _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading root folder");
                                            Log.WriteLine(LogLevel.Normal, LogName, "ConcreteLoad: Failed loading root folder from DB", ex);
                                        }
                                    }
                                    // ACLs come last, after LoadRoot has filled _idToFolder and
                                    // _idToFile, the maps GetInfoItemByDbId reads to turn stored
                                    // ids back into objects.
                                    try
                                    {
                                        LoadAcls();
                                    }
                                    catch (Exception ex)
                                    {
                                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all Access Control Lists");
                                        Log.WriteLine(LogLevel.Normal, LogName, "ConcreteLoad: Failed loading all ACLs from DB", ex);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one XmlRootFolder from its XmlRoot row, then loads its folder tree. The folder
        /// query selects rows whose RootID equals this root's ID, normally only the root's own
        /// folder row. LoadFolder reaches the rest through ParentFolderID in ds. Example: XmlRoot
        /// row 3, whose folder row 10 has RootID 3, loads folder 10 here, and folder 10's children
        /// come from ds.
        /// </summary>
        private void LoadRoot(DataRow rootRow, ref int numFilesDone, DataSet ds)
        {
            // ExtraData is read as UTF-8 XML first and, if that throws, as a binary-serialized
            // object; when both fail, the cast does not match, or the column is absent or NULL,
            // extraData stays null and the defaults below apply.
            XmlRootFolderExtraDataNew extraData = null;
            if (_rootExtraDataColumn != null)
            {
                if (rootRow[_rootExtraDataColumn.ColumnName] != System.DBNull.Value)
                {
                    try
                    {
                        extraData =
                            Utils.DeserializeFromXml<XmlRootFolderExtraDataNew>(Encoding.UTF8.GetString((byte[])rootRow[_rootExtraDataColumn.ColumnName]));
                    }
                    catch
                    {
                        // The binary fallback has its own catch, so an unreadable root blob is
                        // only logged at Detailed level and never stops the root from loading.
                        try
                        {
                            Log.WriteLine(LogLevel.Detailed, LogName, "Failed deserializing extradata of RootFolder from Xml");
                            extraData = Utils.DeserializeBinary(rootRow[_rootExtraDataColumn.ColumnName] as byte[]) as XmlRootFolderExtraDataNew;
                        }
                        catch
                        {
                            Log.WriteLine(LogLevel.Detailed, LogName, "Failed deserializing extradata of RootFolder from binary");
                        }
                    }
                }
            }
            XmlRootFolder root;
            if (extraData != null)
            {
                root = new XmlRootFolder(rootRow[_rootNameColumn.ColumnName].ToString(), (XmlInfoStore)_infoStore, rootRow[_rootUrlColumn.ColumnName].ToString(),
                    extraData.Connection, extraData.Username, extraData.Password, extraData.FullDownload,
                    extraData.CustomOptionsData, extraData.ExportSpecData);
            }
            else
            {
                // Without extra data the root gets an empty connection, user name and password,
                // FullDownload set to true, and null custom options and export spec data.
                root = new XmlRootFolder(rootRow[_rootNameColumn.ColumnName].ToString(), (XmlInfoStore)_infoStore, rootRow[_rootUrlColumn.ColumnName].ToString(), "", "", "", true, null, null);
            }
            // int.Parse of the string form throws on a NULL or non-numeric ID; ConcreteLoad
            // catches that and reports the root as failed.
            int rootId = int.Parse(rootRow[_rootIdColumn.ColumnName].ToString());
            string commandName = "SelectFoldersByIDCommand" + _infoStore.Title;
            IDbCommand selectFolderByIDCommand = DbBoundary.TryGetDataCommand(commandName);
            if (selectFolderByIDCommand == null)
            {
                // The statement filters on the RootID column and binds @id with that column's
                // parameter definition; only the bound value changes from one root to the next.
                string selectFolderByIDStatement = string.Format("SELECT * FROM {0} WHERE {1} = @id", _foldersTable, _folderRootIdColumn);
                selectFolderByIDCommand = DbBoundary.CreateDataCommand(selectFolderByIDStatement);
                selectFolderByIDCommand.Parameters.Add(DbBoundary.CreateDataParameter(_folderRootIdColumn, "@id"));
                DbBoundary.AddCommandToCache(commandName, selectFolderByIDCommand);
            }
            DbBoundary.SetDataParameterValue(selectFolderByIDCommand, "@id", rootId);
            using (IDataReader folderReader = selectFolderByIDCommand.ExecuteReader())
            {
                DataTable folders = DbBoundary.ConvertReaderToDataTable(folderReader);
                // The ordinal is read before the reader closes and then indexes the DataTable row,
                // which relies on ConvertReaderToDataTable keeping the reader's column order.
                int rootFolderColumn = folderReader.GetOrdinal(_folderRootIdColumn.ColumnName);
                folderReader.Close();
                foreach (DataRow folderRow in folders.Rows)
                {
                    try
                    {
                        if (_progressStatusIndicator.StopSignaled)
                            break;
                        // Repeats the SQL's RootID filter in memory; a folder row that throws is
                        // reported and the next row is tried.
                        if (ConvertToInt(folderRow[rootFolderColumn]) == rootId)
                        {
                            LoadFolder(root, null, folderRow, ref numFilesDone, ds);
                        }
                    }
                    catch (Exception ex)
                    {
                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading folder");
                        Log.WriteLine(LogLevel.Normal, LogName, "ConcreteLoad: Failed loading folder from DB", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Writes href onto an item's property set. A null href changes nothing; when the set has
        /// no property named href, a clone of XmlInfoStore.hRefProperty is added before the value
        /// is set.
        /// </summary>
        static void SetInfoItemHrefProperty(InfoItem item, string href)
        {
            if (href == null)
                return;
            InfoItemProperty hrefProperty = item.PropertySet["href"];
            if (hrefProperty == null)
            {
                hrefProperty = XmlInfoStore.hRefProperty.Clone();
                item.PropertySet.Add(hrefProperty);
            }
            item.SetPropertyValue(hrefProperty, href, true, false);
        }

        /// <summary>
        /// Rebuilds one folder and, recursively, its subtree and items. With parent null the row is
        /// the root's own folder and the already built root object takes its data; otherwise a new
        /// XmlFolder is created under parent. Subfolders are loaded depth first before this
        /// folder's files, and item parent links are resolved only after all of the folder's files
        /// exist.
        /// </summary>
        private void LoadFolder(XmlRootFolder root, XmlFolder parent, DataRow folderRow, ref int numFilesDone, DataSet ds)
        {
            XmlFolder folder;
            XmlFolderExtraData extraData = null;
            // Same XML-then-binary decoding as LoadRoot, but the binary fallback is not wrapped,
            // so a blob readable in neither form throws out of LoadFolder; the caller reports the
            // folder as failed and its subtree and files are not built.
            if (_folderExtraDataColumn != null)
            {
                if (folderRow[_folderExtraDataColumn.ColumnName] != System.DBNull.Value)
                {
                    try
                    {
                        extraData = Utils.DeserializeFromXml<XmlFolderExtraData>(Encoding.UTF8.GetString((byte[])folderRow[_folderExtraDataColumn.ColumnName]));
                    }
                    catch
                    {
                        Log.WriteLine(LogLevel.Detailed, LogName, "Failed deserializing extradata of Folder from Xml");
                        extraData = Utils.DeserializeBinary(folderRow[_folderExtraDataColumn.ColumnName] as byte[]) as XmlFolderExtraData;
                    }
                }
            }
            if (parent == null)
            {
                folder = root;
            }
            else
            {
                InfoItemPropertySet childrenPropertySet = null;

                // -1 means no children property set; it is replaced only when extra data exists,
                // so a folder without a blob always takes the plain XmlFolder constructor.
                int childrenPropertySetId = -1;

                if (extraData != null)
                {
                    childrenPropertySetId = extraData.PropertySetId;
                }

                if (childrenPropertySetId != -1)
                {
                    childrenPropertySet = this._idToPropertySet[childrenPropertySetId];
                }

                string folderName = folderRow[_folderNameColumn.ColumnName].ToString();
                string folderUrl = folderRow[_folderPathColumn.ColumnName].ToString();

                // When no set id was given, or the _idToPropertySet lookup yields null, the folder
                // is built without a children property set.
                if (childrenPropertySet == null)
                {
                    folder = new XmlFolder(parent, folderName, folderUrl);
                }
                else
                {
                    folder = new XmlFolder(_infoStore, parent, folderName, folderUrl, (InfoItemPropertySet)null, childrenPropertySet);
                }
            }
            if (extraData != null)
            {
                // Views and Templates replace the folder's values only when the blob holds at
                // least one entry; a null or empty list keeps what the constructor set.
                if (extraData.Views != null && extraData.Views.Count > 0)
                {
                    folder.Views = extraData.Views;
                }
                if (extraData.Templates != null && extraData.Templates.Count > 0)
                {
                    folder.Templates = extraData.Templates;
                }
            }
            int id = int.Parse(folderRow[_folderIdColumn.ColumnName].ToString());
            folder.Id = id;
            // Registration happens before properties and children are read, so a repeated ID
            // throws here and nothing of this folder's subtree is built.
            this._idToFolder.Add(id, folder);
            // The Properties blob is the A/p document written by GetItemPropertiesData; a NULL
            // column arrives as null through the as cast, and the blob is decoded together with
            // the parent folder.
            byte[] properties = folderRow["Properties"] as byte[];
            this.BuildItemPropertiesFromData(parent, folder, properties);

            // The children property sets are rebuilt from the link rows reached through the
            // relation added in ConcreteLoad; the new collection always replaces the folder's
            // previous one, and a folder with no links gets an empty collection.
            InfoItemPropertySetCollection childrenPropertySets = new InfoItemPropertySetCollection();
            foreach (DataRow childrenPropertySetsRow in folderRow.GetChildRows(_folderChildrenPropertySetTable.TableName))
            {
                int propertySetId = ConvertToInt(childrenPropertySetsRow[_folderChildrenPropertySetPropertySetIdColumn.ColumnName]);
                childrenPropertySets.Add(this._idToPropertySet[propertySetId]);
            }
            folder.ChildrenPropertySets = childrenPropertySets;


            // Href, the icon selecting value, the UTC offset and the source unique id are written
            // after the Properties blob has been applied.
            if (extraData != null)
            {
                if (extraData.Href != null)
                {
                    SetInfoItemHrefProperty(folder, extraData.Href);
                }
                if (extraData.IconSelectingValue != null)
                {
                    folder.SetPropertyValue(((XmlInfoStore)_infoStore).IconSelectingPropertyName, extraData.IconSelectingValue);
                }
                // UtcOffset is copied whenever extra data exists, including when the blob kept
                // UtfOffset at its default.
                folder.UtcOffset = extraData.UtfOffset;
                // SourceUid is set only when the blob holds a non-empty id and the folder's
                // SourceXml is the folder generator type.
                if (!string.IsNullOrEmpty(extraData.SourceUniqueId) && folder.SourceXml is CalneNia.XmlFolderSourceXmlGenerator)
                {
                    ((CalneNia.XmlFolderSourceXmlGenerator)folder.SourceXml).SourceUid = extraData.SourceUniqueId;
                }
            }
            // Subfolders are found with DataTable.Select on ParentFolderID, so recursion depth
            // equals tree depth. For id 10 the filter text is ParentFolderID = 10 and returns
            // every row whose parent is folder 10.
            DataRow[] childFolders = ds.Tables[this._foldersTable.TableName].Select(_folderParentFolderIdColumn.ColumnName + " = " + id.ToString());
            foreach (DataRow childFolderRow in childFolders)
            {
                try
                {
                    if (this._progressStatusIndicator.StopSignaled)
                        break;
                    // Progress is _numDone over _numTotal, with _numDone incremented after it is
                    // read; GetLoadSize sets _numTotal. For example 60 done out of 240 reports
                    // 0.25, and with the int.MaxValue fallback the fraction stays near 0.
                    this._progressStatusIndicator.Update((double)this._numDone++ / (double)this._numTotal, "Loading folder " + root.Name);
                    // Repeats the Select filter in memory; a subfolder that throws is reported and
                    // skipped, and the loop moves on to its next sibling.
                    if (ConvertToInt(childFolderRow[_folderParentFolderIdColumn.ColumnName]) == id)
                    {
                        this.LoadFolder(root, folder, childFolderRow, ref numFilesDone, ds);
                    }
                }
                catch (Exception ex)
                {
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading sub-folder");
                    Log.WriteLine(LogLevel.Normal, LogName, "ConcreteLoad: Failed loading sub-folder from DB", ex);
                }
            }
            // Parent item links are collected first and resolved after the loop, so an item can
            // name a parent that comes later in the file rows.
            Dictionary<XmlItem, string> parentItemUrls = new Dictionary<XmlItem, string>();
            DataRow[] cFiles = folderRow.GetChildRows(this._filesTable.TableName);
            foreach (DataRow fileRow in cFiles)
            {
                XmlItem xmlItem = null;
                try
                {
                    if (this._progressStatusIndicator.StopSignaled)
                        break;
                    // A NULL Path arrives as DBNull, whose ToString is an empty string, so the
                    // progress text then shows no name; the ?. only guards a null object.
                    this._progressStatusIndicator.Update((double)this._numDone++ / (double)this._numTotal, "Loading " + fileRow[this._filePathColumn.ColumnName]?.ToString());
                    // LoadFile builds and registers the item; the extra data is then decoded a
                    // second time here only to read ParentItemUrl.
                    xmlItem = this.LoadFile(folder, fileRow);
                    if (this._fileExtraDataColumn != null)
                    {
                        XmlItemExtraData itemExtraData = null;
                        if (fileRow[this._fileExtraDataColumn.ColumnName] != System.DBNull.Value)
                        {
                            try
                            {
                                itemExtraData =
                                    Utils.DeserializeFromXml<XmlItemExtraData>(Encoding.UTF8.GetString((byte[])fileRow[this._fileExtraDataColumn.ColumnName]));
                            }
                            catch
                            {
                                Log.WriteLine(LogLevel.Detailed, LogName, "Failed deserializing extradata of Folder from Xml");
                                itemExtraData = Utils.DeserializeBinary(fileRow[this._fileExtraDataColumn.ColumnName] as byte[]) as XmlItemExtraData;
                            }
                        }
                        if (itemExtraData != null)
                        {
                            if (itemExtraData.ParentItemUrl != null)
                            {
                                parentItemUrls[xmlItem] = itemExtraData.ParentItemUrl;
                            }
                        }
                    }
                    // Counts only items whose load and extra data decoding both completed.
                    numFilesDone++;
                }
                catch (Exception ex)
                {
                    // The report names the item only when LoadFile returned one; a failure inside
                    // LoadFile is reported as Unknown.
                    string name = xmlItem == null ? "Unknown" : String.Format("'{0}' ({1})", xmlItem.DisplayName, xmlItem.Name);
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading item: {0}", name);
                    Log.WriteLine(LogLevel.Normal, LogName, "ConcreteLoad: Failed loading item {0} from DB", name, ex);
                }
            }
            // Each collected URL is looked up through the folder's indexer, and ParentItem is set
            // only when the result is an XmlItem; a null or non-item result leaves it untouched.
            foreach (KeyValuePair<XmlItem, string> piu in parentItemUrls)
            {
                XmlItem item = piu.Key;
                string parentItemUrl = piu.Value;
                InfoItem parent2 = folder[parentItemUrl];
                if (parent2 is XmlItem)
                {
                    item.ParentItem = parent2 as XmlItem;
                }
            }
        }

        /// <summary>
        /// Builds one item from a file row and registers it in _idToFile. A non-null PhysicalPath
        /// gives an XmlFile; otherwise RecurringItem in the extra data gives an XmlRecurrenceItem,
        /// and its absence a plain XmlItem.
        /// </summary>
        private XmlItem LoadFile(XmlFolder folder, DataRow fileRow)
        {
            // PropertySetID has to hold a number: int.Parse throws on NULL or text, and the caller
            // then reports the item as failed.
            int propSetId = int.Parse(fileRow[_filePropertySetIdColumn.ColumnName].ToString());
            InfoItemPropertySet itemSet = this._idToPropertySet[propSetId];
            // An empty string, DBNull and null all become null, so the constructors never receive
            // an empty version string.
            object version = fileRow[_fileVersionColumn.ColumnName];
            if (version == null || version == DBNull.Value || version.ToString().Length == 0)
            {
                version = null;
            }
            XmlItem file;
            object physicalPath = fileRow[this._filePhysicalPathColumn.ColumnName];
            XmlItemExtraData extraData = null;
            // Same XML-then-binary decoding as for folders; a blob readable in neither form throws
            // and no item is created.
            if (_fileExtraDataColumn != null)
            {
                if (fileRow[_fileExtraDataColumn.ColumnName] != System.DBNull.Value)
                {
                    try
                    {
                        extraData = Utils.DeserializeFromXml<XmlItemExtraData>(Encoding.UTF8.GetString((byte[])fileRow[_fileExtraDataColumn.ColumnName]));
                    }
                    catch
                    {
                        Log.WriteLine(LogLevel.Detailed, LogName, "Failed deserializing extradata of File from Xml");
                        extraData = Utils.DeserializeBinary(fileRow[_fileExtraDataColumn.ColumnName] as byte[]) as XmlItemExtraData;
                    }
                }
            }
            if (physicalPath == null || physicalPath == DBNull.Value)
            {
                if (extraData != null && extraData.RecurringItem)
                {
                    // IsRecurring and RecurrenceData are copied only for recurrence items; a plain
                    // XmlItem does not keep them.
                    file = new XmlRecurrenceItem(folder, fileRow[_filePathColumn.ColumnName].ToString(), fileRow[_fileNameColumn.ColumnName].ToString(),
                        itemSet, (string)version);
                    ((XmlRecurrenceItem)file).IsRecurring = extraData.IsRecurring;
                    ((XmlRecurrenceItem)file).RecurrenceData = extraData.RecurrenceData;
                }
                else
                {
                    file = new XmlItem(folder, fileRow[_filePathColumn.ColumnName].ToString(), fileRow[_fileNameColumn.ColumnName].ToString(),
                        itemSet, (string)version);
                }
            }
            else
            {
                file = new XmlFile(folder, fileRow[_filePathColumn.ColumnName].ToString(), fileRow[_fileNameColumn.ColumnName].ToString(),
                    fileRow[_filePhysicalPathColumn.ColumnName].ToString(), itemSet, (string)version);
            }
            // Attachments are added only when the blob lists some, while VersionComments is always
            // overwritten, with null when the blob has none.
            if (extraData != null)
            {
                if (extraData.Attachments != null)
                {
                    file.AddAttachments(extraData.Attachments);
                }
                file.VersionComments = extraData.VersionComments;
                // Uid and SourceUid go to whichever of the two source generator types the item
                // exposes; any other SourceXml type does not receive them.
                if (!string.IsNullOrEmpty(extraData.UniqueId))
                {
                    if (file.SourceXml is CalneNia.XmlItemSourceXmlGenerator)
                    {
                        ((CalneNia.XmlItemSourceXmlGenerator)file.SourceXml).Uid = extraData.UniqueId;
                    }
                    else if (file.SourceXml is CalneNia.XmlFileSourceXmlGenerator)
                    {
                        ((CalneNia.XmlFileSourceXmlGenerator)file.SourceXml).Uid = extraData.UniqueId;
                    }
                }
                if (!string.IsNullOrEmpty(extraData.SourceUniqueId))
                {
                    if (file.SourceXml is CalneNia.XmlItemSourceXmlGenerator)
                    {
                        ((CalneNia.XmlItemSourceXmlGenerator)file.SourceXml).SourceUid = extraData.SourceUniqueId;
                    }
                    else if (file.SourceXml is CalneNia.XmlFileSourceXmlGenerator)
                    {
                        ((CalneNia.XmlFileSourceXmlGenerator)file.SourceXml).SourceUid = extraData.SourceUniqueId;
                    }
                }
            }
            // The item is registered before its Properties blob is decoded, so an exception from
            // BuildItemPropertiesFromData leaves it in _idToFile while the caller reports it as
            // failed.
            int id = int.Parse(fileRow[_fileIdColumn.ColumnName].ToString());
            _idToFile.Add(id, file);
            file.Id = id;
            var properties = fileRow["Properties"] as byte[];
            this.BuildItemPropertiesFromData(folder, file, properties);
            return file;
        }

        /// <summary>
        /// Folders, roots included, go to SaveFolder and items to SaveXmlItem; any other InfoItem
        /// type throws DEUnexpectedException.
        /// </summary>
        protected override void SaveItem(InfoItem item)
        {
            if (item is XmlFolder)
            {
                SaveFolder((XmlFolder)item);
            }
            else if (item is XmlItem)
            {
                SaveXmlItem((XmlItem)item);
            }
            else
            {
                throw new DEUnexpectedException();
            }
        }

        /// <summary>
        /// Inserts a folder and stores the new id on the object. For a root, the XmlRoot row is
        /// inserted and its identity read, the folder row is inserted with that root id, and the
        /// folder identity is written back into XmlRoot.FolderID. Example: root row 3 and folder
        /// row 10 leave row 3 with FolderID 10; a child is later stored with ParentFolderID 10 and
        /// RootID 0. Last, one link row is inserted per children property set.
        /// </summary>
        private void SaveFolder(XmlFolder folder)
        {
            int rootId = 0;
            string commandName;
            IDbCommand command;
            string statement;
            if (folder is XmlRootFolder)
            {
                // Root settings are serialized as UTF-8 XML, the form LoadRoot tries first when
                // reading them back.
                var extraData = Encoding.UTF8.GetBytes(Utils.SerializeToXml(new XmlRootFolderExtraDataNew((XmlRootFolder)folder)));

                commandName = "InsertRootsCommand" + _infoStore.Title;
                command = DbBoundary.TryGetDataCommand(commandName);
                if (command == null)
                {
                    statement = string.Format("INSERT INTO {0} ({1}, {2}, {3}) VALUES ( @name, @url, @extraData)",
                                              _rootsTable, _rootNameColumn, _rootUrlColumn, _rootExtraDataColumn);
                    command = DbBoundary.CreateDataCommand(statement);
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_rootNameColumn, "@name"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_rootUrlColumn, "@url"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_rootExtraDataColumn, "@extraData"));
                    DbBoundary.AddCommandToCache(commandName, command);
                }
                DbBoundary.SetDataParameterValue(command, "@name", folder.Name);
                DbBoundary.SetDataParameterValue(command, "@url", folder.Url);
                DbBoundary.SetDataParameterValue(command, "@extraData", extraData);
                command.ExecuteNonQuery();
                // Read right after the root insert, before any other statement, to supply rootId
                // for the folder row and for the FolderID update below.
                rootId = DbBoundary.SelectIdentity();
            }

            // Parent.Id is read from the object, so a parent saved earlier in the same pass
            // supplies its new database id here; a root has no parent and is stored with
            // ParentFolderID 0.
            int parentFolderId = 0;
            if (folder.Parent != null)
            {
                parentFolderId = folder.Parent.Id;
            }
            var folderExtraData = Encoding.UTF8.GetBytes(Utils.SerializeToXml(new XmlFolderExtraData(folder)));
            commandName = "InsertFoldersCommand" + _infoStore.Title;
            command = DbBoundary.TryGetDataCommand(commandName);
            if (command == null)
            {
                statement = string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}) VALUES (@name, @path, @parentFolderID, @rootID, @extraData, @properties )",
                                          _foldersTable, _folderNameColumn, _folderPathColumn,
                                          _folderParentFolderIdColumn, _folderRootIdColumn, _folderExtraDataColumn, _filePropertiesColumn);
                command = DbBoundary.CreateDataCommand(statement);
                command.Parameters.Add(DbBoundary.CreateDataParameter(_folderNameColumn, "@name"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_folderPathColumn, "@path"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_folderParentFolderIdColumn, "@parentFolderID"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_folderRootIdColumn, "@rootID"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_folderExtraDataColumn, "@extraData"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_filePropertiesColumn, "@properties"));
                DbBoundary.AddCommandToCache(commandName, command);
            }
            DbBoundary.SetDataParameterValue(command, "@name", folder.Name);
            DbBoundary.SetDataParameterValue(command, "@path", folder.Url);
            DbBoundary.SetDataParameterValue(command, "@parentFolderID", parentFolderId);
            // rootId stays 0 for every folder except a root's own, which keeps other folders out
            // of LoadRoot's RootID query; they are reached through ParentFolderID instead.
            DbBoundary.SetDataParameterValue(command, "@rootID", rootId);
            DbBoundary.SetDataParameterValue(command, "@extraData", folderExtraData);
            DbBoundary.SetDataParameterValue(command, "@properties", GetItemPropertiesData(folder));
            command.ExecuteNonQuery();

            // Setting folder.Id here lets folders and items saved afterwards read it as their
            // parent id; Add throws if the map already holds this id.
            int folderId = DbBoundary.SelectIdentity();
            _idToFolder.Add(folderId, folder);
            folder.Id = folderId;

            // Only a root links its XmlRoot row to its folder; ModifyRoot later finds that row
            // through this FolderID value.
            if (folder is XmlRootFolder)
            {
                commandName = "UpdateRootsCommand" + _infoStore.Title;
                command = DbBoundary.TryGetDataCommand(commandName);
                if (command == null)
                {
                    statement = string.Format("UPDATE {0} SET {1} = @folderId WHERE {2} = @rootId", _rootsTable,
                                              _rootFolderIdColumn, _rootIdColumn);
                    command = DbBoundary.CreateDataCommand(statement);
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_rootFolderIdColumn, "@folderId"));
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_rootIdColumn, "@rootId"));
                    DbBoundary.AddCommandToCache(commandName, command);
                }
                DbBoundary.SetDataParameterValue(command, "@folderId", folderId);
                DbBoundary.SetDataParameterValue(command, "@rootId", rootId);
                command.ExecuteNonQuery();
            }

            commandName = "InsertFolderChildrenPropertySetCommand" + _infoStore.Title;
            command = DbBoundary.TryGetDataCommand(commandName);
            if (command == null)
            {
                statement = string.Format("INSERT INTO {0} ({1}, {2}) VALUES ( @folderId, @propertySetId )",
                                          _folderChildrenPropertySetTable,
                                          _folderChildrenPropertySetFolderIdColumn,
                                          _folderChildrenPropertySetPropertySetIdColumn);
                command = DbBoundary.CreateDataCommand(statement);
                command.Parameters.Add(DbBoundary.CreateDataParameter(_folderChildrenPropertySetFolderIdColumn, "@folderId"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_folderChildrenPropertySetPropertySetIdColumn, "@propertySetId"));
                DbBoundary.AddCommandToCache(commandName, command);
            }

            // One link row per children property set; a failing insert is reported with the set
            // and folder names and the next set is still tried, and a folder with no sets inserts
            // nothing.
            foreach (InfoItemPropertySet propertySet in folder.ChildrenPropertySets)
            {
                try
                {
                    DbBoundary.SetDataParameterValue(command, "@folderId", folder.Id);
                    DbBoundary.SetDataParameterValue(command, "@propertySetId", propertySet.Id);
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving children property set '{0}' for folder '{1}' ({2})", propertySet.Name, folder.DisplayName, folder.Url);
                    Log.WriteLine(LogLevel.Normal, LogName, "SaveFolder: Failed saving children property set '{0}' for folder '{1}' ({2}) to DB", propertySet.Name, folder.DisplayName, folder.Url, ex);
                }
            }
        }

        /// <summary>
        /// Inserts one item row under its parent's id and records the new id on the item and in
        /// _idToFile. PhysicalPath is written only for XmlFile instances and NULL otherwise;
        /// LoadFile reads that back to choose between XmlFile and the other item classes.
        /// </summary>
        private void SaveXmlItem(XmlItem item)
        {
            // Parent is dereferenced without a check, so an item with no parent throws
            // NullReferenceException before anything is written.
            int parentFolderId = item.Parent.Id;

            var extraData = Encoding.UTF8.GetBytes(Utils.SerializeToXml(new XmlItemExtraData(item)));
            string commandName = "InsertFilesCommand" + _infoStore.Title;
            IDbCommand command = DbBoundary.TryGetDataCommand(commandName);
            if (command == null)
            {
                string statement = string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}) VALUES ( @name, @path, @folderId, @physicalPath, @version, @propertySetId, @extraData, @properties )",
                                          _filesTable, _fileNameColumn, _filePathColumn, _fileFolderIdColumn, _filePhysicalPathColumn, _fileVersionColumn,
                                          _filePropertySetIdColumn, _fileExtraDataColumn, _filePropertiesColumn);
                command = DbBoundary.CreateDataCommand(statement);
                command.Parameters.Add(DbBoundary.CreateDataParameter(_fileNameColumn, "@name"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_filePathColumn, "@path"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_fileFolderIdColumn, "@folderId"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_filePhysicalPathColumn, "@physicalPath"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_fileVersionColumn, "@version"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_filePropertySetIdColumn, "@propertySetId"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_fileExtraDataColumn, "@extraData"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_filePropertiesColumn, "@properties"));
                DbBoundary.AddCommandToCache(commandName, command);
            }
            DbBoundary.SetDataParameterValue(command, "@name", item.Name);
            DbBoundary.SetDataParameterValue(command, "@path", item.Url);
            DbBoundary.SetDataParameterValue(command, "@folderId", parentFolderId);
            DbBoundary.SetDataParameterValue(command, "@physicalPath", item is XmlFile ? ((XmlFile)item).PhysicalPath : null);
            DbBoundary.SetDataParameterValue(command, "@version", item.Version);
            DbBoundary.SetDataParameterValue(command, "@propertySetId", item.PropertySet.Id);
            DbBoundary.SetDataParameterValue(command, "@extraData", extraData);
            DbBoundary.SetDataParameterValue(command, "@properties", GetItemPropertiesData(item));
            command.ExecuteNonQuery();

            int fileId = DbBoundary.SelectIdentity();
            item.Id = fileId;
            _idToFile[fileId] = item;
        }

        /// <summary>
        /// The save-completion hook does nothing for this store, whatever updateStatusBar says.
        /// </summary>
        protected override void OnAfterSave(bool updateStatusBar)
        {
        }

        /// <summary>
        /// Serializes an item's property values into a blob of the form A containing p elements,
        /// each with the property Id in attribute i and the value as text. Null values, empty
        /// strings and the URL, version and open-command URL properties are left out. The URL and
        /// version have their own Path and Version columns.
        /// </summary>
        private byte[] GetItemPropertiesData(InfoItem item)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // A null encoding makes XmlTextWriter write UTF-8, and no XML declaration is
                // written because WriteStartDocument is never called.
                using (XmlTextWriter writer = new XmlTextWriter(memoryStream, null))
                {
                    writer.WriteStartElement("A");
                    foreach (KeyValuePair<InfoItemProperty, object> pair in item.Properties)
                    {
                        InfoItemProperty prop = pair.Key;
                        object value = pair.Value;
                        try
                        {
                            if (value != null && prop.Name != InfoItemProperty.UrlPropertyName && prop.Name != InfoItemProperty.VersionPropertyName && prop.Name != InfoItemProperty.UrlForOpenCommandPropertyName)
                            {
                                string valueString;
                                // DateTime values use the universal sortable u pattern, which ends
                                // with a Z designator, and the characters in StringSplits.ZuluTime
                                // are trimmed from the end; other non-array values use ToString.
                                if (value is DateTime)
                                {
                                    valueString = ((DateTime)value).ToString("u").TrimEnd(StringSplits.ZuluTime);
                                }
                                else if (value.GetType() == typeof(string[]))
                                {
                                    // String arrays are packed into one string by Utils.Serialize
                                    // with the fixed token passed here; changing that token
                                    // changes the stored form of every array value.
                                    valueString = Utils.Serialize((string[])value, "{cf538766-e845-4b9c-9214-00a8d2824b99}");
                                }
                                else
                                {
                                    valueString = value.ToString();
                                }
                                // An empty string writes no element; continue inside the try still
                                // moves on to the next property.
                                if (valueString.Length == 0)
                                {
                                    continue;
                                }
                                writer.WriteStartElement("p");
                                writer.WriteAttributeString("i", prop.Id.ToString());
                                writer.WriteValue(valueString);
                                writer.WriteEndElement();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A property whose formatting or writing throws is reported for the
                            // item and skipped; the remaining properties are still written.
                            this._failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving property for item '{0}' ({1})", item.DisplayName, item.Url);
                            Log.WriteLine(LogLevel.Normal, this.LogName, "GetItemPropertiesData: Failed saving properties for item '{0}' ({1}) to DB", item.DisplayName, item.Url, ex);
                        }
                    }
                    writer.WriteEndElement();
                    // Flush pushes the writer's buffered output into the stream before ToArray
                    // copies it, so the returned bytes hold the whole document.
                    writer.Flush();
                    return memoryStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Only roots and items are updated; a non-root XmlFolder matches neither branch, so its
        /// row is left as it is and no exception is raised.
        /// </summary>
        protected override void ModifyItem(InfoItem item)
        {
            if (item is XmlRootFolder)
            {
                ModifyRoot((XmlRootFolder)item);
            }
            else if (item is XmlItem)
            {
                ModifyXmlItem((XmlItem)item);
            }
        }

        /// <summary>
        /// Rewrites the name, URL and extra data of the XmlRoot row. The row is found through
        /// FolderID = root.Id, because a root's Id is its folder row id, the value SaveFolder wrote
        /// into XmlRoot.FolderID.
        /// </summary>
        private void ModifyRoot(XmlRootFolder root)
        {
            var extraData = Encoding.UTF8.GetBytes(Utils.SerializeToXml(new XmlRootFolderExtraDataNew(root)));
            string commandName = "UpdateRootDetailsCommand" + _infoStore.Title;
            IDbCommand command = DbBoundary.TryGetDataCommand(commandName);
            if (command == null)
            {
                string statement = string.Format("UPDATE {0} SET {1} = @name, {2} = @url, {3} = @extraData WHERE {4} = @folderId",
                                          _rootsTable, _rootNameColumn, _rootUrlColumn, _rootExtraDataColumn, _rootFolderIdColumn);
                command = DbBoundary.CreateDataCommand(statement);
                command.Parameters.Add(DbBoundary.CreateDataParameter(_rootNameColumn, "@name"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_rootUrlColumn, "@url"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_rootExtraDataColumn, "@extraData"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_rootFolderIdColumn, "@folderId"));
                DbBoundary.AddCommandToCache(commandName, command);
            }
            DbBoundary.SetDataParameterValue(command, "@name", root.Name);
            DbBoundary.SetDataParameterValue(command, "@url", root.Url);
            DbBoundary.SetDataParameterValue(command, "@extraData", extraData);
            DbBoundary.SetDataParameterValue(command, "@folderId", root.Id);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Rewrites every column of the item's row, found by its Id, so a changed parent moves the
        /// item to that folder and the Properties blob is rebuilt from current values; PhysicalPath
        /// becomes NULL for non-XmlFile items, as in SaveXmlItem.
        /// </summary>
        private void ModifyXmlItem(XmlItem item)
        {
            int parentId = item.Parent.Id;
            var itemExtaData = Encoding.UTF8.GetBytes(Utils.SerializeToXml(new XmlItemExtraData(item)));
            string commandName = "UpdateXMLItemCommand" + _infoStore.Title;
            IDbCommand command = DbBoundary.TryGetDataCommand(commandName);
            if (command == null)
            {
                string statement = string.Format(@"UPDATE {0} SET {1} = @name, {2} = @path, {3} = @folderId, {4} = @physicalPath,
                                        {5} = @version, {6} = @propertySetId, {7} = @extraData, {8} = @properties WHERE {9} = @id",
                                          _filesTable, _fileNameColumn, _filePathColumn, _fileFolderIdColumn, _filePhysicalPathColumn,
                                          _fileVersionColumn, _filePropertySetIdColumn, _fileExtraDataColumn, _filePropertiesColumn,
                                          _fileIdColumn);
                command = DbBoundary.CreateDataCommand(statement);
                command.Parameters.Add(DbBoundary.CreateDataParameter(_fileNameColumn, "@name"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_filePathColumn, "@path"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_fileFolderIdColumn, "@folderId"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_filePhysicalPathColumn, "@physicalPath"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_fileVersionColumn, "@version"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_filePropertySetIdColumn, "@propertySetId"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_fileExtraDataColumn, "@extraData"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_filePropertiesColumn, "@properties"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_fileIdColumn, "@id"));
                DbBoundary.AddCommandToCache(commandName, command);
            }
            DbBoundary.SetDataParameterValue(command, "@name", item.Name);
            DbBoundary.SetDataParameterValue(command, "@path", item.Url);
            DbBoundary.SetDataParameterValue(command, "@folderId", parentId);
            DbBoundary.SetDataParameterValue(command, "@physicalPath", item is XmlFile ? ((XmlFile)item).PhysicalPath : null);
            DbBoundary.SetDataParameterValue(command, "@version", item.Version);
            DbBoundary.SetDataParameterValue(command, "@propertySetId", item.PropertySet.Id);
            DbBoundary.SetDataParameterValue(command, "@extraData", itemExtaData);
            DbBoundary.SetDataParameterValue(command, "@properties", GetItemPropertiesData(item));
            DbBoundary.SetDataParameterValue(command, "@id", item.Id);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Copies the store's current permissions into a new list, so later changes to the store's
        /// collection do not change what is being saved.
        /// </summary>
        protected override IEnumerable<SecurityPermission> GetPermissionsToSave()
        {
            return new List<SecurityPermission>(_infoStore.InfoStoreSecurity.GetPermissions());
        }

        /// <summary>
        /// A root first goes through DeleteRoot, which removes its tree, its XmlRoot row and then
        /// every store table; because a root is also an XmlFolder, the second test then runs
        /// DeleteFolder on it as well. Plain folders go to DeleteFolder and items to DeleteFile,
        /// and any other type throws DEUnexpectedException.
        /// </summary>
        protected override void RemoveItem(InfoItem item)
        {
            if (item is XmlRootFolder)
            {
                DeleteRoot((XmlRootFolder)item);
            }
            if (item is XmlFolder)
            {
                DeleteFolder((XmlFolder)item);
            }
            else if (item is XmlItem)
            {
                DeleteFile((XmlItem)item);
            }
            else
            {
                throw new DEUnexpectedException();
            }
        }

        /// <summary>
        /// Deletes the root's folder subtree, then the XmlRoot row whose ID equals root.Id, then
        /// every row of the store's tables through ClearDb.
        /// </summary>
        private void DeleteRoot(XmlRootFolder root)
        {
            DeleteFolder(root);
            int rootId = root.Id;
            string deleteRootByIdCommandName = "DeleteRootsByIDCommand" + _infoStore.Title;
            IDbCommand deleteRootByIdCommand = DbBoundary.TryGetDataCommand(deleteRootByIdCommandName);
            if (deleteRootByIdCommand == null)
            {
                string deleteRootsByIdStatment = string.Format("DELETE FROM {0} WHERE {1} = @id", _rootsTable, _rootIdColumn);
                deleteRootByIdCommand = DbBoundary.CreateDataCommand(deleteRootsByIdStatment);
                deleteRootByIdCommand.Parameters.Add(DbBoundary.CreateDataParameter(_rootIdColumn, "@id"));
                DbBoundary.AddCommandToCache(deleteRootByIdCommandName, deleteRootByIdCommand);
            }
            DbBoundary.SetDataParameterValue(deleteRootByIdCommand, "@id", rootId);
            deleteRootByIdCommand.ExecuteNonQuery();
            ClearDb(); // XML requires to clear since folders of roots are at same level
        }

        /// <summary>
        /// Removes one item row by its Id; the in-memory item and its _idToFile entry are left as
        /// they are.
        /// </summary>
        private void DeleteFile(XmlItem file)
        {
            int fileId = file.Id;
            string commandName = "DeleteFilesByIDCommand" + _infoStore.Title;
            IDbCommand command = DbBoundary.TryGetDataCommand(commandName);
            if (command == null)
            {
                string statement = string.Format("DELETE FROM {0} WHERE {1} = @fileId", _filesTable, _fileIdColumn);
                command = DbBoundary.CreateDataCommand(statement);
                command.Parameters.Add(DbBoundary.CreateDataParameter(_fileIdColumn, "@fileId"));
                DbBoundary.AddCommandToCache(commandName, command);
            }
            DbBoundary.SetDataParameterValue(command, "@fileId", fileId);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Yields every descendant folder, depth first, each parent before its own children, with
        /// non-folder children filtered out by OfType. For a folder A with children B and D, where
        /// B contains C, the order is B, C, D. Enumeration is lazy, so the tree is walked only
        /// while the caller iterates.
        /// </summary>
        static IEnumerable<XmlFolder> AllChildFolders(XmlFolder folder)
        {
            foreach (XmlFolder childFolder in folder.OfType<XmlFolder>())
            {
                yield return childFolder;
                foreach (XmlFolder x in AllChildFolders(childFolder))
                {
                    yield return x;
                }
            }
        }

        /// <summary>
        /// Collects the ids of the folder and all its descendants from the in-memory tree, then for
        /// each id deletes its children property set links, its folder row and the file rows whose
        /// FolderID matches. Only folders present in the object tree are reached, and an empty
        /// folder still costs three DELETE statements.
        /// </summary>
        private void DeleteFolder(XmlFolder folder)
        {
            var allChildFolders = AllChildFolders(folder);
            List<int> folderIdList = new List<int>();
            int folderId = folder.Id;
            folderIdList.Add(folderId);
            foreach (var childFolder in allChildFolders)
            {
                folderId = childFolder.Id;
                folderIdList.Add(folderId);
            }
            // The three commands are fetched from the cache on every pass; only the bound
            // @folderId changes.
            foreach (int id in folderIdList.ToArray())
            {
                string commandName = "DeleteFolderChildrenPropertySetCommand" + _infoStore.Title;
                IDbCommand command = DbBoundary.TryGetDataCommand(commandName);
                if (command == null)
                {
                    string statement = string.Format("DELETE FROM {0} WHERE {1} = @folderId", _folderChildrenPropertySetTable, _folderChildrenPropertySetFolderIdColumn);
                    command = DbBoundary.CreateDataCommand(statement);
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_folderChildrenPropertySetFolderIdColumn, "@folderId"));
                    DbBoundary.AddCommandToCache(commandName, command);
                }
                DbBoundary.SetDataParameterValue(command, "@folderId", id);
                command.ExecuteNonQuery();

                commandName = "DeleteFolderByIDCommand" + _infoStore.Title;
                command = DbBoundary.TryGetDataCommand(commandName);
                if (command == null)
                {
                    string statement = string.Format("DELETE FROM {0} WHERE {1} = @folderId", _foldersTable, _folderIdColumn);
                    command = DbBoundary.CreateDataCommand(statement);
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_folderIdColumn, "@folderId"));
                    DbBoundary.AddCommandToCache(commandName, command);
                }
                DbBoundary.SetDataParameterValue(command, "@folderId", id);
                command.ExecuteNonQuery();

                commandName = "DeleteFolderColFromFilesTableCommand" + _infoStore.Title;
                command = DbBoundary.TryGetDataCommand(commandName);
                if (command == null)
                {
                    string statement = string.Format("DELETE FROM {0} WHERE {1} = @folderId", _filesTable, _fileFolderIdColumn);
                    command = DbBoundary.CreateDataCommand(statement);
                    command.Parameters.Add(DbBoundary.CreateDataParameter(_fileFolderIdColumn, "@folderId"));
                    DbBoundary.AddCommandToCache(commandName, command);
                }
                DbBoundary.SetDataParameterValue(command, "@folderId", id);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds the row counts of the files and folders tables to the base load size and stores the
        /// sum in _numTotal, the denominator of LoadFolder's progress. Example: base 10, 200 files
        /// and 30 folders give 240. If a count throws, both the result and _numTotal become
        /// int.MaxValue, so progress fractions stay close to zero rather than passing 1.
        /// </summary>
        protected override int GetLoadSize()
        {
            int loadSize = base.GetLoadSize();
            int result;
            try
            {
                DbSchemaTable[] tables = new DbSchemaTable[]
				{
					this._filesTable,
					this._foldersTable
				};
                for (int i = 0; i < tables.Length; i++)
                {
                    DbSchemaTable tab = tables[i];
                    if (tab != null)
                    {
                        // The cache key contains the table's string form, so each table gets its
                        // own count command per store.
                        string commandName = string.Format("SelectCount{0}Command{1}", tab, this._infoStore.Title);
                        IDbCommand command = this.DbBoundary.TryGetDataCommand(commandName);
                        if (command == null)
                        {
                            string statementText = string.Format("SELECT COUNT(1) FROM {0}", tab);
                            command = this.DbBoundary.CreateDataCommand(statementText);
                            this.DbBoundary.AddCommandToCache(commandName, command);
                        }
                        loadSize += this.ConvertToInt(command.ExecuteScalar());
                    }
                }
                this._numTotal = loadSize;
                result = loadSize;
                return result;
            }
            catch
            {
                this._numTotal = int.MaxValue;
                result = int.MaxValue;
            }
            return result;
        }

        /// <summary>
        /// Resolves a stored composite type name by scanning this assembly for the first type whose
        /// simple Name matches. Namespaces are ignored, so two types sharing a short name resolve
        /// to whichever GetTypes lists first, and an unknown name returns null; CompareTo compares
        /// with culture-sensitive rules.
        /// </summary>
        protected override Type GetCompositeType(string compositeTypeName)
        {
            List<Type> types = new List<Type>(this.GetType().Assembly.GetTypes());
            Type instanceObject = null;
            foreach (Type type in types)
            {
                if (type.Name.CompareTo(compositeTypeName) == 0)
                {
                    instanceObject = type;
                    break;
                }
            }
            return instanceObject;
        }

        /// <summary>
        /// Turns a database id back into an object. Folder and root types read _idToFolder and item
        /// types _idToFile through the indexer, which throws KeyNotFoundException for an unknown
        /// id. With a null type the folder map is tried first, and since ids from the two tables
        /// can coincide, id 5 present in both returns the folder. Any other type throws
        /// ArgumentException.
        /// </summary>
        public override object GetInfoItemByDbId(int id, Type xmlItemType)
        {
            if (xmlItemType == typeof(XmlFolder) || xmlItemType == typeof(XmlRootFolder))
            {
                return this._idToFolder[id];
            }
            if (xmlItemType == typeof(XmlFile) || xmlItemType == typeof(XmlItem) || xmlItemType == typeof(XmlRecurrenceItem))
            {
                return this._idToFile[id];
            }
            if (xmlItemType == null)
            {
                XmlFolder folder;
                if (_idToFolder.TryGetValue(id, out folder))
                    return folder;
                XmlItem item;
                if (_idToFile.TryGetValue(id, out item))
                    return item;
                throw new Exception("Unknown DB Id");
            }
            throw new ArgumentException("type");
        }

        /// <summary>
        /// Empties the roots, folders, link and files tables with one cached DELETE each, skipping
        /// null handles, then lets the base class clear its own tables; DeleteRoot relies on this
        /// to remove every row of the store.
        /// </summary>
        protected override void ClearDb()
        {
            DbSchemaTable[] tables = new DbSchemaTable[]
			{
				this._rootsTable,
				this._foldersTable,
				this._folderChildrenPropertySetTable,
				this._filesTable
			};
            for (int i = 0; i < tables.Length; i++)
            {
                DbSchemaTable tab = tables[i];
                if (tab != null)
                {
                    string commandName = string.Format("Delete{0}TableCommand{1}", tab, this._infoStore.Title);
                    IDbCommand command = this.DbBoundary.TryGetDataCommand(commandName);
                    if (command == null)
                    {
                        string statementText = string.Format("DELETE FROM {0}", tab);
                        command = this.DbBoundary.CreateDataCommand(statementText);
                        this.DbBoundary.AddCommandToCache(commandName, command);
                    }
                    command.ExecuteNonQuery();
                }
            }

            base.ClearDb();
        }

        /// <summary>
        /// Empties both id maps before the base cache, so a following load can Add the same ids
        /// again without a duplicate key exception.
        /// </summary>
        protected override void ClearCache()
        {
            _idToFolder.Clear();
            _idToFile.Clear();
            base.ClearCache();
        }
    }
}
