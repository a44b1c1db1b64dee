/*
 * Stores SharePoint security data for an info store in the project database. Languages are read
 * into the store, and the pending role and entity changes held in the added, modified and removed
 * dictionaries are written as inserts, updates and deletes. Each save method swaps its pending
 * dictionary for a new empty one before it loops, so entries queued during the pass wait for the
 * next save. Prepared SQL commands are cached in DbBoundary under a fixed name plus the store
 * title, built once and rebound with fresh parameter values for each row. Progress is reported
 * through the thread's command, and the shared position counter advances by step for each entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.SPS2003.DataAccess;
using Talnelio.DE2.SPS2003.Security;

namespace Talnelio.DE2.SPS2003
{
	public partial class SPS2003DbHandler : InfoStoreDbHandler, IItemContainer
	{
		#region Item Operations (private methods)

		/// <summary>
		/// Reads every row of the languages table and adds an SPS2003Language for each to the
		/// store, which must be an SPS2003InfoStore for the cast to work. A stop signal ends the
		/// load early, and languages already added stay in place.
		/// </summary>
		private void LoadLanguages()
		{
			_progressStatusIndicator.Status = "Loading languages for " + _infoStore.Title;

			// The cache key joins a fixed name with the store title, so stores with different
			// titles keep separate cached commands. The SQL is built and cached only when no
			// command exists under that key.
			string index = "SelectAllLanguagesCommand" + _infoStore.Title;
			IDbCommand dataCommand = DbBoundary.TryGetDataCommand(index);
			if (dataCommand == null)
			{
				string sql = string.Format("SELECT * FROM {0}", _languagesTable);
				dataCommand = DbBoundary.CreateDataCommand(sql);
				DbBoundary.AddCommandToCache(index, dataCommand);
			}

			using (IDataReader reader = dataCommand.ExecuteReader())
			{
				// Column ordinals are looked up once before the loop rather than on every row.
				int languageIdColumnOrdinal = reader.GetOrdinal(_languageLanguageIdColumn.ColumnName);
				int languageNameColumnOrdinal = reader.GetOrdinal(_languageNameColumn.ColumnName);

				var command = CommandManager.ThreadCommand;

				while (reader.Read())
				{
					// The stop check runs before each row, and returning from inside the using
					// block still disposes the reader.
					if ((command != null) && command.RequiresProgressStatusIndicator && command.CurrentSubIndicator.StopSignaled)
						return;

					// These defaults fill the report entry if a read throws before they are
					// assigned. For example, a row whose id column is NULL makes GetInt32 throw,
					// and the report reads "'?' (-1)".
					int id = -1;
					string name = "?";

					try
					{
						id = reader.GetInt32(languageIdColumnOrdinal);
						name = reader.GetString(languageNameColumnOrdinal);
						var language = new SPS2003Language(id, name);
						((SPS2003InfoStore)_infoStore).AddLanguage(language);
					}
					catch (Exception e)
					{
						// A failing row is reported and logged with its exception, and the loop
						// goes on with the next row.
						_failedItemsER.AddEntry(
							ExecutionReportEntryType.Error,
							"Failed loading language: '{0}' ({1})",
							name, id);
						Log.WriteLine(
							LogLevel.Error, LogName,
							"LoadLanguages: Failed loading language. ID: {0}. Name: {1}",
							id, name, e);
					}
				}
			}
		}

		/// <summary>
		/// Only an SPRole that the store's security treats as a dummy group for this context is
		/// mapped to the SharePoint role id that SPSInfoStoreSecurity returns for it. Every other
		/// group keeps its own Id.
		/// </summary>
		protected override int GetDummyGroupId(Type context, Group group)
		{
			var r = group as SPRole;
			if (r != null && _infoStore.InfoStoreSecurity.IsDummyGroup(group, context))
			{
				var infoStoreSecurity = _infoStore.InfoStoreSecurity as SPSInfoStoreSecurity;
				return infoStoreSecurity.GetSPRoleID(context, r);
			}

			return group.Id;
		}

		protected override void SaveSecurityEntity(SecurityEntity entity)
		{
			// Entities that don't implement IADSecurityEntity are rejected before the base save
			// runs.
			if (!(entity is IADSecurityEntity))
				throw new DEUnexpectedException("entity");

			base.SaveSecurityEntity(entity);
		}

		protected override Hashtable GetSecurityEntityAdditionalData(SecurityEntity entity)
		{
			// A null entity is accepted and gives a single-entry table whose email value is null.
			// A non-null entity of any other kind throws.
			if ((entity != null) && !(entity is IADSecurityEntity))
				throw new DEUnexpectedException("entity");

			return new Hashtable
				{
					{_trustedDomainsUserEmailColumn, (entity == null) ? null : (entity as IADSecurityEntity).Email}
				};
		}

		/// <summary>
		/// Re-serializes the extra data of each site touched by a pending role change and writes it
		/// back through a data adapter.
		/// </summary>
		protected override void SaveItemSecurityRoleAdditionalData(bool updateStatusBar)
		{
			// Returning when all three role dictionaries are empty avoids loading the whole sites
			// table for nothing.
			if ((_modifiedItemRoles.Count == 0) &&
				(_addedItemRoles.Count == 0) &&
				(_removedItemRoles.Count == 0))
				return;

			var command = CommandManager.ThreadCommand;
			using (var newDataSet = new DataSet())
			{
				string index = "SelectAllSitesCommand" + _infoStore.Title;
				IDbCommand dataCommand = DbBoundary.TryGetDataCommand(index);
				if (dataCommand == null)
				{
					string sql = string.Format("SELECT * FROM {0}", _sitesTable);
					dataCommand = DbBoundary.CreateDataCommand(sql);
					DbBoundary.AddCommandToCache(index, dataCommand);
				}

				// The whole sites table is loaded into the dataset, and the filters below search
				// it as Tables[0].
				using (var dataTable = DbBoundary.CreateTableUsingDataAdapter(dataCommand, newDataSet))
				{
					DbBoundary.AddDataTableToDataSet(dataTable, newDataSet);

					var addedSecurityRoles = _addedItemRoles;
					var modifiedSecurityRoles = _modifiedItemRoles;
					var removedSecurityRoles = _removedItemRoles;


					// The dictionaries are swapped before processing, so roles queued during this
					// pass are kept for the next call instead of being lost.
					_addedItemRoles = new Dictionary<SecurityRole, InfoItem>();
					_modifiedItemRoles = new Dictionary<SecurityRole, InfoItem>();
					_removedItemRoles = new Dictionary<SecurityRole, InfoItem>();

					// Each dictionary maps a role to its site, so several roles on one site add
					// that site only once and its extra data is rewritten a single time.
					var sites = new List<SPS2003Site>();

					foreach (var addedRole in addedSecurityRoles)
					{
						if ((command != null) && command.RequiresProgressStatusIndicator && command.CurrentSubIndicator.StopSignaled && updateStatusBar)
							command.CurrentSubIndicator.Update(_psiRange * position, "Updating security roles for " + _infoStore.Title);

						// Position advances only when the status bar is being updated, so the
						// shared counter stays in step with the entries reported.
						if (updateStatusBar)
							position += step;

						var site = addedRole.Value as SPS2003Site;
						if (!sites.Contains(site))
							sites.Add(site);
					}

					foreach (var modifiedRole in modifiedSecurityRoles)
					{
						if ((command != null) && command.RequiresProgressStatusIndicator && command.CurrentSubIndicator.StopSignaled && updateStatusBar)
							command.CurrentSubIndicator.Update(_psiRange * position, "Updating security roles for " + _infoStore.Title);

						if (updateStatusBar)
							position += step;

						var site = modifiedRole.Value as SPS2003Site;
						if (!sites.Contains(site))
							sites.Add(site);
					}

					foreach (var removedRole in removedSecurityRoles)
					{
						if ((command != null) && command.RequiresProgressStatusIndicator && command.CurrentSubIndicator.StopSignaled && updateStatusBar)
							command.CurrentSubIndicator.Update(_psiRange * position, "Updating security roles for " + _infoStore.Title);

						if (updateStatusBar)
							position += step;

						var site = removedRole.Value as SPS2003Site;
						if (!sites.Contains(site))
							sites.Add(site);
					}

					// The filter template becomes, for a site with Id 42, "<site id column> = 42",
					// and DataTable.Select turns it into the matching rows.
					string siteFilter = _siteIdColumn.ColumnName + " = {0}";

					foreach (var site in sites)
					{
						// Deleted sites, and sites with no matching row in the table, are left
						// untouched.
						if (!site.IsDeleted)
						{
							string filter = string.Format(siteFilter, site.Id);
							DataRow[] rows = newDataSet.Tables[0].Select(filter);

							if (rows.Length > 0)
							{
								DataRow row = rows[0];
								SPS2003SiteExtraData extraData;
								// The store type picks the serialized form: SPS2003 stores get
								// SPS2003SiteExtraData and every other type gets
								// SPS2007SiteExtraData. The latter is assignable to the declared
								// type.
								if (_infoStore.InfoStoreType == InfoStoreType.SPS2003)
								{
									extraData = new SPS2003SiteExtraData(site);
								}
								else
								{
									extraData = new SPS2007SiteExtraData(site);
								}
								// The extra data is stored as the UTF-8 bytes of its XML
								// serialization.
								row[_siteExtraDataColumn.ColumnName] = Encoding.UTF8.GetBytes(Utils.SerializeToXml(extraData));
							}
						}
					}

					// The adapter update runs only if at least one row was changed above.
					if (newDataSet.HasChanges())
					{
						DbBoundary.UpdateDataAdapter(newDataSet);
						DbBoundary.UpdateChanges(newDataSet);
					}
				}
			}
		}

		/// <summary>
		/// Inserts run first so that new entities get database ids before updates rewrite group
		/// membership rows from the members' Id values, and before deletes run.
		/// </summary>
		protected override void SaveItemSecurityEntityAdditionalData(bool updateStatusBar)
		{
			SaveItemEntities(updateStatusBar);
			ModifyItemEntities(updateStatusBar);
			RemoveItemEntities(updateStatusBar);

			// The deleted-user list is saved for SPS2003 stores at any location, and for target
			// stores of any type.
			if ((_infoStore.InfoStoreType == InfoStoreType.SPS2003) || (_infoStore.Location == InfoStoreLocation.Target))
			{
				SaveItemDeletedUserList();
			}
		}

		/// <summary>
		/// Serializes the store's whole extra data and writes it to the InfoStores row whose
		/// Location matches this store's location name. It uses the project-level DbBoundary and
		/// builds an uncached command each time.
		/// </summary>
		private void SaveItemDeletedUserList()
		{
			var extraData = new InfoStoreExtraData(_infoStore);
			object extraDataParamValue = Encoding.UTF8.GetBytes(Utils.SerializeToXml(extraData));
			using (IDbCommand command = _infoStore.InfoProject.DbBoundary.CreateDataCommand("UPDATE InfoStores SET ExtraData = @extraData WHERE Location = @location"))
			{
				command.Parameters.Add(_infoStore.InfoProject.DbBoundary.CreateDataParameter("@extraData", extraDataParamValue));
				command.Parameters.Add(_infoStore.InfoProject.DbBoundary.CreateDataParameter("@location", _infoStore.Location.ToString()));
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Works in three passes. First it inserts each added entity and reads back its new
		/// identity. Next it sets the owner of groups whose owner id was 0 at insert time. Last it
		/// inserts a membership row for each member of each added group, once every entity has an
		/// id.
		/// </summary>
		private void SaveItemEntities(bool updateStatusBar)
		{
			var command = CommandManager.ThreadCommand;
			// Groups are collected here and their members are linked only after all inserts,
			// because a member may be inserted later in the same loop.
			var groupCollection = new GroupCollection();
			var spGroupCollection = new SPGroupCollection();
			var addedItemEntities = _addedItemEntities;
			_addedItemEntities = new Dictionary<SecurityEntity, InfoItem>();

			string index = "SaveItemEntity" + _infoStore.Title;
			IDbCommand dataCommand;
			foreach (var addedItemEntity in addedItemEntities)
			{
				if ((command != null) && command.RequiresProgressStatusIndicator && updateStatusBar)
					command.CurrentSubIndicator.Update(_psiRange * position, "Updating security entities for " + _infoStore.Title);

				if (updateStatusBar)
					position += step;

				var entity = addedItemEntity.Key;
				var item = addedItemEntity.Value;

				if (entity is Group)
					groupCollection.Add(entity as Group);

				string note = null;
				string eMail = null;
				bool isSiteCollectionAdmin = false;

				// Users and any other entities keep role type 0.
				int spRoleType = 0;
				if (entity is SPRole)
				{
					spRoleType = (int)(entity as SPRole).Type;
				}
				else if (entity is SPGroup)
				{
					spRoleType = (int)(entity as SPGroup).Type;
				}

				// The owner id is read before the insert. An owner that is itself new still has id
				// 0 here, and the group is fixed in the second pass.
				int groupOwnerId = (entity is SPGroup) ? (entity as SPGroup).Owner.Id : 0;

				if (entity is SPUser)
				{
					note = (entity as SPUser).Note;
					isSiteCollectionAdmin = (entity as SPUser).IsSiteCollectionAdmin;
					eMail = (entity as User).Email;
				}

				// A failed insert or identity read is reported and logged, and the entity's Id is
				// left as it was.
				try
				{
					dataCommand = DbBoundary.TryGetDataCommand(index);
					if (dataCommand == null)
					{
						string sql = string.Format(
							"INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}) " +
							"VALUES ( @siteId, @entityType, @spRoleType, @displayName, @sid, @spsId, @eMail, @description, @note, @isSiteCollectionAdmin, @spGroupOwner )",
							_itemEntitiesTable,
							_itemEntitySiteIdColumn,
							_itemEntityEntityTypeColumn,
							_itemEntitySPRoleTypeColumn,
							_itemEntityDisplayNameColumn,
							_itemEntitySIDColumn,
							_itemEntitySpsIdColumn,
							_itemEntityEmailColumn,
							_itemEntityDescriptionColumn,
							_itemEntityNoteColumn,
							_itemEntityIsSiteCollectionAdminColumn,
							_itemEntitySPGroupOwnerColumn);
						dataCommand = DbBoundary.CreateDataCommand(sql);
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntitySiteIdColumn, "@siteId"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityEntityTypeColumn, "@entityType"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntitySPRoleTypeColumn, "@spRoleType"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityDisplayNameColumn, "@displayName"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntitySIDColumn, "@sid"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntitySpsIdColumn, "@spsId"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityEmailColumn, "@eMail"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityDescriptionColumn, "@description"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityNoteColumn, "@note"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityIsSiteCollectionAdminColumn, "@isSiteCollectionAdmin"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntitySPGroupOwnerColumn, "@spGroupOwner"));
						DbBoundary.AddCommandToCache(index, dataCommand);
					}

					DbBoundary.SetDataParameterValue(dataCommand, "@siteId", item.Id);
					// The runtime class name is stored as the entity type, for example "SPUser"
					// for an SPUser.
					DbBoundary.SetDataParameterValue(dataCommand, "@entityType", entity.GetType().Name);
					DbBoundary.SetDataParameterValue(dataCommand, "@spRoleType", spRoleType);
					DbBoundary.SetDataParameterValue(dataCommand, "@displayName", entity.DisplayName);
					DbBoundary.SetDataParameterValue(dataCommand, "@sid", entity.Uid);
					DbBoundary.SetDataParameterValue(dataCommand, "@spsId", (entity as ISPSecurityEntity).SpsId);
					DbBoundary.SetDataParameterValue(dataCommand, "@eMail", eMail);
					// Non-group entities get an empty description, while note and email stay null
					// for entities that are not users.
					DbBoundary.SetDataParameterValue(dataCommand, "@description", (entity is Group) ? (entity as Group).Description : string.Empty);
					DbBoundary.SetDataParameterValue(dataCommand, "@note", note);
					DbBoundary.SetDataParameterValue(dataCommand, "@isSiteCollectionAdmin", isSiteCollectionAdmin);
					DbBoundary.SetDataParameterValue(dataCommand, "@spGroupOwner", groupOwnerId);
					dataCommand.ExecuteNonQuery();

					int id;
					try
					{
						// The identity is read straight after the insert so that it belongs to the
						// row just written. On failure it is logged and rethrown to the outer
						// catch, which reports it.
						id = DbBoundary.SelectIdentity();
					}
					catch (Exception me)
					{
						Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving entity ID for {0}", entity.DisplayName);
						throw me;
					}

					entity.Id = id;
				}
				catch (Exception e)
				{
					_failedItemsER.AddEntry(
						ExecutionReportEntryType.Error,
						@"Failed saving security entity: {0}",
						entity);
					Log.WriteLine(
						LogLevel.Error, LogName,
						"SaveItemEntities: Failed saving entity {0}",
						entity, e);
				}

				// Groups saved with owner 0 are queued even if their insert failed.
				if ((entity is SPGroup) && (groupOwnerId == 0))
				{
					spGroupCollection.Add(entity as SPGroup);
				}
			}

			// By now the owners inserted in the first pass carry their new ids. This pass has no
			// catch, so a failing update leaves the method.
			foreach (SPGroup spGroup in spGroupCollection)
			{
				index = "UpdateItemEntityOwnerCommand" + _infoStore.Title;
				dataCommand = DbBoundary.TryGetDataCommand(index);
				if (dataCommand == null)
				{
					string sql = string.Format("UPDATE {0} SET {1} = @ownerId WHERE {2} = @id", _itemEntitiesTable, _itemEntitySPGroupOwnerColumn, _itemEntityIdColumn);
					dataCommand = DbBoundary.CreateDataCommand(sql);
					dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntitySPGroupOwnerColumn, "@ownerId"));
					dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityIdColumn, "@id"));
					DbBoundary.AddCommandToCache(index, dataCommand);
				}
				int ownerId;
				if (spGroup.Owner is SPGroup)
				{
					ownerId = (spGroup.Owner as SPGroup).Id;
				}
				else
				{
					ownerId = spGroup.Owner.Id;
				}
				DbBoundary.SetDataParameterValue(dataCommand, "@ownerId", ownerId);
				DbBoundary.SetDataParameterValue(dataCommand, "@id", spGroup.Id);
				dataCommand.ExecuteNonQuery();
			}

			// Each member of each added group gets a membership row linking the group's Id to the
			// member's Id.
			foreach (Group group in groupCollection)
			{
				foreach (SecurityEntity entity in group)
				{
					try
					{
						// A member with Id 0, never saved or failed in the insert pass, is
						// reported instead of being linked to id 0.
						if (entity.Id == 0)
							throw new DEUnexpectedException("ID is 0");

						index = "InsertMemberGroupEntityCommand" + _infoStore.Title;
						dataCommand = DbBoundary.TryGetDataCommand(index);
						if (dataCommand == null)
						{
							string sql = string.Format(
								"INSERT INTO {0} ({1}, {2}) VALUES ( @groupId, @memeberEntityId )",
								_itemGroupEntitiesTable,
								_itemGroupEntityIdColumn,
								_itemGroupMemeberEntityIdColumn);
							dataCommand = DbBoundary.CreateDataCommand(sql);
							dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemGroupEntityIdColumn, "@groupId"));
							dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemGroupMemeberEntityIdColumn, "@memeberEntityId"));
							DbBoundary.AddCommandToCache(index, dataCommand);
						}

						DbBoundary.SetDataParameterValue(dataCommand, "@groupId", group.Id);
						DbBoundary.SetDataParameterValue(dataCommand, "@memeberEntityId", entity.Id);
						dataCommand.ExecuteNonQuery();
					}
					catch (Exception e)
					{
						_failedItemsER.AddEntry(
							ExecutionReportEntryType.Error,
							@"Failed saving entity {0} in group {1}",
							entity, group);
						Log.WriteLine(
							LogLevel.Error, LogName,
							"SaveItemEntities: Failed saving entity {0} in group {1}",
							entity, group, e);
					}
				}
			}
		}

		/// <summary>
		/// Updates each modified entity's row by Id, including its deleted flag. Site id, role type
		/// and site collection admin flag are not touched. For groups, the stored membership is
		/// deleted and rebuilt from the group's current members.
		/// </summary>
		private void ModifyItemEntities(bool updateStatusBar)
		{
			var command = CommandManager.ThreadCommand;
			var modifiedItemEntities = _modifiedItemEntities;
			_modifiedItemEntities = new Dictionary<SecurityEntity, InfoItem>();

			foreach (var modifiedItemEntity in modifiedItemEntities)
			{
				if ((command != null) && command.RequiresProgressStatusIndicator && updateStatusBar)
					command.CurrentSubIndicator.Update(_psiRange * position, "Updating security entities for " + _infoStore.Title);

				if (updateStatusBar)
					position += step;

				var entity = modifiedItemEntity.Key;
				var item = modifiedItemEntity.Value;

				try
				{
					string note = null;
					string eMail = null;

					// Unlike the insert path, the owner id is written as it stands, with no
					// deferred fix for an owner whose id is 0.
					int groupOwnerId = (entity is SPGroup) ? (entity as SPGroup).Owner.Id : 0;

					if (entity is SPUser)
					{
						note = (entity as SPUser).Note;
						eMail = (entity as User).Email;
					}

					string index = "UpdateItemEntityCommand" + _infoStore.Title;
					IDbCommand dataCommand = DbBoundary.TryGetDataCommand(index);
					if (dataCommand == null)
					{
						string sql = string.Format(
							"UPDATE {0} " +
							"SET {1} = @displayName, " +
							"{2} = @sid, " +
							"{3} = @spsId, " +
							"{4} = @eMail, " +
							"{5} = @description, " +
							"{6} = @userNote, " +
							"{7} = @spGroupOwner ," +
							"{8} = @isDeleted " +
							"WHERE {9} = @entityId",
							_itemEntitiesTable,
							_itemEntityDisplayNameColumn,
							_itemEntitySIDColumn,
							_itemEntitySpsIdColumn,
							_itemEntityEmailColumn,
							_itemEntityDescriptionColumn,
							_itemEntityNoteColumn,
							_itemEntitySPGroupOwnerColumn,
							_itemEntityIsDeletedColumn,
							_itemEntityIdColumn);
						dataCommand = DbBoundary.CreateDataCommand(sql);
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityDisplayNameColumn, "@displayName"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntitySIDColumn, "@sid"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntitySpsIdColumn, "@spsId"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityEmailColumn, "@eMail"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityDescriptionColumn, "@description"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityNoteColumn, "@userNote"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntitySPGroupOwnerColumn, "@spGroupOwner"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityIsDeletedColumn, "@isDeleted"));
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityIdColumn, "@entityId"));
						DbBoundary.AddCommandToCache(index, dataCommand);
					}
					DbBoundary.SetDataParameterValue(dataCommand, "@displayName", entity.DisplayName);
					DbBoundary.SetDataParameterValue(dataCommand, "@sid", entity.Uid);
					DbBoundary.SetDataParameterValue(dataCommand, "@spsId", (entity as ISPSecurityEntity).SpsId);
					DbBoundary.SetDataParameterValue(dataCommand, "@eMail", eMail);
					DbBoundary.SetDataParameterValue(dataCommand, "@description", (entity is Group) ? (entity as Group).Description : string.Empty);
					DbBoundary.SetDataParameterValue(dataCommand, "@userNote", note);
					DbBoundary.SetDataParameterValue(dataCommand, "@spGroupOwner", groupOwnerId);
					DbBoundary.SetDataParameterValue(dataCommand, "@isDeleted", entity.IsDeleted);
					DbBoundary.SetDataParameterValue(dataCommand, "@entityId", entity.Id);
					dataCommand.ExecuteNonQuery();

					if (entity is Group)
					{
						// Clearing the old membership rows before re-inserting makes the stored
						// membership match the group's current members exactly.
						DeleteItemGroupEntities(entity);

						foreach (SecurityEntity e in entity as Group)
						{
							// This cache key is separate from the one used when adding entities,
							// though the SQL shape is the same.
							index = "InsertItemGroupEntityCommand" + _infoStore.Title;
							dataCommand = DbBoundary.TryGetDataCommand(index);
							if (dataCommand == null)
							{
								string sql = string.Format(
									"INSERT INTO {0} ({1}, {2}) VALUES ( @groupId, @entityId )",
									_itemGroupEntitiesTable,
									_itemGroupEntityIdColumn,
									_itemGroupMemeberEntityIdColumn);
								dataCommand = DbBoundary.CreateDataCommand(sql);
								dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemGroupEntityIdColumn, "@groupId"));
								dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemGroupMemeberEntityIdColumn, "@entityId"));
								DbBoundary.AddCommandToCache(index, dataCommand);
							}
							DbBoundary.SetDataParameterValue(dataCommand, "@groupId", entity.Id);
							DbBoundary.SetDataParameterValue(dataCommand, "@entityId", e.Id);
							dataCommand.ExecuteNonQuery();
						}
					}
				}
				catch (Exception e)
				{
					// A failure partway through the membership rebuild leaves only some of the
					// members linked. It is reported, and the loop moves on to the next entity.
					_failedItemsER.AddEntry(
						ExecutionReportEntryType.Error,
						@"Failed updating security entity '{0}' for item '{1}' ({2})",
						entity, item.DisplayName, item.Name);
					Log.WriteLine(
						LogLevel.Error, LogName,
						"ModifyItemEntities: Failed updating security entity '{0}' for item '{1}' ({2})",
						entity, item.DisplayName, item.Name, e);
				}
			}
		}

		/// <summary>
		/// Deletes each removed entity's row by Id and, for groups, their membership rows. A
		/// failure is reported and logged per entity.
		/// </summary>
		private void RemoveItemEntities(bool updateStatusBar)
		{
			var command = CommandManager.ThreadCommand;
			var removedItemEntities = _removedItemEntities;
			_removedItemEntities = new Dictionary<SecurityEntity, InfoItem>();

			foreach (var removedItemEntity in removedItemEntities)
			{
				if ((command != null) && command.RequiresProgressStatusIndicator && updateStatusBar)
					command.CurrentSubIndicator.Update(_psiRange * position, "Updating security entities for " + _infoStore.Title);

				if (updateStatusBar)
					position += step;

				var entity = removedItemEntity.Key;
				var item = removedItemEntity.Value;

				try
				{
					string index = "DeleteItemEntityCommand" + _infoStore.Title;
					IDbCommand dataCommand = DbBoundary.TryGetDataCommand(index);
					if (dataCommand == null)
					{
						string sql = string.Format("DELETE FROM {0} WHERE {1} = @id", _itemEntitiesTable, _itemEntityIdColumn);
						dataCommand = DbBoundary.CreateDataCommand(sql);
						dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemEntityIdColumn, "@id"));
						DbBoundary.AddCommandToCache(index, dataCommand);
					}
					DbBoundary.SetDataParameterValue(dataCommand, "@id", entity.Id);
					dataCommand.ExecuteNonQuery();

					if (entity is Group)
					{
						// Membership rows are cleared after the entity row is deleted, and only
						// when the delete succeeded, since an exception skips this step.
						DeleteItemGroupEntities(entity);
					}
				}
				catch (Exception e)
				{
					_failedItemsER.AddEntry(
						ExecutionReportEntryType.Error,
						@"Failed removing security entity {0} for item '{1}' ({2})",
						entity, item.DisplayName, item.Name);
					Log.WriteLine(
						LogLevel.Error, LogName,
						"RemoveItemEntities: Failed removing security entity {0} for item '{1}' ({2})",
						entity, item.DisplayName, item.Name, e);
				}
			}
		}
		#endregion
	}
}
