using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Site templates and their list templates. The store's own templates are the rows with
	/// SiteId 0; a root web site's custom templates carry the site's id. Template extra data keeps
	/// what the columns don't (portal flag, language, features, configuration); list template extra
	/// data is written in its newer form, and both forms are read.
	/// </summary>
	public partial class SPS2003DbHandler
	{
		private void LoadSiteTemplates()
		{
			foreach (SPS2003SiteTemplate template in ReadSiteTemplates(0))
				((SPS2003InfoStore)_infoStore).AddSiteTemplate(template);
		}

		private void LoadSiteTemplates(int siteId, SPS2003RootWss rootWss)
		{
			foreach (SPS2003SiteTemplate template in ReadSiteTemplates(siteId))
				rootWss.AddCustomSiteTemplate(template);
		}

		private List<SPS2003SiteTemplate> ReadSiteTemplates(int siteId)
		{
			var templates = new List<SPS2003SiteTemplate>();

			string dataCommandKey = "SelectSiteTemplatesBySiteCommand" + _infoStore.Title;
			IDbCommand dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
			if (dataCommand == null)
			{
				dataCommand = DbBoundary.CreateDataCommand(string.Format("SELECT * FROM {0} WHERE {1} = @siteId", _templatesTable, _templateSiteIdColumn));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_templateSiteIdColumn, "@siteId"));
				DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
			}
			DbBoundary.SetDataParameterValue(dataCommand, "@siteId", siteId);

			DataTable templateRows;
			using (IDataReader reader = dataCommand.ExecuteReader())
			{
				templateRows = DbBoundary.ConvertReaderToDataTable(reader, _templatesTable.TableName);
				reader.Close();
			}

			foreach (DataRow row in templateRows.Rows)
			{
				string name = row[_templateNameColumn.ColumnName].ToString();
				try
				{
					var extraData = new SPS2003SiteTemplateExtraData();
					if (row[_templateExtraDataColumn.ColumnName] != DBNull.Value)
						extraData = Utils.DeserializeFromXml<SPS2003SiteTemplateExtraData>(System.Text.Encoding.UTF8.GetString((byte[])row[_templateExtraDataColumn.ColumnName]));

					int id = ConvertToInt(row[_templateIdColumn.ColumnName]);
					var template = new SPS2003SiteTemplate(
						ConvertToInt(row[_templateTemplateIdColumn.ColumnName]),
						extraData.ConfigurationId,
						row[_templateTitleColumn.ColumnName].ToString(),
						name,
						ConvertToBool(row[_templateIsUniqueColumn.ColumnName]),
						extraData.IsPortal,
						ConvertToBool(row[_templateIsHiddenColumn.ColumnName]),
						row[_templateImageUrlColumn.ColumnName].ToString(),
						ConvertToBool(row[_templateIsCustomColumn.ColumnName]),
						extraData.LanguageID,
						ReadSiteTemplateLists(id),
						extraData.AssociatedSiteFeatures);
					template.Id = id;
					template.WebTemplateFeatureId = extraData.WebTemplateFeatureId;
					template.ContentTypes = extraData.ContentTypes;
					template.BaseTemplateName = extraData.BaseTemplateName;
					template.WebFeatures = extraData.WebFeatures;
					_idToSiteTemplate[id] = template;
					templates.Add(template);
				}
				catch (Exception ex)
				{
					_failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed loading site template '{0}'", name);
					Log.WriteLine(LogLevel.Error, LogName, "ReadSiteTemplates: Failed loading site template '{0}' from DB", name, ex);
				}
			}
			return templates;
		}

		private List<SPS2003SiteTemplateList> ReadSiteTemplateLists(int templateId)
		{
			var lists = new List<SPS2003SiteTemplateList>();

			string dataCommandKey = "SelectTemplateListsByTemplateCommand" + _infoStore.Title;
			IDbCommand dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
			if (dataCommand == null)
			{
				dataCommand = DbBoundary.CreateDataCommand(string.Format("SELECT * FROM {0} WHERE {1} = @templateId", _templateListsTable, _templateListTemplateIdColumn));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_templateListTemplateIdColumn, "@templateId"));
				DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
			}
			DbBoundary.SetDataParameterValue(dataCommand, "@templateId", templateId);

			DataTable listRows;
			using (IDataReader reader = dataCommand.ExecuteReader())
			{
				listRows = DbBoundary.ConvertReaderToDataTable(reader, _templateListsTable.TableName);
				reader.Close();
			}

			foreach (DataRow row in listRows.Rows)
			{
				var extraData = new SPS2003SiteTemplateListExtraDataNew();
				if (row[_templateListExtraDataColumn.ColumnName] != DBNull.Value)
					extraData = Utils.DeserializeFromXml<SPS2003SiteTemplateListExtraDataNew>(System.Text.Encoding.UTF8.GetString((byte[])row[_templateListExtraDataColumn.ColumnName]));

				InfoItemPropertySet propertySet = null;
				if (row[_templateListPropertySetIdColumn.ColumnName] != DBNull.Value)
					_idToPropertySet.TryGetValue(ConvertToInt(row[_templateListPropertySetIdColumn.ColumnName]), out propertySet);

				var list = new SPS2003SiteTemplateList(
					row[_templateListNameColumn.ColumnName].ToString(),
					row[_templateListTitleColumn.ColumnName].ToString(),
					row[_templateListDisplayNameColumn.ColumnName].ToString(),
					row[_templateListUrlColumn.ColumnName].ToString(),
					ConvertToInt(row[_templateListTypeColumn.ColumnName]),
					extraData.BaseType,
					ConvertToBool(row[_templateListRootWebOnlyColumn.ColumnName]),
					propertySet,
					ConvertToBool(row[_templateListAutoCreatedColumn.ColumnName]),
					ConvertToBool(row[_templateListIsUniqueColumn.ColumnName]),
					ConvertToBool(row[_templateListIsHiddenColumn.ColumnName]),
					extraData.SupportFolders,
					extraData.CanSupportFolders,
					extraData.IsCatalog,
					extraData.SupportMinorVersions,
					extraData.EnableQuickLaunch,
					extraData.RequireCheckOut,
					extraData.DraftVersionVisibility);
				list.SupportsVersions = extraData.SupportsVersions;
				list.AllowAttachments = extraData.AllowAttachments;
				list.ContentApproval = extraData.ContentApproval;
				list.AllowMultipleResponses = extraData.AllowMultipleResponses;
				list.CanBeDeleted = extraData.CanBeDeleted;
				list.FeatureId = extraData.FeatureId;
				list.SupportContentType = extraData.SupportContentType;
				list.ContentTypesId = extraData.ContentTypesId;
				lists.Add(list);
			}
			return lists;
		}

		/// <summary>
		/// The site template, language and network configuration changes that
		/// HasUnsavedModifications reports are written with the items.
		/// </summary>
		protected override void OnAfterSave(bool updateStatusBar)
		{
			base.OnAfterSave(updateStatusBar);
			UpdateSiteTemplates();
			UpdateLanguages();
			// The store's connection as it is now (a wrapper may have been replaced since it
			// changed), with an Online store's extra data, as ConcreteLoad reads them back.
			SPS2003NetworkConfigurationWrapper networkConfiguration = ((SPS2003InfoStore)_infoStore).NetworkConfiguration;
			if (_modifiedNetworkConfiguration.Count > 0 && networkConfiguration != null)
			{
				SaveNetworkConfiguration(networkConfiguration.GetNetworkConfigurationXml());
				if (_infoStore.InfoStoreType == InfoStoreType.SPS2013Online)
					SaveSPOnlineExtraInformation();
			}
			_modifiedNetworkConfiguration.Clear();
		}

		/// <summary>
		/// Writes the store's site template changes queued by the SiteTemplate* events: a removed
		/// template loses its rows, a modified one is written again, an added one gets new rows.
		/// </summary>
		private void UpdateSiteTemplates()
		{
			foreach (KeyValuePair<SPS2003SiteTemplate, ModificationType> pair in _modifiedSiteTemplates.ToList())
			{
				SPS2003SiteTemplate template = pair.Key;
				try
				{
					if (pair.Value != ModificationType.Added && template.Id != 0)
					{
						DeleteSiteTemplateRows(template.Id);
						_idToSiteTemplate.Remove(template.Id);
					}
					if (pair.Value != ModificationType.Removed)
						InsertSiteTemplate(template, 0);
				}
				catch (Exception ex)
				{
					_failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving site template '{0}'", template.Name);
					Log.WriteLine(LogLevel.Error, LogName, "UpdateSiteTemplates: Failed saving site template '{0}' to DB", template.Name, ex);
				}
			}
			_modifiedSiteTemplates.Clear();
		}

		/// <summary>
		/// Writes the store's language changes queued by the Language* events, as LoadLanguages
		/// reads them back: a removed language loses its row, an added one gets a new row.
		/// </summary>
		private void UpdateLanguages()
		{
			foreach (KeyValuePair<SPS2003Language, ModificationType> pair in _modifiedLanguages)
			{
				try
				{
					IDbCommand dataCommand;
					if (pair.Value == ModificationType.Removed)
					{
						dataCommand = DbBoundary.TryGetDataCommand("DeleteLanguageCommand" + _infoStore.Title);
						if (dataCommand == null)
						{
							dataCommand = DbBoundary.CreateDataCommand(string.Format("DELETE FROM {0} WHERE {1} = @languageId", _languagesTable, _languageLanguageIdColumn));
							dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_languageLanguageIdColumn, "@languageId"));
							DbBoundary.AddCommandToCache("DeleteLanguageCommand" + _infoStore.Title, dataCommand);
						}
					}
					else
					{
						dataCommand = GetInsertCommand("InsertLanguageCommand", _languagesTable, _languageLanguageIdColumn, "@languageId", _languageNameColumn, "@name");
						DbBoundary.SetDataParameterValue(dataCommand, "@name", pair.Key.Name);
					}
					DbBoundary.SetDataParameterValue(dataCommand, "@languageId", pair.Key.LanguageId);
					dataCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					_failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving language '{0}'", pair.Key.Name);
					Log.WriteLine(LogLevel.Error, LogName, "UpdateLanguages: Failed saving language '{0}' to DB", pair.Key.Name, ex);
				}
			}
			_modifiedLanguages.Clear();
		}

		private void DeleteSiteTemplateRows(int id)
		{
			string dataCommandKey = "DeleteTemplateListsByTemplateCommand" + _infoStore.Title;
			IDbCommand dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
			if (dataCommand == null)
			{
				dataCommand = DbBoundary.CreateDataCommand(string.Format("DELETE FROM {0} WHERE {1} = @id", _templateListsTable, _templateListTemplateIdColumn));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_templateListTemplateIdColumn, "@id"));
				DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
			}
			DbBoundary.SetDataParameterValue(dataCommand, "@id", id);
			dataCommand.ExecuteNonQuery();

			dataCommandKey = "DeleteTemplateByIdCommand" + _infoStore.Title;
			dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
			if (dataCommand == null)
			{
				dataCommand = DbBoundary.CreateDataCommand(string.Format("DELETE FROM {0} WHERE {1} = @id", _templatesTable, _templateIdColumn));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_templateIdColumn, "@id"));
				DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
			}
			DbBoundary.SetDataParameterValue(dataCommand, "@id", id);
			dataCommand.ExecuteNonQuery();
		}

		private void InsertSiteTemplate(SPS2003SiteTemplate template, int siteId)
		{
			IDbCommand dataCommand = GetInsertCommand("InsertTemplateCommand", _templatesTable,
				_templateTemplateIdColumn, "@templateId", _templateTitleColumn, "@title", _templateNameColumn, "@name",
				_templateIsUniqueColumn, "@isUnique", _templateIsHiddenColumn, "@isHidden", _templateDescriptionColumn, "@description",
				_templateImageUrlColumn, "@imageUrl", _templateIsCustomColumn, "@isCustom", _templateSiteIdColumn, "@siteId",
				_templateExtraDataColumn, "@extraData");
			DbBoundary.SetDataParameterValue(dataCommand, "@templateId", template.TemplateId);
			DbBoundary.SetDataParameterValue(dataCommand, "@title", template.Title);
			DbBoundary.SetDataParameterValue(dataCommand, "@name", template.Name);
			DbBoundary.SetDataParameterValue(dataCommand, "@isUnique", template.IsUnique);
			DbBoundary.SetDataParameterValue(dataCommand, "@isHidden", template.IsHidden);
			DbBoundary.SetDataParameterValue(dataCommand, "@description", null);
			DbBoundary.SetDataParameterValue(dataCommand, "@imageUrl", template.ImageUrl);
			DbBoundary.SetDataParameterValue(dataCommand, "@isCustom", template.IsCustom);
			DbBoundary.SetDataParameterValue(dataCommand, "@siteId", siteId);
			DbBoundary.SetDataParameterValue(dataCommand, "@extraData", System.Text.Encoding.UTF8.GetBytes(Utils.SerializeToXml(new SPS2003SiteTemplateExtraData(template))));
			dataCommand.ExecuteNonQuery();

			int id = DbBoundary.SelectIdentity();
			template.Id = id;
			_idToSiteTemplate[id] = template;

			if (template.Lists == null)
				return;
			IDbCommand listCommand = GetInsertCommand("InsertTemplateListCommand", _templateListsTable,
				_templateListTemplateIdColumn, "@templateId", _templateListNameColumn, "@name", _templateListTitleColumn, "@title",
				_templateListDisplayNameColumn, "@displayName", _templateListDescriptionColumn, "@description", _templateListUrlColumn, "@url",
				_templateListTypeColumn, "@type", _templateListRootWebOnlyColumn, "@rootWebOnly", _templateListPropertySetIdColumn, "@propertySetId",
				_templateListAutoCreatedColumn, "@autoCreated", _templateListIsUniqueColumn, "@isUnique", _templateListIsHiddenColumn, "@isHidden",
				_templateListExtraDataColumn, "@extraData");
			foreach (SPS2003SiteTemplateList list in template.Lists)
			{
				DbBoundary.SetDataParameterValue(listCommand, "@templateId", id);
				DbBoundary.SetDataParameterValue(listCommand, "@name", list.Name);
				DbBoundary.SetDataParameterValue(listCommand, "@title", list.Title);
				DbBoundary.SetDataParameterValue(listCommand, "@displayName", list.DisplayName);
				DbBoundary.SetDataParameterValue(listCommand, "@description", list.Description);
				DbBoundary.SetDataParameterValue(listCommand, "@url", list.Url);
				DbBoundary.SetDataParameterValue(listCommand, "@type", list.Type);
				DbBoundary.SetDataParameterValue(listCommand, "@rootWebOnly", list.RootWebOnly);
				DbBoundary.SetDataParameterValue(listCommand, "@propertySetId", list.PropertySet != null ? (object)list.PropertySet.Id : DBNull.Value);
				DbBoundary.SetDataParameterValue(listCommand, "@autoCreated", list.AutoCreated);
				DbBoundary.SetDataParameterValue(listCommand, "@isUnique", list.IsUnique);
				DbBoundary.SetDataParameterValue(listCommand, "@isHidden", list.IsHidden);
				DbBoundary.SetDataParameterValue(listCommand, "@extraData", System.Text.Encoding.UTF8.GetBytes(Utils.SerializeToXml(new SPS2003SiteTemplateListExtraDataNew(list))));
				listCommand.ExecuteNonQuery();
			}
		}
	}
}
