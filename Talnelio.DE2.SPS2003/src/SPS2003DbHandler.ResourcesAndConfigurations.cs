/*
 * Stores and reloads one info store's SharePoint-related state in database tables through
 * DbBoundary: site security entities and their group memberships, string resources, blocked
 * extensions, network configuration and extra info-store data. It also resolves loaded items and
 * Command types from database ids or names. Most statements are built once, cached in DbBoundary
 * under a name that ends with the info store's Title, and reused later with only their parameter
 * values reset. Loading fills id-keyed dictionaries such as _idToItemSecurityEntity, which the
 * GetXByDbId lookups then read. Failures are mostly caught, added to _failedItemsER and logged,
 * and processing goes on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Db;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.SPS2003.DataAccess;
using Talnelio.DE2.SPS2003.MetaData;
using Path = System.IO.Path;

namespace Talnelio.DE2.SPS2003
{
	public partial class SPS2003DbHandler : InfoStoreDbHandler, IItemContainer
	{
		/// <summary>
		/// Removes every membership row whose group id column equals entity.Id. An Id of 0 returns
		/// before any database work.
		/// </summary>
		private void DeleteItemGroupEntities(SecurityEntity entity)
		{
			Log.WriteLine(LogLevel.Debug, LogName, "SPS2003DbHandler\tDelete Group Members\t{0}", entity);

			if (entity.Id == 0)
				return;

			// The Title suffix gives each info store its own cached command. The first call builds
			// and caches it, and later calls only rebind @groupId.
			string commandName = "DeleteItemGroupEntityCommand" + _infoStore.Title;

			IDbCommand dbCommand = DbBoundary.TryGetDataCommand(commandName);

			if (dbCommand == null)
			{
				string sql = string.Format("DELETE FROM {0} WHERE {1} = @groupId", _itemGroupEntitiesTable, _itemGroupEntityIdColumn);

				dbCommand = DbBoundary.CreateDataCommand(sql);

				dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_itemGroupEntityIdColumn, "@groupId"));

				DbBoundary.AddCommandToCache(commandName, dbCommand);
			}

			DbBoundary.SetDataParameterValue(dbCommand, "@groupId", entity.Id);

			dbCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Rebuilds one site's security entities from _dsSiteToSiteEntities in three passes. Pass
		/// one creates users, roles and groups and registers them by id. Pass two sets group
		/// owners, which must wait until every entity is registered because an owner row may come
		/// after its group. Pass three adds members to groups. Any pass stops early when the
		/// current thread command signals stop.
		/// </summary>
		private void LoadItemSecurityEntityAdditionalData(SPS2003Site site)
		{
			Dictionary<SPGroup, int> groupToGroupOwner = new Dictionary<SPGroup, int>();

			List<DataRow> groupItemEntities = new List<DataRow>();

			// Builds a DataTable.Select filter. For example, site.Id 42 gives "<site id column> =
			// 42".
			string findByIdExpression = string.Format("{0} = {1}", _siteIdColumn.ColumnName, site.Id);

			DataRow[] theOnlySiteToSiteEntitiesRow = _dsSiteToSiteEntities.Tables[0].Select(findByIdExpression);

			// Uses the first matching site row. Its children through the first child relation of
			// the sites table are this site's security entity rows.
			DataRow[] dataRows = theOnlySiteToSiteEntitiesRow[0].GetChildRows(_dsSiteToSiteEntities.Tables[_sitesTable.TableName].ChildRelations[0]);

			// Load data
			Command threadCommand = CommandManager.ThreadCommand;

			foreach (DataRow row in dataRows)
			{
				if (threadCommand != null && threadCommand.RequiresProgressStatusIndicator && threadCommand.CurrentSubIndicator.StopSignaled)
					break;

				// Declared outside the try so the catch can name the entity that failed, or use
				// "Unknown" if the failure came before the name was read.
				string name = null;

				try
				{
					int itemEntityId = ConvertToInt(row[_itemEntityIdColumn.ColumnName]);
					string entityType = row[_itemEntityEntityTypeColumn.ColumnName] as string;
					int roleType = ConvertToInt(row[_itemEntitySPRoleTypeColumn.ColumnName]);
					name = row[_itemEntityDisplayNameColumn.ColumnName] as string;
					string sid = row[_itemEntitySIDColumn.ColumnName] as string;
					string spsId = row[_itemEntitySpsIdColumn.ColumnName] as string;
					string email = row[_itemEntityEmailColumn.ColumnName] as string;
					string description = row[_itemEntityDescriptionColumn.ColumnName] as string;
					string note = row[_itemEntityNoteColumn.ColumnName] as string;
					bool isSiteCollectionAdmin = ConvertToBool(row[_itemEntityIsSiteCollectionAdminColumn.ColumnName]);
					int spGroupOwner = ConvertToInt(row[_itemEntitySPGroupOwnerColumn.ColumnName]);
					bool isDeleted = ConvertToBool(row[_itemEntityIsDeletedColumn.ColumnName]);

					SecurityEntity securityEntity;

					// The stored type column holds the simple class name, so it is compared to
					// typeof(...).Name. A user must resolve to an AD entity by its SID, or the row
					// fails.
					if (entityType == typeof(SPUser).Name)
					{
						var adEntity = _infoStore.InfoStoreSecurity.GetEntityByUid(sid) as IADSecurityEntity;
						if (adEntity == null)
							throw new DEUnexpectedException();

						securityEntity = new SPUser(adEntity, spsId, email, note, isSiteCollectionAdmin);
					}
					else if (entityType == typeof(SPRole).Name)
						securityEntity = new SPRole(spsId, name, description, (SPRoleType)roleType);
					else if (entityType == typeof(SPGroup).Name)
					{
						// For groups, the role type column is reused to hold the GroupType value.
						securityEntity = new SPGroup(name, description, spsId)
						{
							Type = (GroupType)roleType
						};

						// The owner id is only recorded here, because the owner entity may not be
						// loaded yet. Pass two resolves it.
						groupToGroupOwner[(SPGroup)securityEntity] = spGroupOwner;
					}
					else
						throw new DEUnexpectedException("entityType");

					securityEntity.Id = itemEntityId;
					securityEntity.IsDeleted = isDeleted;

					// Dictionary.Add throws on a duplicate id. The catch below then reports the
					// row, and the entity is not added to the info store's security.
					_idToItemSecurityEntity.Add(itemEntityId, securityEntity);

					_infoStore.InfoStoreSecurity.AddItemSecurityEntity(site, securityEntity);

					// Only group rows are kept, because only they have membership child rows for
					// pass three.
					if (securityEntity is Group)
						groupItemEntities.Add(row);
				}
				catch (Exception e)
				{
					// Each row has its own catch, so one bad row is reported and the rest still
					// load.
					string entityName = name ?? "Unknown";
					_failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading security entity '{0}' for site '{1}' ({2})", entityName, site.DisplayName, site.Name);
					Log.WriteLine(LogLevel.Error, LogName, "LoadItemSecurityEntityAdditionalData: Failed loading security entity {0} for site '{1}' ({2}) from DB", entityName, site.DisplayName, site.Name, e.ToString());
				}
			}

			// Resolves each group's recorded owner id against the entities registered in pass one.
			foreach (KeyValuePair<SPGroup, int> groupAndGroupOwner in groupToGroupOwner)
			{
				if (threadCommand != null && threadCommand.RequiresProgressStatusIndicator && threadCommand.CurrentSubIndicator.StopSignaled)
					break;

				SPGroup group = groupAndGroupOwner.Key;
				int groupOwnerId = groupAndGroupOwner.Value;

				// An owner id that was not loaded is replaced by the id of the entity named
				// SHAREPOINT\system, matched without regard to case.
				if (!_idToItemSecurityEntity.Keys.Contains(groupOwnerId))
				{
					Log.WriteLine(LogLevel.Error, LogName, "LoadItemSecurityEntityAdditionalData: Failed resolving group owner of group '{0}'.Replacing owner by system account.", group.DisplayName);
					groupOwnerId = _idToItemSecurityEntity.Values.First(x => String.Compare(x.Name, "SHAREPOINT\\system", true) == 0).Id;
				}

				ISPSecurityEntity groupOwnerEntity = (ISPSecurityEntity)_idToItemSecurityEntity[groupOwnerId];

				if (_infoStore.InfoStoreType == InfoStoreType.SPS2007FileSystem && groupOwnerEntity == null)
					throw new DEUnexpectedException("spGroupOwner");

				group.Owner = groupOwnerEntity;
			}

			// Add to groups
			try
			{
				// A single try wraps the whole membership pass, so the first failure, such as an
				// id missing from the dictionary, ends it and later memberships are not added.
				foreach (DataRow groupItemEntityRow in groupItemEntities)
				{
					if (threadCommand != null && threadCommand.RequiresProgressStatusIndicator && threadCommand.CurrentSubIndicator.StopSignaled)
						break;

					// Each child row through the first relation of the item entities table pairs a
					// group id with a member id.
					DataRow[] groupMemberItemEntityRows = groupItemEntityRow.GetChildRows(_dsSiteToSiteEntities.Tables[_itemEntitiesTable.TableName].ChildRelations[0]);
					foreach (DataRow groupMemberItemEntityRow in groupMemberItemEntityRows)
					{
						int groupItemEntityId = ConvertToInt(groupMemberItemEntityRow[_itemGroupEntityIdColumn.ColumnName]);
						int groupMemberItemEntityId = ConvertToInt(groupMemberItemEntityRow[_itemGroupMemeberEntityIdColumn.ColumnName]);
						Group group = (Group)_idToItemSecurityEntity[groupItemEntityId];
						SecurityEntity groupMember = _idToItemSecurityEntity[groupMemberItemEntityId];
						group.AddEntity(groupMember);
					}
				}
			}
			catch (Exception ex)
			{
				_failedItemsER.AddEntry(ExecutionReportEntryType.Error, @"Loading groups members...");
				Log.WriteLine(LogLevel.Error, LogName, "LoadItemSecurityEntityAdditionalData: Failed loading groups members from DB", ex);
			}
		}

		protected override SecurityEntity GetItemSecurityEntityById(int id)
		{
			// Returns null for an id that was never loaded, instead of throwing.
			if (_idToItemSecurityEntity.TryGetValue(id, out SecurityEntity securityEntity))
				return securityEntity;
			return null;
		}


		protected override IEnumerable<SecurityPermission> GetPermissionsToSave()
		{
			// OfType keeps only SecurityRole permissions, so other permission kinds are never
			// saved by this handler.
			return _infoStore.InfoStoreSecurity.GetPermissions().OfType<SecurityRole>();
		}

		/// <summary>
		/// Replaces the stored string resources: it deletes every option row under the resources
		/// key, then inserts one row holding the serialized SPSContentsManagerBase.Resources. After
		/// this runs, the key has exactly one row. SPS2007FileSystem stores skip this entirely.
		/// </summary>
		private void SaveStringResources()
		{
			if (_infoStore.InfoStoreType == InfoStoreType.SPS2007FileSystem)
				return;

			string commandName = "SelectOptionsCommand" + _infoStore.Title;

			IDbCommand dbCommand = DbBoundary.TryGetDataCommand(commandName);

			if (dbCommand == null)
			{
				string sql = string.Format("SELECT {1} FROM {0} WHERE {2} = @optionKey",
					_sps2003OptionsTable, _sps2003OptionIdColumn, _sps2003OptionKeyColumn);

				dbCommand = DbBoundary.CreateDataCommand(sql);

				dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_sps2003OptionKeyColumn, "@optionKey"));

				DbBoundary.AddCommandToCache(commandName, dbCommand);
			}

			DbBoundary.SetDataParameterValue(dbCommand, "@optionKey", SPS2003OptionSPStringResourcesKey);

			using (IDataReader dataReader = dbCommand.ExecuteReader())
			{
				int optionIdOrdinal = dataReader.GetOrdinal(_sps2003OptionIdColumn.ColumnName);

				commandName = "DeleteOpteionsCommand" + _infoStore.Title;
				IDbCommand deleteCommand = DbBoundary.TryGetDataCommand(commandName);

				if (deleteCommand == null)
				{
					string sql = string.Format("DELETE FROM {0} WHERE {1} = @id",
						_sps2003OptionsTable, _sps2003OptionIdColumn);

					deleteCommand = DbBoundary.CreateDataCommand(sql);

					deleteCommand.Parameters.Add(DbBoundary.CreateDataParameter(_sps2003OptionIdColumn, "@id"));

					DbBoundary.AddCommandToCache(commandName, deleteCommand);
				}

				// Each selected option id is deleted one at a time with the cached delete command.
				while (dataReader.Read())
				{
					int id = dataReader.GetInt32(optionIdOrdinal);

					DbBoundary.SetDataParameterValue(deleteCommand, "@id", id);

					deleteCommand.ExecuteNonQuery();
				}
			}

			// Serialization happens after the deletes, so the new row reflects Resources at the
			// moment of saving.
			string resourcesAsXmlString =
				TzDataContractSerializer.Serialize(SPSContentsManagerBase.Resources);

			commandName = "InsertOptionsCommand" + _infoStore.Title;
			dbCommand = DbBoundary.TryGetDataCommand(commandName);

			if (dbCommand == null)
			{
				string sql = string.Format("INSERT INTO {0} ({1}, {2}) VALUES ( @optionKey, @optionValue )",
					_sps2003OptionsTable, _sps2003OptionKeyColumn, _sps2003OptionValueColumn);

				dbCommand = DbBoundary.CreateDataCommand(sql);

				dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_sps2003OptionKeyColumn, "@optionKey"));
				dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_sps2003OptionValueColumn, "@optionValue"));

				DbBoundary.AddCommandToCache(commandName, dbCommand);
			}

			DbBoundary.SetDataParameterValue(dbCommand, "@optionKey", SPS2003OptionSPStringResourcesKey);
			DbBoundary.SetDataParameterValue(dbCommand, "@optionValue", resourcesAsXmlString);

			dbCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Reads the resources saved by SaveStringResources. Each row overwrites
		/// SPSContentsManagerBase.Resources, so the last row wins. No row leaves Resources
		/// unchanged, and a value that is not an SPStringResource sets it to null through the as
		/// cast.
		/// </summary>
		private void LoadStringResources()
		{
			if (_infoStore.InfoStoreType == InfoStoreType.SPS2007FileSystem)
				return;

			string commandName = "SelectOptionsByKeyCommand" + _infoStore.Title;

			IDbCommand dbCommand = DbBoundary.TryGetDataCommand(commandName);

			if (dbCommand == null)
			{
				string sql = string.Format("SELECT * FROM {0} WHERE {1} = @optionKey",
					_sps2003OptionsTable, _sps2003OptionKeyColumn);

				dbCommand = DbBoundary.CreateDataCommand(sql);

				dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_sps2003OptionKeyColumn, "@optionKey"));

				DbBoundary.AddCommandToCache(commandName, dbCommand);
			}

			DbBoundary.SetDataParameterValue(dbCommand, "@optionKey", SPS2003OptionSPStringResourcesKey);

			using (IDataReader dataReader = dbCommand.ExecuteReader())
			{
				int optionValueOrdinal = dataReader.GetOrdinal(_sps2003OptionValueColumn.ColumnName);

				while (dataReader.Read())
					SPSContentsManagerBase.Resources =
						TzDataContractSerializer.Deserialize(dataReader.GetString(optionValueOrdinal), typeof(SPStringResource)) as SPStringResource;
			}
		}

		/// <summary>
		/// Returns the blocked-extension list stored under its option key. The first row's value is
		/// passed to Utils.Deserialize with ";" as the separator, and any later rows are ignored.
		/// With no row, it returns a shared empty array instead of null.
		/// </summary>
		private string[] LoadInfoStoreBlockedExtensions()
		{
			string commandName = "SelectSPS2003OptionsCommand" + _infoStore.Title;

			IDbCommand dbCommand = DbBoundary.TryGetDataCommand(commandName);

			if (dbCommand == null)
			{
				string sql = string.Format("SELECT * FROM {0} WHERE {1} = @optionKey",
					_sps2003OptionsTable, _sps2003OptionKeyColumn);

				dbCommand = DbBoundary.CreateDataCommand(sql);

				dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_sps2003OptionKeyColumn, "@optionKey"));

				DbBoundary.AddCommandToCache(commandName, dbCommand);
			}

			DbBoundary.SetDataParameterValue(dbCommand, "@optionKey", SPS2003OptionBlockedExtensionKey);

			using (IDataReader dataReader = dbCommand.ExecuteReader())
			{
				int optionValueOrdinal = dataReader.GetOrdinal(_sps2003OptionValueColumn.ColumnName);

				while (dataReader.Read())
					return Utils.Deserialize(dataReader.GetString(optionValueOrdinal), ";");
			}

			return Talnelio.Common.Collection.EmptyArray<string>.Instance;
		}

		/// <summary>
		/// Stores the configuration as UTF-8 bytes under this info store's location, after first
		/// deleting any existing row for that location. RemoveNetworkConfiguration has its own
		/// catch, so the insert is still tried even if the delete failed.
		/// </summary>
		private void SaveNetworkConfiguration(string networkConfiguration)
		{
			RemoveNetworkConfiguration();

			try
			{
				object networkConfigurationAsBinary = Encoding.UTF8.GetBytes(networkConfiguration);

				string commandName = "InsertNetworkConfigurationCommand" + _infoStore.Title;

				IDbCommand dbCommand = DbBoundary.TryGetDataCommand(commandName);

				if (dbCommand == null)
				{
					string sql = string.Format("INSERT INTO {0} ({1}, {2}) VALUES ( @location, @xmlConfig )",
											 _networkConfigurationTable, _networkConfigurationInfoStoreLocationColumn, _networkConfigurationXmlConfigColumn);

					dbCommand = DbBoundary.CreateDataCommand(sql);

					dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_networkConfigurationInfoStoreLocationColumn, "@location"));
					dbCommand.Parameters.Add(DbBoundary.CreateDataParameter(_networkConfigurationXmlConfigColumn, "@xmlConfig"));

					DbBoundary.AddCommandToCache(commandName, dbCommand);
				}

				DbBoundary.SetDataParameterValue(dbCommand, "@location", _infoStore.Location.ToString());
				DbBoundary.SetDataParameterValue(dbCommand, "@xmlConfig", networkConfigurationAsBinary);

				dbCommand.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				// Only the first 20 characters of the configuration go into the report and log,
				// which keeps entries short.
				_failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving network configuration for {0} ({1})", _infoStore.Location.ToString(), Utils.Substring(networkConfiguration, 0, 20));
				Log.WriteLine(LogLevel.Error, LogName,
					"SPS2003DbHandler.SaveNetworkConfiguration: Failed saving network configuration for {0} ({1})", _infoStore.Location.ToString(), Utils.Substring(networkConfiguration, 0, 20), ex);
			}
		}

		/// <summary>
		/// Writes an InfoStoreExtraData snapshot of the info store as UTF-8 XML into the ExtraData
		/// column of the InfoStores row for this location. It uses the project's DbBoundary, and
		/// the command is created and disposed on each call instead of being cached. An UPDATE with
		/// no matching row changes nothing.
		/// </summary>
		private void SaveSPOnlineExtraInformation()
		{
			try
			{
				var spOnlineExtraInformation =
					new InfoStoreExtraData(_infoStore);

				var extraDataAsBinary =
					Encoding.UTF8.GetBytes(Utils.SerializeToXml(spOnlineExtraInformation));

				using (IDbCommand dbCommand =
					_infoStore.InfoProject.DbBoundary.CreateDataCommand(
					"UPDATE InfoStores SET ExtraData = @extraData WHERE Location = @location"))
				{
					dbCommand.Parameters.Add(_infoStore.InfoProject.DbBoundary.CreateDataParameter("@extraData", extraDataAsBinary));
					dbCommand.Parameters.Add(_infoStore.InfoProject.DbBoundary.CreateDataParameter("@location", _infoStore.Location.ToString()));

					dbCommand.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				_failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving SPOnlineExtraData for {0}", _infoStore.Location.ToString());
				Log.WriteLine(LogLevel.Error, LogName, "SPS2003DbHandler.LoadSPOnlineExtraData: Failed saving SPOnlineExtraData)", _infoStore.Location.ToString(), ex);
			}

		}

		/// <summary>
		/// Reads the ExtraData written by SaveSPOnlineExtraInformation and always applies the
		/// result to the info store, even after a failure. Missing data or an exception leaves the
		/// defaults: version 0.0, not on-premise-as-online, and empty deleted-user and dummy-user
		/// lists.
		/// </summary>
		private void LoadSPOnlineExtraInformation()
		{
			int versionMajor = 0;
			int versionMinor = 0;
			bool isOnPremisAsOnline = false;
			List<string> deletedUsersList = null;
			List<string> dummyUsersList = null;

			try
			{
				string statement = string.Format("SELECT ExtraData FROM InfoStores WHERE Location = @location");

				using (IDbCommand getNetworkConfigurationByLocationCommand = DbBoundary.CreateDataCommand(statement))
				{
					getNetworkConfigurationByLocationCommand.Parameters.Add(_infoStore.InfoProject.DbBoundary.CreateDataParameter("@location", _infoStore.Location.ToString()));

					using (IDataReader dataReader = getNetworkConfigurationByLocationCommand.ExecuteReader())
					{
						string data = string.Empty;

						// Each row with a non-null value overwrites data, so the last such row is
						// the one deserialized.
						while (dataReader.Read())
						{
							object networkConfigurationAsBinary = dataReader.GetValue(0);

							if (networkConfigurationAsBinary != DBNull.Value)
								data = Encoding.UTF8.GetString((byte[])networkConfigurationAsBinary);
						}

						if (!string.IsNullOrEmpty(data))
						{
							var loadedData =
								Utils.DeserializeFromXml<InfoStoreExtraData>(data);

							versionMajor = loadedData.ServerVersionNumber;
							versionMinor = loadedData.ServerMinorVersionNumber;
							deletedUsersList = loadedData.DeletedUsersList;
							dummyUsersList = loadedData.DummyUsersList;
							isOnPremisAsOnline = loadedData.IsOnPremisAsOnline;
						}
					}
				}
			}
			catch (Exception ex)
			{
				_failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading SPOnlineExtraData for {0}", _infoStore.Location.ToString());
				Log.WriteLine(LogLevel.Error, LogName, "SPS2003DbHandler.SPOnlineExtraData: Failed loading SPOnlineExtraData)", _infoStore.Location.ToString(), ex);
			}

			_infoStore.IsOnPremiseAsOnline = isOnPremisAsOnline;

			// The global Options flag is set only for Source or Target stores. Any other location
			// updates the info store alone.
			if (_infoStore.Location == InfoStoreLocation.Target)
				Options.OptionIsTargetOnPremiseAsOnline = isOnPremisAsOnline;
			else if (_infoStore.Location == InfoStoreLocation.Source)
				Options.OptionIsSourceOnPremiseAsOnline = isOnPremisAsOnline;

			_infoStore.ServerVersionNumber = versionMajor;
			_infoStore.ServerMinorVersionNumber = versionMinor;
			// Null lists from missing or partial data become empty lists, so later code can read
			// them without a null check.
			_infoStore.InfoStoreSecurity.DeletedUsers = deletedUsersList ?? new List<string>(0);
			_infoStore.InfoStoreSecurity.DummyUsers = dummyUsersList ?? new List<string>(0);
		}

		/// <summary>
		/// Loads this location's stored network configuration and installs it on the info store. If
		/// the query fails, the method reports it and returns without changing the current
		/// configuration.
		/// </summary>
		private void LoadNetworkConfigurations()
		{
			object networkConfigurationAsBinaryOrText;

			string statement = string.Empty;

			try
			{
				string commandName = "SelectNetworkConfigurationByLoacationCommand" + _infoStore.Title;

				IDbCommand getNetworkConfigurationByLocationCommand = DbBoundary.TryGetDataCommand(commandName);

				if (getNetworkConfigurationByLocationCommand == null)
				{
					statement = string.Format("SELECT {1} FROM {0} WHERE {2} = @location",
											 _networkConfigurationTable, _networkConfigurationXmlConfigColumn, _networkConfigurationInfoStoreLocationColumn);

					getNetworkConfigurationByLocationCommand = DbBoundary.CreateDataCommand(statement);

					getNetworkConfigurationByLocationCommand.Parameters.Add(DbBoundary.CreateDataParameter(_networkConfigurationInfoStoreLocationColumn, "@location"));

					DbBoundary.AddCommandToCache(commandName, getNetworkConfigurationByLocationCommand);
				}

				DbBoundary.SetDataParameterValue(getNetworkConfigurationByLocationCommand, "@location", _infoStore.Location.ToString());

				// ExecuteScalar returns the first column of the first row, or null when no row
				// matches. The null then skips the setup below through IsNullOrEmpty.
				networkConfigurationAsBinaryOrText = getNetworkConfigurationByLocationCommand.ExecuteScalar();
			}
			catch (Exception ex)
			{
				_failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading network configuration for {0}", _infoStore.Location.ToString());
				Log.WriteLine(LogLevel.Error, LogName, "LoadNetworkConfigurations: Failed saving network configuration for {0}", statement, ex);
				return;
			}

			string networkConfigurationAsString;

			// The column value may come back as bytes, as written by SaveNetworkConfiguration, or
			// as text, depending on how it is stored. Both end up as a string.
			if (networkConfigurationAsBinaryOrText is byte[])
				networkConfigurationAsString = Encoding.UTF8.GetString((byte[]) networkConfigurationAsBinaryOrText);
			else
				networkConfigurationAsString = (string) networkConfigurationAsBinaryOrText;

			if (!string.IsNullOrEmpty(networkConfigurationAsString))
			{
				SPS2003NetworkConfigurationWrapper networkConfigurationWrapper =
					new SPS2003NetworkConfigurationWrapper(networkConfigurationAsString);

				((SPS2003InfoStore)_infoStore).SetNetworkConfiguration(networkConfigurationWrapper);

				// The migration API option follows the loaded configuration's target Azure
				// credentials.
				Options.OptionMigrationApi_IsUsing = networkConfigurationWrapper._sps2003NetworkConfiguration.TargetAzureCredentialsHolder.IsMigrationAPI;
			}
		}

		/// <summary>
		/// Deletes every network configuration row for this info store's location. When the command
		/// comes from the cache, statement stays empty, so the error log carries no SQL text.
		/// </summary>
		private void RemoveNetworkConfiguration()
		{
			string statement = string.Empty;

			try
			{
				string commandName = "DeleteNetworkConfigurationByLocationCommand" + _infoStore.Title;

				IDbCommand deleteNetworkConfigurationByLocationCommand = DbBoundary.TryGetDataCommand(commandName);

				if (deleteNetworkConfigurationByLocationCommand == null)
				{
					statement = string.Format("DELETE FROM {0} WHERE {1} = @location",
											 _networkConfigurationTable, _networkConfigurationInfoStoreLocationColumn);

					deleteNetworkConfigurationByLocationCommand = DbBoundary.CreateDataCommand(statement);

					deleteNetworkConfigurationByLocationCommand.Parameters.Add(DbBoundary.CreateDataParameter(_networkConfigurationInfoStoreLocationColumn, "@location"));

					DbBoundary.AddCommandToCache(commandName, deleteNetworkConfigurationByLocationCommand);
				}

				DbBoundary.SetDataParameterValue(deleteNetworkConfigurationByLocationCommand, "@location", _infoStore.Location.ToString());

				deleteNetworkConfigurationByLocationCommand.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				_failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed removing network configuration for {0}", _infoStore.Location.ToString());
				Log.WriteLine(LogLevel.Error, LogName, "RemoveNetworkConfiguration: Failed removing network configuration for {0}", statement, ex);
			}
		}

		void OnNetworkConfigurationModified(object sender, NetworkConfigurationEventArgs e)
		{
			// Changes raised while the info store is loading are ignored, so loading its own
			// configuration does not mark it as modified.
			if (_infoStore.IsLoading)
				return;

			// Contains keeps each wrapper in the modified list only once, however many times it
			// changes.
			if (!_modifiedNetworkConfiguration.Contains(e.NetworkConfigurationWrapper))
				_modifiedNetworkConfiguration.Add(e.NetworkConfigurationWrapper);
		}

		void OnNetworkConfigurationRemoved(object sender, NetworkConfigurationEventArgs e)
		{
			// Removal deletes the stored rows right away, instead of queueing them as
			// modifications are queued.
			RemoveNetworkConfiguration();
		}

		/// <summary>
		/// Picks the id dictionary by the requested type. A known type with an unknown id returns
		/// null. All SPS2003Site types and their parent types share _idToSite, and the listed list
		/// kinds share _idToList. A null type searches every dictionary in a fixed order, virtual
		/// servers first and property mappings last, so an id present in two dictionaries resolves
		/// to the earlier one. An id found nowhere throws. A non-null type outside these cases
		/// throws ArgumentException.
		/// </summary>
		public override object GetInfoItemByDbId(int id, Type xmlItemType)
		{
			if (xmlItemType == typeof(SPS2003VirtualServer))
			{
				if (_idToVirtualServer.TryGetValue(id, out SPS2003VirtualServer virtualServer))
					return virtualServer;
				return null;
			}
			if (xmlItemType != null && SPS2003Site.IsOrParentOfType(xmlItemType))
			{
				if (_idToSite.TryGetValue(id, out SPS2003Site site))
					return site;
				return null;
			}
			if (xmlItemType == typeof(SPS2003BaseList) ||
				xmlItemType == typeof(SPS2003DocumentLibrary) ||
				xmlItemType == typeof(SPS2003ImageLibrary) ||
				xmlItemType == typeof(SPS2003AreaListing) ||
				xmlItemType == typeof(SPS2003List) ||
				xmlItemType == typeof(SPS2003ListTemplate))
			{
				if (_idToList.TryGetValue(id, out SPS2003Folder ml))
					return ml;
				return null;
			}
			if (xmlItemType == typeof(SPS2003Folder))
			{
				if (_idToFolder.TryGetValue(id, out SPS2003Folder folder))
					return folder;
				return null;
			}
			if (xmlItemType == typeof(SPS2003File))
			{
				if (_idToFile.TryGetValue(id, out SPS2003File file))
					return file;
				return null;
			}
			if (xmlItemType == typeof(SPS2003InfoItemProperty))
			{
				if (_idToProperty.TryGetValue(id, out InfoItemProperty infoItemProperty))
					return infoItemProperty;
				return null;
			}
			if (xmlItemType == typeof(InfoItemPropertySet))
			{
				if (_idToPropertySet.TryGetValue(id, out InfoItemPropertySet infoItemPropertySet))
					return infoItemPropertySet;
				return null;
			}
			if (xmlItemType == typeof(PropertyMapping))
			{
				if (_idToPropertyMapper.TryGetValue(id, out PropertyMapping infoItemPropertyMapping))
					return infoItemPropertyMapping;
				return null;
			}
			if (xmlItemType == null)
			{
				if (_idToVirtualServer.ContainsKey(id))
					return _idToVirtualServer[id];
				if (_idToSite.ContainsKey(id))
					return _idToSite[id];
				if (_idToList.ContainsKey(id))
					return _idToList[id];
				if (_idToFolder.ContainsKey(id))
					return _idToFolder[id];
				if (_idToFile.ContainsKey(id))
					return _idToFile[id];
				if (_idToProperty.ContainsKey(id))
					return _idToProperty[id];
				if (_idToPropertySet.ContainsKey(id))
					return _idToPropertySet[id];
				if (_idToPropertyMapper.ContainsKey(id))
					return _idToPropertyMapper[id];
				throw new Exception("Unknown DB Id");
			}
			throw new ArgumentException("type");
		}

		public object GetInfoItemByDbId(string sps2003TypeAsString, int id)
		{
			// Assembly.GetType returns null for a name not defined in this assembly. The call then
			// falls into the null-type search across all dictionaries.
			Type sps2003Type = GetType().Assembly.GetType(sps2003TypeAsString);

			return GetInfoItemByDbId(id, sps2003Type);
		}

		/// <summary>
		/// Users, roles and groups share _idToItemSecurityEntity, so the requested type picks the
		/// dictionary and is not compared to the entity found. For example, asking for SPRole with
		/// a group's id returns that group.
		/// </summary>
		public object GetSecurityItemByDbId(int id, Type securityItemType)
		{
			if (securityItemType == typeof(AccessControlList))
			{
				if (_idToAcl.TryGetValue(id, out AccessControlList accessControlList))
					return accessControlList;
				return null;
			}
			if (securityItemType == typeof(SPUser))
			{
				if (_idToItemSecurityEntity.TryGetValue(id, out SecurityEntity user))
					return user;
				return null;
			}
			if (securityItemType == typeof(SPRole))
			{
				if (_idToItemSecurityEntity.TryGetValue(id, out SecurityEntity role))
					return role;
				return null;
			}
			if (securityItemType == typeof(SPGroup))
			{
				if (_idToItemSecurityEntity.TryGetValue(id, out SecurityEntity group))
					return group;
				return null;
			}
			throw new ArgumentException("securityItemType");
		}

		public object GetInfoItemPropertyByDbId(int id, Type propertyType)
		{
			// Looks only in _idToProperty, whatever the property type.
			if (_idToProperty.TryGetValue(id, out InfoItemProperty property))
				return property;
			return null;
		}

		/// <summary>
		/// Maps a simple class name to a Command subclass type. On the first call it builds
		/// _commandNameToType from every assembly that declares this handler's type or one of its
		/// base types. Later calls reuse that map. An unknown name throws ArgumentException.
		/// </summary>
		protected override Type GetCommandType(string commandTypeName)
		{
			if (_commandNameToType == null)
			{
				_commandNameToType = new Dictionary<string, Type>();

				List<Assembly> assembliesWithCommands = new List<Assembly>();

				// The walk goes from the most derived type up to object, and each assembly is
				// added once, in the order it is first met.
				for (Type curT = GetType(); curT != null; curT = curT.BaseType)
				{
					Assembly curAssembly = curT.Assembly;

					if (!assembliesWithCommands.Contains(curAssembly))
						assembliesWithCommands.Add(curAssembly);
				}

				foreach (Assembly curAssembly in assembliesWithCommands)
				{
					try
					{
						foreach (Type t in curAssembly.GetTypes())
						{
							if (t.IsSubclassOf(typeof(Command)))
							{
								try
								{
									// An indexer assignment replaces on a duplicate name, so a
									// Command class in a base type's assembly overrides a
									// same-named class found earlier in a derived type's assembly.
									_commandNameToType[t.Name] = t;
								}
								catch (ReflectionTypeLoadException e)
								{
									Log.WriteLine(LogLevel.Error, LogName, "GetCommandType: Failed loading type.", e);
								}
							}
						}
					}
					catch (ReflectionTypeLoadException ex)
					{
						// When some types in an assembly fail to load, ex.Types still holds the
						// types that did load, with null entries for the rest. Those loaded
						// Command types are registered.
						try
						{
							foreach (Type t in ex.Types)
							{
								if (t != null && t.IsSubclassOf(typeof(Command)))
									_commandNameToType[t.Name] = t;
							}
						}
						catch
						{
						}

						Log.WriteLine(LogLevel.Error, LogName, "GetCommandType: Failed loading some types.", ex);
					}
				}
			}

			if (!_commandNameToType.TryGetValue(commandTypeName, out Type commandType))
				throw new ArgumentException("type");

			return commandType;
		}
	}
}
