using System;
using System.Data;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.Db.SqlOM;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Insert of a new site, list/folder or file row: the same columns that UpdateSite,
	/// UpdateFolder and UpdateFile write, plus the keys that ConcreteLoad follows (virtual server,
	/// parent site, list, parent folder) and the type name that LoadSite switches on.
	/// </summary>
	public partial class SPS2003DbHandler
	{
		private IDbCommand GetInsertCommand(string cacheKey, DbSchemaTable table, params object[] columnsAndNames)
		{
			IDbCommand command = DbBoundary.TryGetDataCommand(cacheKey + _infoStore.Title);
			if (command != null)
				return command;

			string columns = string.Empty, values = string.Empty;
			for (int i = 0; i < columnsAndNames.Length; i += 2)
			{
				columns += (i > 0 ? ", " : string.Empty) + columnsAndNames[i];
				values += (i > 0 ? ", " : string.Empty) + columnsAndNames[i + 1];
			}
			command = DbBoundary.CreateDataCommand(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table, columns, values));
			for (int i = 0; i < columnsAndNames.Length; i += 2)
				command.Parameters.Add(DbBoundary.CreateDataParameter((DbSchemaColumn)columnsAndNames[i], (string)columnsAndNames[i + 1]));
			DbBoundary.AddCommandToCache(cacheKey + _infoStore.Title, command);
			return command;
		}

		private void SaveSite(SPS2003Site site)
		{
			Log.WriteLine(LogLevel.DMP, LogName, "SPS2003DbHandler\tSaveSite\t{0}", site);

			object language = DBNull.Value;
			object template = DBNull.Value;
			bool isPortalSite = false;
			if (site is SPS2003Wss)
			{
				if (site.Language != null)
					language = site.Language.LanguageId;
				if (site.Template != null)
					template = site.Template.Name;
			}
			else if (site is SPS2003GlobalSiteTemplate)
				language = ((SPS2003GlobalSiteTemplate)site).LanguageId;
			if (site.Template != null)
				isPortalSite = site.Template.IsPortal;

			bool isRootSite = site is ISPS2003RootSite || site is SPS2003GlobalSiteTemplate;
			SPS2003VirtualServer server = site is SPS2003GlobalSiteTemplate ? null : site.GetVirtualServer();
			SPS2003Site parentSite = site.Parent as SPS2003Site;
			// Every site keeps its root site's uid, a global site template its own (as UpdateSite writes it): the load
			// takes it from the parent only where it is missing.
			ISPS2003RootSite rootSite = site.GetRootSite();
			object rootSiteUid = rootSite.RootSiteId.ToString();
			int rootId = 0;
			if (rootSite != site)
				rootId = ((SPS2003Site)rootSite).Id;

			SPS2003SiteExtraData extraData;
			if (_infoStore.InfoStoreType == InfoStoreType.SPS2003)
				extraData = new SPS2003SiteExtraData(site);
			else
				extraData = new SPS2007SiteExtraData(site);

			IDbCommand dataCommand = GetInsertCommand("InsertSitesTableCommand", _sitesTable,
				_siteVirtualServerIdColumn, "@virtualServerId", _siteRootIdColumn, "@rootId", _siteParentSiteIdColumn, "@parentSiteId",
				_siteTitleColumn, "@siteTitle", _siteNameColumn, "@siteName", _siteDescriptionColumn, "@siteDescription",
				_siteUrlColumn, "@siteUrl", _siteUidColumn, "@siteUid", _siteRootSiteUidColumn, "@siteRootSiteUid",
				_siteDeploySourceColumn, "@siteDeploySource", _siteIsDeletedColumn, "@isDeleted", _siteDbNameColumn, "@siteDbName",
				_siteIsRootSiteColumn, "@isRootSite", _siteIsPortalSiteColumn, "@isPortalSite", _siteTemplateColumn, "@siteTemplate",
				_siteLanguageIdColumn, "@siteLanguageId", _siteOwnerColumn, "@siteOwner", _siteTypeColumn, "@siteType",
				_siteExtraDataColumn, "@extraData");

			DbBoundary.SetDataParameterValue(dataCommand, "@virtualServerId", server != null ? server.Id : 0);
			DbBoundary.SetDataParameterValue(dataCommand, "@rootId", rootId);
			DbBoundary.SetDataParameterValue(dataCommand, "@parentSiteId", parentSite != null ? parentSite.Id : 0);
			DbBoundary.SetDataParameterValue(dataCommand, "@siteTitle", site.Title);
			DbBoundary.SetDataParameterValue(dataCommand, "@siteName", site.Name);
			DbBoundary.SetDataParameterValue(dataCommand, "@siteDescription", site.Description);
			DbBoundary.SetDataParameterValue(dataCommand, "@siteUrl", site.Url);
			DbBoundary.SetDataParameterValue(dataCommand, "@siteUid", site.Guid.ToString());
			DbBoundary.SetDataParameterValue(dataCommand, "@siteRootSiteUid", rootSiteUid);
			DbBoundary.SetDataParameterValue(dataCommand, "@siteDeploySource", site.DeploySource != null ? site.DeploySource.Url : null);
			DbBoundary.SetDataParameterValue(dataCommand, "@isDeleted", site.IsDeleted ? 1 : 0);
			DbBoundary.SetDataParameterValue(dataCommand, "@siteDbName", site.SiteDbName);
			DbBoundary.SetDataParameterValue(dataCommand, "@isRootSite", isRootSite);
			DbBoundary.SetDataParameterValue(dataCommand, "@isPortalSite", isPortalSite);
			DbBoundary.SetDataParameterValue(dataCommand, "@siteTemplate", template);
			DbBoundary.SetDataParameterValue(dataCommand, "@siteLanguageId", language);
			DbBoundary.SetDataParameterValue(dataCommand, "@siteOwner", site.Owner != null ? site.Owner.Name : null);
			DbBoundary.SetDataParameterValue(dataCommand, "@siteType", site.GetType().Name);
			DbBoundary.SetDataParameterValue(dataCommand, "@extraData", System.Text.Encoding.UTF8.GetBytes(Utils.SerializeToXml(extraData)));
			dataCommand.ExecuteNonQuery();

			int newId = DbBoundary.SelectIdentity();
			_idToSite[newId] = site;
			site.Id = newId;

			UpdateSiteColumns(site);
			UpdateItemContentTypes(site);
		}

		private void SaveFolder(SPS2003Folder folder)
		{
			Log.WriteLine(LogLevel.DMP, LogName, "SPS2003DbHandler\tSaveFolder\t{0}", folder);

			SPS2003BaseList list = folder as SPS2003BaseList;
			if (list != null)
			{
				IDbCommand listCommand = GetInsertCommand("InsertListsTableCommand", _listsTable,
					_listGuidColumn, "@uid", _listServerTemplateColumn, "@serverTemplate", _listBaseTypeColumn, "@baseType",
					_listNameColumn, "@name", _listTitleColumn, "@title", _listDisplayNameColumn, "@displayName",
					_listAreaIdColumn, "@areaId", _listUrlColumn, "@url", _listDeploySourceColumn, "@deploySource",
					_listChildrenPropertySetColumn, "@childrenPropertySet", _listIsDeletedColumn, "@isDeleted",
					_listIsAutoCreatedColumn, "@autoCreated", _listContentApprovalColumn, "@contentApproval",
					_listSupportVersioningColumn, "@supportVersions", _listAllowAttachementsColumn, "@allowAttachments",
					_listDescriptionColumn, "@description", _listTypeColumn, "@type", _listExtraDataColumn, "@extraData");

				DbBoundary.SetDataParameterValue(listCommand, "@uid", list.Guid.ToString());
				DbBoundary.SetDataParameterValue(listCommand, "@serverTemplate", list.ServerTemplate);
				DbBoundary.SetDataParameterValue(listCommand, "@baseType", list.BaseType);
				DbBoundary.SetDataParameterValue(listCommand, "@name", list.Name);
				DbBoundary.SetDataParameterValue(listCommand, "@title", list.Title);
				DbBoundary.SetDataParameterValue(listCommand, "@displayName", list.DisplayName);
				DbBoundary.SetDataParameterValue(listCommand, "@areaId", list.Parent.Id);
				DbBoundary.SetDataParameterValue(listCommand, "@url", list.Url);
				DbBoundary.SetDataParameterValue(listCommand, "@deploySource", list.DeploySource != null ? list.DeploySource.Url : null);
				DbBoundary.SetDataParameterValue(listCommand, "@childrenPropertySet", list.ChildrenPropertySet.Id);
				DbBoundary.SetDataParameterValue(listCommand, "@isDeleted", list.IsDeleted ? 1 : 0);
				DbBoundary.SetDataParameterValue(listCommand, "@autoCreated", list.IsAutomaticallyCreated);
				DbBoundary.SetDataParameterValue(listCommand, "@contentApproval", list.ContentApproval);
				DbBoundary.SetDataParameterValue(listCommand, "@supportVersions", list.SupportVersions);
				DbBoundary.SetDataParameterValue(listCommand, "@allowAttachments", list.SupportAttachments);
				DbBoundary.SetDataParameterValue(listCommand, "@description", list.Description);
				DbBoundary.SetDataParameterValue(listCommand, "@type", list.GetType().Name);
				DbBoundary.SetDataParameterValue(listCommand, "@extraData", System.Text.Encoding.UTF8.GetBytes(Utils.SerializeToXml(new SPS2003ListExtraData(list))));
				listCommand.ExecuteNonQuery();

				int listId = DbBoundary.SelectIdentity();
				_idToList[listId] = list;
				list.Id = listId;
				UpdateItemContentTypes(list);
			}

			// The folder row: a list's own row carries its Title and the list id as root (the load reads each row
			// with a root as its list's); a folder points at the folder-table row of its parent.
			SPS2003Folder parentFolder = folder.Parent as SPS2003Folder;
			int rootId = list != null ? list.Id : 0;
			int parentFolderId = list == null && parentFolder != null ? _folderToId[parentFolder] : 0;
			SPS2003Site parentArea = list != null ? list.Parent as SPS2003Site : null;

			IDbCommand dataCommand = GetInsertCommand("InsertFoldersTableCommand", _foldersTable,
				_folderRootIdColumn, "@rootId", _folderParentFolderIdColumn, "@parentFolderId", _folderParentAreaIdColumn, "@parentAreaId",
				_folderSpsIdColumn, "@folderSpsId", _folderNameColumn, "@folderName", _folderUrlColumn, "@folderUrl",
				_folderDeploySourceColumn, "@folderDeploySource", _folderChildrenPropertySetColumn, "@childrenPropertySet",
				_folderIsDeletedColumn, "@isDeleted", _folderExtraDataColumn, "@folderExtraData", _folderPropertiesColumn, "@properties");

			DbBoundary.SetDataParameterValue(dataCommand, "@rootId", rootId);
			DbBoundary.SetDataParameterValue(dataCommand, "@parentFolderId", parentFolderId);
			DbBoundary.SetDataParameterValue(dataCommand, "@parentAreaId", parentArea != null ? parentArea.Id : 0);
			DbBoundary.SetDataParameterValue(dataCommand, "@folderSpsId", folder.SpsId);
			DbBoundary.SetDataParameterValue(dataCommand, "@folderName", list != null ? list.Title : folder.Name);
			DbBoundary.SetDataParameterValue(dataCommand, "@folderUrl", folder.Url);
			DbBoundary.SetDataParameterValue(dataCommand, "@folderDeploySource", folder.DeploySource != null ? folder.DeploySource.Url : null);
			DbBoundary.SetDataParameterValue(dataCommand, "@childrenPropertySet", folder.ChildrenPropertySet != null ? (object)folder.ChildrenPropertySet.Id : DBNull.Value);
			DbBoundary.SetDataParameterValue(dataCommand, "@isDeleted", folder.IsDeleted ? 1 : 0);
			DbBoundary.SetDataParameterValue(dataCommand, "@folderExtraData", System.Text.Encoding.UTF8.GetBytes(Utils.SerializeToXml(new SPS2003FolderExtraData(folder))));
			DbBoundary.SetDataParameterValue(dataCommand, "@properties", list != null ? null : GetItemPropertiesData(folder));
			dataCommand.ExecuteNonQuery();

			int folderId = DbBoundary.SelectIdentity();
			_folderToId[folder] = folderId;
			_idToFolder[folderId] = folder;
			// A list keeps its lists-table id (see ConcreteLoad).
			if (list == null)
				folder.Id = folderId;
		}

		private void SaveFile(SPS2003File file)
		{
			object fileDeploySource = null;
			object fileDeploySourceInfoStore = null;
			if (file.DeploySource != null)
			{
				fileDeploySource = file.DeploySource.Id.ToString() + "|##|" + file.DeploySource.GetType().FullName;
				fileDeploySourceInfoStore = file.DeploySource.InfoStore.GetType().Name;
			}

			int folderId = file.Parent is SPS2003BaseList ? _folderToId[file.Parent as SPS2003Folder] : file.Parent.Id;

			IDbCommand dataCommand = GetInsertCommand("InsertSPS2003FileCommand", _filesTable,
				_fileFolderIdColumn, "@folderId", _fileSpsIdColumn, "@spsId", _fileNameColumn, "@name", _fileUrlColumn, "@url",
				_fileDeploySourceColumn, "@deploySource", _fileDeploySourceInfoStoreColumn, "@deploySourceInfoStore",
				_fileIsDeletedColumn, "@isDeleted", _fileVersionColumn, "@version", _fileExtraDataColumn, "@extraData",
				_filePropertiesColumn, "@properties");

			DbBoundary.SetDataParameterValue(dataCommand, "@folderId", folderId);
			DbBoundary.SetDataParameterValue(dataCommand, "@spsId", file.SpsId);
			DbBoundary.SetDataParameterValue(dataCommand, "@name", file.Name);
			DbBoundary.SetDataParameterValue(dataCommand, "@url", file.Url);
			DbBoundary.SetDataParameterValue(dataCommand, "@deploySource", fileDeploySource);
			DbBoundary.SetDataParameterValue(dataCommand, "@deploySourceInfoStore", fileDeploySourceInfoStore);
			DbBoundary.SetDataParameterValue(dataCommand, "@isDeleted", file.IsDeleted ? 1 : 0);
			DbBoundary.SetDataParameterValue(dataCommand, "@version", file.Version);
			DbBoundary.SetDataParameterValue(dataCommand, "@extraData", System.Text.Encoding.UTF8.GetBytes(Utils.SerializeToXml(new SPS2003FileExtraData(file))));
			DbBoundary.SetDataParameterValue(dataCommand, "@properties", GetItemPropertiesData(file));
			dataCommand.ExecuteNonQuery();

			int newId = DbBoundary.SelectIdentity();
			_idToFile[newId] = file;
			file.Id = newId;
		}
	}
}
