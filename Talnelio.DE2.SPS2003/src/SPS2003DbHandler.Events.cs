using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	public partial class SPS2003DbHandler
	{
		#region Site template and language events

		void OnSiteTemplateAdded(object sender, SPS2003SiteTemplateEventArgs e)
		{
			if (_infoStore.IsLoading)
				return;
			_modifiedSiteTemplates[e.SiteTemplate] = ModificationType.Added;
		}

		void OnSiteTemplateModified(object sender, SPS2003SiteTemplateEventArgs e)
		{
			if (_infoStore.IsLoading)
				return;
			// A template added since the last save stays an addition.
			if (!_modifiedSiteTemplates.ContainsKey(e.SiteTemplate))
				_modifiedSiteTemplates[e.SiteTemplate] = ModificationType.Modified;
		}

		void OnSiteTemplateRemoved(object sender, SPS2003SiteTemplateEventArgs e)
		{
			if (_infoStore.IsLoading)
				return;
			// A template added and removed again before a save never reaches the DB.
			ModificationType modification;
			if (_modifiedSiteTemplates.TryGetValue(e.SiteTemplate, out modification) && modification == ModificationType.Added)
				_modifiedSiteTemplates.Remove(e.SiteTemplate);
			else
				_modifiedSiteTemplates[e.SiteTemplate] = ModificationType.Removed;
		}

		void OnLanguageAdded(object sender, SPS2003LanguageEventArgs e)
		{
			if (_infoStore.IsLoading)
				return;
			_modifiedLanguages[e.Language] = ModificationType.Added;
		}

		void OnLanguageRemoved(object sender, SPS2003LanguageEventArgs e)
		{
			if (_infoStore.IsLoading)
				return;
			ModificationType modification;
			if (_modifiedLanguages.TryGetValue(e.Language, out modification) && modification == ModificationType.Added)
				_modifiedLanguages.Remove(e.Language);
			else
				_modifiedLanguages[e.Language] = ModificationType.Removed;
		}

		#endregion

		/// <summary>
		/// Removes the site templates (and their list templates) stored for a site.
		/// </summary>
		private void RemoveSiteTemplate(int siteId)
		{
			string dataCommandKey = "DeleteTemplateListsBySiteCommand" + _infoStore.Title;
			IDbCommand dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
			if (dataCommand == null)
			{
				string dataCommandText = string.Format("DELETE FROM {0} WHERE {1} IN (SELECT {2} FROM {3} WHERE {4} = @siteId)",
					_templateListsTable, _templateListTemplateIdColumn, _templateIdColumn, _templatesTable, _templateSiteIdColumn);
				dataCommand = DbBoundary.CreateDataCommand(dataCommandText);
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_templateSiteIdColumn, "@siteId"));
				DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
			}
			DbBoundary.SetDataParameterValue(dataCommand, "@siteId", siteId);
			dataCommand.ExecuteNonQuery();

			dataCommandKey = "DeleteTemplatesBySiteCommand" + _infoStore.Title;
			dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
			if (dataCommand == null)
			{
				string dataCommandText = string.Format("DELETE FROM {0} WHERE {1} = @siteId", _templatesTable, _templateSiteIdColumn);
				dataCommand = DbBoundary.CreateDataCommand(dataCommandText);
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_templateSiteIdColumn, "@siteId"));
				DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
			}
			DbBoundary.SetDataParameterValue(dataCommand, "@siteId", siteId);
			dataCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// A file that exists in SharePoint and is deleted keeps its row, marked deleted (as
		/// DeleteFolder does for its files); any other file row is removed.
		/// </summary>
		private void DeleteFile(SPS2003File file)
		{
			Log.WriteLine(LogLevel.DMP, LogName, "SPS2003DbHandler\tDeleteFile\t{0}", file);

			if (_deletedItems.Contains(file))
				return;
			_deletedItems.Add(file);

			bool deleted = ((SPS2003InfoStore)_infoStore).ExistsInSPS2003(file) && file.IsDeleted;
			string dataCommandKey = (deleted ? "UpdateFileAsDeletedCommand" : "DeleteFileByIDCommand") + _infoStore.Title;
			IDbCommand dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
			if (dataCommand == null)
			{
				if (deleted)
				{
					dataCommand = DbBoundary.CreateDataCommand(string.Format("UPDATE {0} SET {1} = @isDeleted WHERE {2} = @id",
						_filesTable, _fileIsDeletedColumn, _fileIdColumn));
					dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_fileIsDeletedColumn, "@isDeleted", 1));
				}
				else
				{
					dataCommand = DbBoundary.CreateDataCommand(string.Format("DELETE FROM {0} WHERE {1} = @id", _filesTable, _fileIdColumn));
				}
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_fileIdColumn, "@id"));
				DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
			}
			DbBoundary.SetDataParameterValue(dataCommand, "@id", file.Id);
			dataCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// The item's property values as &lt;A&gt;&lt;p i="propertyId"&gt;value&lt;/p&gt;…&lt;/A&gt;, the form
		/// BuildItemPropertiesFromData reads back. Null or empty values and the url, version and
		/// open-command url properties are left out.
		/// </summary>
		private byte[] GetItemPropertiesData(InfoItem item)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (XmlTextWriter writer = new XmlTextWriter(memoryStream, null))
				{
					writer.WriteStartElement("A");
					foreach (KeyValuePair<InfoItemProperty, object> pair in item.Properties)
					{
						InfoItemProperty property = pair.Key;
						object value = pair.Value;
						try
						{
							if (value == null || property.Name == InfoItemProperty.UrlPropertyName ||
								property.Name == InfoItemProperty.VersionPropertyName || property.Name == InfoItemProperty.UrlForOpenCommandPropertyName)
								continue;

							string valueString;
							if (value is DateTime)
								valueString = ((DateTime)value).ToString("u").TrimEnd(StringSplits.ZuluTime);
							else if (value.GetType() == typeof(string[]))
								valueString = Utils.Serialize((string[])value, "{cf538766-e845-4b9c-9214-00a8d2824b99}");
							else
								valueString = value.ToString();

							if (valueString.Length == 0)
								continue;

							writer.WriteStartElement("p");
							writer.WriteAttributeString("i", property.Id.ToString());
							writer.WriteValue(valueString);
							writer.WriteEndElement();
						}
						catch (Exception ex)
						{
							_failedItemsER.AddEntry(ExecutionReportEntryType.Error, "Failed saving property for item '{0}' ({1})", item.DisplayName, item.Url);
							Log.WriteLine(LogLevel.Error, LogName, "GetItemPropertiesData: Failed saving property {0} of item '{1}' ({2}) to DB", property.Name, item.DisplayName, item.Url, ex);
						}
					}
					writer.WriteEndElement();
					writer.Flush();
					return memoryStream.ToArray();
				}
			}
		}
	}
}
