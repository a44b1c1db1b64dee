/*
 * Tracks in-memory changes to property sets, properties and items of an info store, and writes
 * property-related rows to the database. The event handlers record a ModificationType per object
 * in _modifiedPropertySets, _modifiedProperties and _modifiedItems. They merge sequences such as
 * add-then-remove into one entry, and they do nothing while the store is loading. The write
 * methods build parameterized SQL the first time a cache key is used, keep it in DbBoundary under
 * a key that includes the store title, and later reuse it with new parameter values. A disconnect
 * only sets _clearDb; ClearDb then deletes the listed tables through parallel calls, waits for all
 * of them and empties the tracking caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.DataAccess
{
    /// <summary>
    /// An abstract class for all staggered store item and properties related logic.
    /// </summary>
    public abstract partial class InfoStoreDbHandler : IDisposable
    {
        /// <summary>
        /// Creates a new instance of the built in property extra data (PropertyChoise)
        /// </summary>
        /// <param name="property">The property</param>
        /// <returns>An instance of InfoItemPropertyExtraData</returns>
        protected virtual InfoItemPropertyExtraData CreatePropertyExtraData(InfoItemProperty property)
        {
            // Virtual, so a derived handler can return its own extra-data type; the base only
            // wraps the property.
            return new InfoItemPropertyExtraData(property);
        }

        /// <summary>
        /// The base ignores both arguments and does nothing, as does SetPropertyGroup below; any
        /// effect comes from an override.
        /// </summary>
        protected virtual void SetPropertyParentId(InfoItemProperty property, string parentId)
        {
            return;
        }

        protected virtual void SetPropertyGroup(InfoItemProperty property, string group)
        {
            return;
        }

        /// <summary>
        /// Saves all value mapping properies.
        /// </summary>
        /// <param name="property">Property to save.</param>
        /// <param name="updateStatusBar">update status bar</param>
        protected virtual void SavePropertyValueMapping(InfoItemProperty property, bool updateStatusBar)
        {
            // Nothing is written when value mapping storage is not configured (_valueMappingSet
            // false). Non-list properties are skipped even if the store holds a mapping for them.
            if (!_valueMappingSet || !property.IsList)
            {
                return;
            }

            // A property with no mapping in the store gets no delete either, so any rows it
            // already has in the table stay unchanged.
            if (_infoStore.PropertyValueMappingExist(property))
            {
                PropertyValueMapping valueMapping = _infoStore.GetPropertyValueMapping(property);
                SaveValueMapping(property.Id, valueMapping, updateStatusBar);
            }
        }

        /// <summary>
        /// Replaces all stored rows for one id. It first deletes them, then inserts the default
        /// value, the empty value and each pair as separate (id, source, target) rows. Because the
        /// delete always runs first, an empty mapping leaves the id with no rows. The default,
        /// empty and pair inserts each catch their own failures, so one failing row does not stop
        /// the rest.
        /// </summary>
        protected virtual void SaveValueMapping(int id, PropertyValueMapping valueMapping, bool updateStatusBar)
        {
            if (!_valueMappingSet)
            {
                return;
            }

            // Progress uses the shared position field: each report shows _psiRange * position and
            // then advances position by step. With updateStatusBar true, one call therefore uses 1
            // + pair-count steps. For example, with step 0.1 and two pairs, position grows by 0.3;
            // the default and empty values add no steps.
            Command command = CommandManager.ThreadCommand;
            // The indicator is updated only when a command runs on this thread and asks for
            // progress. Position still advances without such a command.
            if (command?.RequiresProgressStatusIndicator == true && updateStatusBar)
            {
                command.CurrentSubIndicator.Update(
                    _psiRange * position,
                    "Updating value mapping for " + _infoStore.Title);
            }

            if (updateStatusBar)
                position += step;

            // The SQL is formatted only the first time this key is used and is then reused with
            // new parameter values. The table and column fields must therefore stay the same for
            // all calls under the same store title.
            string commandKey = "DeleteValueMappingCommand" + _infoStore.Title;
            IDbCommand dataCommand = DbBoundary.TryGetDataCommand(commandKey);

            // Delete value mapping for current item
            if (dataCommand == null)
            {
                string deleteCommand = String.Format("DELETE FROM {0} WHERE {1} = @id",
                    _valueMappingTable, _valueMappingPropertyTypeIdColumn);

                dataCommand = DbBoundary.CreateDataCommand(deleteCommand);
                dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_valueMappingPropertyTypeIdColumn, "@id"));
                DbBoundary.AddCommandToCache(commandKey, dataCommand);
            }

            DbBoundary.SetDataParameterValue(dataCommand, "@id", id);
            // The delete is outside any try block, so a failure here reaches the caller before any
            // insert runs.
            dataCommand.ExecuteNonQuery();

            // Save Default value
            try
            {
                // Both null and DBNull mean there is no default value; in that case no row is
                // written.
                if (valueMapping.DefaultValue != null && valueMapping.DefaultValue != DBNull.Value)
                {
                    commandKey = "InsertValueMappingDefaultValueCommand" + _infoStore.Title;
                    dataCommand = DbBoundary.TryGetDataCommand(commandKey);
                    if (dataCommand == null)
                    {
                        string insertCommand = String.Format(
                            "INSERT INTO {0} ({1}, {2}, {3}) VALUES ( @id, @sourceValue, @targetValue)",
                            _valueMappingTable, _valueMappingPropertyTypeIdColumn,
                            _valueMappingSourceValueColumn, _valueMappingTargetValueColumn);

                        dataCommand = DbBoundary.CreateDataCommand(insertCommand);
                        dataCommand.Parameters.Add(
                            DbBoundary.CreateDataParameter(_valueMappingPropertyTypeIdColumn, "@id"));
                        dataCommand.Parameters.Add(
                            DbBoundary.CreateDataParameter(_valueMappingSourceValueColumn, "@sourceValue"));
                        dataCommand.Parameters.Add(
                            DbBoundary.CreateDataParameter(_valueMappingTargetValueColumn, "@targetValue"));
                        DbBoundary.AddCommandToCache(commandKey, dataCommand);
                    }

                    DbBoundary.SetDataParameterValue(dataCommand, "@id", id);
                    // The default value is stored as an ordinary row. Its source value is a fixed
                    // constant, different from the one used for the empty value below, and its
                    // target is the value's ToString text.
                    DbBoundary.SetDataParameterValue(dataCommand, "@sourceValue", "{D3A98B62-323C-4130-AA18-2CA791C9E57D}");
                    DbBoundary.SetDataParameterValue(dataCommand, "@targetValue", valueMapping.DefaultValue.ToString());
                    dataCommand.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                // The failure is reported and logged but not rethrown, so the empty value and the
                // pairs are still attempted.
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving value mapping's default value");
                Log.WriteLine(LogLevel.Error, LogName, "SaveValueMapping: Failed saving value mapping (Default value) to DB", exception);
            }

            // Save Empty value
            try
            {
                // Same rule as for the default value: null or DBNull means no row is written.
                if (valueMapping.EmptyValue != null && valueMapping.EmptyValue != DBNull.Value)
                {
                    commandKey = "InsertValueMappingEmptyValueCommand" + _infoStore.Title;
                    dataCommand = DbBoundary.TryGetDataCommand(commandKey);
                    if (dataCommand == null)
                    {
                        string insertCommand = String.Format(
                            "INSERT INTO {0} ({1}, {2}, {3}) VALUES ( @id, @sourceValue, @targetValue)",
                            _valueMappingTable, _valueMappingPropertyTypeIdColumn,
                            _valueMappingSourceValueColumn, _valueMappingTargetValueColumn);

                        dataCommand = DbBoundary.CreateDataCommand(insertCommand);
                        dataCommand.Parameters.Add(
                            DbBoundary.CreateDataParameter(_valueMappingPropertyTypeIdColumn, "@id"));
                        dataCommand.Parameters.Add(
                            DbBoundary.CreateDataParameter(_valueMappingSourceValueColumn, "@sourceValue"));
                        dataCommand.Parameters.Add(
                            DbBoundary.CreateDataParameter(_valueMappingTargetValueColumn, "@targetValue"));
                        DbBoundary.AddCommandToCache(commandKey, dataCommand);
                    }

                    DbBoundary.SetDataParameterValue(dataCommand, "@id", id);
                    // The empty value uses its own fixed source constant, so its row can be told
                    // apart from the default-value row for the same id.
                    DbBoundary.SetDataParameterValue(dataCommand, "@sourceValue", "{D3A98B62-323C-4130-AA18-2CA791C9E57C}");
                    DbBoundary.SetDataParameterValue(dataCommand, "@targetValue", valueMapping.EmptyValue.ToString());
                    dataCommand.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving value mapping's empty value");
                Log.WriteLine(LogLevel.Error, LogName, "SaveValueMapping: Failed saving value mapping (Empty value) to DB", exception);
            }

            // Save value mapping pairs
            commandKey = "InsertValueMappingPairCommand" + _infoStore.Title;
            // The default, empty and pair inserts use identical SQL but separate cache keys, so
            // each key holds its own prepared command.
            dataCommand = DbBoundary.TryGetDataCommand(commandKey);
            if (dataCommand == null)
            {
                string insertCommand = String.Format(
                    "INSERT INTO {0} ({1}, {2}, {3}) VALUES ( @id, @sourceValue, @targetValue)",
                    _valueMappingTable, _valueMappingPropertyTypeIdColumn,
                    _valueMappingSourceValueColumn, _valueMappingTargetValueColumn);

                dataCommand = DbBoundary.CreateDataCommand(insertCommand);
                dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_valueMappingPropertyTypeIdColumn, "@id"));
                dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_valueMappingSourceValueColumn, "@sourceValue"));
                dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_valueMappingTargetValueColumn, "@targetValue"));
                DbBoundary.AddCommandToCache(commandKey, dataCommand);
            }

            // Each entry becomes one row, with the key as source value and the value as target,
            // both passed as objects rather than strings. A failing pair is reported and skipped,
            // and the loop goes on with the next entry.
            foreach (DictionaryEntry entry in valueMapping)
            {
                try
                {
                    if (command?.RequiresProgressStatusIndicator == true && updateStatusBar)
                    {
                        command.CurrentSubIndicator.Update(
                            _psiRange * position,
                            "Updating value mappings for " + _infoStore.Title);
                    }

                    if (updateStatusBar)
                        position += step;

                    DbBoundary.SetDataParameterValue(dataCommand, "@id", id);
                    DbBoundary.SetDataParameterValue(dataCommand, "@sourceValue", entry.Key);
                    DbBoundary.SetDataParameterValue(dataCommand, "@targetValue", entry.Value);
                    dataCommand.ExecuteNonQuery();
                }
                catch (Exception exception)
                {
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving value mapping's pair");
                    Log.WriteLine(LogLevel.Error, LogName, "SaveValueMapping: Failed saving value mapping to DB", exception);
                }
            }
        }

        /// <summary>
        /// The OnStoreDisconnected event handler.
        /// </summary>
        protected void OnStoreDisconnected(object sender, EventArgs e)
        {
            // Only flags the database for clearing. The rows are deleted when ClearDb runs, and
            // ClearDb resets the flag at its end.
            _clearDb = true;
        }

        /// <summary>
        /// Empties the listed tables, plus the command tables when the store is a target, and then
        /// drops all in-memory tracking. Each table delete starts as a separate asynchronous
        /// delegate call on the thread pool. DeleteTable takes a lock, so the deletes themselves
        /// run one at a time.
        /// </summary>
        protected virtual void ClearDb()
        {
            List<DbSchemaTable> tables = new List<DbSchemaTable>(new[] {
                _propertiesTable,
                _propertyChoiceTable, _propertyMappersTable, _propertyPairsTable, _propertySetsTable,
                _valueMappingTable,
                _trustedDomainsUsersTable,
                _aclTable,
                _trustedDomainsGroupTable,
                _permissionTable,
                _entityMappingTable,_entityMappingPairTable,
                _permissionMappingTable,_permissionMappingEntryTable
            });

            // The command and command-parameter tables are cleared only for a store at the Target
            // location.
            if (_infoStore.Location == InfoStoreLocation.Target)
            {
                tables.Add(_commandParametersTable);
                tables.Add(_commandsTable);
            }

            Action<DbSchemaTable> deleteTableAction = new Action<DbSchemaTable>(DeleteTable);

            List<IAsyncResult> results = new List<IAsyncResult>(tables.Count);
            // One asynchronous call starts per table. A null table entry is accepted, because
            // DeleteTable returns at once for it.
            results.AddRange(tables.Select(table => deleteTableAction.BeginInvoke(table, null, null)));

            // Waits on every handle before the cache is cleared, so the in-memory tracking is
            // never emptied while a table delete is still pending. EndInvoke raises here any
            // exception escaping DeleteTable.
            foreach (IAsyncResult result in results)
            {
                result.AsyncWaitHandle.WaitOne();
                deleteTableAction.EndInvoke(result);
            }

            // ClearCache also replaces the failed-items report, so errors recorded before the
            // clear are dropped.
            ClearCache();

            // The flag is reset only after all deletes have completed and the cache is cleared. An
            // exception from EndInvoke leaves _clearDb true.
            _clearDb = false;
        }

        /// <summary>
        /// Deletes every row of one table, formatting the table into the SQL through its ToString.
        /// The lock serializes all callers, including the parallel calls from ClearDb.
        /// </summary>
        protected void DeleteTable(DbSchemaTable table)
        {
            lock (_lockDeleteTable)
            {
                if (table == null)
                {
                    return;
                }

                try
                {
                    string deleteStatement = String.Format("DELETE FROM {0}", table);
                    // This command is created fresh and disposed after use, not taken from the
                    // DbBoundary cache.
                    using (IDbCommand cmd = DbBoundary.CreateDataCommand(deleteStatement))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception exception)
                {
                    Log.WriteLine(LogLevel.Error, LogName, "ClearDb: Failed clearing DB", exception);

                    // Ordinary failures are logged and swallowed, so ClearDb goes on and the other
                    // tables are still cleared. Thread aborts, SEH exceptions and access
                    // violations are rethrown only while the store is saving.
                    if (exception is ThreadAbortException || exception is SEHException || exception is AccessViolationException)
                    {
                        if (_infoStore.IsSaving)
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties every modification-tracking collection and id lookup, then starts a new
        /// failed-items report. _modifiedAcls is the only collection cleared under a lock.
        /// </summary>
        protected virtual void ClearCache()
        {
            _modifiedPropertySets.Clear();
            _modifiedProperties.Clear();
            _modifiedItems.Clear();

            _modifiedItemsOrdered.Clear();

            _newExecutedCommands.Clear();
            _modifiedCommands.Clear();
            _deletedCommands.Clear();

            _modifiedMappers.Clear();

            _modifiedEntities.Clear();

            lock (_modifiedAcls)
                _modifiedAcls.Clear();

            _modifiedPermissions.Clear();

            _modifiedRoles.Clear();

            _addedItemEntities.Clear();
            _modifiedItemEntities.Clear();
            _removedItemEntities.Clear();
            _addedItemRoles.Clear();
            _modifiedItemRoles.Clear();
            _removedItemRoles.Clear();

            _modifiedEntitiesMappings.Clear();
            _modifiedEntitiesMappingPairs.Clear();

            _modifiedPermissionMappings.Clear();
            _modifiedPermissionMappingEntry.Clear();

            _groups.Clear();

            _idToPropertySet.Clear();
            _idToProperty.Clear();
            _idToPropertyMapper.Clear();
            _idToAcl.Clear();
            _idToPermission.Clear();
            _idToRole.Clear();
            _idToEntityMapper.Clear();
            _idToPermissionMapper.Clear();
            _idToPermissionMapperEntry.Clear();

            // A new report object replaces the old one, so any holder of the previous report keeps
            // its entries.
            _failedItemsER = new ExecutionReport();
        }

        protected void ModifyPropertyChoices(InfoItemProperty property)
        {
            // Shorthand that deletes the old choices and then writes the current ones.
            ModifyPropertyChoices(property, false);
        }

        /// <summary>
        /// Rewrites the stored choices of a property: it deletes every choice row for property.Id
        /// and then, unless onlyDelete is set, inserts one row per entry of ListValues. It does
        /// nothing when choice storage is not configured.
        /// </summary>
        protected void ModifyPropertyChoices(InfoItemProperty property, Boolean onlyDelete)
        {
            if (!_propertyChoiceSet)
            {
                return;
            }
    
            string commandKey = "DeleteChiceCommand" + _infoStore.Title;
            IDbCommand dataCommand = DbBoundary.TryGetDataCommand(commandKey);
            if (dataCommand == null)
            {
                string deleteCommand = String.Format("DELETE FROM {0} WHERE {1} = @id",
                    _propertyChoiceTable, _propertyChoicePropertyIdColumn);

                dataCommand = DbBoundary.CreateDataCommand(deleteCommand);
                dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyChoicePropertyIdColumn, "@id"));
                DbBoundary.AddCommandToCache(commandKey, dataCommand);
            }

            DbBoundary.SetDataParameterValue(dataCommand, "@id", property.Id);
            // The delete always runs first and is not guarded, so a failure here propagates. A
            // property with null or empty ListValues ends up with no choice rows.
            dataCommand.ExecuteNonQuery();

            // With onlyDelete true, or with no choices, the method stops right after the delete.
            if ((property.ListValues == null || property.ListValues.Count == 0) || onlyDelete)
            {
                return;
            }

            commandKey = "InsertChoiceCommand" + _infoStore.Title;
            dataCommand = DbBoundary.TryGetDataCommand(commandKey);
            if (dataCommand == null)
            {
                string insertCommand = string.Format("INSERT INTO {0} ({1}, {2}) VALUES ( @id, @choice )",
                    _propertyChoiceTable, _propertyChoicePropertyIdColumn, _propertyChoiceValueColumn);

                dataCommand = DbBoundary.CreateDataCommand(insertCommand);
                dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyChoicePropertyIdColumn, "@id"));
                dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertyChoiceValueColumn, "@choice"));
                DbBoundary.AddCommandToCache(commandKey, dataCommand);
            }

            // Each choice is inserted on its own. A failing insert is reported with the property's
            // display name, name and the choice, and the remaining choices are still written.
            // Duplicate strings are each inserted; if the table rejects one, it is reported like
            // any other failure.
            foreach (string choice in property.ListValues)
            {
                try
                {
                    DbBoundary.SetDataParameterValue(dataCommand, "@id", property.Id);
                    DbBoundary.SetDataParameterValue(dataCommand, "@choice", choice);
                    dataCommand.ExecuteNonQuery();
                }
                catch (Exception exception)
                {
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, 
                        "Failed updating property '{0}' ({1}) choice '{2}'", property.DisplayName, property.Name, choice);

                    Log.WriteLine(LogLevel.Error, LogName, "ModifyPropertyChoices: Failed saving property '{0}' ({1}) choice '{2}' to DB",
                        property.DisplayName, property.Name, choice, exception);
                }
            }
        }

        /// <summary>
        /// Empty hook: the base does nothing after a save, and updateStatusBar matters only to
        /// overrides.
        /// </summary>
        protected virtual void OnAfterSave(bool updateStatusBar)
        {
        }

        #region Events

        /// <summary>
        /// Records a new set as Add and records each property it contains as Add through
        /// AddProperty. Adding a set that is already tracked in any state, even Remove, throws, so
        /// a set removed and then added again is not merged.
        /// </summary>
        protected void OnPropertySetAdded(object sender, InfoItemPropertySetEventArgs e)
        {
            if (_infoStore.IsLoading)
            {
                // We ignore events during loading.
                return;
            }

            if (_modifiedPropertySets.ContainsKey(e.PropertySet))
            {
                // something wrong
                throw new DEUnexpectedException();
            }

            _modifiedPropertySets.Add(e.PropertySet, ModificationType.Add);

            // If a contained property is already tracked, AddProperty throws after the set and any
            // earlier properties have already been recorded.
            foreach (InfoItemProperty property in e.PropertySet)
            {
                AddProperty(property);
            }
        }

        /// <summary>
        /// Marks an untracked set as Modify. A set already tracked as Add, Modify or Remove keeps
        /// that state, so an added set stays an insert rather than becoming an update. Any other
        /// state throws.
        /// </summary>
        protected void OnPropertySetModified(object sender, InfoItemPropertySetEventArgs e)
        {
            if (_infoStore.IsLoading)
            {
                // We ignore events during loading.
                return;
            }

            ModificationType state;
            if (!_modifiedPropertySets.TryGetValue(e.PropertySet, out state))
            {
                _modifiedPropertySets.Add(e.PropertySet, ModificationType.Modify);
                return;
            }

            if ((state != ModificationType.Add) &&
                (state != ModificationType.Modify) &&
                (state != ModificationType.Remove))
            {
                // something wrong
                throw new DEUnexpectedException();
            }
        }

        /// <summary>
        /// State changes on removal: an untracked set becomes Remove; an Add entry is dropped
        /// entirely, so neither an insert nor a delete is recorded; Modify becomes Remove; Remove
        /// stays as it is. Any other state throws.
        /// </summary>
        protected void OnPropertySetRemoved(object sender, InfoItemPropertySetEventArgs e)
        {
            if (_infoStore.IsLoading)
            {
                // We ignore events during loading.
                return;
            }

            ModificationType state;
            if (!_modifiedPropertySets.TryGetValue(e.PropertySet, out state))
            {
                _modifiedPropertySets.Add(e.PropertySet, ModificationType.Remove);
                return;
            }

            if (state == ModificationType.Add)
            {
                _modifiedPropertySets.Remove(e.PropertySet);
                return;
            }

            if (state == ModificationType.Modify)
            {
                _modifiedPropertySets[e.PropertySet] = ModificationType.Remove;
                return;
            }

            if (state != ModificationType.Remove)
            {
                // something wrong
                throw new DEUnexpectedException();
            }
        }

        /// <summary>
        /// Shared by OnPropertyAdded and OnPropertySetAdded. It rejects a property already tracked
        /// in any state, and it checks IsLoading itself because OnPropertyAdded does not.
        /// </summary>
        private void AddProperty(InfoItemProperty prop)
        {
            if (_infoStore.IsLoading)
            {
                // We ignore events during loading.
                return;
            }

            if (_modifiedProperties.ContainsKey(prop))
            {
                // something wrong
                throw new DEUnexpectedException();
            }

            _modifiedProperties.Add(prop, ModificationType.Add);
        }

        protected void OnPropertyAdded(object sender, InfoItemPropertyEventArgs e)
        {
            AddProperty(e.Property);
        }

        /// <summary>
        /// Marks an untracked property as Modify and leaves Add or Modify unchanged. Unlike the set
        /// handler, it throws for a property already tracked as Remove.
        /// </summary>
        protected void OnPropertyModified(object sender, InfoItemPropertyEventArgs e)
        {
            if (_infoStore.IsLoading)
            {
                // We ignore events during loading.
                return;
            }

            ModificationType state;
            if (!_modifiedProperties.TryGetValue(e.Property, out state))
            {
                _modifiedProperties.Add(e.Property, ModificationType.Modify);
                return;
            }

            if ((state != ModificationType.Add) &&
                (state != ModificationType.Modify))
            {
                // something wrong
                throw new DEUnexpectedException();
            }
        }

        /// <summary>
        /// Uses the same state changes as OnPropertySetRemoved, except that removing a property
        /// already tracked as Remove throws instead of being ignored.
        /// </summary>
        protected void OnPropertyRemoved(object sender, InfoItemPropertyEventArgs e)
        {
            if (_infoStore.IsLoading)
            {
                // We ignore events during loading.
                return;
            }

            ModificationType state;
            if (!_modifiedProperties.TryGetValue(e.Property, out state))
            {
                _modifiedProperties.Add(e.Property, ModificationType.Remove);
                return;
            }

            if (state == ModificationType.Add)
            {
                _modifiedProperties.Remove(e.Property);
                return;
            }

            if (state == ModificationType.Modify)
            {
                _modifiedProperties[e.Property] = ModificationType.Remove;
                return;
            }

            // something wrong
            throw new DEUnexpectedException();
        }

        /// <summary>
        /// An item tracked as Remove and added again becomes Modify, so it is kept as one change
        /// instead of a delete plus an insert. Any other existing state throws. A new item is also
        /// appended to _modifiedItemsOrdered, which keeps the order in which items were first
        /// tracked.
        /// </summary>
        protected void OnItemAdded(object sender, InfoItemModifiedEventArgs e)
        {
            if (_infoStore.IsLoading)
            {
                // We ignore events during loading.
                return;
            }

            ModificationType state;
            if (_modifiedItems.TryGetValue(e.Item, out state))
            {
                if (state == ModificationType.Remove)
                {
                    _modifiedItems[e.Item] = ModificationType.Modify;
                    return;
                }

                // something wrong
                throw new DEUnexpectedException();
            }

            // Both collections are changed under the lock on _modifiedItemsOrdered, so the
            // dictionary and the ordered list change together.
            lock (_modifiedItemsOrdered)
            {
                _modifiedItems.Add(e.Item, ModificationType.Add);
                _modifiedItemsOrdered.Add(e.Item);
            }
        }

        /// <summary>
        /// Ignores changes while the store loads or while the item is initializing. It also ignores
        /// a change whose only modified property is Children or DummyModifiedPropertyForGui on a
        /// composite item, or DeployTargets on any item. For example, a change listing just
        /// "Children" on a CompositeInfoItem is dropped, while one listing "Children" and "Name" is
        /// tracked.
        /// </summary>
        protected void OnItemModified(object sender, InfoItemModifiedEventArgs e)
        {
            if (_infoStore.IsLoading)
            {
                return;
            }

            if (e.Item.Initializing)
            {
                return;
            }

            if (e.Item is CompositeInfoItem)
            {
                if (e.ModifiedProperties != null && e.ModifiedProperties.Count == 1)
                {
                    if (e.ModifiedProperties[0] == "Children" ||
                        e.ModifiedProperties[0] == "DummyModifiedPropertyForGui"
                        )
                    {
                        return;
                    }
                }
            }

            if (e.ModifiedProperties != null && e.ModifiedProperties.Count == 1 && e.ModifiedProperties[0] == "DeployTargets")
            {
                return;
            }

            ModificationType state;
            if (!_modifiedItems.TryGetValue(e.Item, out state))
            {
                // An untracked item is recorded only when the event names at least one changed
                // property; a null or empty list records nothing.
                if (e.ModifiedProperties != null && e.ModifiedProperties.Count > 0)
                {
                    lock (_modifiedItemsOrdered)
                    {
                        _modifiedItemsOrdered.Add(e.Item);
                        _modifiedItems.Add(e.Item, ModificationType.Modify);
                    }
                }
                return;
            }

            // An item already tracked as Add or Modify keeps its state; a Remove entry throws.
            if ((state != ModificationType.Add) &&
                (state != ModificationType.Modify))
            {
                // something wrong
                throw new DEUnexpectedException();
            }
        }

        /// <summary>
        /// An untracked item is recorded as Remove and appended to the ordered list. Items already
        /// tracked are handled by state below; they are not appended to the list again, because it
        /// already holds them.
        /// </summary>
        protected void OnItemRemoved(object sender, InfoItemModifiedEventArgs e)
        {
            if (_infoStore.IsLoading)
            {
                // We ignore events during loading.
                return;
            }

            ModificationType state;
            if (!_modifiedItems.TryGetValue(e.Item, out state))
            {
                lock (_modifiedItemsOrdered)
                {
                    _modifiedItems.Add(e.Item, ModificationType.Remove);
                    _modifiedItemsOrdered.Add(e.Item);
                }
                return;
            }

            // Removing an item that was added and not yet saved drops it, together with its
            // versions, from both collections, unless ExecuteDeleteBeforeCommit is set. In that
            // case it is kept as Remove so that a delete is still sent. An item only marked deleted
            // (still among its parent's children) stays Add: it is saved marked deleted, so that its
            // planned delete finds it when the project is opened again.
            if (state == ModificationType.Add && !e.Item.ExecuteDeleteBeforeCommit)
            {
                // This check needs a parent. An Add item with no parent, or one its parent's
                // children no longer hold, always takes the drop path below.
                if (e.Item.Parent != null && e.Item.Parent.Children.ContainsVersions(e.Item))
                    return;
                lock (_modifiedItemsOrdered)
                {
                    // The versions are dropped first, each from both collections, and then the
                    // item itself. Remove on a missing entry just returns false, so versions that
                    // were never tracked need no check.
                    if (e.Item.Versions != null)
                    {
                        foreach (InfoItem version in e.Item.Versions)
                        {
                            _modifiedItems.Remove(version);
                            _modifiedItemsOrdered.Remove(version);
                        }
                    }

                    _modifiedItems.Remove(e.Item);
                    _modifiedItemsOrdered.Remove(e.Item);
                }
                return;
            }

            // Modify and Remove both become Remove. An Add item with ExecuteDeleteBeforeCommit
            // skips the branch above and is turned into Remove here.
            if (state == ModificationType.Modify || state == ModificationType.Remove
                || e.Item.ExecuteDeleteBeforeCommit)
            {
                _modifiedItems[e.Item] = ModificationType.Remove;
                return;
            }
        }

        /// <summary>
        /// Updates one property-set row by id with the name, the description and four flags. When
        /// the extra-data column is configured, it also writes the set's extra data, serialized to
        /// XML and stored as UTF-8 bytes. A null set throws, and a set with Id 0 is skipped without
        /// any database access.
        /// </summary>
        protected virtual void ModifyPropertySet(InfoItemPropertySet propertySet)
        {
            if (propertySet == null)
            {
                throw new ArgumentNullException("propertySet");
            }

            if (propertySet.Id == 0)
            {
                return;
            }

            // values holds the parameter values by position: 0 name, 1 description, 2 read-only, 3
            // composite, 4 default, 5 hidden, and 6 extra data when that column exists.
            ArrayList values = new ArrayList(new object[] {
                propertySet.Name,
                propertySet.Description,
                propertySet.ReadOnly,
                propertySet.CompositeItemsPropertySet,
                propertySet.Default,
                propertySet.IsHidden});

            if (_propertySetExtraDataColumn != null)
            {
                values.Add(Encoding.UTF8.GetBytes(Utils.SerializeToXml(new InfoItemPropertySetExtraData(propertySet))));
            }

            // Separate cache keys keep the two statement forms apart; a command cached under one
            // key would have the wrong parameter list for the other case.
            string withExtraDataCommandKey = "UpdatePropertySetWithExtraDataCommand" + _infoStore.Title;
            string commandKey = "UpdatePropertySetCommand" + _infoStore.Title;

            IDbCommand dataCommand;
            if (_propertySetExtraDataColumn != null)
            {
                dataCommand = DbBoundary.TryGetDataCommand(withExtraDataCommandKey);
                if (dataCommand == null)
                {
                    // The extra-data form of the statement sets the same columns as the plain form
                    // below, and also the extra-data column.
                    string updateCommand = String.Format("UPDATE {0} SET {1} = @name, {2} = @description, {3} = @readOnly, {4} = @compositePropertySet, {5} = @setDefault, {6} = @isHidden, {7} = @extraData WHERE {8} = @id",
                        _propertySetsTable, _propertySetNameColumn, _propertySetDescriptionColumn, _propertySetReadonlyColumn, _propertySetCompositeColumn, _propertySetDefaultColumn, _propertySetIsHiddenColumn, _propertySetExtraDataColumn, _propertySetIdColumn);

                    dataCommand = DbBoundary.CreateDataCommand(updateCommand);
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetNameColumn, "@name"));
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetDescriptionColumn, "@description"));
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetReadonlyColumn, "@readOnly"));
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetCompositeColumn, "@compositePropertySet"));
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetDefaultColumn, "@setDefault"));
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetIsHiddenColumn, "@isHidden"));
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetIdColumn, "@id"));
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetExtraDataColumn, "@extraData"));

                    DbBoundary.AddCommandToCache(withExtraDataCommandKey, dataCommand);
                }

                DbBoundary.SetDataParameterValue(dataCommand, "@name", values[0]);
                DbBoundary.SetDataParameterValue(dataCommand, "@description", values[1]);
            }
            else
            {
                dataCommand = DbBoundary.TryGetDataCommand(commandKey);
                if (dataCommand == null)
                {
                    string updateCommand = string.Format(
                        "UPDATE {0} SET {1} = @name, {2} = @description, {3} = @readOnly, {4} = @compositePropertySet, " +
                        "{5} = @setDefault, {6} = @isHidden WHERE {7} = @id",
                        _propertySetsTable, _propertySetNameColumn, _propertySetDescriptionColumn, _propertySetReadonlyColumn,
                        _propertySetCompositeColumn, _propertySetDefaultColumn, _propertySetIsHiddenColumn, _propertySetIdColumn);

                    dataCommand = DbBoundary.CreateDataCommand(updateCommand);
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetNameColumn, "@name"));
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetDescriptionColumn, "@description"));
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetReadonlyColumn, "@readOnly"));
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetCompositeColumn, "@compositePropertySet"));
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetDefaultColumn, "@setDefault"));
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetIsHiddenColumn, "@isHidden"));
                    dataCommand.Parameters.Add(
                        DbBoundary.CreateDataParameter(_propertySetIdColumn, "@id"));

                    DbBoundary.AddCommandToCache(commandKey, dataCommand);
                }

                DbBoundary.SetDataParameterValue(dataCommand, "@name", values[0]);
                DbBoundary.SetDataParameterValue(dataCommand, "@description", values[1]);
            }

            DbBoundary.SetDataParameterValue(dataCommand, "@readOnly", values[2]);
            DbBoundary.SetDataParameterValue(dataCommand, "@compositePropertySet", values[3]);
            DbBoundary.SetDataParameterValue(dataCommand, "@setDefault", values[4]);
            DbBoundary.SetDataParameterValue(dataCommand, "@isHidden", values[5]);
            DbBoundary.SetDataParameterValue(dataCommand, "@id", propertySet.Id);
            // Only the extra-data command has an @extraData parameter, and values[6] is added
            // under the same condition, so index 6 is read only when it exists.
            if (dataCommand.Parameters.Contains("@extraData"))
            {
                DbBoundary.SetDataParameterValue(dataCommand, "@extraData", values[6]);
            }
            dataCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Gets the property set extra data as XML, or null when the property set has no display name property.
        /// </summary>
        /// <param name="propertySet">The property set.</param>
        /// <returns>The extra data XML, or null.</returns>
        protected static string GetPropertySetExtraDataValue(InfoItemPropertySet propertySet)
        {
            // Builds a one-element XML fragment; for a display name property named Title it
            // returns <propertySetExtraData><displayNameProperty
            // Name="Title"/></propertySetExtraData>. The element is never appended to the
            // document, but OuterXml still serializes it, escaping the name.
            if (propertySet.DisplayNameProperty != null)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement extraDataNode = doc.CreateElement("propertySetExtraData");

                XmlElement displayNamePropertyNode = doc.CreateElement("displayNameProperty");
                displayNamePropertyNode.SetAttribute("Name", propertySet.DisplayNameProperty.Name);

                extraDataNode.AppendChild(displayNamePropertyNode);
                return extraDataNode.OuterXml;
            }
            return null;
        }

        /// <summary>
        /// Removes each property of the set through RemoveProperty, then deletes the set's row and
        /// drops the set from _idToPropertySet. The loop runs over the result of CloneCollection
        /// rather than over the set itself, and properties are removed before the set row is
        /// deleted.
        /// </summary>
        protected virtual void RemovePropertySet(InfoItemPropertySet propertySet)
        {
            foreach (InfoItemProperty property in CloneCollection(propertySet))
            {
                RemoveProperty(property);
            }

            string commandKey = "DeletePropertySetCommand" + _infoStore.Title;
            IDbCommand dataCommand = DbBoundary.TryGetDataCommand(commandKey);
            if (dataCommand == null)
            {
                string deleteCommand = String.Format("DELETE FROM {0} WHERE {1} = @id",
                    _propertySetsTable, _propertySetIdColumn);

                dataCommand = DbBoundary.CreateDataCommand(deleteCommand);
                dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_propertySetIdColumn, "@id"));
                DbBoundary.AddCommandToCache(commandKey, dataCommand);
            }

            DbBoundary.SetDataParameterValue(dataCommand, "@id", propertySet.Id);
            dataCommand.ExecuteNonQuery();

            // The id lookup entry is removed only after the delete succeeds; a failing delete
            // leaves it in place.
            _idToPropertySet.Remove(propertySet.Id);
        }
        #endregion Events
    }
}
