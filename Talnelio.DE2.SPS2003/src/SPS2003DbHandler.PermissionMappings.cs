/*
 * Keeps this handler's permission-mapping rows and related state in its database, and empties its
 * tables and in-memory caches when the store is cleared. Each SQL command is built once from table
 * and column objects, cached in DbBoundary under a key that includes the store title, and then
 * reused with fresh parameter values. SavePermissionMappingEntry inserts a row, reads back the
 * generated identity, and stores it on the entry and in _idToPermissionMapperEntry.
 * LoadPermissionMappingEntries reads the rows for one mapper and rebuilds the entries through
 * GetPermissionType, GetRole and the dummy-group ids, registering them in that same dictionary.
 * While loading, a failure to build a single entry is logged and reported, and reading goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.DataAccess;
using LogLevel=Talnelio.Common.LogLevel;
using System.Data;

namespace Talnelio.DE2.SPS2003
{
    public partial class SPS2003DbHandler : InfoStoreDbHandler, IItemContainer
    {
        /// <summary>
        /// Resolves a stored type name to one of two permission types by comparing it with their
        /// simple class names, not namespace-qualified ones. Any other name gives null, which is
        /// what a load receives for a row whose type name matches neither.
        /// </summary>
        protected override Type GetPermissionType(string typeName)
        {

           if (typeof(SPS2003Wss).Name == typeName)
                return typeof(SPS2003Wss);
           if (typeof(SPS2003Area).Name == typeName)
                return typeof(SPS2003Area);
            return null;
        }
        /// <summary>
        /// Scans all types in the assembly that defines this handler's runtime type and returns the
        /// first whose simple name compares equal under string.CompareTo, which is
        /// culture-sensitive. The order follows Assembly.GetTypes, and the result is null when
        /// nothing matches.
        /// </summary>
        protected override Type GetCompositeType(string compositeTypeName)
        {
            Type res = null;
            foreach (var t in GetType().Assembly.GetTypes())
            {
                if (t.Name.CompareTo(compositeTypeName) == 0)
                {
                    res = t;
                    break;
                }
            }
            return res;
        }
        /// <summary>
        /// Empties every table listed here concurrently, waits for all of them, then deletes this
        /// store's network-configuration rows, and only then runs the base clear. If any table
        /// delete throws, EndInvoke rethrows it, so the network rows and base.ClearDb are not
        /// reached.
        /// </summary>
        protected override void ClearDb()
        {
            var tables = new List<DbSchemaTable>(new[]{
                    _filesTable,
                    _foldersTable,
                    _languagesTable,
                    _listsTable,
                    _machinesTable,
                    _sitesTable,
                    _templatesTable,
                    _templateListsTable,
                    _itemEntitiesTable,
                    _itemGroupEntitiesTable,
                    _virtualServersTable,
                    _includedPathsTable,
                    _sps2003OptionsTable,
                    _contentTypesTable,
                    _sitesColumnsTable,
            });
            // Binding DeleteTable to a delegate lets BeginInvoke run each table's delete
            // asynchronously on the thread pool.
            Action<DbSchemaTable> clearAction = DeleteTable;

            // start deleting all tables. this can be done in parallel, so it will be
            // faster than doing it one after another

            var results = new List<IAsyncResult>(tables.Count);
            foreach (var table in tables)
            {
                // Every started delete keeps its IAsyncResult, so the next loop can wait on each
                // one and collect its outcome.
                results.Add(clearAction.BeginInvoke(table, null, null));
            }

            // wait for everyone to end

            foreach (var result in results)
            {
                // EndInvoke raises here any exception thrown while deleting a table, so the clear
                // does not go on as if it had succeeded.
                result.AsyncWaitHandle.WaitOne();
                clearAction.EndInvoke(result);
            }

            // Will delete the relevant data in the Network Configuration table in case of remote migration

            string commandCacheKey = "DeleteNetworkConfigurationByLocationCommand" + _infoStore.Title;
            // The key includes the store title, so each store caches its own delete command.
            IDbCommand cmd = DbBoundary.TryGetDataCommand(commandCacheKey);
            if (cmd == null)
            {
                string cmdTmplt = string.Format("DELETE FROM {0} WHERE {1} = @location",
                                                _networkConfigurationTable,
                                                _networkConfigurationInfoStoreLocationColumn);
                cmd = DbBoundary.CreateDataCommand(cmdTmplt);
                cmd.Parameters.Add(
                    DbBoundary.CreateDataParameter(_networkConfigurationInfoStoreLocationColumn, "@location"));
                DbBoundary.AddCommandToCache(commandCacheKey, cmd);
            }
            // The parameter is set on every call because the cached command is shared across
            // calls; the location is bound as its string form.
            DbBoundary.SetDataParameterValue(cmd, "@location", _infoStore.Location.ToString());
            cmd.ExecuteNonQuery();

            // This runs after the parallel deletes and the network-configuration delete have all
            // completed.
            base.ClearDb();
        }

        /// <summary>
        /// Empties the id and name lookups and the modified-item sets held by this handler, then
        /// the local cache, then the base cache. Nothing is written to the database.
        /// </summary>
        protected override void ClearCache()
        {
            _folderToId.Clear();
            _idToVirtualServer.Clear();
            _idToSite.Clear();
            _idToList.Clear();
            _idToFolder.Clear();
            _idToFile.Clear();
            _idToSiteTemplate.Clear();
            _modifiedSiteTemplates.Clear();
            _modifiedLanguages.Clear();
            _modifiedNetworkConfiguration.Clear();
            _idToItemSecurityEntity.Clear();
            ClearLocalCache();
            base.ClearCache();
        }

        /// <summary>
        /// Inserts one permission-mapping entry row for mapperId. It writes nothing when mapping
        /// persistence is off or the entry already has a nonzero Id, so an entry is saved at most
        /// once, and a zero mapperId throws. Stores of the SPS2007-plus kind take the
        /// role-to-SP-roles row shape; all others store either a group id or a permission mask in a
        /// dedicated column.
        /// </summary>
        protected override void SavePermissionMappingEntry(int mapperId, PermissionMappingEntry entry)
        {
            if (!_permissionMappingSet)
                return;
            if (0 == mapperId)
                throw new ArgumentException("mapperID");
            if (entry.Id != 0)
                return;
            // On SPS2007-plus stores only RoleToSPRolesEntry entries are inserted. Their target
            // roles have no column of their own: on load they are read back from the
            // TargetRoleNames in the extra-data XML.
            if (InfoStoreUtility.IsInfoStoreTypeSps2007Plus(_infoStore.InfoStoreType))
            {
                var tmp = entry as RoleToSPRolesEntry;
                if (tmp != null)
                {
                    byte[] roleMappingsExtraService = null;
                    // The extra data is built only when the extra-data column object exists. It is
                    // an XML serialization of the source security, this store's security and the
                    // entry, stored as UTF-8 bytes. Otherwise a null value is bound.
                    if (_permissionMappingEntryExtraData != null)
                    {
                        roleMappingsExtraService = Encoding.UTF8.GetBytes(
                            Utils.SerializeToXml(new PermissionMappingEntryExtraData(entry.Mapping.SourceSecurity,
                                                                                     _infoStore.InfoStoreSecurity,
                                                                                     entry)));
                    }
                    string commandcacheKey = "InsertPermissionMappingEntryCommand" + _infoStore.Title;
                    IDbCommand cmd = DbBoundary.TryGetDataCommand(commandcacheKey);
                    if (cmd == null)
                    {
                        string cmdtemplate =
                            string.Format(
                                "INSERT INTO {0} ({1}, {2}, {3}, {4}) VALUES ( @mapperId, @sourceRoleId, @extraData, @permissionMappingEntryTypeName )",
                                _permissionMappingEntryTable,
                                _permissionMappingEntryMapperIDColumn,
                                _permissionMappingEntryRoleIDColumn,
                                _permissionMappingEntryExtraData,
                                _permissionMappingEntryTypeNameColumn);
                        cmd = DbBoundary.CreateDataCommand(cmdtemplate);
                        cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryMapperIDColumn,
                                                                          "@mapperId"));
                        cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryRoleIDColumn,
                                                                          "@sourceRoleId"));
                        cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryExtraData,
                                                                          "@extraData"));
                        cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryTypeNameColumn,
                                                                          "@permissionMappingEntryTypeName"));
                        DbBoundary.AddCommandToCache(commandcacheKey, cmd);
                    }
                    DbBoundary.SetDataParameterValue(cmd, "@mapperId", mapperId);
                    // The cast requires SourceRole to be a SecurityPermission; any other role type
                    // throws InvalidCastException here.
                    DbBoundary.SetDataParameterValue(cmd, "@sourceRoleId", ((SecurityPermission)entry.SourceRole).Id);
                    DbBoundary.SetDataParameterValue(cmd, "@extraData", roleMappingsExtraService);
                    // Only the simple type name is stored, which is the form GetPermissionType
                    // matches on load.
                    DbBoundary.SetDataParameterValue(cmd, "@permissionMappingEntryTypeName", entry.Type.Name);
                    cmd.ExecuteNonQuery();
                }
            }
            else
            {
                byte[] roleMappingsExtraService = null;
                if (_permissionMappingEntryExtraData != null)
                {
                    roleMappingsExtraService = Encoding.UTF8.GetBytes(
                        Utils.SerializeToXml(new PermissionMappingEntryExtraData(entry.Mapping.SourceSecurity,
                                                                                 _infoStore.InfoStoreSecurity, entry)));
                }
                string dependent;
                string data;
                DbSchemaColumn dependentCol;
                // Group entries store the id from GetDummyGroupId. Every other entry is cast to
                // RoleToPermissionsEntry and stores its mask as text via MaskToString, which
                // StringToMask reverses on load. The loader reads group id 0 as a mask entry, a
                // negative id as a dummy group and a positive id as an item security entity.
                if (entry is RoleToGroupEntry)
                {
                    dependentCol = _permissionMappingEntryGroupIDColumn;
                    dependent = dependentCol.ToString();
                    data = GetDummyGroupId(entry.Type, ((RoleToGroupEntry)entry).Group).ToString();
                }
                else
                {
                    dependentCol = _permissionMappingEntryMaskColumn;
                    dependent = dependentCol.ToString();
                    data = MaskToString(((RoleToPermissionsEntry)entry).TargetPermissions.GetPermissionsMask());
                }
                // This cache key is built from the chosen column and the title, because the
                // command text depends on whether the entry maps to a group or to a mask; each
                // kind of entry gets its own cached command.
                string commandCacheKey = "InsertPermissionMappingEntryCommand" + dependent + _infoStore.Title;
                IDbCommand cmd = DbBoundary.TryGetDataCommand(commandCacheKey);
                // The command is built once for each store title and column and then reused; only
                // the parameter values change between calls.
                if (cmd == null)
                {
                    string cmdtemplate =
                        string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}) " +
                                      "VALUES ( @mapperId, @sourceRoleId, @permissionMappingEntryMaskOrGroupId, @permissionMappingEntryTypeName, @extraData)",
                                      _permissionMappingEntryTable,
                                      _permissionMappingEntryMapperIDColumn,
                                      _permissionMappingEntryRoleIDColumn,
                                      dependent,
                                      _permissionMappingEntryTypeNameColumn,
                                      _permissionMappingEntryExtraData);
                    cmd = DbBoundary.CreateDataCommand(cmdtemplate);
                    cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryMapperIDColumn,
                                                                      "@mapperId"));
                    cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryRoleIDColumn,
                                                                      "@sourceRoleId"));
                    cmd.Parameters.Add(DbBoundary.CreateDataParameter(dependentCol,
                                                                      "@permissionMappingEntryMaskOrGroupId"));
                    cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryTypeNameColumn,
                                                                      "@permissionMappingEntryTypeName"));
                    cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryExtraData,
                                                                      "@extraData"));
                    DbBoundary.AddCommandToCache(commandCacheKey, cmd);
                }
                DbBoundary.SetDataParameterValue(cmd, "@mapperId", mapperId);
                DbBoundary.SetDataParameterValue(cmd, "@sourceRoleId", ((SecurityPermission)entry.SourceRole).Id);
                DbBoundary.SetDataParameterValue(cmd, "@permissionMappingEntryMaskOrGroupId", data);
                DbBoundary.SetDataParameterValue(cmd, "@permissionMappingEntryTypeName", entry.Type.Name);
                DbBoundary.SetDataParameterValue(cmd, "@extraData", roleMappingsExtraService);
                cmd.ExecuteNonQuery();
            }
            // SelectIdentity returns the identity generated by the insert on this connection, so
            // it must directly follow ExecuteNonQuery.
            int identity = DbBoundary.SelectIdentity();
            entry.Id = identity;
            // Registering the entry by its new id makes it findable by id alongside the entries
            // that LoadPermissionMappingEntries registers.
            _idToPermissionMapperEntry[identity] = entry;
        }

        /// <summary>
        /// Reads every entry row whose mapper id equals mapping.Id, rebuilds each as an entry
        /// object, and adds it to mapping. Nothing happens when mapping persistence is off.
        /// </summary>
        protected override void LoadPermissionMappingEntries(PermissionMapping mapping)
        {
            if (!_permissionMappingSet)
                return;
            string commandCacheKey = "SelectPermissionMappingEntryCommand" + _infoStore.Title;
            IDbCommand cmd = DbBoundary.TryGetDataCommand(commandCacheKey);
            if (cmd == null)
            {
                string cmdText =
                    string.Format("SELECT {0}.* FROM {0} WHERE {1} = @mapperId", _permissionMappingEntryTable,
                                  _permissionMappingEntryMapperIDColumn);
                cmd = DbBoundary.CreateDataCommand(cmdText);
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryMapperIDColumn, "@mapperId"));
                DbBoundary.AddCommandToCache(commandCacheKey, cmd);
            }
            DbBoundary.SetDataParameterValue(cmd, "@mapperId", mapping.Id);
            using (var rdr = cmd.ExecuteReader())
            {
                // Column ordinals are resolved once before the loop; a missing column throws here,
                // outside the per-row error handling.
                int idOrd = rdr.GetOrdinal(_permissionMappingEntryIDColumn.ColumnName);
                int roleIDOrd = rdr.GetOrdinal(_permissionMappingEntryRoleIDColumn.ColumnName);
                int groupIDOrd = rdr.GetOrdinal(_permissionMappingEntryGroupIDColumn.ColumnName);
                int typeNameOrd = rdr.GetOrdinal(_permissionMappingEntryTypeNameColumn.ColumnName);
                int maskOrd = rdr.GetOrdinal(_permissionMappingEntryMaskColumn.ColumnName);
                int extraDataOrdinal = rdr.GetOrdinal(_permissionMappingExtraData.ColumnName);

                Command command = CommandManager.ThreadCommand;
                while (rdr.Read())
                {
                    // A stop request is checked before each row. Returning keeps the entries
                    // already added to mapping, so the mapping can be left partly loaded.
                    if (command != null && command.RequiresProgressStatusIndicator && command.CurrentSubIndicator.StopSignaled)
                        return;
                    // Rows of a store whose type is exactly SPS2007 are rebuilt here as mask or
                    // group entries. The next block tests the SPS2007-plus condition
                    // independently, so the same row can be processed by both.
                    if (_infoStore.InfoStoreType == InfoStoreType.SPS2007)
                    {
                        try
                        {
                            int id = rdr.GetInt32(idOrd);
                            int roleId = rdr.GetInt32(roleIDOrd);
                            int groupId = rdr.GetInt32(groupIDOrd);
                            string typeName = rdr.GetString(typeNameOrd);
                            Type type = GetPermissionType(typeName);
                            SecurityPermissionCollection allTargetPermissions =
                                _infoStore.InfoStoreSecurity.GetPermissions(type);

                            byte[] extraData = null;
                            // Calling GetBytes with a null buffer returns the field's length. For
                            // example, 120 stored bytes give a 120-byte array, which the second
                            // call fills and then reports as 120 bytes read. An empty field gives
                            // 0 and skips the XML step.
                            long bytesWritten = rdr.GetBytes(extraDataOrdinal, 0, extraData, 0, 0);
                            extraData = new byte[bytesWritten];
                            bytesWritten = rdr.GetBytes(extraDataOrdinal, 0, extraData, 0, (int)bytesWritten);

                            SecurityRole sourceRole = null;
                            string itemUrl = string.Empty;

                            // Without extra data, sourceRole stays null and itemUrl stays empty,
                            // and the entry is still built with those values.
                            if (bytesWritten != 0)
                            {
                                var xml = Utils.DeserializeFromXml<PermissionMappingEntryExtraData>(
                                    Encoding.UTF8.GetString(extraData));
                                itemUrl = xml.SourceItemUrl;
                                string sourceRoleName = xml.SourceRoleName;
                                sourceRole = GetRole(roleId, sourceRoleName, mapping.SourceSecurity, itemUrl);
                                // A row whose source role cannot be resolved is skipped silently,
                                // with no error report.
                                if (sourceRole == null)
                                    continue;
                            }

                            PermissionMappingEntry perEntry = null;

                            // This branches on the same group-id convention the save path writes:
                            // 0 means a mask, and the mask text is turned back into the matching
                            // target permissions.
                            if (groupId == 0)
                            {
                                ulong[] mask = StringToMask(rdr.GetString(maskOrd));
                                perEntry = new RoleToPermissionsEntry(itemUrl, sourceRole,
                                                                      allTargetPermissions.GetPermissionsByMask(mask),
                                                                      type);
                            }
                            else if (groupId < 0)
                            {
                                // Negative ids are not stored on the groups themselves, so each
                                // dummy group of the type is re-encoded with GetDummyGroupId and
                                // compared with the stored value.
                                foreach (Group group in _infoStore.InfoStoreSecurity.GetDummyGroups(type))
                                {
                                    if (GetDummyGroupId(type, group) == groupId)
                                    {
                                        perEntry = new RoleToGroupEntry(itemUrl, sourceRole, group, type);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Positive ids are item security entity ids; if the entity found
                                // is not a Group, the entry is built with a null group.
                                var group = GetItemSecurityEntityById(groupId) as Group; 
                                perEntry = new RoleToGroupEntry(itemUrl, sourceRole, group, type);
                            }
                                
                            // A negative id that matches no dummy group leaves perEntry null;
                            // throwing sends that row to the catch below, where it is reported.
                            if (perEntry == null)
                                throw new NullReferenceException("Permission mapping entry was not created");
                            perEntry.Id = id;
                            _idToPermissionMapperEntry[id] = perEntry;
                            mapping.Add(perEntry);
                        }
                        #region catch
                        catch (Exception x)
                        {
                            // The failure goes both to the failed-items execution report and to
                            // the log, and the loop continues with the next row.
                            _failedItemsER.AddEntry(ExecutionReportEntryType.Error,
                                                    "Failed loading entry for permission mapper for {0} to {1}",
                                                    mapping.SourceSecurity.GetType().Name,
                                                    mapping.TargetSecurity.GetType().Name);
                            //never prevent the reading from the DB of the other permission mapper entries
                            Log.WriteLine(LogLevel.Error, LogName,
                                          "LoadPermissionMappingEntries: Failed loading entry for permission mapper for {0} to {1} from DB",
                                          ((object)mapping.SourceSecurity).GetType().Name,
                                          ((object)mapping.TargetSecurity).GetType().Name, x);
                        }
                        #endregion
                    }

                    if (InfoStoreUtility.IsInfoStoreTypeSps2007Plus(_infoStore.InfoStoreType))
                    {
                        try
                        {
                            int id = rdr.GetInt32(idOrd);
                            int roleId = rdr.GetInt32(roleIDOrd);
                            string typeName = rdr.GetString(typeNameOrd);
                            Type type = GetPermissionType(typeName);
                            byte[] extraData = null;
                            long bytesWritten = rdr.GetBytes(extraDataOrdinal, 0, extraData, 0, 0);
                            extraData = new byte[bytesWritten];
                            bytesWritten = rdr.GetBytes(extraDataOrdinal, 0, extraData, 0, (int)bytesWritten);
                            var targetRoles = new SecurityRoleCollection();

                            SecurityRole sourceRole = null;
                            string itemUrl = string.Empty;

                            // Here the extra data is required: without it no target roles are
                            // collected, and the row produces no entry.
                            if (bytesWritten != 0)
                            {
                                var xml = Utils.DeserializeFromXml<PermissionMappingEntryExtraData>(
                                    Encoding.UTF8.GetString(extraData));
                                itemUrl = xml.SourceItemUrl;
                                string sourceRoleName = xml.SourceRoleName,
                                       targetItemUrl = xml.TargetItemId;
                                // The target item id is preferred; the target item URL is used
                                // only when the id is null or empty.
                                if (string.IsNullOrEmpty(targetItemUrl))
                                {
                                    targetItemUrl = xml.TargetItemUrl;
                                }

                                sourceRole = GetRole(roleId, sourceRoleName, mapping.SourceSecurity, itemUrl);
                                if (sourceRole == null)
                                    continue;

                                for (int i = 0; i < xml.TargetRoleNames.Count; i++)
                                {
                                    string targetRoleName = xml.TargetRoleNames[i];
                                    SecurityRole targetRole;
                                    // A target role named by this marker, compared
                                    // case-insensitively, maps to the source role itself rather
                                    // than being looked up in the target security.
                                    if (!string.IsNullOrEmpty(targetRoleName) &&
                                        targetRoleName.Equals("!<Create New>!", StringComparison.OrdinalIgnoreCase))
                                    {
                                        targetRole = sourceRole;
                                    }
                                    else
                                    {
                                        // The source row's role id is passed, but GetRole does not
                                        // use its roleDbId argument, so only the name and item
                                        // decide the result.
                                        targetRole = GetRole(roleId, targetRoleName, mapping.TargetSecurity,
                                                             targetItemUrl);
                                    }
                                    // Target role names that do not resolve are dropped without
                                    // any report.
                                    if (targetRole != null)
                                        targetRoles.Add(targetRole);
                                }
                            }
                            // A row with no resolved target roles adds nothing to mapping and
                            // raises no error.
                            if (targetRoles.Count > 0)
                            {
                                var spper = new RoleToSPRolesEntry(itemUrl, sourceRole, targetRoles, type) {Id = id};
                                _idToPermissionMapperEntry[id] = spper;
                                mapping.Add(spper);
                            }
                        }
                        #region catch
                        catch (Exception x)
                        {
                            _failedItemsER.AddEntry(ExecutionReportEntryType.Error,
                                                    "Failed loading entry for permission mapper for {0} to {1}",
                                                    mapping.SourceSecurity.GetType().Name,
                                                    mapping.TargetSecurity.GetType().Name);
                            //never prevent the reading from the DB of the other permission mapper entries
                            Log.WriteLine(LogLevel.Error, LogName,
                                          "LoadPermissionMappingEntries: Failed loading entry for permission mapper for {0} to {1} from DB",
                                          ((object)mapping.SourceSecurity).GetType().Name,
                                          ((object)mapping.TargetSecurity).GetType().Name, x);
                        }
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Finds a role by name in the given security, with its scope chosen by itemUrl; roleDbId
        /// is not used. A specific item URL or numeric database id searches that item's roles.
        /// "General" searches the roles of the store's first root. An empty URL or "VirtualServer"
        /// searches the dummy roles of that root. The URL comparisons ignore case.
        /// </summary>
        protected override SecurityRole GetRole(int roleDbId, string roleName, InfoStoreSecurity security,
                                                string itemUrl)
        {
            SecurityRole role = null;
            if (!string.IsNullOrEmpty(itemUrl) && string.Compare(itemUrl, @"VirtualServer", true) != 0 &&
                string.Compare(itemUrl, @"General", true) != 0)
            {
                InfoItem perItem;
                int itemDbId;
                // A numeric itemUrl, for example "42", is treated as a database id and resolved
                // through the store's own db handler; any other text is used as a URL index into
                // the store.
                if (int.TryParse(itemUrl, out itemDbId))
                    perItem = security.InfoStore.InfoProject.StoresDbHandlers[security.InfoStore].GetInfoItemByDbId(itemDbId, null) as InfoItem;
                else
                {
                    perItem = security.InfoStore[itemUrl];
                    if (perItem is SPS2003VirtualServer)
                    {
                        // When the URL resolves to a virtual server, indexing that server with the
                        // same URL reaches the item inside it.
                        perItem = ((SPS2003VirtualServer)perItem)[itemUrl];
                    }
                }
                role = security.GetItemSecurityRoleByName(perItem, roleName);
            }
            else
                if (string.Compare(itemUrl, @"General", true) == 0)
                {
                    // Both root-level cases use Roots[0], so the store needs at least one root.
                    InfoItem root = security.InfoStore.Roots[0];
                    role = security.GetRoles(root)[roleName];
                }
                else
                {
                    InfoItem root = security.InfoStore.Roots[0];
                    // This match is exact and case-sensitive, and the result is null when no dummy
                    // role has that name.
                    SecurityRole r = security.GetDummyItemSecurityRoles(root).FirstOrDefault(x => x.Name == roleName);
                    return r;
                }
            return role;
        }

        /// <summary>
        /// Loads an assembly by name on first request and then serves it from _entityAssemblyCache.
        /// If Assembly.Load throws, nothing is cached, and the exception reaches the caller.
        /// </summary>
        public Assembly GetItemAssembly(string entityAsmName)
        {
            Assembly entityAsm;
            if (!_entityAssemblyCache.TryGetValue(entityAsmName, out entityAsm))
            {
                entityAsm = Assembly.Load(entityAsmName);
                _entityAssemblyCache.Add(entityAsmName, entityAsm);
            }
            return entityAsm;
        }

        private delegate void AddSiteTemplateHandler(SPS2003SiteTemplate siteTemplate);
    }
}
