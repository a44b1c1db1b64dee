/*
 * Writes changed InfoItems back to the site, list, folder and file tables, and removes or flags
 * removed ones. ModifyItem and RemoveItem dispatch on the item's runtime type to one method per
 * kind. Each method fetches a parameterized command from DbBoundary's cache under a key made of an
 * operation name plus the info store's Title. On first use it builds and caches the command; later
 * calls only reset parameter values and execute. Per-item extra data is serialized to XML and
 * stored as UTF-8 bytes. Removal walks sites, lists and folders recursively and records each
 * handled item in _deletedItems so a shared subtree is processed once. Folder row ids come from
 * _folderToId and its reverse, _idToFolder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;


using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	public partial class SPS2003DbHandler
	{
		#region UpdateItem

		/// <summary>
		/// Tests run in the order Site, Folder, File, so an item matching more than one kind goes
		/// to the first match; an item matching none throws DEUnexpectedException.
		/// </summary>
		protected override void ModifyItem( InfoItem item )
		{
			if( item is SPS2003Site )
				UpdateSite( (SPS2003Site)item );
			else if( item is SPS2003Folder )
				UpdateFolder( (SPS2003Folder)item );
			else if( item is SPS2003File )
				UpdateFile( (SPS2003File)item );
			else
				throw new Talnelio.DE2.Common.DEUnexpectedException();
		}

		/// <summary>
		/// Rewrites every column of the site's row, matched by site.Id, from the in-memory site.
		/// After the row is written it refreshes the site's columns and then its content types.
		/// </summary>
		private void UpdateSite( SPS2003Site site )
		{
			Log.WriteLine( LogLevel.DMP, LogName, "SPS2003DbHandler\tUpdateSite\t{0}", site );

			// Look up extra fields
			object language = DBNull.Value;
			// Both values start as DBNull.Value so the parameters write SQL NULL unless a branch
			// below fills them. Only an SPS2003Wss supplies a template; an
			// SPS2003GlobalSiteTemplate supplies only a language id.
			object template = DBNull.Value;
			if( site is SPS2003Wss )
			{
				// A null Language or Template on an SPS2003Wss leaves its column NULL instead of
				// throwing.
				if( site.Language != null )
					language = site.Language.LanguageId;
				if( site.Template != null )
					template = site.Template.Name;
			} 
			else if (site is SPS2003GlobalSiteTemplate)
				language = ((SPS2003GlobalSiteTemplate)site).LanguageId;

			// The deploy source is stored as its Url, or as null when the site has none.
			string siteDeploySource = null;
			if (site.DeploySource != null)
				siteDeploySource = site.DeploySource.Url;

			// The extra-data shape depends on the store type: SPS2003 stores get
			// SPS2003SiteExtraData, and every other store type gets SPS2007SiteExtraData. Both are
			// held in one variable and serialized the same way.
			SPS2003SiteExtraData extraData;
			if( _infoStore.InfoStoreType == InfoStoreType.SPS2003 )
				extraData = new SPS2003SiteExtraData( site );
			else
				extraData = new SPS2007SiteExtraData( site );

			// Serialize extraData to byte array
			var extraDataBytes = System.Text.Encoding.UTF8.GetBytes( Utils.SerializeToXml( extraData ) );

			// Get command
			string dataCommandKey = "UpdateSitesTableCommand" + _infoStore.Title;
			// Keying the cache on the store Title gives stores with distinct Titles their own
			// command text, since table and column names come from instance fields. A null result
			// means this is the first site update under this key.
			var dataCommand = DbBoundary.TryGetDataCommand( dataCommandKey );

			if( dataCommand == null )
			{
				// Create command
				string dataCommandText = String.Format(
					"UPDATE {0} SET {1} = @siteUid, {2} = @siteName, {3} = @siteTitle, {4} = @siteDescription,"
					+ " {5} = @siteUrl, {6} = @siteDbName, {7} = @siteLanguageId, {8} = @siteTemplate, {9} = @siteOwner,"
					+ " {10} = @siteRootSiteUid, {11} = @siteDeploySource,"
					+ "{12} = @extraData WHERE {13} = @siteId",
					_sitesTable,
					_siteUidColumn,
					_siteNameColumn,
					_siteTitleColumn,
					_siteDescriptionColumn,
					_siteUrlColumn,
					_siteDbNameColumn,
					_siteLanguageIdColumn,
					_siteTemplateColumn,
					_siteOwnerColumn,
					_siteRootSiteUidColumn,
					_siteDeploySourceColumn,
					_siteExtraDataColumn,
					_siteIdColumn );

				// Each placeholder name added below must match the one in the SQL text and in the
				// SetDataParameterValue calls further down. A mismatch leaves a value unbound.
				dataCommand = DbBoundary.CreateDataCommand( dataCommandText );

				// Parameters
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _siteUidColumn, "@siteUid" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _siteNameColumn, "@siteName" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _siteTitleColumn, "@siteTitle" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _siteDescriptionColumn, "@siteDescription" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _siteUrlColumn, "@siteUrl" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _siteDbNameColumn, "@siteDbName" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _siteLanguageIdColumn, "@siteLanguageId" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _siteTemplateColumn, "@siteTemplate" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _siteOwnerColumn, "@siteOwner" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _siteRootSiteUidColumn, "@siteRootSiteUid" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _siteDeploySourceColumn, "@siteDeploySource" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _siteExtraDataColumn, "@extraData" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _siteIdColumn, "@siteId" ) );

				// Once cached, the command is reused with only its values replaced, so the
				// parameter set above is built once per key.
				DbBoundary.AddCommandToCache( dataCommandKey, dataCommand );
			}

			// The Guid is written in its string form, not as a native guid value.
			DbBoundary.SetDataParameterValue( dataCommand, "@siteUid", site.Guid.ToString() );
			DbBoundary.SetDataParameterValue( dataCommand, "@siteName", site.Name );
			DbBoundary.SetDataParameterValue( dataCommand, "@siteTitle", site.Title );
			DbBoundary.SetDataParameterValue( dataCommand, "@siteDescription", site.Description );
			DbBoundary.SetDataParameterValue( dataCommand, "@siteUrl", site.Url );
			DbBoundary.SetDataParameterValue( dataCommand, "@siteDbName", site.SiteDbName );
			DbBoundary.SetDataParameterValue( dataCommand, "@siteLanguageId", language );
			DbBoundary.SetDataParameterValue( dataCommand, "@siteTemplate", template );
			// A site without an owner stores null in the owner column.
			DbBoundary.SetDataParameterValue( dataCommand, "@siteOwner", site.Owner != null ? site.Owner.Name : null );
			// The root id is read from the site returned by GetRootSite(), not from the site
			// itself.
			DbBoundary.SetDataParameterValue( dataCommand, "@siteRootSiteUid", site.GetRootSite().RootSiteId );
			DbBoundary.SetDataParameterValue( dataCommand, "@siteDeploySource", siteDeploySource );
			DbBoundary.SetDataParameterValue( dataCommand, "@extraData", extraDataBytes );
			DbBoundary.SetDataParameterValue( dataCommand, "@siteId", site.Id );
			dataCommand.ExecuteNonQuery();

			// Site content types are being updated by a different method
			UpdateSiteColumns( site );
			// This runs after the row update has executed, so the site row exists in its new form
			// before its content types are refreshed.
			UpdateItemContentTypes( site );
		}

		/// <summary>
		/// A list is handled as both a list and a folder. For an SPS2003BaseList the lists-table
		/// row and its content types are updated first. Execution then falls through to update the
		/// folders-table row that lists share with plain folders. A plain folder skips the first
		/// block.
		/// </summary>
		private void UpdateFolder( SPS2003Folder folder )
		{
			if (folder is SPS2003BaseList)
			{
				var list = folder as SPS2003BaseList;
				Log.WriteLine( LogLevel.DMP, LogName, "SPS2003DbHandler\tUpdateList\t{0}", list );

				// List extra data is serialized separately from the folder extra data written
				// further down; each table gets its own blob.
				var extraDataList = System.Text.Encoding.UTF8.GetBytes( Utils.SerializeToXml( new SPS2003ListExtraData( list ) ) );

				// Get command
				string dataCommandListKey = "UpdateListsTableCommand" + _infoStore.Title;

				// The list command has its own cache key, separate from the folder commands used
				// below.
				var dataCommandList = DbBoundary.TryGetDataCommand( dataCommandListKey );

				if( dataCommandList == null )
				{
					// Create command
					string dataCommandText = String.Format(
						"UPDATE {0}" +
						" SET {1} = @uid, {2} = @serverTemplate, {3} = @baseType, {4} = @name," +
						" {5} = @title, {6} = @displayName, {7} = @url, {8} = @childrenPropertySet," +
						" {9} = @contentApproval, {10} = @supportVersions," +
						" {11} = @allowAttachments, {12} = @description, {13} = @extraData WHERE {14} = @id",
						_listsTable,
						_listGuidColumn,
						_listServerTemplateColumn,
						_listBaseTypeColumn,
						_listNameColumn,
						_listTitleColumn,
						_listDisplayNameColumn,
						_listUrlColumn,
						_listChildrenPropertySetColumn,
						_listContentApprovalColumn,
						_listSupportVersioningColumn,
						_listAllowAttachementsColumn,
						_listDescriptionColumn,
						_listExtraDataColumn,
						_listIdColumn );

					// The parameter order here does not need to match the SQL order, because
					// values are set by name.
					dataCommandList = DbBoundary.CreateDataCommand( dataCommandText );

					// Parameters
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listGuidColumn, "@uid" ) );
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listServerTemplateColumn, "@serverTemplate" ) );
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listBaseTypeColumn, "@baseType" ) );
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listNameColumn, "@name" ) );
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listTitleColumn, "@title" ) );
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listDisplayNameColumn, "@displayName" ) );
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listUrlColumn, "@url" ) );
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listChildrenPropertySetColumn, "@childrenPropertySet" ) );
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listContentApprovalColumn, "@contentApproval" ) );
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listSupportVersioningColumn, "@supportVersions" ) );
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listAllowAttachementsColumn, "@allowAttachments" ) );
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listDescriptionColumn, "@description" ) );
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listExtraDataColumn, "@extraData" ) );
					dataCommandList.Parameters.Add( DbBoundary.CreateDataParameter( _listIdColumn, "@id" ) );

					DbBoundary.AddCommandToCache( dataCommandListKey, dataCommandList );
				}

				// As with sites, the Guid goes in as a string.
				DbBoundary.SetDataParameterValue( dataCommandList, "@uid", list.Guid.ToString() );
				DbBoundary.SetDataParameterValue( dataCommandList, "@serverTemplate", list.ServerTemplate );
				DbBoundary.SetDataParameterValue( dataCommandList, "@baseType", list.BaseType );
				DbBoundary.SetDataParameterValue( dataCommandList, "@name", list.Name );
				DbBoundary.SetDataParameterValue( dataCommandList, "@title", list.Title );
				DbBoundary.SetDataParameterValue( dataCommandList, "@displayName", list.DisplayName );
				DbBoundary.SetDataParameterValue( dataCommandList, "@url", list.Url );
				// ChildrenPropertySet must be non-null here, because its Id is read without a
				// check.
				DbBoundary.SetDataParameterValue( dataCommandList, "@childrenPropertySet", list.ChildrenPropertySet.Id );
				DbBoundary.SetDataParameterValue( dataCommandList, "@contentApproval", list.ContentApproval );
				DbBoundary.SetDataParameterValue( dataCommandList, "@supportVersions", list.SupportVersions );
				DbBoundary.SetDataParameterValue( dataCommandList, "@allowAttachments", list.SupportAttachments );
				DbBoundary.SetDataParameterValue( dataCommandList, "@description", list.Description );
				DbBoundary.SetDataParameterValue( dataCommandList, "@extraData", extraDataList );
				DbBoundary.SetDataParameterValue( dataCommandList, "@id", list.Id );

				dataCommandList.ExecuteNonQuery();

				// Content types are refreshed after the list row has been written.
				UpdateItemContentTypes( list );
			}

			// The folders-table update below also runs for lists, after their list-row update.
			Log.WriteLine( LogLevel.DMP, LogName, "SPS2003DbHandler\tUpdateFolder\t{0}", folder );

			// A list's folder row takes the list's Title as its name; a plain folder uses its
			// Name.
			var folderName = folder is SPS2003BaseList ? ((SPS2003BaseList)folder).Title : folder.Name;
			// The folders-table id comes from _folderToId rather than from the item, so the folder
			// must already be registered there.
			var folderId = _folderToId[folder];
			// As with sites, the deploy source is stored as its Url or as null.
			string folderDeploySource = null;
			if (folder.DeploySource != null)
				folderDeploySource = folder.DeploySource.Url;
			var extraData = System.Text.Encoding.UTF8.GetBytes( Utils.SerializeToXml( new SPS2003FolderExtraData( folder ) ) );

			// Get command
			IDbCommand dataCommand;
			// Lists and plain folders use different commands. The list variant's SQL sets no
			// properties column. Its cache key adds the SPS2003BaseList type name so it never
			// collides with the plain-folder command under the same store Title.
			if( folder is SPS2003BaseList )
			{
				string dataCommandKey = "UpdateFoldersTableCommand" + typeof( SPS2003BaseList ).Name + _infoStore.Title;
				dataCommand = DbBoundary.TryGetDataCommand( dataCommandKey );
				if( dataCommand == null )
				{
					// Create command
					string dataCommandText = String.Format(
						"UPDATE {0} SET {1} = @folderName, {2} = @folderSpsId, {3} = @folderUrl, {4} = @folderDeploySource, {5} = @folderExtraData" +
						" WHERE {6} = @folderId",
						_foldersTable,
						_folderNameColumn,
						_folderSpsIdColumn,
						_folderUrlColumn,
						_folderDeploySourceColumn,
						_folderExtraDataColumn,
						_folderIdColumn );

					dataCommand = DbBoundary.CreateDataCommand( dataCommandText );

					// Parameters
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderNameColumn, "@folderName" ) );
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderSpsIdColumn, "@folderSpsId" ) );
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderUrlColumn, "@folderUrl" ) );
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderDeploySourceColumn, "@folderDeploySource" ) );
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderExtraDataColumn, "@folderExtraData" ) );
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderIdColumn, "@folderId" ) );
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderPropertiesColumn, "@properties" ) );

					DbBoundary.AddCommandToCache( dataCommandKey, dataCommand );
				}
			}
			else
			{
				// Plain folders use this command, which also writes the item's properties.
				string dataCommandKey = "UpdateFoldersTableCommand" + _infoStore.Title;
				dataCommand = DbBoundary.TryGetDataCommand( dataCommandKey );
				if( dataCommand == null )
				{
					// Create command
					string dataCommandText = String.Format(
						"UPDATE {0} SET {1} = @folderName, {2} = @folderSpsId, {3} = @folderUrl, {4} = @folderDeploySource, {5} = @folderExtraData,"
						+ " {6} = @properties WHERE {7} = @folderId",
						_foldersTable,
						_folderNameColumn,
						_folderSpsIdColumn,
						_folderUrlColumn,
						_folderDeploySourceColumn,
						_folderExtraDataColumn,
						_folderPropertiesColumn,
						_folderIdColumn );

					dataCommand = DbBoundary.CreateDataCommand( dataCommandText );

					// Parameters
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderNameColumn, "@folderName" ) );
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderSpsIdColumn, "@folderSpsId" ) );
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderUrlColumn, "@folderUrl" ) );
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderDeploySourceColumn, "@folderDeploySource" ) );
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderExtraDataColumn, "@folderExtraData" ) );
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderIdColumn, "@folderId" ) );
					dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderPropertiesColumn, "@properties" ) );

					DbBoundary.AddCommandToCache( dataCommandKey, dataCommand );
				}
			}

			// Values are set by placeholder name, so both command variants share these calls.
			DbBoundary.SetDataParameterValue( dataCommand, "@folderName", folderName );
			DbBoundary.SetDataParameterValue( dataCommand, "@folderSpsId", folder.SpsId );
			DbBoundary.SetDataParameterValue( dataCommand, "@folderUrl", folder.Url );
			DbBoundary.SetDataParameterValue( dataCommand, "@folderDeploySource", folderDeploySource );
			DbBoundary.SetDataParameterValue( dataCommand, "@folderExtraData", extraData );
			DbBoundary.SetDataParameterValue( dataCommand, "@folderId", folderId );
			// Only the plain-folder command has @properties in its SQL text, so only that path
			// computes and sets the properties value.
			if( !( folder is SPS2003BaseList ) )
				DbBoundary.SetDataParameterValue( dataCommand, "@properties", GetItemPropertiesData( folder ) );

			dataCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Updates the file row matched by file.Id: its name, ids, URL, deploy source, parent
		/// folder id, properties, version and extra data.
		/// </summary>
		private void UpdateFile( SPS2003File file )
		{
			// The stored value ends up null when there is no deploy source. Otherwise it is the
			// source's Id and full type name joined by "|##|"; for example, Id 42 of a type named
			// A.B gives "42|##|A.B".
			object fileDeploySource = file.DeploySource == null ? null : file.DeploySource.Url;
			if (file.DeploySource != null)
				fileDeploySource = file.DeploySource.Id.ToString() + "|##|" + file.DeploySource.GetType().FullName;

			// A file directly under a list takes the list's folders-table id from _folderToId.
			// Under any other parent, the parent's own Id is used as the folder id.
			int folderId = file.Parent is SPS2003BaseList
								? _folderToId[ file.Parent as SPS2003Folder ]
								: file.Parent.Id;

			// Get command
			string dataCommandKey = "UpdateSPS2003FileCommand" + _infoStore.Title;

			var dataCommand = DbBoundary.TryGetDataCommand( dataCommandKey );
			// Extra data is serialized on every call, whether or not the command was already
			// cached.
			var extraData = System.Text.Encoding.UTF8.GetBytes( Utils.SerializeToXml( new SPS2003FileExtraData( file ) ) );

			if( dataCommand == null )
			{
				// Create command
				string dataCommandText = String.Format(
					"UPDATE {0} SET {1} = @name, {2} = @spsId, {3} = @url, {4} = @deploySource, {5} = @folderId, {6} = @properties, {7} = @version, {8} =@extraData WHERE {9} = @id",
					_filesTable,
					_fileNameColumn,
					_fileSpsIdColumn,
					_fileUrlColumn,
					_fileDeploySourceColumn,
					_fileFolderIdColumn,
					_filePropertiesColumn,
					_fileVersionColumn,
					_fileExtraDataColumn,
					_fileIdColumn );

				// Values are bound by name, so the order in which parameters are added does not
				// have to follow the SET clause.
				dataCommand = DbBoundary.CreateDataCommand( dataCommandText );

				// Parameters
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _fileNameColumn, "@name" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _fileSpsIdColumn, "@spsId" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _fileUrlColumn, "@url" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _fileDeploySourceColumn, "@deploySource" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _fileFolderIdColumn, "@folderId" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _filePropertiesColumn, "@properties" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _fileIdColumn, "@id" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _fileVersionColumn, "@version" ) );
				dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _fileExtraDataColumn, "@extraData" ) );

				DbBoundary.AddCommandToCache( dataCommandKey, dataCommand );
			}

			// Every parameter is reset on each call, so no value carries over from the previous
			// file through the cached command.
			DbBoundary.SetDataParameterValue( dataCommand, "@name", file.Name );
			DbBoundary.SetDataParameterValue( dataCommand, "@spsId", file.SpsId );
			DbBoundary.SetDataParameterValue( dataCommand, "@url", file.Url );
			DbBoundary.SetDataParameterValue( dataCommand, "@deploySource", fileDeploySource );
			DbBoundary.SetDataParameterValue( dataCommand, "@folderId", folderId );
			DbBoundary.SetDataParameterValue( dataCommand, "@properties", GetItemPropertiesData( file ) );
			DbBoundary.SetDataParameterValue( dataCommand, "@id", file.Id );
			DbBoundary.SetDataParameterValue( dataCommand, "@version", file.Version );
			DbBoundary.SetDataParameterValue( dataCommand, "@extraData", extraData );

			dataCommand.ExecuteNonQuery();
		}

		#endregion // UpdateItem

		#region RemoveItem

		/// <summary>
		/// SPS2003HomeArea is tested before SPS2003Site, and both go to DeleteSite. SPS2003BaseList
		/// is tested before SPS2003Folder, so a list reaches DeleteList, which removes both its
		/// list row and its folder hierarchy.
		/// </summary>
		protected override void RemoveItem( InfoItem item )
		{
			if( item is SPS2003HomeArea )
				DeleteSite( (SPS2003Site)item );
			else if( item is SPS2003Site )
				DeleteSite( (SPS2003Site)item );
			else if( item is SPS2003BaseList )
				DeleteList( (SPS2003BaseList)item );
			else if( item is SPS2003Folder )
				DeleteFolder( (SPS2003Folder)item );
			else if( item is SPS2003File )
				DeleteFile( (SPS2003File)item );
			else
				throw new Talnelio.DE2.Common.DEUnexpectedException();
		}

		/// <summary>
		/// Collects, depth first, the _folderToId ids of descendant folders whose SpsId presence
		/// matches inSps. A non-matching folder is skipped together with its whole subtree, and
		/// non-folder children are ignored. For example, with inSps true, folder A (SpsId set)
		/// holding B (SpsId null) holding C (SpsId set) yields only A's id.
		/// </summary>
		private List<int> AllChildFolderIds( SPS2003Folder folder, bool inSps )
		{
			List<int> ids = new List<int>();
			// Only direct children are enumerated here; deeper levels come from the recursive call
			// below.
			foreach( InfoItem item in folder )
			{
				if( item is SPS2003Folder )
				{
					// If we're looking for deleted folders, inSps should be True AND the folder's SpsId is NOT NULL.
					// If we're looking for all other folders, inSps should be TRUE AND the folder's SpsId is NULL.
					if( inSps && ((SPS2003Folder)item).SpsId != null || !inSps && ((SPS2003Folder)item).SpsId == null )
					{
						ids.Add( _folderToId[item as SPS2003Folder] );
						ids.AddRange( AllChildFolderIds( (SPS2003Folder)item, inSps ) );
					}
				}
			}
			return ids;
		}

		/// <summary>
		/// Removes a site and everything under it. It marks the site handled, removes child lists
		/// and sub-sites, deletes or flags the site row, and then removes its template and name
		/// data. Other child item kinds are not visited here.
		/// </summary>
		private void DeleteSite( SPS2003Site site )
		{
			Log.WriteLine( LogLevel.DMP, LogName, "SPS2003DbHandler\tDeleteSite\t{0}", site );
			// A site already handled returns at once, so recursion over shared or repeated items
			// does no second delete.
			if (_deletedItems.Contains(site))
				return;

			// The site is added before its children are visited, so any path that reaches it again
			// stops at the check above.
			_deletedItems.Add( site );

			// delete child items
			foreach (InfoItem item in site)
			{
				if (item is SPS2003BaseList)
					DeleteList((SPS2003BaseList)item);
				else if (item is SPS2003Site)
					DeleteSite((SPS2003Site)item);
			}

			int siteId = site.Id;
			// A site whose Guid is empty or Constants.BadItemId has its row removed. Any other
			// site keeps its row with the deleted column set.
			if (site.Guid == Guid.Empty || site.Guid == Constants.BadItemId)
			{
				string dataCommandKey = "DeleteSiteByIDCommand" + _infoStore.Title;
				IDbCommand dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
				string dataCommandText;

				if (dataCommand == null)
				{
					dataCommandText = string.Format("DELETE FROM {0} WHERE {1} = @id",
							_sitesTable, _siteIdColumn);

					dataCommand = DbBoundary.CreateDataCommand(dataCommandText);

					// Parameters
					dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_siteIdColumn, "@id"));
					DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
				}

				DbBoundary.SetDataParameterValue(dataCommand, "@id", siteId);
				dataCommand.ExecuteNonQuery();
			}
			else
			{
				string dataCommandKey = "UpdateSiteAsDeletedCommand" + _infoStore.Title;
				IDbCommand dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
				string dataCommandText;

				if (dataCommand == null)
				{
					dataCommandText = string.Format("UPDATE {0} SET {1} = @isDeleted WHERE {2} = @id",
							_sitesTable, _siteIsDeletedColumn, _siteIdColumn);

					dataCommand = DbBoundary.CreateDataCommand(dataCommandText);

					// Parameters
					dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_siteIsDeletedColumn, "@isDeleted", 1));
					dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_siteIdColumn, "@id"));
					DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
				}

				DbBoundary.SetDataParameterValue(dataCommand, "@id", siteId);
				dataCommand.ExecuteNonQuery();
			}

			// remove site template and name information
			RemoveSiteTemplate( site.Id );
		}

		/// <summary>
		/// Removes a list: DeleteFolder(list) first handles the folder rows under the list and the
		/// files in them, then the list row is deleted or flagged.
		/// </summary>
		private void DeleteList( SPS2003BaseList list )
		{
			Log.WriteLine( LogLevel.DMP, LogName, "SPS2003DbHandler\tDeleteList\t{0}", list );

			// This check comes before DeleteFolder, because DeleteFolder itself adds the list to
			// _deletedItems.
			if (_deletedItems.Contains(list))
				return;

			DeleteFolder(list);
			_deletedItems.Add( list );

			// Get list id
			int listId = list.Id;

			// The row is deleted outright when the Guid is empty or BadItemId, or when the list is
			// not IsDeleted. Only a list with a real Guid that IsDeleted keeps its row, flagged.
			// For example, a list with a valid Guid and IsDeleted false is removed.
			if (list.Guid == Guid.Empty || list.Guid == Constants.BadItemId || !list.IsDeleted)
			{
				string dataCommandKey = "DeleteListByIDCommand" + _infoStore.Title;
				IDbCommand dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
				string dataCommandText;

				if (dataCommand == null)
				{
					dataCommandText = string.Format("DELETE FROM {0} WHERE {1} = @id",
							_listsTable, _listIdColumn);

					dataCommand = DbBoundary.CreateDataCommand(dataCommandText);

					// Parameters
					dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_listIdColumn, "@id"));
					DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
				}

				DbBoundary.SetDataParameterValue(dataCommand, "@id", listId);
				dataCommand.ExecuteNonQuery();
			}
			else
			{
				string dataCommandKey = "UpdateListAsDeletedCommand" + _infoStore.Title;
				IDbCommand dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
				string dataCommandText;

				if (dataCommand == null)
				{
					dataCommandText = string.Format("UPDATE {0} SET {1} = @isDeleted WHERE {2} = @id",
							_listsTable, _listIsDeletedColumn, _listIdColumn);

					dataCommand = DbBoundary.CreateDataCommand(dataCommandText);

					// Parameters
					dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_listIsDeletedColumn, "@isDeleted", 1));
					dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_listIdColumn, "@id"));
					DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
				}

				DbBoundary.SetDataParameterValue(dataCommand, "@id", listId);
				dataCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Removes or flags a folder, the descendant folders selected by AllChildFolderIds, and the
		/// files in all of them. Two statements are built over one comma-separated id list, with
		/// files handled before folders.
		/// </summary>
		private void DeleteFolder( SPS2003Folder folder )
		{
			Log.WriteLine( LogLevel.DMP, LogName, "SPS2003DbHandler\tDeleteFolder\t{0}", folder );

			// A folder already handled returns early, whether it was reached through DeleteList,
			// DeleteSite or directly.
			if (_deletedItems.Contains(folder))
				return;

			_deletedItems.Add( folder );
			// deleted is true only when ExistsInSPS2003 reports the folder and its IsDeleted is
			// set. The flag picks which descendants are collected (by SpsId presence) and whether
			// rows are flagged or physically deleted.
			bool deleted = ((SPS2003InfoStore)_infoStore).ExistsInSPS2003( folder ) && folder.IsDeleted;

			// Get - recursively - all the child folder Ids.
			List<int> folderIds = AllChildFolderIds( folder, deleted );

			// Note which folders need to be removed from the _deletedItems list. We do this in a separate loop to
			// avoid an InvalidOperationException (we can't modify a list while iterating through it). Assuming SPS2003DbHandler()
			// was called with a list of infoItems that were loaded from the InfoStoreDbHandler() class, the item should exist in
			// _deletedItems (if they were deleted). However, there is a possibility that the item do not exist in the _deletedItems.
			foreach( int id in new List<int>( folderIds ) )
			{
				// The loop runs over a copy so folderIds can shrink during it. A descendant
				// already in _deletedItems is dropped from this statement. Any other descendant is
				// recorded as handled, so later calls skip it.
				SPS2003Folder spFolder = _idToFolder[id];
				if( _deletedItems.Contains( spFolder ) )
					folderIds.Remove( id );
				else
					_deletedItems.Add( spFolder );
			}

			// The target's own id is appended after the filter, which would otherwise drop it
			// because the folder was added to _deletedItems above.
			int selectedFolderId = _folderToId[folder];

			// Add the ID of the folder we're trying to delete to the list.
			folderIds.Add( selectedFolderId );

			// Convert the list into a string of comma-delimited IDs.
			int[] tmpFolderIds = folderIds.ToArray();
			// The target id is always present, so the string is never empty. For example, ids 7,
			// 12 and 3 build "7, 12, 3, ", and cutting the last two characters gives "7, 12, 3".
			string folderIdsString = string.Empty;
			for( int i = 0; i < tmpFolderIds.Length; i++ )
			{
				folderIdsString = folderIdsString + tmpFolderIds[i] + ", ";
			}

			if( folderIdsString.Length > 0 )
			{
				folderIdsString = folderIdsString.Substring( 0, folderIdsString.Length - 2 );
			}

			// An exception from any statement propagates to the caller. The folder and its
			// descendants are already in _deletedItems by then, so a later call for them on this
			// handler returns early.
			try
			{
				string dataCommandKey;
				string dataCommandText;
				IDbCommand dataCommand;

				// If the folder is deleted, update (file and folder) IsDeleted property.
				if (deleted)
				{
					// The IN list differs per call, so the SQL text is rebuilt every time. A
					// cached command gets the new CommandText, and only its parameter object
					// carries over.
					dataCommandKey = "UpdateFileInFolderHierarchyCommand" + _infoStore.Title;
					dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
					dataCommandText = string.Format("UPDATE {0} SET {1} = @isDeleted WHERE {2} IN ({3})", _filesTable, _fileIsDeletedColumn, _fileFolderIdColumn, folderIdsString);

					if (dataCommand == null)
					{
						dataCommand = DbBoundary.CreateDataCommand(dataCommandText);
						dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _fileIsDeletedColumn, "@isDeleted", 1 ) );
						DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
					}
					else
					{
						dataCommand.CommandText = dataCommandText;
					}

					dataCommand.ExecuteNonQuery();

					// Folders are flagged after their files, using the same id list, so both
					// tables cover the same hierarchy.
					dataCommandKey = "UpdateFolderInFolderHierarchyCommand" + _infoStore.Title;
					dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
					dataCommandText = string.Format(
						"UPDATE {0} SET {1} = @isDeleted WHERE {2} IN ({3})",
						_foldersTable,
						_folderIsDeletedColumn,
						_folderIdColumn,
						folderIdsString );

					if (dataCommand == null)
					{
						dataCommand = DbBoundary.CreateDataCommand(dataCommandText);
						dataCommand.Parameters.Add( DbBoundary.CreateDataParameter( _folderIsDeletedColumn, "@isDeleted", 1 ) );
						DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
					}
					else
					{
						dataCommand.CommandText = dataCommandText;
					}

					dataCommand.ExecuteNonQuery();
				}
				else
				{
					// Remove the rows from the database.
					dataCommandKey = "DeleteFileInFolderHierarchyCommand" + _infoStore.Title;
					// Files are deleted first, selected by their folder-id column. These commands
					// have no parameters because the ids are embedded in the text.
					dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
					dataCommandText = string.Format("DELETE FROM {0} WHERE {1} IN ({2})", _filesTable, _fileFolderIdColumn, folderIdsString);

					if (dataCommand == null)
					{
						dataCommand = DbBoundary.CreateDataCommand(dataCommandText);
						DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
					}
					else
					{
						dataCommand.CommandText = dataCommandText;
					}

					dataCommand.ExecuteNonQuery();

					// Folder rows are removed only after the files that reference them through the
					// folder-id column.
					dataCommandKey = "DeleteFolderInFolderHierarchyCommand" + _infoStore.Title;
					dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
					dataCommandText = string.Format( "DELETE FROM {0} WHERE {1} IN ({2})", _foldersTable, _folderIdColumn, folderIdsString );

					if (dataCommand == null)
					{
						dataCommand = DbBoundary.CreateDataCommand(dataCommandText);
						DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
					}
					else
					{
						dataCommand.CommandText = dataCommandText;
					}

					dataCommand.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		#endregion // RemoveItem
	}
}
