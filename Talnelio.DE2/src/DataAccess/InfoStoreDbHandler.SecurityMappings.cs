/*
 * Writes an info store's security entity mappings, their source-to-target entity pairs, permission
 * mappings and permission mapping entries to database tables whose names and columns come from
 * fields of the handler. Change-tracking dictionaries map each changed object to Added, Updated or
 * Removed. The Update* batch methods swap a dictionary for a fresh one and replay its entries
 * through the Save/Update/Remove helpers. Each SQL helper builds its parameterised command once,
 * caches it in DbBoundary under a key and afterwards only sets parameter values; inserts read back
 * the new identity into Id. The event handlers at the end fold add and modify notifications into
 * the permission mapping tracking dictionary, ignoring them while the store is loading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.DataAccess
{
  public abstract partial class InfoStoreDbHandler : IDisposable
    {
        #region Security Entity Mappings

        /// <summary>
        /// Flushes pending entity mapping changes in two phases: mappings first, then pairs. Phase
        /// one must run first because an Added pair's insert reads entry.Mapping.Id, which
        /// SaveSecurityEntityMapping assigns earlier in the same call.
        /// </summary>
        protected void UpdateSecurityEntityMappings(bool updateStatusBar)
        {
            // Every helper in this region starts with the same guard, so nothing is read or
            // written unless _entityMappingSet is true.
            if (!_entityMappingSet) return;
            var progressStatusIndicator = CommandManager.ThreadCommand;
            _progressStatusIndicator.Status = "Updating security entities mappings for " + _infoStore.Title;

            IDictionary<SecurityEntityMapping, ModificationType> saveList;
            // An empty _idToEntityMapper means no mapping has been inserted through this handler
            // yet, so every mapping in the store is treated as Added. For example, a store with
            // three mappings and an empty map gets three inserts, each with its pairs. Otherwise
            // only the tracked changes are replayed.
            if (_idToEntityMapper.Count <= 0)
                saveList = _infoStore.InfoStoreSecurity.EntitiesMappings.ToDictionary(t => t, t => ModificationType.Added);
            else
                saveList = _modifiedEntitiesMappings;
            
            // The tracking dictionary is replaced before the loop, so the pending set is cleared
            // even when individual saves fail. Failed items are reported, not kept for a later
            // retry.
            _modifiedEntitiesMappings = new Dictionary<SecurityEntityMapping, ModificationType>();

            foreach (var kvp in saveList)
            {
                ModificationType mod = kvp.Value;
                SecurityEntityMapping entry = kvp.Key;

                // Progress is reported as _psiRange times the running position. Position advances
                // by step for each item, including null ones, and is shared with the other Update*
                // batches that run with updateStatusBar set.
                if(progressStatusIndicator != null && progressStatusIndicator.RequiresProgressStatusIndicator && updateStatusBar)
                    progressStatusIndicator.CurrentSubIndicator.Update(_psiRange * position, "Updating security entities mappings for " + _infoStore.Title);

                if (updateStatusBar)
                    position += step;

                // Null keys are skipped, but they have already advanced the progress position
                // above.
                if (entry != null)
                    try
                    {
                        switch (mod)
                        {
                            case ModificationType.Added:
                                // savePairs is true, so a new mapping's pairs are inserted
                                // together with it. Because those pairs then have a nonzero Id, a
                                // later Added entry for them in phase two returns early instead of
                                // inserting a duplicate row.
                                SaveSecurityEntityMapping(entry, true);
                                break;
                            case ModificationType.Updated:
                                // Only the source store type column is rewritten here; pair rows
                                // change only through phase two.
                                UpdateSecurityEntityMapping(entry);
                                break;
                            case ModificationType.Removed:
                                RemoveSecurityEntityMapping(entry);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is recorded in the execution report and the critical log, and
                        // the loop moves on to the next item, so one bad mapping does not stop the
                        // rest.
                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error,
                            "Failed updating {0} entity mapper for {1} to {2}", mod.ToString().ToLower(),
                            entry.SourceSecurity.GetType().Name, entry.TargetSecurity.GetType().Name);

                        Log.WriteLine(LogLevel.Critical, LogName,
                            "UpdateSecurityEntityMappings: Failed updating {0} entity mapping for {1} to {2} to DB", mod.ToString(),
                            entry.SourceSecurity.GetType().Name, entry.TargetSecurity.GetType().Name, ex);
                    }
            }

            // Phase two takes the pending pair changes and clears the tracking dictionary in the
            // same way as phase one.
            var ls = _modifiedEntitiesMappingPairs;
            _modifiedEntitiesMappingPairs = new Dictionary<SecurityEntityPair, ModificationType>();

            foreach (var kvp in ls)
            {
                ModificationType mod = kvp.Value;
                SecurityEntityPair entry = kvp.Key;

                if (entry != null)
                    try
                    {
                        // Only Added and Removed take an action here; any other modification value
                        // leaves the pair untouched.
                        switch (mod)
                        {
                            case ModificationType.Added:
                                SaveSecurityEntityMappingPair(entry.Mapping.Id, entry);
                                break;
                            case ModificationType.Removed:
                                RemoveSecurityEntityMappingPair(entry);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        string pairName = string.Format("{0} to {1}", entry.SourceEntity, entry.TargetEntity);

                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error,
                            "Failed updating {0} entity mapper pair", mod.ToString().ToLower(), pairName);

                        Log.WriteLine(LogLevel.Critical, LogName,
                            "UpdateSecurityEntityMappings: Failed updating {0} entity mapping pair {1} to DB", mod.ToString(), pairName, ex);
                    }
            }
        }

        /// <summary>
        /// Inserts a mapping row that holds only the source store type name. The identity of the
        /// new row becomes mapping.Id and is registered in _idToEntityMapper, which also makes
        /// later batches take the tracked-changes path.
        /// </summary>
        protected void SaveSecurityEntityMapping(SecurityEntityMapping mapping, bool savePairs)
        {
            if (!_entityMappingSet) return;
            if (mapping == null) throw new ArgumentNullException("mapping");
            IDbCommand cmd;

            // The command is created and cached on first use. Later calls reuse it and only change
            // the @value parameter.
            if ((cmd = DbBoundary.TryGetDataCommand("InsertSecurityEntityMapperCommand")) == null)
            {
                string sql = string.Format("INSERT INTO {0} ({1}) VALUES ( @value )", _entityMappingTable, _entityMappingSourceStoreTypeColumn);
                cmd = DbBoundary.CreateDataCommand(sql);
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_entityMappingSourceStoreTypeColumn, "@value"));
                DbBoundary.AddCommandToCache("InsertSecurityEntityMapperCommand", cmd);
            }

            // The value stored is the runtime type name of the source security's info store, not
            // an id.
            DbBoundary.SetDataParameterValue(cmd, "@value", mapping.SourceSecurity.InfoStore.GetType().Name);

            cmd.ExecuteNonQuery();

            // The identity must be read right after the insert so that it belongs to the row just
            // written.
            int id = DbBoundary.SelectIdentity();
            mapping.Id = id;
            _idToEntityMapper[id] = mapping;

            // The mapping enumerates its pairs. Each pair is saved under the id just assigned, so
            // the mapper id column of every pair row points at this new mapping row.
            if (savePairs)
                foreach (SecurityEntityPair pair in mapping)
                    SaveSecurityEntityMappingPair(mapping.Id, pair);
        }

        /// <summary>
        /// Rewrites the source store type of an existing row, which is matched by mapping.Id. A
        /// mapping whose Id was never assigned matches no row.
        /// </summary>
        protected void UpdateSecurityEntityMapping(SecurityEntityMapping mapping)
        {
            if (!_entityMappingSet) return;
            if (mapping == null) throw new ArgumentNullException("mapping");
            IDbCommand cmd;

            if ((cmd = DbBoundary.TryGetDataCommand("UpdateSecurityEntityMapperCommand")) == null)
            {
                string sql = string.Format("UPDATE {0} SET {1} = @entityMappingSourceStoreType WHERE {2} = @mappingId",
                    _entityMappingTable, _entityMappingSourceStoreTypeColumn, _entityMappingIDColumn);

                cmd = DbBoundary.CreateDataCommand(sql);

                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_entityMappingSourceStoreTypeColumn, "@entityMappingSourceStoreType"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_entityMappingIDColumn, "@mappingId"));
                DbBoundary.AddCommandToCache("UpdateSecurityEntityMapperCommand", cmd);
            }

            DbBoundary.SetDataParameterValue(cmd, "@entityMappingSourceStoreType", mapping.SourceSecurity.InfoStore.GetType().Name);
            DbBoundary.SetDataParameterValue(cmd, "@mappingId", mapping.Id);
            
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the mapping row and then every pair row whose mapper id equals mapping.Id. The
        /// entry in _idToEntityMapper is left in place.
        /// </summary>
        protected void RemoveSecurityEntityMapping(SecurityEntityMapping mapping)
        {
            if (!_entityMappingSet) return;
            if (mapping == null) throw new ArgumentNullException("mapping");
                        
            IDbCommand cmd;

            if ((cmd = DbBoundary.TryGetDataCommand("DeleteSecurityEntityMappingCommand")) == null)
            {
                string sql = string.Format("DELETE FROM {0} WHERE {1} = @mappingId", _entityMappingTable, _entityMappingIDColumn);
                cmd = DbBoundary.CreateDataCommand(sql);
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_entityMappingIDColumn, "@mappingId"));
                DbBoundary.AddCommandToCache("DeleteSecurityEntityMappingCommand", cmd);
            }

            DbBoundary.SetDataParameterValue(cmd, "@mappingId", mapping.Id);

            cmd.ExecuteNonQuery();

            // This delete goes through a separately cached command that removes all pairs of the
            // mapping at once, rather than deleting pair by pair.
            if ((cmd = DbBoundary.TryGetDataCommand("DeleteSecurityEntityMappingPairCommand")) == null)
            {
                var sql = string.Format("DELETE FROM {0} WHERE {1} = @mappingId", _entityMappingPairTable, _entityMappingPairMapperIDColumn);
                cmd = DbBoundary.CreateDataCommand(sql);
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_entityMappingPairMapperIDColumn, "@mappingId"));
                DbBoundary.AddCommandToCache("DeleteSecurityEntityMappingPairCommand", cmd);
            }

            DbBoundary.SetDataParameterValue(cmd, "@mappingId", mapping.Id);

            cmd.ExecuteNonQuery();            
        }

        /// <summary>
        /// Inserts a pair row unless the pair is already stored or targets the placeholder group.
        /// </summary>
        protected void SaveSecurityEntityMappingPair(int mapperId, SecurityEntityPair pair)
        {
            if (!_entityMappingSet) return;

            // A nonzero Id means the pair already has a row. This makes repeated saves of the same
            // pair harmless and is why UpdateSecurityEntityMappingPair resets Id to 0 before
            // calling here.
            if (pair.Id != 0)
                return;

            // Pairs whose target is the dummy new-group placeholder are never written.
            if (pair.TargetEntity.Uid == SecurityGroupsMapping.NewDummyGroupID)
                return;

            IDbCommand cmd;

            if ((cmd = DbBoundary.TryGetDataCommand("InsertSecurityEntityMappingPairCommand")) == null)
            {
                string sql = string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}) " +
                                "VALUES (@mapperId, @sourceEntityId, @sourceEntityIsGlobal, @targetEntityId, @targetEntityIsGlobal)",
                                _entityMappingPairTable, _entityMappingPairMapperIDColumn,
                                _entityMappingPairSourceEntityIDColumn,_entityMappingPairSourceEntityIsGlobalColumn,
                                _entityMappingPairTargetEntityIDColumn, _entityMappingPairTargetEntityIsGlobalColumn);
                
                cmd = DbBoundary.CreateDataCommand(sql);
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_entityMappingPairMapperIDColumn, "@mapperId"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_entityMappingPairSourceEntityIDColumn, "@sourceEntityId"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_entityMappingPairSourceEntityIsGlobalColumn, "@sourceEntityIsGlobal"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_entityMappingPairTargetEntityIDColumn, "@targetEntityId"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_entityMappingPairTargetEntityIsGlobalColumn, "@targetEntityIsGlobal"));
                DbBoundary.AddCommandToCache("InsertSecurityEntityMappingPairCommand", cmd);
            }

            DbBoundary.SetDataParameterValue(cmd, "@mapperId", mapperId);
            DbBoundary.SetDataParameterValue(cmd, "@sourceEntityId", pair.SourceEntity.Id);
            // The global flags are computed by the mapping's source and target security objects,
            // not taken from the entities themselves.
            DbBoundary.SetDataParameterValue(cmd, "@sourceEntityIsGlobal", pair.Mapping.SourceSecurity.IsGlobalEntity(pair.SourceEntity));
            DbBoundary.SetDataParameterValue(cmd, "@targetEntityId", pair.TargetEntity.Id);
            DbBoundary.SetDataParameterValue(cmd, "@targetEntityIsGlobal", pair.Mapping.TargetSecurity.IsGlobalEntity(pair.TargetEntity));

            cmd.ExecuteNonQuery();

            // The new identity is stored on the pair, so later removal by
            // RemoveSecurityEntityMappingPair can target this row.
            int id = DbBoundary.SelectIdentity();
            pair.Id = id;
        }


        /// <summary>
        /// Deletes a single pair row by pair.Id. A pair that was never saved has Id 0 and matches
        /// nothing.
        /// </summary>
        protected void RemoveSecurityEntityMappingPair(SecurityEntityPair pair)
        {
            if (!_entityMappingSet) return;

            // The cache key includes the info store title, so each store gets its own cached
            // delete command. It is distinct from the mapper-wide pair delete cached in
            // RemoveSecurityEntityMapping.
            var commandKey = "DeleteSecurityEntityMappingPairCommand" + _infoStore.Title;

            IDbCommand cmd = DbBoundary.TryGetDataCommand(commandKey);

            if (cmd == null)
            {
                string sql = string.Format("DELETE FROM {0} WHERE {1} = @pairId",
                    _entityMappingPairTable, _entityMappingPairIDColumn);

                cmd = DbBoundary.CreateDataCommand(sql);
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_entityMappingPairIDColumn, "@pairId"));
                DbBoundary.AddCommandToCache(commandKey, cmd);
            }

            DbBoundary.SetDataParameterValue(cmd, "@pairId", pair.Id);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// An update is done as a delete followed by a re-insert, so the pair ends up with a new
        /// identity.
        /// </summary>
        protected void UpdateSecurityEntityMappingPair(int mapperId, SecurityEntityPair pair)
        {
            if (!_entityMappingSet) return;

            RemoveSecurityEntityMappingPair(pair);
            // Resetting Id is required, because SaveSecurityEntityMappingPair returns early for
            // any pair that already has a nonzero Id.
            pair.Id = 0;
            SaveSecurityEntityMappingPair(mapperId, pair);
        }

        #endregion Security Entity Mappings

        #region Permission Mappings

        /// <summary>
        /// Flushes pending permission mapping changes. It follows the same rules as
        /// UpdateSecurityEntityMappings: the whole collection is treated as Added when
        /// _idToPermissionMapper is empty, the tracking dictionary is swapped before the loop, and
        /// each failure is reported and skipped.
        /// </summary>
        protected void UpdatePermissionMappings(bool updateStatusBar)
        {
            if (!_permissionMappingSet) return;
            var progressStatusIndicator = CommandManager.ThreadCommand;
            _progressStatusIndicator.Status = "Updating permissions mappings for " + _infoStore.Title;

            IDictionary<PermissionMapping, ModificationType> saveList;
            if (_idToPermissionMapper.Count <= 0)
                saveList = _infoStore.InfoStoreSecurity.PermissionMappings.ToDictionary(t => t, t => ModificationType.Added);
            else
                saveList = _modifiedPermissionMappings;

            _modifiedPermissionMappings = new Dictionary<PermissionMapping, ModificationType>();

            foreach (var kvp in saveList)
            {
                ModificationType mod = kvp.Value;
                PermissionMapping entry = kvp.Key;

                if (progressStatusIndicator != null && progressStatusIndicator.RequiresProgressStatusIndicator && updateStatusBar)
                    progressStatusIndicator.CurrentSubIndicator.Update(_psiRange*position,
                        "Updating permissions mappings for " + _infoStore.Title);

                if (updateStatusBar) position += step;

                // Null keys are skipped only after the progress position has advanced, so they
                // still count toward progress.
                if (entry == null) continue;
                try
                    {
                        switch (mod)
                        {
                            case ModificationType.Added:
                                SavePermissionMapping(entry);
                                break;
                            case ModificationType.Updated:
                                UpdatePermissionMapping(entry);
                                break;
                            case ModificationType.Removed:
                                RemovePermissionMapping(entry);
                                break;
                        }
                    }
                catch (Exception ex)
                    {
                        // The report names the mapping by the type names of its source and target
                        // security objects.
                        string mapperName = string.Format("{0} to {1}", entry.SourceSecurity.GetType().Name, entry.TargetSecurity.GetType().Name);
                        
                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error,
                            "Failed updating {0} permission mapper: {1}", mod.ToString().ToLower(), mapperName);

                        Log.WriteLine(LogLevel.Critical, LogName,
                            "UpdatePermissionMappings: Failed updating {0} permission mapping {1} to DB", mod.ToString(),
                            mapperName, ex);
                    }
            }
        }

        /// <summary>
        /// Inserts the mapping row, records the new identity in mapping.Id and
        /// _idToPermissionMapper, and then passes each entry to SavePermissionMappingEntry under
        /// that id.
        /// </summary>
        protected void SavePermissionMapping(PermissionMapping mapping)
        {
            if (!_permissionMappingSet) return;
            if (mapping == null) throw new ArgumentNullException("mapping");

            IDbCommand cmd;

            if ((cmd = DbBoundary.TryGetDataCommand("InsertPermissionMappingCommand")) == null)
            {
                string sql = string.Format("INSERT INTO {0} ({1}, {2}, {3}) " +
                    "VALUES ( @permissionMappingSourceStoreType, @permissionMappingIsStrict, @permissionMappingUseExisting )",
                    _permissionMappingTable, _permissionMappingSourceStoreTypeColumn, _permissionMappingIsStrictColumn, _permissionMappingUseExistingColumn);

                cmd = DbBoundary.CreateDataCommand(sql);
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingSourceStoreTypeColumn, "@permissionMappingSourceStoreType"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingIsStrictColumn, "@permissionMappingIsStrict"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingUseExistingColumn, "@permissionMappingUseExisting"));
                DbBoundary.AddCommandToCache("InsertPermissionMappingCommand", cmd);
            }

            DbBoundary.SetDataParameterValue(cmd, "@permissionMappingSourceStoreType", mapping.SourceSecurity.InfoStore.GetType().Name);
            DbBoundary.SetDataParameterValue(cmd, "@permissionMappingIsStrict", mapping.IsStrict);
            // BreakInheritance is stored in the column held by
            // _permissionMappingUseExistingColumn.
            DbBoundary.SetDataParameterValue(cmd, "@permissionMappingUseExisting", mapping.BreakInheritance);

            cmd.ExecuteNonQuery();

            var id = DbBoundary.SelectIdentity();
            mapping.Id = id;
            _idToPermissionMapper[id] = mapping;

            // SavePermissionMappingEntry is virtual and does nothing in this class, so entries are
            // written only where a derived handler overrides it.
            foreach (PermissionMappingEntry entry in mapping)
                SavePermissionMappingEntry(mapping.Id, entry);
        }

        /// <summary>
        /// Rewrites all three settings of an existing row, which is matched by mapping.Id.
        /// </summary>
        protected void UpdatePermissionMapping(PermissionMapping mapping)
        {
            if (!_permissionMappingSet) return;
            if (mapping == null) throw new ArgumentNullException("mapping");

            IDbCommand cmd;

            if ((cmd = DbBoundary.TryGetDataCommand("UpdatePermissionMappingCommand")) == null)
            {
                string sql = string.Format("UPDATE {0} SET {1} = @permissionMappingSourceStoreType, {2} = @permissionMappingIsStrict, {3} = @permissionMappingUseExisting " +
                    "WHERE {4} = @mappingId",
                    _permissionMappingTable, _permissionMappingSourceStoreTypeColumn, _permissionMappingIsStrictColumn, _permissionMappingUseExistingColumn,
                    _permissionMappingIDColumn);

                cmd = DbBoundary.CreateDataCommand(sql);
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingSourceStoreTypeColumn, "@permissionMappingSourceStoreType"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingIsStrictColumn, "@permissionMappingIsStrict"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingUseExistingColumn, "@permissionMappingUseExisting"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingIDColumn, "@mappingId"));
                DbBoundary.AddCommandToCache("UpdatePermissionMappingCommand", cmd);
            }

            DbBoundary.SetDataParameterValue(cmd, "@permissionMappingSourceStoreType", mapping.SourceSecurity.InfoStore.GetType().Name);
            DbBoundary.SetDataParameterValue(cmd, "@permissionMappingIsStrict", mapping.IsStrict);
            DbBoundary.SetDataParameterValue(cmd, "@permissionMappingUseExisting", mapping.BreakInheritance);
            DbBoundary.SetDataParameterValue(cmd, "@mappingId", mapping.Id);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the mapping row and then every entry row that carries its id in the mapper id
        /// column.
        /// </summary>
        protected void RemovePermissionMapping(PermissionMapping mapping)
        {
            if (!_permissionMappingSet) return;
            if (mapping == null) throw new ArgumentNullException("mapping");
            IDbCommand cmd;

            if ((cmd = DbBoundary.TryGetDataCommand("DeletePermissionMappingCommand")) == null)
            {
                string sql = string.Format("DELETE FROM {0} WHERE {1} = @mappingId", _permissionMappingTable, _permissionMappingIDColumn);
                cmd = DbBoundary.CreateDataCommand(sql);
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingIDColumn, "@mappingId"));
                DbBoundary.AddCommandToCache("DeletePermissionMappingCommand", cmd);
            }

            DbBoundary.SetDataParameterValue(cmd, "@mappingId", mapping.Id);

            cmd.ExecuteNonQuery();

            if ((cmd = DbBoundary.TryGetDataCommand("DeletePermissionMappingEntriesByMappingCommand")) == null)
            {
                var sql = string.Format("DELETE FROM {0} WHERE {1} = @mappingId",
                    _permissionMappingEntryTable, _permissionMappingEntryMapperIDColumn);

                cmd = DbBoundary.CreateDataCommand(sql);
                // The parameter is created with the current id, but the value is set again below
                // in any case, so a reused cached command does not keep a stale id.
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryMapperIDColumn, "@mappingId", mapping.Id));
                DbBoundary.AddCommandToCache("DeletePermissionMappingEntriesByMappingCommand", cmd);
            }

            DbBoundary.SetDataParameterValue(cmd, "@mappingId", mapping.Id);
                
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Replays tracked entry changes. Unlike the mapping batches, there is no fallback that
        /// saves every entry when nothing has been stored yet; only the tracked changes are
        /// written.
        /// </summary>
        protected void UpdatePermissionMappingEntries(bool updateStatusBar)
        {
            if (!_permissionMappingSet) return;
            var progressStatusIndicator = CommandManager.ThreadCommand;

            var ls = _modifiedPermissionMappingEntry;
            _modifiedPermissionMappingEntry = new Dictionary<PermissionMappingEntry, ModificationType>();

            foreach (var kvp in ls)
            {
                var mod = kvp.Value;
                var entry = kvp.Key;

                if (progressStatusIndicator != null && progressStatusIndicator.RequiresProgressStatusIndicator && updateStatusBar)
                    progressStatusIndicator.CurrentSubIndicator.Update(_psiRange * position, "Updating permission mappings for " + _infoStore.Title);

                if (updateStatusBar)
                    position += step;

                if (entry != null)
                    try
                    {
                        switch (mod)
                        {
                            case ModificationType.Added:
                                // Entries are saved under entry.Mapping.Id, so their mapping must
                                // already have an id. When the mapping batch runs first in the
                                // same flush, that id is assigned by then.
                                SavePermissionMappingEntry(entry.Mapping.Id, entry);
                                break;
                            case ModificationType.Updated:
                                UpdatePermissionMappingEntry(entry.Mapping.Id, entry);
                                break;
                            case ModificationType.Removed:
                                RemovePermissionMappingEntry(entry);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are named by the entry's source role and target for both the
                        // report and the log.
                        var name = string.Format("{0} to {1}", entry.SourceRole, entry.Target);

                        _failedItemsER.AddEntry(ExecutionReportEntryType.Error,
                            "Failed updating {0} entry '{1}' for entity mapper", mod.ToString().ToLower(), name);

                        Log.WriteLine(LogLevel.Critical, LogName,
                            "UpdatePermissionMappingEntries: Failed updating {0} entry '{1}' for entity mapping to DB",
                            mod.ToString(), name, ex);
                    }
            }
        }

        /// <summary>
        /// The base implementation ignores context and returns the group's own id; derived handlers
        /// may override it.
        /// </summary>
        protected virtual int GetDummyGroupId(Type context, Group group)
        {
            return group.Id;
        }

        /// <summary>
        /// Base no-op; both the Added path and SavePermissionMapping rely on an override to write
        /// entry rows.
        /// </summary>
        protected virtual void SavePermissionMappingEntry(int mapperId, PermissionMappingEntry entry)
        {
        }

        /// <summary>
        /// Deletes one entry row by entry.Id, with no null check on entry.
        /// </summary>
        protected void RemovePermissionMappingEntry(PermissionMappingEntry entry)
        {
            if (!_permissionMappingSet) return;
            IDbCommand cmd;

            if ((cmd = DbBoundary.TryGetDataCommand("DeletePermissionMappingEntryCommand")) == null)
            {
                string sql = string.Format("DELETE FROM {0} WHERE {1} = @entryId", _permissionMappingEntryTable, _permissionMappingEntryIDColumn);
                cmd = DbBoundary.CreateDataCommand(sql);
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryIDColumn, "@entryId"));
                DbBoundary.AddCommandToCache("DeletePermissionMappingEntryCommand", cmd);
            }

            DbBoundary.SetDataParameterValue(cmd, "@entryId", entry.Id);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Rewrites an entry row. Its target value goes into either the group id column or the mask
        /// column, depending on the entry type.
        /// </summary>
        protected void UpdatePermissionMappingEntry(int mapperId, PermissionMappingEntry entry)
        {
            if (!_permissionMappingSet) return;
            // For SharePoint 2007-or-later stores, RoleToSPRolesEntry entries are left unchanged
            // here.
            if (InfoStoreUtility.IsInfoStoreTypeSps2007Plus(_infoStore.InfoStoreType) && entry is RoleToSPRolesEntry) return;

            // A zero mapper id means the owning mapping was never inserted, so the update is
            // refused with an ArgumentException.
            if (mapperId == 0)
                throw new ArgumentException("mapperID");

            string typeName = string.Empty;
            string firstValue = string.Empty;

            DbSchemaColumn idColumn = null;

            // A group entry writes its group id as a string into the group id column; for example,
            // a group with Id 42 writes "42".
            if (entry is RoleToGroupEntry)
            {
                typeName = _permissionMappingEntryGroupIDColumn.ToString();
                firstValue = ((RoleToGroupEntry) entry).Group.Id.ToString();
                idColumn = _permissionMappingEntryGroupIDColumn;
            }
            else if (entry is RoleToPermissionsEntry)
            {
                // A permissions entry writes its permissions mask, formatted by MaskToString, into
                // the mask column.
                typeName = _permissionMappingEntryMaskColumn.ToString();
                firstValue = MaskToString(((RoleToPermissionsEntry)entry).TargetPermissions.GetPermissionsMask());
                idColumn = _permissionMappingEntryMaskColumn;
            }

            // The cache key includes the chosen column name, because the SQL text differs per
            // column. Group and mask updates therefore keep separate cached commands.
            var commandKey = "UpdatePermissionMappingEntryCommand" + typeName;

            IDbCommand cmd = DbBoundary.TryGetDataCommand(commandKey);

            if (cmd == null)
            {
                // The target column name is placed into the SQL text itself, while all values,
                // including the entry's type name, are passed as parameters.
                string sql = string.Format("UPDATE {0} SET {1} = @mapperID, {2} = @entryRoleID, {3} = @entryMaskOrGroupId, {4} = @typeName WHERE {5} = @entryId",
                    _permissionMappingEntryTable, _permissionMappingEntryMapperIDColumn, _permissionMappingEntryRoleIDColumn,
                    typeName, _permissionMappingEntryTypeNameColumn, _permissionMappingEntryIDColumn);

                cmd = DbBoundary.CreateDataCommand(sql);

                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryMapperIDColumn, "@mapperID"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryRoleIDColumn, "@entryRoleID"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(idColumn, "@entryMaskOrGroupId"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryTypeNameColumn, "@typeName"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_permissionMappingEntryIDColumn, "@entryId"));
                DbBoundary.AddCommandToCache(commandKey, cmd);
            }

            DbBoundary.SetDataParameterValue(cmd, "@mapperID", mapperId);
            DbBoundary.SetDataParameterValue(cmd, "@entryRoleID", entry.SourceRole.Id);
            DbBoundary.SetDataParameterValue(cmd, "@entryMaskOrGroupId", firstValue);
            // The stored type name comes from entry.Type.Name, not from the column chosen above.
            DbBoundary.SetDataParameterValue(cmd, "@typeName", entry.Type.Name);
            DbBoundary.SetDataParameterValue(cmd, "@entryId", entry.Id);

            cmd.ExecuteNonQuery();
        }

        #endregion Permission Mappings

        /// <summary>
        /// Records that a permission mapping was added. Notifications that arrive while the store
        /// is loading are ignored, so mappings read from the database are not marked for saving.
        /// </summary>
        private void OnPermissionMappingAdded(object sender, PermissionMappingEventArgs e)
        {
            if (_infoStore.IsLoading) return;

            ModificationType originalValue;

            if (_modifiedPermissionMappings.TryGetValue(e.Mapping, out originalValue))
            {
                // Adding back a mapping that is pending removal turns it into Updated, so its
                // existing row is rewritten rather than deleted and inserted again. Any other
                // pending state at this point throws DEUnexpectedException.
                if (originalValue == ModificationType.Removed)
                    _modifiedPermissionMappings[e.Mapping] = ModificationType.Updated;
                else
                    throw new DEUnexpectedException();
            }
            else
                _modifiedPermissionMappings[e.Mapping] = ModificationType.Added;
        }

        /// <summary>
        /// Records a modification. An untracked mapping becomes Updated. A mapping that is already
        /// pending as Added or Updated keeps its state, because it will be saved with its current
        /// values anyway.
        /// </summary>
        private void OnPermissionMappingModified(object sender, PermissionMappingEventArgs e)
        {
            if (_infoStore.IsLoading) return;

            ModificationType originalValue;

            if (!_modifiedPermissionMappings.TryGetValue(e.Mapping, out originalValue))
            {
                _modifiedPermissionMappings[e.Mapping] = ModificationType.Updated;
                return;
            }

            switch (originalValue)
            {
                case ModificationType.Added:
                    break;
                case ModificationType.Updated:
                    break;
                // A modification to a mapping that is pending removal is rejected with
                // DEUnexpectedException.
                case ModificationType.Removed:
                    throw new DEUnexpectedException();
            }
        }
    }
}
