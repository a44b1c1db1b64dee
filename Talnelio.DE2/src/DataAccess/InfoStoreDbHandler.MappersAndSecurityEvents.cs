/*
 * Persists and tracks an info store's property-set mappers and security data. LoadPropertyMappers
 * reads every mapper row and then its property pairs. It rebuilds PropertyMapping objects, hands
 * them to the info store and indexes them by id in _idToPropertyMapper, which DeleteMapper later
 * prunes. The event handlers ignore changes made while the store is loading. Otherwise they fold
 * each add, modify or remove into the pending-change dictionaries, cancelling an add that is then
 * removed and turning a remove followed by an add into a modification. SaveSecurityEntity and
 * RemoveSecurityEntity write or delete security entities, with each SQL command built once per
 * store title and then reused from the command cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.DataAccess
{
    /// <summary>
    /// Base class for information stores DB handlers.
    /// </summary>
    public abstract partial class InfoStoreDbHandler : IDisposable
    {
    #region Protected Methods: PropertyMappings

        /// <summary>
        /// Deletes the mapper's row and then all of its property-pair rows, then drops it from the
        /// id index. Any failure is reported to the failed-items report and the log rather than
        /// thrown. If the second delete fails, the mapper row is already gone but the mapper stays
        /// in _idToPropertyMapper.
        /// </summary>
        protected void DeleteMapper(PropertyMapping mapper)
        {
            try
            {
                // The cache key includes the store title, so each info store builds and caches its
                // own command. Later calls only set the parameter value and execute.
                string cmdName = @"DeletePropertyMapperCommand" + _infoStore.Title;
                IDbCommand cmd = DbBoundary.TryGetDataCommand(cmdName);

                if(cmd == null)
                {
                    string cmdText = string.Format(CultureInfo.InvariantCulture,
                                                   @"DELETE FROM {0} WHERE {1} = @mapperId",
                                                    _propertyMappersTable, _propertyMapperIdColumn);

                    cmd = DbBoundary.CreateDataCommand(cmdText);
                    cmd.Parameters.Add(DbBoundary.CreateDataParameter(_propertyMapperIdColumn, @"@mapperId"));
                    DbBoundary.AddCommandToCache(cmdName, cmd);
                }

                DbBoundary.SetDataParameterValue(cmd, @"@mapperId", mapper.Id);
                cmd.ExecuteNonQuery();

                // The pair rows are keyed by the mapper id rather than by a pair id, so one
                // statement clears every pair of this mapper.
                cmdName = @"DeletePropertyMapperPairCommand" + _infoStore.Title;
                cmd = DbBoundary.TryGetDataCommand(cmdName);

                if (cmd == null)
                {
                    string cmdText = string.Format(CultureInfo.InvariantCulture,
                                                   @"DELETE FROM {0} WHERE {1} = @mapperId",
                                                   _propertyPairsTable, _propertyPairMapperIdColumn);

                    cmd = DbBoundary.CreateDataCommand(cmdText);
                    cmd.Parameters.Add(DbBoundary.CreateDataParameter(_propertyPairMapperIdColumn, @"@mapperId"));
                    DbBoundary.AddCommandToCache(cmdName, cmd);
                }

                DbBoundary.SetDataParameterValue(cmd, @"@mapperId", mapper.Id);
                cmd.ExecuteNonQuery();

                // This runs only after both deletes succeeded, because an exception skips straight
                // to the catch.
                _idToPropertyMapper.Remove(mapper.Id);
            }
            catch (Exception ex)
            {
                string mapperName = string.Format(CultureInfo.CurrentCulture, "'{0}' to '{1}')", mapper.SourceSet.Name, mapper.TargetSet.Name);
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed removing property set mapper: {0}", mapperName);
                Log.WriteLine(LogLevel.ERROR, LogName, @"DeleteMapper: Failed deleting property set mapper {0} to DB", mapperName, ex);
            }
        }


        /// <summary>
        /// Rebuilds all stored mappers in two levels. The outer reader walks the mapper rows, and
        /// for each row a second query reads that mapper's source/target property id pairs. Each
        /// mapper is handled in its own try, so one bad row is reported and the loop moves on. The
        /// outer catch covers failures that stop the whole load, such as the first query or a
        /// missing column.
        /// </summary>
        protected void LoadPropertyMappers()
        {
            try
            {
                _progressStatusIndicator.Status = "Loading properties mappings for " + _infoStore.Title;
                string cmdName = @"SelectPropertyMappersCommand" + _infoStore.Title;
                IDbCommand cmd = DbBoundary.TryGetDataCommand(cmdName);

                if (cmd == null)
                {
                    string cmdText = string.Format(CultureInfo.InvariantCulture,
                                                                         @"SELECT * FROM {0}", _propertyMappersTable);

                    cmd = DbBoundary.CreateDataCommand(cmdText);
                    DbBoundary.AddCommandToCache(cmdName, cmd);
                }

                using (IDataReader dataReader = cmd.ExecuteReader())
                {
                    // Ordinals are looked up once by column name so each row is read by position.
                    int propertyMapperIdOrdinal = dataReader.GetOrdinal(_propertyMapperIdColumn.ColumnName);
                    int propertyMapperSourceSetIdOrdinal = dataReader.GetOrdinal(_propertyMapperSourceSetIdColumn.ColumnName);
                    int propertyMapperTargetSetIdOrdinal = dataReader.GetOrdinal(_propertyMapperTargetSetIdColumn.ColumnName);
                    int propertyMapperSourceStoreTypeOrdinal = dataReader.GetOrdinal(_propertyMapperSourceStoreTypeColumn.ColumnName);

                    // The stop check below returns immediately from both loops, so a cancelled
                    // load leaves the mappers read so far registered and the rest unloaded, with
                    // no report entry.
                    Command currentCommand = CommandManager.ThreadCommand;
                    while (dataReader.Read())
                    {
                        if (currentCommand != null)
                        {
                            if (currentCommand.RequiresProgressStatusIndicator)
                            {
                                if (currentCommand.CurrentSubIndicator.StopSignaled)
                                {
                                    return;
                                }
                            }
                        }

                        InfoItemPropertySet mapperSourceSet = null;
                        InfoItemPropertySet mapperTargetSet = null;

                        try
                        {
                            int propertyMapperId = dataReader.GetInt32(propertyMapperIdOrdinal);
                            int sourceSetId = dataReader.GetInt32(propertyMapperSourceSetIdOrdinal);
                            int targetSetId = dataReader.GetInt32(propertyMapperTargetSetIdOrdinal);
                            string sourceStoreType = dataReader.GetString(propertyMapperSourceStoreTypeOrdinal);

                            // A null set means the stored id no longer matches any set in the
                            // source store or in this store. The row is then skipped without being
                            // reported.
                            mapperSourceSet = GetMapperSourceSet(sourceStoreType, sourceSetId);
                            mapperTargetSet = GetMapperTargetSet(targetSetId);

                            if (mapperSourceSet == null)
                            {
                                continue; //might happen if using multiple trusted domains and the source had moved to an available trusted domain.
                            }

                            if (mapperTargetSet == null)
                            {
                                continue; //might happen if using multiple trusted domains and the target had moved to an available trusted domain.
                            }

                            PropertyMapping mapper = new PropertyMapping(mapperSourceSet, mapperTargetSet);
                            mapper.Id = propertyMapperId;

                            // The pair query is cached under its own name and re-bound with the
                            // current mapper id on every outer row.
                            string tempCmdName = @"SelectPropertyMapperPairCommand" + _infoStore.Title;
                            IDbCommand tempCmd = DbBoundary.TryGetDataCommand(tempCmdName);

                            if (tempCmd == null)
                            {
                                string tempCmdText = string.Format(CultureInfo.InvariantCulture,
                                        @"SELECT * FROM {0} WHERE {1} = @mapperId", _propertyPairsTable, _propertyPairMapperIdColumn);

                                tempCmd = DbBoundary.CreateDataCommand(tempCmdText);
                                tempCmd.Parameters.Add(DbBoundary.CreateDataParameter(_propertyPairMapperIdColumn, @"@mapperId"));
                                DbBoundary.AddCommandToCache(tempCmdName, tempCmd);
                            }

                            DbBoundary.SetDataParameterValue(tempCmd, @"@mapperId", propertyMapperId);

                            using (IDataReader mappingsReader = tempCmd.ExecuteReader())
                            {
                                int sourcePropertyIdOrdinal = mappingsReader.GetOrdinal(_propertyPairSourcePropertyIdColumn.ColumnName);
                                int targetPropertyIdOrdinal = mappingsReader.GetOrdinal(_propertyPairTargetPropertyIdColumn.ColumnName);

                                while (mappingsReader.Read())
                                {
                                    if (currentCommand != null)
                                    {
                                        if (currentCommand.RequiresProgressStatusIndicator)
                                        {
                                            if (currentCommand.CurrentSubIndicator.StopSignaled)
                                            {
                                                return;
                                            }
                                        }
                                    }

                                    int mappingSourcePropertyId = mappingsReader.GetInt32(sourcePropertyIdOrdinal);
                                    int mappingTargetPropertyId = mappingsReader.GetInt32(targetPropertyIdOrdinal);

                                    // Properties are looked up by id in the resolved sets. A pair
                                    // whose property no longer exists on either side is dropped
                                    // silently, so a mapper can load with fewer pairs than are
                                    // stored.
                                    InfoItemProperty sourceProperty = mapperSourceSet[mappingSourcePropertyId];
                                    InfoItemProperty targetProperty = mapperTargetSet[mappingTargetPropertyId];

                                    if (sourceProperty != null && targetProperty != null)
                                    {
                                        mapper.Add(sourceProperty, targetProperty, false);
                                    }
                                }
                            }

                            // The mapper is registered with the store before it is indexed. A
                            // duplicate id makes the dictionary Add throw, which the inner catch
                            // reports, while the store keeps the mapper.
                            _infoStore.AddPropertiesMapper(mapper);
                            _idToPropertyMapper.Add(propertyMapperId, mapper);
                        }
                        catch (Exception ex)
                        {
                            // Either set may still be null when the failure happened before or
                            // during resolution, so "Unknown" stands in for its name.
                            string mapperName = string.Format(CultureInfo.CurrentCulture, "'{0}' to '{1}')", (mapperSourceSet == null ? "Unknown" : mapperSourceSet.Name),
                                                                                                             (mapperTargetSet == null ? "Unknown" : mapperTargetSet.Name));
                            _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading property set mapper: {0}", mapperName);
                            Log.WriteLine(LogLevel.ERROR, LogName, @"LoadPropertyMappers: Failed loading property set mapper {0} from DB", mapperName, ex);	
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading all property mappers");
                Log.WriteLine(LogLevel.ERROR, LogName, @"LoadPropertyMappers: Failed loading all property mappers to DB", ex);	
            }
        }

        /// <summary>
        /// Finds the source set among the property sets of the project's source-location store of
        /// the given type. It returns the first set with the matching id, or null if there is none.
        /// It is virtual, so a derived handler can resolve sources differently.
        /// </summary>
        protected virtual InfoItemPropertySet GetMapperSourceSet(string infoStoreType, int sourceSetId)
        {
            return new List<InfoItemPropertySet>(_infoStore.InfoProject.GetInfoStoreByType(infoStoreType, InfoStoreLocation.Source).PropertySets).FirstOrDefault(propertySet => propertySet.Id == sourceSetId);
        }


        /// <summary>
        /// Looks up the target set only in this handler's own info store and returns null when no
        /// set has the id.
        /// </summary>
        protected InfoItemPropertySet GetMapperTargetSet(int setId)
        {
            return new List<InfoItemPropertySet>(_infoStore.PropertySets).FirstOrDefault(propertySet => propertySet.Id == setId);
        }

        #region Event Handlers

        /// <summary>
        /// While the store is loading, mapper events are not recorded, so mappers loaded from the
        /// DB are not treated as pending saves. The first recorded state is kept, so a later add
        /// does not overwrite an earlier entry.
        /// </summary>
        protected void OnMapperAdded(object sender, InfoStoreMappingEventArgs e)
        {
            if (!_infoStore.IsLoading)
            {
                if (_modifiedMappers.ContainsKey(e.Mapper) == false)
                    _modifiedMappers.Add(e.Mapper, ModificationType.Added);
            }
        }


        /// <summary>
        /// A mapper already pending as Added stays Added, since inserting it will write its current
        /// contents. A mapper already pending as Removed also keeps that state.
        /// </summary>
        protected void OnMapperModified(object sender, InfoStoreMappingEventArgs e)
        {
            if (!_infoStore.IsLoading)
            {
                if (_modifiedMappers.ContainsKey(e.Mapper) == false)
                    _modifiedMappers.Add(e.Mapper, ModificationType.Modified);
            }
        }


        protected void OnMapperRemoved(object sender, InfoStoreMappingEventArgs e)
        {
            if (!_infoStore.IsLoading)
            {
                // Removing a mapper still pending as Added drops that change. Otherwise Removed is
                // recorded.
                if (_modifiedMappers.ContainsKey(e.Mapper) == true && _modifiedMappers[e.Mapper] == ModificationType.Added)
                    _modifiedMappers.Remove(e.Mapper);
                else
                    _modifiedMappers[e.Mapper] = ModificationType.Removed;
            }
        }

        /// <summary>
        /// Value mappings are tracked only as a single dirty flag, not per item.
        /// </summary>
        private void OnPropertyValueMappingModified(object sender, EventArgs e)
        {
            if (!_infoStore.IsLoading)
            {
                _valueMappingModified = true;
            }
        }
    #endregion Event Handlers
    #endregion Protected Methods: PropertyMappings

    #region Security

#region Event Handlers

        /// <summary>
        /// Pending-entity rules: re-adding an entity pending removal becomes Modified. Adding one
        /// already pending as Added or Modified is treated as impossible and throws.
        /// </summary>
        private void OnEntityAdded(object sender, SecurityEntityEventArgs e)
        {
            if (_infoStore.IsLoading) return;

            ModificationType modType;
            if (_modifiedEntities.TryGetValue(e.Entity, out modType))
            {
                switch (modType)
                {
                    case ModificationType.Removed:
                        _modifiedEntities[e.Entity] = ModificationType.Modified;
                        break;
                    default: throw new DEUnexpectedException();
                }
            }
            else
                _modifiedEntities.Add(e.Entity, ModificationType.Added);
        }

        /// <summary>
        /// Removing an entity that was only added since the last save cancels the add, so nothing
        /// reaches the DB. A pending Modified or Removed becomes Removed.
        /// </summary>
        private void OnEntityRemoved(object sender, SecurityEntityEventArgs e)
        {
            if (_infoStore.IsLoading) return;

            ModificationType modType;
            if (_modifiedEntities.TryGetValue(e.Entity, out modType))
            {
                switch (modType)
                {
                    case ModificationType.Added:
                        _modifiedEntities.Remove(e.Entity);
                        break;
                    case ModificationType.Modified:
                    case ModificationType.Removed:
                        _modifiedEntities[e.Entity] = ModificationType.Removed;
                        break;
                }
            }
            else
                _modifiedEntities.Add(e.Entity, ModificationType.Removed);
        }

        /// <summary>
        /// An unseen entity is recorded as Modified, and a pending Added or Modified is left as is.
        /// The condition reduces to modType == Removed, so only a pending removal throws.
        /// </summary>
        private void OnEntityModified(object sender, SecurityEntityEventArgs e)
        {
            if (_infoStore.IsLoading) return;

            ModificationType modType;
            if (_modifiedEntities.TryGetValue(e.Entity, out modType)==false)
            {
                _modifiedEntities.Add(e.Entity, ModificationType.Modified);
            }
            else
            {
                if (modType != ModificationType.Added && modType != ModificationType.Modified && modType == ModificationType.Removed)
                {
                    throw new DEUnexpectedException();
                }
            }
        }

        /// <summary>
        /// Same add rules as for entities, applied to ACLs. Unlike the entity handlers, the ACL
        /// handlers take a lock on _modifiedAcls around the check and the update.
        /// </summary>
        private void OnAccessControlListAdded(object sender, AccessControlListEventArgs e)
        {
            if (_infoStore.IsLoading)
            {
                return;
            }

            lock (_modifiedAcls)
            {
                ModificationType modType;
                if (_modifiedAcls.TryGetValue(e.Acl, out modType))
                {
                    switch (modType)
                    {
                        case ModificationType.Removed:
                            _modifiedAcls[e.Acl] = ModificationType.Modified;
                            break;
                        default: throw new DEUnexpectedException();
                    }
                }
                else
                {
                    _modifiedAcls.Add(e.Acl, ModificationType.Added);
                }
            }
        }

        /// <summary>
        /// A pending Added or Modified absorbs the change. Modifying an ACL pending removal throws.
        /// </summary>
        private void OnAccessControlListModified(object sender, AccessControlListEventArgs e)
        {
            if (_infoStore.IsLoading)
            {
                return;
            }

            lock (_modifiedAcls)
            {
                ModificationType modType;
                if (_modifiedAcls.TryGetValue(e.Acl, out modType) == false)
                {
                    _modifiedAcls.Add(e.Acl, ModificationType.Modified);
                }
                else
                {
                    switch (modType)
                    {
                        case ModificationType.Added:
                            break;
                        case ModificationType.Modified:
                            break;

                        default:
                            throw new DEUnexpectedException();
                    }
                }
            }
        }

        /// <summary>
        /// For example, Added then Removed leaves no entry, while Modified then Removed leaves
        /// Removed.
        /// </summary>
        private void OnAccessControlListRemoved(object sender, AccessControlListEventArgs e)
        {
            if (_infoStore.IsLoading)
            {
                return;
            }

            lock (_modifiedAcls)
            {
                ModificationType modType;
                if (_modifiedAcls.TryGetValue(e.Acl, out modType)==false)
                {
                    _modifiedAcls.Add(e.Acl, ModificationType.Removed);
                }
                else
                {
                    switch (modType)
                    {
                        case ModificationType.Added:
                            _modifiedAcls.Remove(e.Acl);
                            break;
                        case ModificationType.Modified:
                        case ModificationType.Removed:
                            _modifiedAcls[e.Acl] = ModificationType.Removed;
                            break;

                        default:
                            throw new DEUnexpectedException();
                    }
                }
            }
        }

        /// <summary>
        /// A change to one entry is recorded as a modification of its whole ACL, by reusing the ACL
        /// handler with new event args.
        /// </summary>
        private void OnAccessControlListEntryModified(object sender, AccessControlListEntryEventArgs e)
        {
            if (_infoStore.IsLoading) return;

            OnAccessControlListModified(sender, new AccessControlListEventArgs(e.Acl));
        }

        /// <summary>
        /// Unlike the other handlers, this one still runs while loading when the event carries no
        /// entities or exactly one entity with Id 0. For example, one entity with Id 0 during load
        /// is recorded as added, while two entities, or one with Id 5, are ignored. Each entity is
        /// mapped to the item it was attached to.
        /// </summary>
        private void OnItemEntitiesAdded(object sender, ItemSecurityEntityEventArgs e)
        {
            if (_infoStore.IsLoading)
            {
                if (e.Entities.Count > 1) return;
                if (e.Entities.Count == 1 && e.Entities[0].Id != 0) return;
            }

            foreach (SecurityEntity entity in e.Entities)
            {
                // An entity already pending as added is left alone. One pending removal moves from
                // the removed set to the modified set, so a remove followed by an add is saved as
                // a change rather than as a delete plus an insert.
                if (_addedItemEntities.ContainsKey(entity) == false)
                {
                    if(_removedItemEntities.ContainsKey(entity))
                    {
                        _removedItemEntities.Remove(entity);
                        _modifiedItemEntities.Add(entity, e.Item);
                    }
                    else
                    {
                        _addedItemEntities.Add(entity, e.Item);
                    }
                }
            }
        }

        /// <summary>
        /// Entities pending as added are skipped because their insert covers the change. An entity
        /// pending removal is first recorded as modified and then the exception is thrown.
        /// </summary>
        private void OnItemEntitiesModified(object sender, ItemSecurityEntityEventArgs e)
        {
            if (_infoStore.IsLoading) return;

            foreach (SecurityEntity entity in e.Entities)
            {
                if(_addedItemEntities.ContainsKey(entity) == false)
                {
                    if (_modifiedItemEntities.ContainsKey(entity) == false)
                    {
                        _modifiedItemEntities.Add(entity, e.Item);
                        if(_removedItemEntities.ContainsKey(entity))
                        {
                            throw new DEUnexpectedException();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An entity already pending removal is ignored. One only added since the last save has its
        /// add cancelled. Otherwise it is marked removed and any pending modification is dropped,
        /// so an entity is never in both the removed and the modified sets.
        /// </summary>
        private void OnItemEntitiesRemoved(object sender, ItemSecurityEntityEventArgs e)
        {
            if (_infoStore.IsLoading) return;

            foreach (SecurityEntity entity in e.Entities)
            {
                if (_removedItemEntities.ContainsKey(entity) == false)
                {
                    if (_addedItemEntities.ContainsKey(entity))
                    {
                        _addedItemEntities.Remove(entity);
                    }
                    else
                    {
                        _removedItemEntities.Add(entity, e.Item);
                        if (_modifiedItemEntities.ContainsKey(entity)) _modifiedItemEntities.Remove(entity);
                    }
                }
            }
        }

        /// <summary>
        /// Role assignments use the same three-set rules as item entities: a role pending removal
        /// that is added again moves to the modified set.
        /// </summary>
        private void OnItemSecurityRoleAdded(object sender, ItemSecurityRoleEventArgs e)
        {
            if (_infoStore.IsLoading) return;

            foreach (SecurityRole role in e.Roles)
            {
                if (_addedItemRoles.ContainsKey(role) == false)
                {
                    if (_removedItemRoles.ContainsKey(role))
                    {
                        _removedItemRoles.Remove(role);
                        _modifiedItemRoles.Add(role, e.Item);
                    }
                    else
                    {
                        _addedItemRoles.Add(role, e.Item);
                    }
                }
            }
        }

        /// <summary>
        /// Roles pending as added are skipped. A role pending removal is added to the modified set
        /// and then the exception is thrown.
        /// </summary>
        private void OnItemSecurityRoleModified(object sender, ItemSecurityRoleEventArgs e)
        {
            if (_infoStore.IsLoading) return;
            
            foreach (SecurityRole role in e.Roles)
            {
                if (_addedItemRoles.ContainsKey(role) == false)
                {
                    if (_modifiedItemRoles.ContainsKey(role) == false)
                    {
                        _modifiedItemRoles.Add(role, e.Item);
                        if (_removedItemRoles.ContainsKey(role))
                        {
                            throw new DEUnexpectedException();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A removed role cancels a pending add. Otherwise it is recorded as removed and any
        /// pending modification for it is dropped.
        /// </summary>
        private void OnItemSecurityRoleRemoved(object sender, ItemSecurityRoleEventArgs e)
        {
            if (_infoStore.IsLoading) return;

            foreach (SecurityRole role in e.Roles)
            {
                if (_removedItemRoles.ContainsKey(role) == false)
                {
                    if (_addedItemRoles.ContainsKey(role))
                    {
                        _addedItemRoles.Remove(role);
                    }
                    else
                    {
                        _removedItemRoles.Add(role, e.Item);
                        if (_modifiedItemRoles.ContainsKey(role)) _modifiedItemRoles.Remove(role);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs whose target is the dummy new-group placeholder are never tracked. When the whole
        /// mapping is pending as Added, its pairs are written with it, so the pair is not tracked
        /// separately. A pair event on a mapping pending removal throws.
        /// </summary>
        private void OnSecurityEntityPairAdded(object sender, SecurityEntityPairEventArgs e)
        {
            if (_infoStore.IsLoading) return;
            if (e.Pair.TargetEntity.Uid == SecurityGroupsMapping.NewDummyGroupID) return;

            ModificationType modType;
            if(_modifiedEntitiesMappings.TryGetValue(e.Mapping, out modType))
            {
                if(modType == ModificationType.Removed)
                {
                    throw new DEUnexpectedException();
                }
                else if (modType == ModificationType.Added)
                {
                    return;
                }
            }

            // If the mapping is pending as Modified or not tracked, the pair itself is tracked.
            // Re-adding a removed pair becomes Modified, and any other existing state throws.
            if (_modifiedEntitiesMappingPairs.TryGetValue(e.Pair, out modType))
            {
                switch (modType)
                {
                    case ModificationType.Removed:
                        _modifiedEntitiesMappingPairs[e.Pair] = ModificationType.Modified;
                        break;
                    default: throw new DEUnexpectedException();
                }
            }
            else
            {
                _modifiedEntitiesMappingPairs.Add(e.Pair, ModificationType.Added);
            }


        }

        /// <summary>
        /// Same guards as for added pairs: dummy-group targets and mappings pending as Added are
        /// ignored, and mappings pending removal throw.
        /// </summary>
        private void OnSecurityEntityPairRemoved(object sender, SecurityEntityPairEventArgs e)
        {
            if (_infoStore.IsLoading) return;
            if (e.Pair.TargetEntity.Uid == SecurityGroupsMapping.NewDummyGroupID) return;

            ModificationType modType;
            if (_modifiedEntitiesMappings.TryGetValue(e.Mapping, out modType))
            {
                if (modType == ModificationType.Removed)
                {
                    throw new DEUnexpectedException();
                }
                else if (modType == ModificationType.Added)
                {
                    return;
                }
            }

            // Removing a pair added since the last save cancels it. A pending Modified or Removed
            // pair becomes Removed.
            if(_modifiedEntitiesMappingPairs.TryGetValue(e.Pair, out modType)==false)
            {
                _modifiedEntitiesMappingPairs.Add(e.Pair, ModificationType.Removed);
            }
            else
            {
                switch (modType)
                {
                    case ModificationType.Added:
                        _modifiedEntitiesMappingPairs.Remove(e.Pair);
                        break;
                    case ModificationType.Modified:
                    case ModificationType.Removed:
                        _modifiedEntitiesMappingPairs[e.Pair] = ModificationType.Removed;
                        break;
                }
            }
        }

        /// <summary>
        /// A mapping pending removal that is added again becomes Modified. Adding one already
        /// pending as Added or Modified throws.
        /// </summary>
        private void OnSecurityEntityMappingAdded(object sender, SecurityEntityMappingEventArgs e)
        {
            if (_infoStore.IsLoading) return;

            ModificationType modType;
            if (_modifiedEntitiesMappings.TryGetValue(e.Mapping, out modType))
            {
                switch (modType)
                {
                    case ModificationType.Removed:
                        _modifiedEntitiesMappings[e.Mapping] = ModificationType.Modified;
                        break;
                    default: throw new DEUnexpectedException();
                }
            }
            else
            {
                _modifiedEntitiesMappings[e.Mapping] = ModificationType.Added;
            }
        }

        /// <summary>
        /// A new entry is Modified. An existing Added or Modified state is kept, and only a pending
        /// Removed throws.
        /// </summary>
        private void OnSecurityEntityMappingModified(object sender, SecurityEntityMappingEventArgs e)
        {
            if (_infoStore.IsLoading) return;

            ModificationType modType;
            if (_modifiedEntitiesMappings.TryGetValue(e.Mapping, out modType)==false)
            {
                _modifiedEntitiesMappings[e.Mapping] = ModificationType.Modified;
            }
            else
            {
                if (modType != ModificationType.Added && modType != ModificationType.Modified && modType == ModificationType.Removed)
                {
                    throw new DEUnexpectedException();
                }
            }
        }

        /// <summary>
        /// Removing a mapping added since the last save cancels it. Otherwise the removal is
        /// recorded.
        /// </summary>
        private void OnSecurityEntityMappingRemoved(object sender, SecurityEntityMappingEventArgs e)
        {
            if (_infoStore.IsLoading) return;

            ModificationType modType;
            if (_modifiedEntitiesMappings.TryGetValue(e.Mapping, out modType)==false)
            {
                _modifiedEntitiesMappings.Add(e.Mapping, ModificationType.Removed);
            }
            else
            {
                switch (modType)
                {
                    case ModificationType.Added:
                        _modifiedEntitiesMappings.Remove(e.Mapping);
                        break;
                    case ModificationType.Modified:
                    case ModificationType.Removed:
                        _modifiedEntitiesMappings[e.Mapping] = ModificationType.Removed;
                        break;
                }
            }
        }

    #endregion Event Handlers

        /// <summary>
        /// DB Handlers should implement this to save the security entities, along with any other required data.
        /// </summary>
        /// <param name="entity">Entity to save</param>
        protected virtual void SaveSecurityEntity(SecurityEntity entity)
        {
            // The six fixed values sit at indexes 0 to 5 (display name, name, group description,
            // Uid, is-group flag, user email). Derived-handler data from
            // GetSecurityEntityAdditionalData is appended after them, so these indexes stay fixed.
            ArrayList values = new ArrayList();
            values.AddRange(new object[] {  entity.DisplayName, entity.Name, (entity is Group) ? (entity as Group).Description : string.Empty, 
                entity.Uid, entity is Group, (entity is User) ? (entity as User).Email : string.Empty});

            foreach (DictionaryEntry item in GetSecurityEntityAdditionalData(entity))
            {
                values.Add(item.Value);
            }

            byte[] extraData = null;
            // When the Uid text is longer than 255 characters, the entity is stored as UTF-8 XML
            // in the extra-data column and 0 is written in the sid column instead. If
            // serialization fails, the exception is swallowed, extraData stays null and the long
            // Uid is written as is.
            if(values[3].ToString().Length > 255)
            {
                try
                {
                    extraData = Encoding.UTF8.GetBytes(Utils.SerializeToXml(new SecurityEntityExtraData(entity)));
                    values[3] = 0;
                }
                catch { }
            }

            string cmdName;

            // There are two insert shapes, with or without the email column, each cached under its
            // own name, so the column set is fixed per cached command.
            if (_trustedDomainsUserEmailAddressColumn != null)
            {
                cmdName = @"InsertSecurityEntityWithEmailCommand" + _infoStore.Title;
            }
            else
            {
                cmdName = @"InsertSecurityEntityNoEmailCommand" + _infoStore.Title;
            }

            IDbCommand cmd = DbBoundary.TryGetDataCommand(cmdName);
            
            if (cmd == null)
            {
                string emailColumnName = _trustedDomainsUserEmailAddressColumn == null ? "EmailAddress" : _trustedDomainsUserEmailAddressColumn.ToString();
                string cmdText;

                if (_trustedDomainsUserEmailAddressColumn != null)
                {
                    cmdText = string.Format(CultureInfo.InvariantCulture,
                                            @"INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}, {7}) VALUES ( @userName, @loginName, @description, @sid, @isGroup, @email, @extraData )",
                                            _trustedDomainsUsersTable, _trustedDomainsUserUserNameColumn, _trustedDomainsUserLoginNameColumn, _trustedDomainsUserDescriptionColumn,
                                            _trustedDomainsUserSidColumn, _trustedDomainsUserIsGroupColumn, emailColumnName, _trustedDomainsUserExtraDataColumn);
                }
                else
                {
                    cmdText = string.Format(CultureInfo.InvariantCulture,
                                            @"INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}) VALUES ( @userName, @loginName, @description, @sid, @isGroup,  @extraData)",
                                            _trustedDomainsUsersTable, _trustedDomainsUserUserNameColumn, _trustedDomainsUserLoginNameColumn, _trustedDomainsUserDescriptionColumn,
                                            _trustedDomainsUserSidColumn, _trustedDomainsUserIsGroupColumn, _trustedDomainsUserExtraDataColumn);
                }

                cmd = DbBoundary.CreateDataCommand(cmdText);
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_trustedDomainsUserUserNameColumn, @"@userName"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_trustedDomainsUserLoginNameColumn, @"@loginName"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_trustedDomainsUserDescriptionColumn, @"@description"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_trustedDomainsUserSidColumn, @"@sid"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_trustedDomainsUserIsGroupColumn, @"@isGroup"));
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_trustedDomainsUserExtraDataColumn, @"@extraData"));
                
                if (_trustedDomainsUserEmailAddressColumn != null)
                {
                    cmd.Parameters.Add(DbBoundary.CreateDataParameter(_trustedDomainsUserEmailAddressColumn, @"@email"));
                }

                DbBoundary.AddCommandToCache(cmdName, cmd);
            }

            // Parameters are bound by name, so the order of the binding calls does not have to
            // match the column order in the SQL text.
            DbBoundary.SetDataParameterValue(cmd, @"@userName", values[0]);
            DbBoundary.SetDataParameterValue(cmd, @"@loginName", values[1]);
            DbBoundary.SetDataParameterValue(cmd, @"@description", values[2]);
            DbBoundary.SetDataParameterValue(cmd, @"@sid", values[3]);
            DbBoundary.SetDataParameterValue(cmd, @"@isGroup", values[4]);
            DbBoundary.SetDataParameterValue(cmd, @"@extraData", extraData);

            if (_trustedDomainsUserEmailAddressColumn != null)
            {
                DbBoundary.SetDataParameterValue(cmd, @"@email", values[5]);
            }

            cmd.ExecuteNonQuery();

            // The identity generated for the inserted row becomes entity.Id. RemoveSecurityEntity
            // later requires this id to be non-zero.
            int identity = DbBoundary.SelectIdentity();
            entity.Id = identity;

            // Saved groups are also added to the handler's _groups collection.
            if (entity is Group)
            {
                _groups.Add(entity as Group);
            }
        }

        /// <summary>
        /// The default adds no extra values. Overrides return entries whose values are appended to
        /// the value list in the Hashtable's enumeration order.
        /// </summary>
        protected virtual Hashtable GetSecurityEntityAdditionalData(SecurityEntity entity)
        {
            return new Hashtable();
        }

        /// <summary>
        /// An Id of 0 means the entity was never saved or read back from the DB, so removing it is
        /// treated as unexpected. For groups, the row in the groups table is deleted as well, after
        /// the entity row.
        /// </summary>
        protected void RemoveSecurityEntity(SecurityEntity entity)
        {
            if (entity.Id == 0) throw new DEUnexpectedException(@"entity.Id");

            string cmdName = @"DeleteSecurityEntityCommand" + _infoStore.Title;
            IDbCommand cmd = DbBoundary.TryGetDataCommand(cmdName);

            if (cmd == null)
            {
                string cmdText = string.Format(CultureInfo.InvariantCulture,
                                               @"DELETE FROM {0} WHERE {1} = @entityId",
                                                _trustedDomainsUsersTable, _trustedDomainsUserIDColumn);

                cmd = DbBoundary.CreateDataCommand(cmdText);
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_trustedDomainsUserIDColumn, @"@entityId"));
                DbBoundary.AddCommandToCache(cmdName, cmd);
            }

            DbBoundary.SetDataParameterValue(cmd, @"@entityId", entity.Id);
            cmd.ExecuteNonQuery();

            if (entity is Group)
            {
                DeleteGroupEntity((entity as Group));
            }
        }

        /// <summary>
        /// Deletes every groups-table row whose entity-id column equals the group's Id.
        /// </summary>
        protected void DeleteGroupEntity(Group group)
        {
            string cmdName = @"DeleteGroupEntityCommand" + _infoStore.Title;
            IDbCommand cmd = DbBoundary.TryGetDataCommand(cmdName);

            if (cmd == null)
            {
                string cmdText = string.Format(CultureInfo.InvariantCulture,
                                               @"DELETE FROM {0} WHERE {1} = @groupId",
                                                _trustedDomainsGroupTable, _trustedDomainsGroupEntityIdColumn);

                cmd = DbBoundary.CreateDataCommand(cmdText);
                cmd.Parameters.Add(DbBoundary.CreateDataParameter(_trustedDomainsGroupEntityIdColumn, @"@groupId"));
                DbBoundary.AddCommandToCache(cmdName, cmd);
            }

            DbBoundary.SetDataParameterValue(cmd, @"@groupId", group.Id);
            cmd.ExecuteNonQuery();
        }

    #endregion Security 
    }
}
