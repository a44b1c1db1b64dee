/*
 * Saves a store's security permissions and roles to the database. It also loads the store's
 * permission mappers, security entity mappers and access control lists back into its security
 * model. Add, modify and remove event handlers record one pending ModificationType per permission
 * or role in _modifiedPermissions and _modifiedRoles. UpdatePermissions later replays that record
 * as inserts and deletes, or writes everything as an insert when no id has been indexed yet. Each
 * database command is built once, cached in DbBoundary under a string key and reused with new
 * parameter values. Loading loops stop early when the thread's command signals stop, and report a
 * failing row without ending the load.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.Xml.XPath;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using System.Collections;
using System.Xml.Serialization;

namespace Talnelio.DE2.DataAccess
    {
    public abstract partial class InfoStoreDbHandler : IDisposable
        {
        #region Methods

        /// <summary>
        /// Updates permissions.
        /// </summary>
        protected void UpdatePermissions(bool updateStatusBar)
            {
            // The thread command may be null, for example when no command is running; the progress
            // update below checks for that before using it.
            Command parentCommand = CommandManager.ThreadCommand;
            _progressStatusIndicator.Status = "Updating permissions for " + _infoStore.Title;

            // An empty _idToPermission means no permission of this store has been indexed by a
            // database id yet. In that case every permission from GetPermissionsToSave is written
            // as an Add instead of replaying the change record. Otherwise only the recorded
            // changes are written.
            IDictionary<SecurityPermission, ModificationType> permissions = _idToPermission.Count > 0 ? _modifiedPermissions : GetPermissionsToSave().ToDictionary(t => t, t => ModificationType.Add);
            // The record is replaced before the loop. A permission whose write fails below is
            // reported but not kept for a later call, because the old dictionary is dropped here.
            _modifiedPermissions = new Dictionary<SecurityPermission, ModificationType>();
            foreach (KeyValuePair<SecurityPermission, ModificationType> pair in permissions)
                {
                ModificationType modType = pair.Value;
                SecurityPermission permission = pair.Key;
                // Progress is reported before the null check, so a null key still advances the
                // position.
                if (parentCommand != null && parentCommand.RequiresProgressStatusIndicator && updateStatusBar)
                    {
                    parentCommand.CurrentSubIndicator.Update(_psiRange * position, "Updating permissions for " + _infoStore.Title);
                    }

                if (updateStatusBar)
                    position += step;

                // A null key is skipped without a report.
                if (permission != null)
                    {
                    try
                        {
                        // Change has no update statement. The row is deleted by its current Id and
                        // inserted again, so the permission ends up with a new Id from
                        // SaveSecurityPermission.
                        switch (modType)
                            {
                                case ModificationType.Add:
                                    SaveSecurityPermission(permission);
                                    break;

                                case ModificationType.Change:
                                    RemoveSecurityPermission(permission);
                                    SaveSecurityPermission(permission);
                                    break;

                                case ModificationType.Remove:
                                    RemoveSecurityPermission(permission);
                                    break;
                        }
                        }
                    catch (Exception exc)
                        {
                        // Each item has its own try block, so one failing write does not stop the
                        // rest. The report uses the lower-cased type, for example "Failed updating
                        // change permission 'Readers' (read)".
                        string name = string.Format("'{0}' ({1})", permission.DisplayName, permission.Name);
                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating {0} permission {1}", modType.ToString().ToLower(), name);
                        Log.WriteLine(LogLevel.Error, LogName, "UpdatePermissions: Failed updating {0} permission {1} from DB", modType.ToString(), name, exc);
                        }
                    }
                }

            // Roles follow the same rule as permissions. When _idToRole is empty, every role from
            // GetRoles is written as an Add. The dictionary is keyed by SecurityPermission so that
            // it has the same type as _modifiedRoles.
            IDictionary<SecurityPermission, ModificationType> roles;
            if (_idToRole.Count > 0)
                roles = _modifiedRoles;
            else
                {
                List<SecurityRole> roleList = _infoStore.InfoStoreSecurity.GetRoles();
                Dictionary<SecurityPermission, ModificationType> dict = new Dictionary<SecurityPermission, ModificationType>(roleList.Count);
                foreach (SecurityRole role in roleList)
                    {
                    dict.Add(role, ModificationType.Add);
                    }
                roles = dict;
                }

            _modifiedRoles = new Dictionary<SecurityPermission, ModificationType>();
            foreach (KeyValuePair<SecurityPermission, ModificationType> pair in roles)
                {
                ModificationType modType = pair.Value;
                // The as cast turns any key that is not a SecurityRole into null, and that key is
                // then skipped by the continue below.
                SecurityRole permission = pair.Key as SecurityRole;

                try
                    {
                    if (permission == null)
                        continue;
                    switch (modType)
                        {
                        case ModificationType.Add:
                            SaveSecurityPermission(permission);
                            break;

                        case ModificationType.Change:
                            RemoveSecurityPermission(permission);
                            SaveSecurityPermission(permission);
                            break;

                        case ModificationType.Remove:
                            RemoveSecurityPermission(permission);
                            break;
                        }
                    }
                catch (Exception exc)
                    {
                    // The name falls back to "Unknown" when the key is not a role.
                    string name = permission == null ? "Unknown" : string.Format("'{0}' ({1})", permission.DisplayName, permission.Name);
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating {0} role {1}", modType.ToString().ToLower(), name);
                    Log.WriteLine(LogLevel.Error, LogName, "UpdatePermissions: Failed updating {0} role {1} from DB", modType.ToString(), name, exc);
                    }
                }
            }

        /// <summary>
        /// Inserts security permission / role data to database.
        /// </summary>
        /// <param name="permission">The Security permission.</param>
        protected void SaveSecurityPermission(SecurityPermission permission)
            {
            // The context type name is worked out before any database work, so if the lookup
            // throws, nothing is written. Roles and plain permissions ask InfoStoreSecurity
            // through different methods.
            string contextType = permission is SecurityRole ? _infoStore.InfoStoreSecurity.GetRoleContextType(permission as SecurityRole).Name : _infoStore.InfoStoreSecurity.GetPermissionContextType(permission).Name;

            // The key includes the store title, so each store caches its own insert, built against
            // its own table and column names.
            string commandKey = "InsertSecurityPermissionCommand" + _infoStore.Title;
            IDbCommand command = DbBoundary.TryGetDataCommand(commandKey);
            if (command == null)
                {
                // Table and column names are formatted into the SQL text; the values themselves
                // are passed as parameters.
                string cmdText = string.Format(
                    "INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}, {7}) VALUES ( @name, @displayName, @description, @isReadonly, @isRole, @value, @contextType )",
                    _permissionTable, _permissionNameColumn, _permissionDisplayNameColumn, _permissionDescriptionColumn, _permissionIsReadonlyColumn,
                    _permissionIsRoleColumn, _permissionValueColumn, _permissionContextTypeColumn);
                command = DbBoundary.CreateDataCommand(cmdText);

                // Parameters are created only together with a new command; later calls just set
                // their values below.
                command.Parameters.Add(DbBoundary.CreateDataParameter(_permissionNameColumn, "@name"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_permissionDisplayNameColumn, "@displayName"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_permissionDescriptionColumn, "@description"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_permissionIsReadonlyColumn, "@isReadonly"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_permissionIsRoleColumn, "@isRole"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_permissionValueColumn, "@value"));
                command.Parameters.Add(DbBoundary.CreateDataParameter(_permissionContextTypeColumn, "@contextType"));
                DbBoundary.AddCommandToCache(commandKey, command);
                }

            DbBoundary.SetDataParameterValue(command, "@name", permission.Name);
            DbBoundary.SetDataParameterValue(command, "@displayName", permission.DisplayName);
            DbBoundary.SetDataParameterValue(command, "@description", permission.Description);
            // A built-in role is stored as read-only even when its Readonly flag is false. For
            // example, Readonly false and BuiltIn true gives true. A plain permission uses only
            // Readonly.
            DbBoundary.SetDataParameterValue(command, "@isReadonly", permission.Readonly || (permission is SecurityRole && ((SecurityRole)permission).BuiltIn));
            DbBoundary.SetDataParameterValue(command, "@isRole", permission is SecurityRole);
            // The permission's mask is stored as text through MaskToString. The ACL loader reads
            // masks back with StringToMask.
            DbBoundary.SetDataParameterValue(command, "@value", MaskToString(permission.Value));
            DbBoundary.SetDataParameterValue(command, "@contextType", contextType);
            command.ExecuteNonQuery();

            // The identity is read right after the insert and becomes the permission's Id, which
            // RemoveSecurityPermission deletes by. The permission is also indexed under that Id,
            // which makes the map non-empty, so the next UpdatePermissions replays only recorded
            // changes. An old Id left by a Change is not removed from the map here.
            int newId = DbBoundary.SelectIdentity();
            permission.Id = newId;
            if (permission is SecurityRole)
                _idToRole[newId] = permission;
            else
                _idToPermission[newId] = permission;
            }

        /// <summary>
        /// Deletes the security permission / role data to database.
        /// </summary>
        /// <param name="permission">The Security permission.</param>
        protected void RemoveSecurityPermission(SecurityPermission permission)
            {
            // An Id of 0 means the permission never received an id from SaveSecurityPermission, so
            // there is no row to delete. Inside UpdatePermissions this exception is caught and
            // reported.
            if (permission.Id == 0)
                throw new DEUnexpectedException("permission.Id");

            string commandKey = "DeleteSecurityPermissionCommand" + _infoStore.Title;
            IDbCommand command = DbBoundary.TryGetDataCommand(commandKey);

            if (command == null)
                {
                // Only the row with this id is deleted. The entries in _idToPermission and
                // _idToRole are left as they are.
                string cmdText = string.Format("DELETE FROM {0} WHERE {1} = @permissionId", _permissionTable, _permissionIdColumn);
                command = DbBoundary.CreateDataCommand(cmdText);
                command.Parameters.Add(DbBoundary.CreateDataParameter(_permissionIdColumn, "@permissionId"));
                DbBoundary.AddCommandToCache(commandKey, command);
                }

            DbBoundary.SetDataParameterValue(command, "@permissionId", permission.Id);
            command.ExecuteNonQuery();
            }

        /// <summary>
        /// Reads the permission mappers from the database.
        /// </summary>
        protected void LoadPermissionMappers()
            {
            // When _permissionMappingSet is false, nothing is loaded and the status text is left
            // unchanged.
            if (!_permissionMappingSet)
                {
                return;
                }
            _progressStatusIndicator.Status = "Loading permissions mappings for " + _infoStore.Title;

            // This cache key includes the store title, like the insert, delete and ACL keys, so
            // each handler builds and caches this command against its own table.
            string commandKey = "SelectPermissionMapperCommand" + _infoStore.Title;
            IDbCommand command = DbBoundary.TryGetDataCommand(commandKey);

            if (command == null)
                {
                // Every row and column is read; the needed columns are then located by name.
                string cmdText = string.Format("SELECT * FROM {0}", _permissionMappingTable);
                command = DbBoundary.CreateDataCommand(cmdText);
                DbBoundary.AddCommandToCache(commandKey, command);
                }

            using (IDataReader reader = command.ExecuteReader())
                {
                // Ordinals are resolved once, before any row is read. A missing column makes
                // GetOrdinal throw here, outside the per-row try block.
                int idIndex = reader.GetOrdinal(_permissionMappingIDColumn.ColumnName);
                int sourceStoreTypeIndex = reader.GetOrdinal(_permissionMappingSourceStoreTypeColumn.ColumnName);
                int isStrictIndex = reader.GetOrdinal(_permissionMappingIsStrictColumn.ColumnName);
                int breakInheritanceIndex = reader.GetOrdinal(_permissionMappingUseExistingColumn.ColumnName);

                Command c = CommandManager.ThreadCommand;
                while (reader.Read())
                    {
                    // On a stop signal the method returns at once. Mappers read so far stay
                    // registered and the remaining rows are not loaded.
                    if (c != null && c.RequiresProgressStatusIndicator && c.CurrentSubIndicator.StopSignaled)
                        return;
                    string sourceStoreTypeName = null;
                    try
                        {
                        int id = reader.GetInt32(idIndex);
                        sourceStoreTypeName = reader.GetString(sourceStoreTypeIndex);
                        bool isStrict = reader.GetBoolean(isStrictIndex);
                        // The flag read from the column held in
                        // _permissionMappingUseExistingColumn is what becomes BreakInheritance
                        // below.
                        bool breakInheritance = reader.GetBoolean(breakInheritanceIndex);

                        // The source store is found by its type name at the Source location. If
                        // the project has no such store, the row is skipped without a report.
                        InfoStore sourceStore = _infoStore.InfoProject.GetInfoStoreByType(sourceStoreTypeName, InfoStoreLocation.Source);
                        if (sourceStore == null)
                            continue;

                        PermissionMapping mapper = new PermissionMapping(sourceStore.InfoStoreSecurity, _infoStore.InfoStoreSecurity);
                        mapper.Id = id;
                        mapper.IsStrict = isStrict;
                        mapper.BreakInheritance = breakInheritance;

                        // The mapper is indexed before its entries load and before it is
                        // registered. If either step throws, it stays in _idToPermissionMapper but
                        // is not added to the store's security.
                        _idToPermissionMapper[id] = mapper;

                        // The base LoadPermissionMappingEntries does nothing, so mappers stay
                        // empty unless a derived handler fills them.
                        LoadPermissionMappingEntries(mapper);
                        _infoStore.InfoStoreSecurity.AddPermissionMapping(mapper);
                        }
                    catch (Exception exc)
                        {

                        // The name is "Unknown" only when the exception came before the type name
                        // was read.
                        string sourceStoreName = sourceStoreTypeName == null ? "Unknown" : sourceStoreTypeName;
                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading permission mapper for {0} to {1}", _infoStore.GetType().Name, sourceStoreName);
                        Log.WriteLine(LogLevel.Error, LogName, "LoadPermissionMappers: Failed loading permission mapper for {0} from DB", sourceStoreName, exc);
                        }
                    }
                }
            }

        /// <summary>
        /// Called once per loaded mapper, after its id, strictness and inheritance flag are set and
        /// before it is added to the store's security. This base version loads no entries.
        /// </summary>
        protected virtual void LoadPermissionMappingEntries(PermissionMapping mapping)
            {

            }

        /// <summary>
        /// Returns the role that refers to a specified role db id.
        /// </summary>
        /// <param name="roleDbId">The Role db id.</param>
        /// <param name="roleName">Name of the role.</param>
        protected virtual SecurityRole GetRole(int roleDbId, string roleName, InfoStoreSecurity security, string itemUrl)
            {
            // The base version ignores roleName and itemUrl and looks the role up only by its id
            // in the given security. Overrides can use the other arguments.
            return security.GetRoleById(roleDbId);
            }

        /// <summary>
        /// Reads the security entities mapping from the database.
        /// </summary>
        protected void LoadSecurityEntityMappers()
            {
            // When _entityMappingSet is false, the method returns before any query is run.
            if (!_entityMappingSet)
                return;
            _progressStatusIndicator.Status = "Loading security entities mappings for " + _infoStore.Title;

            // This key is shared across stores.
            IDbCommand command = DbBoundary.TryGetDataCommand("SelectSecurityEntityMapperCommand");
            if (command == null)
                {
                string cmdText = string.Format("SELECT * FROM {0}", _entityMappingTable);
                command = DbBoundary.CreateDataCommand(cmdText);
                DbBoundary.AddCommandToCache("SelectSecurityEntityMapperCommand", command);
                }

            using (IDataReader reader = command.ExecuteReader())
                {
                int idIndex = reader.GetOrdinal(_entityMappingIDColumn.ColumnName);
                int sourceStoreTypeIndex = reader.GetOrdinal(_entityMappingSourceStoreTypeColumn.ColumnName);
                Command c = CommandManager.ThreadCommand;
                while (reader.Read())
                    {
                    if (c != null && c.RequiresProgressStatusIndicator && c.CurrentSubIndicator.StopSignaled)
                        return;
                    string sourceStoreTypeName = null;
                    try
                        {
                        int id = reader.GetInt32(idIndex);
                        sourceStoreTypeName = reader.GetString(sourceStoreTypeIndex);

                        InfoStore sourceStore = _infoStore.InfoProject.GetInfoStoreByType(sourceStoreTypeName, InfoStoreLocation.Source);
                        if (sourceStore == null)
                            continue;

                        SecurityEntityMapping mapping = new SecurityEntityMapping(sourceStore.InfoStoreSecurity, _infoStore.InfoStoreSecurity);
                        mapping.Id = id;

                        // A groups mapping is created alongside each entity mapping and filled
                        // from the same pair rows, so group-to-group pairs reach both mappings.
                        SecurityGroupsMapping groupMapping = new SecurityGroupsMapping(sourceStore.InfoStoreSecurity, _infoStore.InfoStoreSecurity);

                        // The mapping is indexed before its pairs load. If loading then throws,
                        // the mapping stays in _idToEntityMapper without being registered below.
                        _idToEntityMapper[mapping.Id] = mapping;

                        LoadSecurityEntityMappingPairs(mapping, groupMapping);

                        // Both mappings are registered after their pairs load. Pair rows that
                        // fail, or a stop signal inside LoadSecurityEntityMappingPairs, still let
                        // the mappings be registered with the pairs read so far.
                        _infoStore.InfoStoreSecurity.AddSecurityEntityMapping(mapping);
                        _infoStore.InfoStoreSecurity.AddSecurityGroupMapping(groupMapping);
                        }
                    catch (Exception exc)
                        {
                        string sourceStoreName = sourceStoreTypeName == null ? "Unknown" : sourceStoreTypeName;

                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading security entity mapper for {0} to {1}", _infoStore.GetType().Name, sourceStoreName);
                        Log.WriteLine(LogLevel.Error, LogName, "LoadSecurityEntityMappers: Failed loading security entity mapper for {0} to {1} from DB", _infoStore.GetType().Name, sourceStoreName, exc);
                        }
                    }
                }
            }

        /// <summary>
        /// Loads security entity mapping pairs from database to a specified mapping.
        /// </summary>
        /// <param name="mapping">The security entity mapping.</param>
        /// <param name="groupMapping">The suurity groups mapping.</param>
        protected void LoadSecurityEntityMappingPairs(SecurityEntityMapping mapping, SecurityGroupsMapping groupMapping)
            {
            // The flag is checked again, so a direct call with no entity mapping set does nothing.
            if (!_entityMappingSet)
                return;

            // Like the other store-specific keys, this one includes the store title. The same
            // cached command is rerun for each mapper with a new @mapperId.
            string commandKey = "SelectSecurityEntityMapperPairCommand" + _infoStore.Title;
            IDbCommand command = DbBoundary.TryGetDataCommand(commandKey);

            if (command == null)
                {
                string cmdText = string.Format("SELECT * FROM {0} WHERE {1} = @mapperId", _entityMappingPairTable, _entityMappingPairMapperIDColumn);
                command = DbBoundary.CreateDataCommand(cmdText);
                command.Parameters.Add(DbBoundary.CreateDataParameter(_entityMappingPairMapperIDColumn, "@mapperId"));
                DbBoundary.AddCommandToCache(commandKey, command);
                }
            // The parameter is set on every call, so the cached command returns only this mapper's
            // pairs.
            DbBoundary.SetDataParameterValue(command, "@mapperId", mapping.Id);

            using (IDataReader reader = command.ExecuteReader())
                {
                int idIndex = reader.GetOrdinal(_entityMappingPairIDColumn.ColumnName);
                int sourceEntityIdIndex = reader.GetOrdinal(_entityMappingPairSourceEntityIDColumn.ColumnName);
                int targetEntityIdIndex = reader.GetOrdinal(_entityMappingPairTargetEntityIDColumn.ColumnName);
                int sourceEntityGlobalFlagIndex = reader.GetOrdinal(_entityMappingPairSourceEntityIsGlobalColumn.ColumnName);
                int targetEntityGlobalFlagIndex = reader.GetOrdinal(_entityMappingPairTargetEntityIsGlobalColumn.ColumnName);

                InfoStore sourceStore = mapping.SourceSecurity.InfoStore;
                // The source store's own handler is taken from the project. Non-global source ids
                // are resolved through that handler's GetItemSecurityEntityById, not through this
                // handler.
                InfoStoreDbHandler sourceHandler = sourceStore.InfoProject.StoresDbHandlers[sourceStore];

                Command c = CommandManager.ThreadCommand;
                while (reader.Read())
                    {
                    if (c != null && c.RequiresProgressStatusIndicator && c.CurrentSubIndicator.StopSignaled)
                        return;
                    try
                        {
                        int id = reader.GetInt32(idIndex);
                        int sourceEntityId = reader.GetInt32(sourceEntityIdIndex);
                        int targetEntityId = reader.GetInt32(targetEntityIdIndex);
                        bool globalSource = reader.GetBoolean(sourceEntityGlobalFlagIndex);
                        bool globalTarget = reader.GetBoolean(targetEntityGlobalFlagIndex);

                        SecurityEntity sourceEntity;
                        // A source id of 0 stands for InfoStoreSecurity.DefaultUser whatever the
                        // global flag says. For example, id 0 with globalSource true still gives
                        // DefaultUser.
                        if (sourceEntityId != 0)
                            {
                            sourceEntity = (globalSource ?
                                mapping.SourceSecurity.GetEntityById(sourceEntityId) :
                                sourceHandler.GetItemSecurityEntityById(sourceEntityId));
                            }
                        else
                            sourceEntity = InfoStoreSecurity.DefaultUser;


                        // The target is resolved in this store. Global ids go through
                        // _idToSecurityEntity and item ids through this handler's
                        // GetItemSecurityEntityById. Id 0 gets no special case.
                        SecurityEntity targetEntity =
                            globalTarget ?
                                _idToSecurityEntity[targetEntityId] :
                                GetItemSecurityEntityById(targetEntityId);

                        // A pair whose entity lookup returns null is dropped without a report. A
                        // lookup that throws is reported by the catch instead.
                        if (sourceEntity == null)
                            continue;

                        if (targetEntity == null)
                            continue;

                        SecurityEntityPair pair = new SecurityEntityPair(sourceEntity, targetEntity);

                        // Only a pair where both sides are groups also goes into the group
                        // mapping. A group paired with a user goes only into the entity mapping.
                        if (targetEntity is Group && sourceEntity is Group)
                            {
                            SecurityGroupsPair groupsPair = new SecurityGroupsPair((Group)sourceEntity, (Group)targetEntity);
                            groupMapping.Add(groupsPair);
                            }

                        // The row id is set on the entity pair only; the groups pair gets none.
                        pair.Id = id;
                        mapping.Add(pair);
                        }
                    catch (Exception exc)
                        {
                        // The report names the two security types, not the pair row.
                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading pair for security entity mapper for {0} to {1}", mapping.SourceSecurity.GetType().Name, mapping.TargetSecurity.GetType().Name);
                        Log.WriteLine(LogLevel.Error, LogName, "LoadSecurityEntityMappingPairs: Failed loading pair for security entity mapper pair for {0} to {1} from DB", mapping.SourceSecurity.GetType().Name, mapping.TargetSecurity.GetType().Name, exc);
                        }
                    }
                }
            }

        /// <summary>
        /// This and the next five handlers keep one pending ModificationType per object between
        /// saves. Events raised while the store is loading are ignored, so reading from the
        /// database records no changes. Adding an object that was removed turns it into Change,
        /// because its row still exists and is rewritten by delete and insert.
        /// </summary>
        private void OnSecurityPermissionAdded(object sender, SecurityPermissionEventArgs e)
            {
            if (_infoStore.IsLoading)
                return;
            ModificationType modType;
            if (_modifiedPermissions.TryGetValue(e.Permission, out modType))
                {
                // Any state other than Remove means the object is already counted as present, so a
                // second add throws.
                if (modType == ModificationType.Remove)
                    _modifiedPermissions[e.Permission] = ModificationType.Change;
                else
                    throw new DEUnexpectedException();
                return;
                }

            _modifiedPermissions.Add(e.Permission, ModificationType.Add);
            }

        /// <summary>
        /// An unrecorded object becomes Change. Add stays Add because the insert writes the current
        /// values anyway, and Change stays Change. Modifying an object marked for removal throws.
        /// </summary>
        private void OnSecurityPermissionModified(object sender, SecurityPermissionEventArgs e)
            {
            if (_infoStore.IsLoading)
                return;
            ModificationType modType;
            if (!_modifiedPermissions.TryGetValue(e.Permission, out modType))
                {
                _modifiedPermissions.Add(e.Permission, ModificationType.Change);
                return;
                }

            switch (modType)
                {
                case ModificationType.Add:
                    break;
                case ModificationType.Change:
                    break;
                case ModificationType.Remove:
                    throw new DEUnexpectedException();
                }

            }

        /// <summary>
        /// An unrecorded object becomes Remove. An object still marked Add is dropped from the
        /// record because nothing was inserted yet. For example, add then remove before a save
        /// writes nothing.
        /// </summary>
        private void OnSecurityPermissionRemoved(object sender, SecurityPermissionEventArgs e)
            {
            if (_infoStore.IsLoading)
                return;
            ModificationType modType;
            if (!_modifiedPermissions.TryGetValue(e.Permission, out modType))
                {
                _modifiedPermissions.Add(e.Permission, ModificationType.Remove);
                return;
                }

            if (modType == ModificationType.Add)
                _modifiedPermissions.Remove(e.Permission);
            else if (modType == ModificationType.Change || modType == ModificationType.Remove)
                _modifiedPermissions[e.Permission] = ModificationType.Remove;
            }

        /// <summary>
        /// The role handlers mirror the permission handlers on _modifiedRoles. For example,
        /// removing and re-adding a saved role gives Change, which is written as a delete and an
        /// insert.
        /// </summary>
        private void OnSecurityRoleAdded(object sender, SecurityPermissionEventArgs e)
            {
            if (_infoStore.IsLoading)
                return;
            ModificationType modType;
            if (_modifiedRoles.TryGetValue(e.Permission, out modType))
                {
                if (modType == ModificationType.Remove)
                    _modifiedRoles[e.Permission] = ModificationType.Change;
                else
                    throw new DEUnexpectedException();
                return;
                }

            _modifiedRoles.Add(e.Permission, ModificationType.Add);
            }

        /// <summary>
        /// An unrecorded role becomes Change. Add and Change are kept, and a modification after
        /// removal throws.
        /// </summary>
        private void OnSecurityRoleModified(object sender, SecurityPermissionEventArgs e)
            {
            if (_infoStore.IsLoading)
                return;
            ModificationType modType;
            if (!_modifiedRoles.TryGetValue(e.Permission, out modType))
                {
                _modifiedRoles.Add(e.Permission, ModificationType.Change);
                return;
                }

            switch (modType)
                {
                case ModificationType.Add:
                    break;
                case ModificationType.Change:
                    break;
                case ModificationType.Remove:
                    throw new DEUnexpectedException();
                }

            }

        /// <summary>
        /// A role still marked Add leaves the record entirely; Change or Remove becomes Remove.
        /// </summary>
        private void OnSecurityRoleRemoved(object sender, SecurityPermissionEventArgs e)
            {
            if (_infoStore.IsLoading)
                return;
            ModificationType modType;
            if (!_modifiedRoles.TryGetValue(e.Permission, out modType))
                {
                _modifiedRoles.Add(e.Permission, ModificationType.Remove);
                return;
                }
            if (modType == ModificationType.Add)
                _modifiedRoles.Remove(e.Permission);
            else if (modType == ModificationType.Change || modType == ModificationType.Remove)
                _modifiedRoles[e.Permission] = ModificationType.Remove;
            }

        /// <summary>
        /// The base version always throws. LoadAcls needs an override to resolve each ACL's owner;
        /// with this version every ACL row fails and is reported.
        /// </summary>
        public virtual object GetInfoItemByDbId(int id, Type xmlItemType)
            {
            throw new NotSupportedException();
            }

        protected void LoadAcls()
            {
            // Unlike the mapper loaders, this runs with no flag check and always queries
            // _aclTable.
            _progressStatusIndicator.Status = "Loading ACLs for " + _infoStore.Title;
            string commandName = "SelectAclsCommand" + _infoStore.Title;
            IDbCommand command = DbBoundary.TryGetDataCommand(commandName);
            if (command == null)
                {
                string cmdText = string.Format("SELECT * FROM {0}", _aclTable);
                command = DbBoundary.CreateDataCommand(cmdText);
                DbBoundary.AddCommandToCache(commandName, command);
                }

            Command c = CommandManager.ThreadCommand;

            using (IDataReader reader = command.ExecuteReader())
                {
                int idIndex = reader.GetOrdinal(_aclIdColumn.ColumnName);
                int inheritFromParentIndex = reader.GetOrdinal(_aclInheritFromParentColumn.ColumnName);
                int compositeIdIndex = reader.GetOrdinal(_aclCompositeIdColumn.ColumnName);
                int compositeTypeIndex = reader.GetOrdinal(_aclCompositeTypeColumn.ColumnName);
                int aclEntriesInexIndex = reader.GetOrdinal(_aclAclEntriesColumn.ColumnName);
                while (reader.Read())
                    {
                    if (c != null && c.RequiresProgressStatusIndicator && c.CurrentSubIndicator.StopSignaled)
                        return;
                    string url = null;
                    InfoItem infoItem = null;
                    try
                        {
                        int id = reader.GetInt32(idIndex);
                        bool inheritFromParent = reader.GetBoolean(inheritFromParentIndex);
                        int compId = reader.GetInt32(compositeIdIndex);
                        string compositeTypeName = reader.GetString(compositeTypeIndex);
                        // The entries column is read through the indexer and as, so a DBNull or
                        // non-byte value becomes null. The ACL is then kept with no entries.
                        byte[] aclData = reader[aclEntriesInexIndex] as byte[];

                        // GetCompositeType turns the stored type name into the Type passed on to
                        // GetInfoItemByDbId.
                        Type compositeType = GetCompositeType(compositeTypeName);

                        infoItem = (InfoItem)GetInfoItemByDbId(compId, compositeType);

                        // An owner that cannot be resolved is treated as a failure of the whole
                        // row.
                        if (infoItem == null)
                            throw new DEUnexpectedException("composite");


                        AccessControlList acl = _infoStore.InfoStoreSecurity.CreateAccessControlList();
                        acl.Owner = infoItem;
                        acl.InheritFromParent = inheritFromParent;
                        acl.Id = id;

                        // The ACL is indexed and attached to its item before the XML is parsed. A
                        // parse failure therefore leaves the ACL in place with the entries read so
                        // far, while the row is still reported as failed.
                        _idToAcl.Add(id, acl);

                        _infoStore.InfoStoreSecurity[infoItem] = acl;

                        if (aclData != null && aclData.Length != 0)
                            {
                            LoadAclEntriesFromXml(acl, aclData);
                            }
                        }
                    catch (Exception exc)
                        {
                        // The URL is known only if the owner was resolved. The message then gets "
                        // for " plus the URL; otherwise nothing is appended.
                        if (infoItem != null)
                            url = infoItem.Url;

                        string aclUrl = url == null ? "" : " for " + url;
                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading Access Control List{0}", aclUrl);
                        Log.WriteLine(LogLevel.Warning, LogName, "LoadAcls: Failed to load ACL{0}", aclUrl, exc);
                        }
                    }
                }
            }

        private void LoadAclEntriesFromXml(AccessControlList acl, byte[] aclEntriesData)
            {
            using (MemoryStream dataStream = new MemoryStream(aclEntriesData))
                {
                // Malformed XML throws here and is reported by the per-row catch in LoadAcls.
                XPathDocument doc = new XPathDocument(dataStream);
                // Entries are E elements under a root A element; any other layout yields no
                // entries and no error.
                XPathNodeIterator aclEntries = doc.CreateNavigator().Select("/A/E");
                while (aclEntries.MoveNext())
                    {
                    // GetAttribute returns an empty string for a missing attribute, so a missing A
                    // or D reaches StringToMask as an empty string.
                    string allowString = aclEntries.Current.GetAttribute("A", "");
                    string denyString = aclEntries.Current.GetAttribute("D", "");
                    int id;
                    if (!int.TryParse(aclEntries.Current.GetAttribute("I", ""), out id))
                        {
                        Log.WriteLine(LogName, "Invalid Security entity ID in ACL");
                        continue;
                        }
                    string secRoleName = aclEntries.Current.GetAttribute("R", "");
                    ulong[] allow = StringToMask(allowString);
                    ulong[] deny = StringToMask(denyString);
                    // The entity is resolved through the virtual lookup, whose base version
                    // indexes _idToSecurityEntity.
                    SecurityEntity securityEntity = GetItemSecurityEntityById(id);
                    SecurityRole securityRole = null;
                    // A role is looked up only when R is non-empty, and only among the roles of
                    // the ACL's owner item.
                    if (!string.IsNullOrEmpty(secRoleName))
                        securityRole = _infoStore.InfoStoreSecurity.GetItemSecurityRoleByName(acl.Owner as InfoItem, secRoleName);
                    // When the role is found, the entry refers to it and the parsed masks are not
                    // used. An empty R, or a name that does not resolve, falls back to an entry
                    // built from the A and D masks.
                    if (securityRole == null)
                        acl.AddEntry(securityEntity, allow, deny);
                    else
                        acl.AddEntry(new AccessControlListEntry(securityEntity, securityRole));
                    }
                }
            }

        /// <summary>
        /// The base lookup reads _idToSecurityEntity directly. It is used for ACL entries, for pair
        /// targets, and for non-global pair sources through the source store's handler.
        /// </summary>
        protected virtual SecurityEntity GetItemSecurityEntityById(int id)
            {
            return _idToSecurityEntity[id];
            }

        /// <summary>
        /// The base version returns quietly when nothing is pending. With pending item entity
        /// changes it throws, so a handler that records into _modifiedItemEntities needs an
        /// override.
        /// </summary>
        protected virtual void SaveItemSecurityEntityAdditionalData(bool updateStatusBar)
            {
            if (_modifiedItemEntities.Count == 0)
                return;
            throw new System.NotSupportedException();
            }

        /// <summary>
        /// The base version returns only when all three item role collections are empty. A pending
        /// change in any of them makes it throw.
        /// </summary>
        protected virtual void SaveItemSecurityRoleAdditionalData(bool updateStatusBar)
            {
            if (_modifiedItemRoles.Count == 0 && _addedItemRoles.Count == 0 && _removedItemRoles.Count == 0)
                return;
            throw new System.NotSupportedException();
            }
        #endregion
        }
    }
