/*
 * Loads an info store's data from its project database and writes pending changes back to it. Load
 * runs its stages in a fixed order, checking for a stop request between them, and marks the store
 * saved when it finishes. Update wraps either a full clear of the security tables or UpdateItems
 * in one database transaction. UpdateItems runs each save stage in its own try/catch and collects
 * failures in _failedItemsER, which Update shows as an execution report and then resets. The
 * pending-change collections are shared by HasUnsavedModifications, CalculateSaveSize and the save
 * stages, and _modifiedAcls is read and emptied only under its own lock; step and position carry
 * progress between UpdateItems and the stages it calls.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.Common.Security;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic.MessageBoxes;
using System.Threading;
using System.Linq;
using Talnelio.Common.ExecutionReport;

namespace  Talnelio.DE2.DataAccess
{
	/// <summary>
	/// This class load information from source database to InfoStore object.
	/// </summary>
    public abstract partial class InfoStoreDbHandler : IDisposable
    {

        #region Private Functions
        //Unregister from all events
        private void UnRegisterFromInfoStoreSecurityEvents(InfoStoreSecurity oldSecurity)
        {
            // Detaches this handler from every security event of the given object, so a security
            // object that is being replaced stops calling into this handler; a null argument does
            // nothing.
            InfoStoreSecurity infoStoreSecurity = oldSecurity;
            if (infoStoreSecurity != null)
            {
                infoStoreSecurity.EntityAdded -= OnEntityAdded;
                infoStoreSecurity.EntityRemoved -= OnEntityRemoved;
                infoStoreSecurity.EntityModified -= OnEntityModified;
                infoStoreSecurity.AccessControlListAdded -= OnAccessControlListAdded;
                infoStoreSecurity.AccessControlListModified -= OnAccessControlListModified;
                infoStoreSecurity.AccessControlListRemoved -= OnAccessControlListRemoved;
                // The entry-added and entry-removed events both use
                // OnAccessControlListEntryModified, so that one handler is removed from each of
                // them.
                infoStoreSecurity.AccessControlListEntryAdded -= OnAccessControlListEntryModified;
                infoStoreSecurity.AccessControlListEntryRemoved -= OnAccessControlListEntryModified;
                infoStoreSecurity.SecurityPermissionAdded -= OnSecurityPermissionAdded;
                infoStoreSecurity.SecurityPermissionModified -= OnSecurityPermissionModified;
                infoStoreSecurity.SecurityPermissionRemoved -= OnSecurityPermissionRemoved;
                infoStoreSecurity.SecurityRoleAdded -= OnSecurityRoleAdded;
                infoStoreSecurity.SecurityRoleModified -= OnSecurityRoleModified;
                infoStoreSecurity.SecurityRoleRemoved -= OnSecurityRoleRemoved;
                infoStoreSecurity.ItemEntitiesAdded -= OnItemEntitiesAdded;
                infoStoreSecurity.ItemEntitiesModified -= OnItemEntitiesModified;
                infoStoreSecurity.ItemEntitiesRemoved -= OnItemEntitiesRemoved;
                infoStoreSecurity.ItemSecurityRoleAdded -= OnItemSecurityRoleAdded;
                infoStoreSecurity.ItemSecurityRoleModified -= OnItemSecurityRoleModified;
                infoStoreSecurity.ItemSecurityRoleRemoved -= OnItemSecurityRoleRemoved;
                infoStoreSecurity.SecurityEntityMappingAdded -= OnSecurityEntityMappingAdded;
                infoStoreSecurity.SecurityEntityMappingModified -= OnSecurityEntityMappingModified;
                infoStoreSecurity.SecurityEntityMappingRemoved -= OnSecurityEntityMappingRemoved;
                infoStoreSecurity.SecurityEntityPairAdded -= OnSecurityEntityPairAdded;
                infoStoreSecurity.SecurityEntityPairRemoved -= OnSecurityEntityPairRemoved;
                infoStoreSecurity.PermissionMappingAdded -= OnPermissionMappingAdded;
                infoStoreSecurity.PermissionMappingModified -= OnPermissionMappingModified;
                infoStoreSecurity.PermissionMappingRemoved -= OnPermissionMappingRemoved;
                infoStoreSecurity.PermissionMappingEntryAdded -= OnPermissionMappingEntryAdded;
                infoStoreSecurity.PermissionMappingEntryRemoved -= OnPermissionMappingEntryRemoved;
            }
        }

        private void ClearSecurityTablesAndCache()
        {
            // Holds the eight security tables whose rows are deleted; a table field that is null
            // is skipped rather than treated as an error.
            DbSchemaTable[] dbTables = new DbSchemaTable[] 
            { 
                _trustedDomainsUsersTable, _aclTable, _trustedDomainsGroupTable, _permissionTable, 
                _entityMappingTable, _entityMappingPairTable, _permissionMappingTable, _permissionMappingEntryTable 
            };

            foreach (DbSchemaTable table in dbTables)
            {
                // Each delete has its own try, so a failure on one table is logged and the
                // remaining tables are still cleared.
                try
                {
                    if (table != null)
                    {
                        // The table is put into the statement through string.Format, so the text
                        // comes from the table object's ToString.
                        string deleteSQL = string.Format("DELETE FROM {0}", table);

                        using (IDbCommand dbCommand = DbBoundary.CreateDataCommand(deleteSQL))
                        {
                            dbCommand.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.ERR, LogName, "ClearSecurityTablesAndCache: Failed clearing DB", ex);
                }
            }

            // The in-memory caches are emptied even when some deletes failed, so memory and
            // database can differ after a partial failure that was only logged.
            ClearSecurityCache();

            // Resetting the flag makes the next Update write pending changes through UpdateItems
            // instead of clearing again.
            _clearDb = false;
        }

        private void ClearSecurityCache()
        {
            // Empties every pending-change collection and every id lookup map; only _modifiedAcls
            // is cleared under its lock, matching how UpdateACLs, CalculateSaveSize and
            // HasUnsavedModifications read it.
            _modifiedEntities.Clear();
            lock (_modifiedAcls)
            {
                _modifiedAcls.Clear();
            }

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

            // The id maps are emptied too, so CalculateSaveSize afterwards counts from the store's
            // full contents instead of from the modified collections.
            _groups.Clear();
            _idToAcl.Clear();
            _idToPermission.Clear();
            _idToRole.Clear();
            _idToEntityMapper.Clear();
            _idToPermissionMapper.Clear();
            _idToPermissionMapperEntry.Clear();
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// Gets the corresponding <see cref="DbBoundary"/> object associated with this object.
        /// </summary>
        /// <value>The corresponding <see cref="DbBoundary"/> object associated with this object.</value>
        protected DbBoundary DbBoundary => _infoStore.InfoProject?.DbBoundary;

        /// <summary>
        /// Load items from database when loading infostore.
        /// </summary>
        public void Load()
        {
            // The thread's command is read once; each stop check below uses it only when it exists
            // and shows a progress indicator, otherwise loading runs through every stage.
            Command command = CommandManager.ThreadCommand;

            // Reset at the start of each load so counting starts again from zero.
            _numDone = 0;

            // Every return path below calls EndLoading, so StartLoading is always paired with it.
            _infoStore.StartLoading();

            // Property sets are read and created before ConcreteLoad loads the rest of the store.
            LoadPropertySets();

            // On a stop request loading ends early and SetIsSavedToDb is never reached, so a
            // stopped load does not mark the store as saved.
            if (command != null && command.RequiresProgressStatusIndicator && command.CurrentSubIndicator.StopSignaled)
            {
                _infoStore.EndLoading();
                return;
            }

            _infoStore.CreatePropertySets();

            if (command != null && command.RequiresProgressStatusIndicator && command.CurrentSubIndicator.StopSignaled)
            {
                _infoStore.EndLoading();
                return;
            }

            ConcreteLoad();

            if (command != null && command.RequiresProgressStatusIndicator && command.CurrentSubIndicator.StopSignaled)
            {
                _infoStore.EndLoading();
                return;
            }

            // Property mappers are loaded only when a mapper table is configured, the same
            // condition UpdateItems and CalculateSaveSize use.
            if (_propertyMappersTable != null)
            {
                LoadPropertyMappers();
            }

            if (command != null && command.RequiresProgressStatusIndicator && command.CurrentSubIndicator.StopSignaled)
            {
                _infoStore.EndLoading();
                return;
            }

            // Commands are loaded only for a store that allows modifications and has a command
            // mapping, the same condition the save uses when writing them.
            if (_infoStore.AllowsModifications)
            {
                if (_commandDbMappingSet)
                {
                    // Removing the handler around LoadCommands keeps any CommandExecuted raised
                    // while commands are read from reaching OnCommandExectued; it is added back so
                    // later commands are handled again.
                    _infoStore.CommandExecuted -= OnCommandExectued;
                    LoadCommands();
                    _infoStore.CommandExecuted += OnCommandExectued;
                }
            }

            if (command != null && command.RequiresProgressStatusIndicator && command.CurrentSubIndicator.StopSignaled)
            {
                _infoStore.EndLoading();
                return;
            }

            if (_valueMappingSet)
            {
                // The user value mapping is read under id 0, the same id SaveValueMapping writes
                // it with in UpdateItems.
                LoadValueMapping(PropertyType.User, 0);
            }

            _infoStore.EndLoading();
            // Marking the store saved after a full load lets Update return at once until something
            // is modified.
            _infoStore.SetIsSavedToDb(true);

            // As on save, the report is shown where there is a window (a commit without one loads too).
            if (_failedItemsER.Count > 0 && _infoStore.InfoProject.VisualContainer != null)
            {
                // The report form is queued as a pending main-thread command instead of being
                // shown here, and it uses the current form as owner and icon source.
                CommandManager.AddMainThreadPendingCommands(new ShowExecutionReportFormCommand(_infoStore.InfoProject.VisualContainer.CurrentForm, _failedItemsER, "Warning", _failedItemsER.Count + " items were not loaded from database.", _infoStore.InfoProject.VisualContainer.CurrentForm.Icon, true));
            }
        }

        #endregion

        #region Public Functions
        /// <summary>
        /// Gets a value indicating whether this InfoStore has got any unsaved modifications.
        /// </summary>
        /// <value><c>true</c> if this InfoStore has got any unsaved modifications, otherwise <c>false</c>.</value>
        public virtual bool HasUnsavedModifications
        {
            get
            {
                // The lock guards _modifiedAcls, which UpdateACLs empties. The other collections are
                // read without a lock.
                lock (_modifiedAcls)
                {
                    // True when any pending-change collection has entries; _groups and the id maps
                    // are not checked, so they alone never make the store count as modified.
                    return _modifiedItems.Count > 0 || _modifiedProperties.Count > 0 || _modifiedPropertySets.Count > 0 || _modifiedMappers.Count > 0 || _newExecutedCommands.Count > 0 || _modifiedCommands.Count > 0 || _deletedCommands.Count > 0 || _modifiedEntities.Count > 0 || _modifiedEntitiesMappings.Count > 0 || _modifiedEntitiesMappingPairs.Count > 0 || _modifiedAcls.Count > 0 || _addedItemEntities.Count > 0 || _modifiedItemEntities.Count > 0 || _removedItemEntities.Count > 0 || _modifiedRoles.Count > 0 || _modifiedPermissions.Count > 0 || _modifiedPermissionMappings.Count > 0 || _modifiedPermissionMappingEntry.Count > 0 || _addedItemRoles.Count > 0 || _modifiedItemRoles.Count > 0 || _removedItemRoles.Count > 0;
                }
            }
        }
		/// <summary>
		/// Marks an <see cref="InfoItem"/> as deleted.
		/// </summary>
		/// <param name="item">The item to be marked as deleted.</param>
		protected void MarkItemAsDeleted(InfoItem item)
		{
            // Passes straight to the store, so subclasses mark deletions without reaching
            // _infoStore directly.
            _infoStore.MarkItemAsDeleted(item);
		}

		/// <summary>
		/// Gets the number of records to load from this infostore.
		/// </summary>
		/// <returns></returns>
		protected internal virtual int GetLoadSize()
		{
			try
			{
				// Only these five tables count towards the load size; a null entry adds nothing.
				DbSchemaTable[] dbTables = new DbSchemaTable[] { _propertiesTable, _propertySetsTable, _permissionTable, _trustedDomainsGroupTable, _trustedDomainsUsersTable };
		        int count = 0;

				foreach (DbSchemaTable t in dbTables)
				{
					if (t != null)
					{
						// The cache key includes both the table and the store title, so each store
						// keeps its own count command per table and later calls reuse it.
						string cacheKey = string.Format("SelectCount{0}Command{1}", t, _infoStore.Title);
                        var dbCommand = DbBoundary.TryGetDataCommand(cacheKey);
                        if (dbCommand == null)
                        {
                            string counterSQL = string.Format("SELECT COUNT(1) FROM {0}", t);

                            // A new command is created and cached only on the first call for a
                            // key; later calls run the cached one.
                            dbCommand = DbBoundary.CreateDataCommand(counterSQL);
                            DbBoundary.AddCommandToCache(cacheKey, dbCommand);
                        }
                        // The counts add up across tables, for example 120 property rows, 8
                        // property-set rows and 5 permission rows with two null tables give 133.
                        count += ConvertToInt(dbCommand.ExecuteScalar());
                    }
				}

                return count;
			}
			catch
			{
				// Any failure, including one on a later table after others were counted, returns
				// int.MaxValue instead of a partial sum.
				return int.MaxValue;
			}
		}

		/// <summary>
		/// Updates the InfoStore to the database.
		/// </summary>
		/// <param name="updateStatusBar">Denotes whether to update the command status indicator if currently active.</param>
		/// <param name="optimize">Optimize the commands before save.</param>
		public virtual void Update(bool updateStatusBar, bool optimize)
		{
			InfoStoreType type = _infoStore.InfoStoreType;
            // Nothing is written when the store is already saved, has no pending changes and no
            // clear is requested.
            if (_infoStore.IsSavedToDb && !HasUnsavedModifications && !_clearDb)
            {
				return;
            }

            // StartSaving is matched by EndSaving both on the success path and at the start of the
            // catch block.
            _infoStore.StartSaving();

            // The progress fractions in this method are 0.01, 0.05, 0.75, 0.8 and 0.999; the
            // stages in UpdateItems report their own progress between 0.05 and 0.75 through
            // _psiRange and position.
            if (updateStatusBar && (CommandManager.ThreadCommand != null && CommandManager.ThreadCommand.RequiresProgressStatusIndicator))
            {
                CommandManager.ThreadCommand.CurrentSubIndicator.Update(0.01, "Optimizing commands");
            }

            // Commands are optimized only when new commands exist and no clear is pending, since a
            // clear writes no commands.
            if (optimize && _clearDb == false && _newExecutedCommands.Count > 0)
            {
                Optimize();
            }

			try
			{
                if (updateStatusBar && (CommandManager.ThreadCommand != null && CommandManager.ThreadCommand.RequiresProgressStatusIndicator))
                {
                    CommandManager.ThreadCommand.CurrentSubIndicator.Update(0.05, "Updating items");
                }

                // While committing, the existing connection is only verified and is left open
                // afterwards; an ordinary save renews it here and closes it after the commit.
                if (_infoStore.IsCommitting == true)
                {
                    if (DbBoundary != null)
                    {
                        DbBoundary.VerifyConnection();
                    }
                }
                else
                {
                    if (DbBoundary != null)
                    {
                        DbBoundary.RenewConnection();
                    }
                }

                if (DbBoundary != null)
                {
                    // Everything up to CommitTransaction runs in one transaction, but UpdateItems
                    // catches failures per stage, so only exceptions that escape it, such as from
                    // ClearDb, OnAfterSave or the commit itself, lead to a rollback.
                    DbBoundary.BeginTransaction();
                }
                // A requested clear replaces the normal write: in that save no pending items are
                // written.
                if (_clearDb)
                {
                    ClearDb();
                }
                else
                {
                    UpdateItems(updateStatusBar);
                }

                if (updateStatusBar && (CommandManager.ThreadCommand != null && CommandManager.ThreadCommand.RequiresProgressStatusIndicator))
                {
                    CommandManager.ThreadCommand.CurrentSubIndicator.Update(0.75, "Committing first stage changes");
                }

                if (DbBoundary != null)
                {
                    DbBoundary.CommitTransaction();
                }

                if (_infoStore.IsCommitting == false)
                {
                    if (DbBoundary != null)
                    {
                        DbBoundary.CloseConnection();
                    }
                }
            }
            catch (Exception ex)
            {
                _infoStore.EndSaving();

                // These exception types are rethrown after EndSaving, without rolling back or
                // closing the connection.
                if (ex is ThreadAbortException || ex is AccessViolationException || ex is SEHException)
                {
                    throw;
                }

                // All other failures roll back the whole transaction and close the connection
                // before being reported.
                if (DbBoundary != null)
                {
                    DbBoundary.RollbackTransaction();
                    DbBoundary.CloseConnection();
                }

                OleDbException oleDbEx = ex as OleDbException;
                if (oleDbEx != null)
                {
                    // When the message matches this text, ignoring case, a message box is shown
                    // and the method returns without marking the store saved or resetting the
                    // report.
                    if (string.Compare(oleDbEx.Message, "No enough space on disk.", true) == 0)
                    {
                        MessageBoxManager.Instance.Show(_infoStore.InfoProject.VisualContainer.CurrentForm, "Save.NotEnoughSpace");
                        return;
                    }
                }
               
                // Every other failure is rethrown wrapped, with the original exception as the
                // inner one.
                throw new Exception("Failed updating project database", ex);
            }

            if (updateStatusBar && (CommandManager.ThreadCommand != null && CommandManager.ThreadCommand.RequiresProgressStatusIndicator))
            {
                CommandManager.ThreadCommand.CurrentSubIndicator.Update(0.8, "Completing save");
            }

            _infoStore.EndSaving();

            if (updateStatusBar && (CommandManager.ThreadCommand != null && CommandManager.ThreadCommand.RequiresProgressStatusIndicator))
            {
                CommandManager.ThreadCommand.CurrentSubIndicator.Update(0.999, "Save complete");
            }

            // Reached only after the transaction committed, so a failed save leaves the store
            // marked unsaved.
            _infoStore.SetIsSavedToDb(true);
			
			// Load does not reset the report, so its entries stay here with those from UpdateItems
			// until this point; they are logged even when no window exists to show them.
			if (_failedItemsER.Count > 0)
			{
				if (_infoStore.InfoProject.VisualContainer != null)
				{
					CommandManager.AddMainThreadPendingCommands(new ShowExecutionReportFormCommand(_infoStore.InfoProject.VisualContainer.CurrentForm, _failedItemsER, "Warning", _failedItemsER.Count + " items were not loaded from database.", _infoStore.InfoProject.VisualContainer.CurrentForm.Icon, true));
				}

                Log.WriteLine(LogLevel.ERR, LogName, "Failed to load {0} items from the database", _failedItemsER.Count);
			}

			// A new report is started so the next save collects only its own failures; the
			// exception paths above never reach this line.
			_failedItemsER = new ExecutionReport();
        }

        #endregion

        #region Update Methods

        /// <summary>
        /// Updates the InfoStore items to the DB.
        /// </summary>
        /// <param name="updateStatusBar">Set to <c>true</c> to enable updating the command progress status bar.</param>
        protected void UpdateItems(bool updateStatusBar)
        {
            // The save size turns each written unit into an equal share of progress; for example a
            // size of 40 gives a step of 0.025, so after 10 units position is 0.25.
            int saveSize = CalculateSaveSize();
            step = 1.0 / (double)saveSize;
            position = 0;

            // Each stage runs in its own try, so a failure adds a report entry and is logged while
            // later stages still run and the transaction is not rolled back.
            try
            {
                UpdatePropertySets(updateStatusBar);
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating all property sets");
                Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed updating all PropertySets to DB", e);
            }

            try
            {
                UpdateProperties(updateStatusBar);
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating all properties");
                Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed updating all properties to DB", e);
			}

            // Value mappings are written only when configured and modified, and both parts are
            // counted by CalculateSaveSize under the same condition.
            if (_valueMappingSet && _valueMappingModified)
            {
                _progressStatusIndicator.Status = "Updating value mappings sets for " + _infoStore.Title;
                //Update users value mapping
                try
                {
                    PropertyValueMapping currentUserMapping = _infoStore.GetPropertyValueMapping(PropertyType.User);
                    // The user mapping is saved under id 0, matching the id Load reads it with.
                    SaveValueMapping(0, currentUserMapping, updateStatusBar);
                }
                catch (Exception e)
                {
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving users value mapping");
                    Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed saving users values mapping to DB", e);
                }

                //Updates value mappings
                try
                {
                    UpdateValueMappings(updateStatusBar);
                    // The modified flag is cleared only when all value mappings were saved, so a
                    // failure here leaves it set for the next save; a failure of the user mapping
                    // alone does not stop the clearing.
                    _valueMappingModified = false;
                }
                catch (Exception e)
                {
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving all value mappings");
                    Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed saving all value mappings to DB", e);
                }

                Log.WriteLine(LogLevel.FLOW, LogName, "End saving value mapping");
            }

            try
            {
                // Store-specific items are written after property sets, properties and value
                // mappings.
                UpdateItemsConcrete(updateStatusBar);
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating all items");
                Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed updating all items to DB", e.ToString());
			}

            try
            {
                UpdateEntities(updateStatusBar);
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating all security entities");
                Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed updating all entities to DB", e);
            }

            try
            {
                SaveGroupEntities(updateStatusBar);
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving all group entities");
                Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed saving all group entities to DB", e);
            }
            try
            {
                SaveItemSecurityEntityAdditionalData(updateStatusBar);
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving all items security entities' additional data");
                Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed saving item entities additional data to DB", e);
            }
            try
            {
                SaveItemSecurityRoleAdditionalData(updateStatusBar);
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving all items security roles' additional data");
                Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed saving item roles additional data to DB", e);
            }

            // OnAfterSave has no try of its own, so an exception from it skips the remaining
            // stages and reaches Update, which rolls the transaction back.
            OnAfterSave(updateStatusBar);

            try
            {
                // ACLs, entity mappings and permissions are written after OnAfterSave.
                UpdateACLs(updateStatusBar);
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating all Access Control Lists");
                Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed saving all access control lists to DB", e);
            }
            try
            {
                UpdateSecurityEntityMappings(updateStatusBar);
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating all security entities mappings");
                Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed updating all entities mappings to DB", e);
            }

            try
            {
                UpdatePermissions(updateStatusBar);
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating all permissions");
                Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed updating all permissions to DB", e);
            }

            try
            {
                // Both calls share one try, so a failure in the mappings skips writing the mapping
                // entries as well.
                UpdatePermissionMappings(updateStatusBar);
                UpdatePermissionMappingEntries(updateStatusBar);
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating all permissions mappings");
                Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed updating all permission mappings to DB", e);
            }

            // Save commands if infostore is modifiable and there is mapping.
            try
            {
                // Commands are handled in the order delete, save, update; a failure in one skips
                // those after it.
                if (_infoStore.AllowsModifications)
                {
                    if (_commandDbMappingSet)
                    {
                        _progressStatusIndicator.Status = "Updating commands for " + _infoStore.Title;
                        DeleteCommands(updateStatusBar);
                        SaveCommands(updateStatusBar);
                        UpdateCommands(updateStatusBar);
                    }
                }
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating all commands");
                Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed updating all commands to DB", e);
            }

            try
            {
                // Mappers are written only when a mapper table exists and some mapper changed.
                if (_propertyMappersTable != null)
                {
                    if (_modifiedMappers.Count > 0)
                    {
                        SavePropertyMappers(updateStatusBar);
                    }
                }
            }
            catch (Exception e)
            {
                _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating all properties mappings");
                Log.WriteLine(LogLevel.ERR, LogName, "UpdateItems: Failed updating all property mappings to DB", e);
            }
        }

        /// <summary>
        /// Calculates the save size according to what needs to be saved.
        /// </summary>
        /// <returns></returns>
        private int CalculateSaveSize()
        {
            // Counts the units the save stages report progress for; for each kind with an id map,
            // a filled map means only modified entries are counted and an empty map means the
            // store's full contents are counted.
            int size = 0;

            if (_idToPropertySet.Count > 0)
            {
                size += _modifiedPropertySets.Count;
            }
            else
            {
                // For example, with an empty property-set map and 3 sets of 5 properties each,
                // sets add 3 and, with an empty property map, properties add 15, giving 18.
                size += _infoStore.PropertySets.Count;
            }

            if (_idToProperty.Count > 0)
            {
                size += _modifiedProperties.Count;
            }
            else
            {
                size += _infoStore.PropertySets.AsParallel<InfoItemPropertySet>().Sum(propertySet => propertySet.Count);
            }

            if (_valueMappingSet)
            {
                if (_valueMappingModified)
                {
                    PropertyValueMapping userValueMap = _infoStore.GetPropertyValueMapping(PropertyType.User);

                    // The user mapping counts its entries plus one, and each mapped property adds
                    // its mapping's entries plus one; a 4-entry user mapping and properties with 2
                    // and 3 entries give 5 + 3 + 4 = 12.
                    size += userValueMap.Count + 1;

                    size += (from prop in _infoStore.GetMappedProperties().AsParallel().OfType<InfoItemProperty>().AsParallel()
                             let mapping = _infoStore.GetPropertyValueMapping(prop)
                             select mapping).AsParallel().Select(mapping => mapping.Count + 1).Sum();
                }
            }

            size += _modifiedItems.Count;

            size += _modifiedEntities.Count;

            size += _modifiedPermissionMappingEntry.Count;

            // Every group is counted, not only changed ones.
            size += _groups.Count;

            size += _addedItemEntities.Count;
            size += _modifiedItemEntities.Count;
            size += _removedItemEntities.Count;
            size += _modifiedItemRoles.Count;
            size += _addedItemRoles.Count;
            size += _removedItemRoles.Count;

            // _modifiedAcls is read under its lock, because it is emptied and changed from other
            // threads.
            lock (_modifiedAcls)
            {
                // Read under the lock because UpdateACLs empties this collection under the same
                // lock.
                size += _modifiedAcls.Count;
            }

            // Entity mappings are counted only when their mapping is set; when the id map is
            // empty, every mapping's entry count is summed.
            if (_entityMappingSet)
            {

                if (_idToEntityMapper.Count > 0)
                {
                    size += _modifiedEntitiesMappings.Count;
                }
                else
                {
                    size += _infoStore.InfoStoreSecurity.EntitiesMappings.Sum(t => t.Count);

                }
            }
            if (_idToPermission.Count > 0)
            {
                size += _modifiedPermissions.Count;
            }
            else
            {
                // When no permission ids are loaded, the count comes from the permissions
                // GetPermissionsToSave returns.
                IEnumerable<SecurityPermission> permissions = GetPermissionsToSave();
                size += permissions.Count();
            }

            if (_idToPermissionMapper.Count > 0)
            {
                size += _modifiedPermissionMappings.Count;
            }
            else
            {
                // Each permission mapping counts its entries plus one; mappings with 2 and 0
                // entries add 3 + 1 = 4.
                size += _infoStore.InfoStoreSecurity.PermissionMappings.Sum(t => (t.Count + 1));

            }

            // Save commands if infostore is modifiable and there is mapping.
            if (_infoStore.AllowsModifications && _commandDbMappingSet)
            {
                size += _deletedCommands.Count;
                size += _newExecutedCommands.Count;
                size += _modifiedCommands.Count;
            }

            if (_propertyMappersTable != null)
            {
                // Matches the condition under which UpdateItems calls SavePropertyMappers.
                if (_modifiedMappers.Count > 0)
                {
                    size += _modifiedMappers.Count;
                }
            }

            return size;
        }


        /// <summary>
        /// Updates the ACL that were changed in the InfoStore, to the DB.
        /// </summary>
        /// <param name="updateStatusBar">Set to <c>true</c> to enable updating the command progress status bar.</param>
        private void UpdateACLs(bool updateStatusBar)
        {
            Command command = CommandManager.ThreadCommand;

            _progressStatusIndicator.Status = "Updating ACLs for " + _infoStore.Title;
            // Holds the copy of the pending ACL changes that this call writes.
            Dictionary<AccessControlList, ModificationType> holdModifiedAcls;
            lock (_modifiedAcls)
            {
                // Copy and clear the dictionary under the lock (the dictionary itself, and so the
                // lock, stays the same), so event handlers can keep recording ACL changes while
                // this snapshot is written without holding the lock. Changes recorded after the
                // copy wait for the next save.
                holdModifiedAcls = new Dictionary<AccessControlList, ModificationType>(_modifiedAcls);
                _modifiedAcls.Clear();
            }

            // Iterates the copy, so changes recorded while writing do not alter this loop.
            foreach (KeyValuePair<AccessControlList, ModificationType> kvp in holdModifiedAcls)
            {
                AccessControlList acl = kvp.Key;
                ModificationType modType = kvp.Value;

                if (acl == null)
                {
                    continue;
                }

                // Progress is reported before the position advances, and the position moves only
                // when updateStatusBar is set.
                if ((command != null && command.RequiresProgressStatusIndicator) && updateStatusBar)
                {
                    command.CurrentSubIndicator.Update(_psiRange * position, "Updating ACLs for " + _infoStore.Title);
                }

                if (updateStatusBar)
                {
                    position += step;
                }

                try
                {
                    // The modification type chooses the write; any other value throws
                    // DEUnexpectedException, which the catch below records like a failed write.
                    if (modType == ModificationType.Add)
                    {
                        SaveAcl(acl);
                    }
                    else if (modType == ModificationType.Modify)
                    {
                        ModifyAcl(acl);
                    }
                    else if (modType == ModificationType.Remove)
                    {
                        RemoveAcl(acl);
                    }
                    else
                    {
                        throw new DEUnexpectedException();
                    }
                }
                catch (Exception e)
                {
                    // A failed ACL is recorded and the loop goes on with the next one; it is not
                    // put back into _modifiedAcls, so a later save does not retry it.
                    _failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed updating {0} Access Control List", modType.ToString().ToLower());
                    Log.WriteLine(LogLevel.ERR, LogName, "UpdateACLs: Failed updating {0} ACL (URL: {1}) to DB", modType.ToString(), acl.Owner, e);
                }
            }
        }
        #endregion

    }
}
