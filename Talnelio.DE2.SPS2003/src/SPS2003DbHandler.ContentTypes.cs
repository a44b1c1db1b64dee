using System;
using System.Collections.Generic;
using System.Data;
using Talnelio.Common;
using Talnelio.Common.Db;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MetaData;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Site columns and content types of sites and lists. A site's columns are rows of
	/// (PropertyID, SiteID) joined to the properties table on load; the content types of a web
	/// site or a list are kept as one XML row per item, told apart by item type.
	/// </summary>
	public partial class SPS2003DbHandler
	{
		private const string SiteContentTypesItemType = "Site";
		private const string ListContentTypesItemType = "List";

		private static List<SPS2007ContentType> GetItemContentTypes(InfoItem item, out string itemType)
		{
			itemType = null;
			if (item is SPS2003Wss)
			{
				itemType = SiteContentTypesItemType;
				return ((SPS2003Wss)item).ContentTypes;
			}
			if (item is SPS2003BaseList)
			{
				itemType = ListContentTypesItemType;
				return ((SPS2003BaseList)item).ContentTypes;
			}
			return null;
		}

		private void LoadItemContentTypes(InfoItem item)
		{
			string itemType;
			GetItemContentTypes(item, out itemType);
			if (_contentTypesTable == null || itemType == null)
				return;

			string dataCommandKey = "SelectItemContentTypesCommand" + _infoStore.Title;
			IDbCommand dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
			if (dataCommand == null)
			{
				dataCommand = DbBoundary.CreateDataCommand(string.Format("SELECT {0} FROM {1} WHERE {2} = @itemId AND {3} = @itemType",
					_contentTypeDataColumn, _contentTypesTable, _contentTypeItemIdColumn, _contentTypeItemTypeColumn));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_contentTypeItemIdColumn, "@itemId"));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_contentTypeItemTypeColumn, "@itemType"));
				DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
			}
			DbBoundary.SetDataParameterValue(dataCommand, "@itemId", item.Id);
			DbBoundary.SetDataParameterValue(dataCommand, "@itemType", itemType);

			object data = dataCommand.ExecuteScalar();
			if (data == null || data == DBNull.Value)
				return;

			try
			{
				string xml = data is byte[] ? System.Text.Encoding.UTF8.GetString((byte[])data) : data.ToString();
				List<SPS2007ContentType> contentTypes = Utils.DeserializeFromXml<List<SPS2007ContentType>>(xml);
				if (item is SPS2003Wss)
					((SPS2003Wss)item).ContentTypes = contentTypes;
				else
					((SPS2003BaseList)item).ContentTypes = contentTypes;
			}
			catch (Exception ex)
			{
				_failedItemsER.AddEntry(Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Error, "Failed loading content types of '{0}' ({1})", item.DisplayName, item.Url);
				Log.WriteLine(LogLevel.Error, LogName, "LoadItemContentTypes: Failed loading content types of '{0}' ({1}) from DB", item.DisplayName, item.Url, ex);
			}
		}

		private void UpdateItemContentTypes(InfoItem item)
		{
			string itemType;
			List<SPS2007ContentType> contentTypes = GetItemContentTypes(item, out itemType);
			if (_contentTypesTable == null || itemType == null)
				return;

			string dataCommandKey = "DeleteItemContentTypesCommand" + _infoStore.Title;
			IDbCommand dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
			if (dataCommand == null)
			{
				dataCommand = DbBoundary.CreateDataCommand(string.Format("DELETE FROM {0} WHERE {1} = @itemId AND {2} = @itemType",
					_contentTypesTable, _contentTypeItemIdColumn, _contentTypeItemTypeColumn));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_contentTypeItemIdColumn, "@itemId"));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_contentTypeItemTypeColumn, "@itemType"));
				DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
			}
			DbBoundary.SetDataParameterValue(dataCommand, "@itemId", item.Id);
			DbBoundary.SetDataParameterValue(dataCommand, "@itemType", itemType);
			dataCommand.ExecuteNonQuery();

			if (contentTypes == null || contentTypes.Count == 0)
				return;

			dataCommandKey = "InsertItemContentTypesCommand" + _infoStore.Title;
			dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
			if (dataCommand == null)
			{
				dataCommand = DbBoundary.CreateDataCommand(string.Format("INSERT INTO {0} ({1}, {2}, {3}) VALUES (@itemId, @itemType, @data)",
					_contentTypesTable, _contentTypeItemIdColumn, _contentTypeItemTypeColumn, _contentTypeDataColumn));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_contentTypeItemIdColumn, "@itemId"));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_contentTypeItemTypeColumn, "@itemType"));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_contentTypeDataColumn, "@data"));
				DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
			}
			DbBoundary.SetDataParameterValue(dataCommand, "@itemId", item.Id);
			DbBoundary.SetDataParameterValue(dataCommand, "@itemType", itemType);
			DbBoundary.SetDataParameterValue(dataCommand, "@data", System.Text.Encoding.UTF8.GetBytes(Utils.SerializeToXml(contentTypes)));
			dataCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Rewrites the (PropertyID, SiteID) rows of a web site from its SiteColumns set. Only
		/// properties that already have a DB id can be referred to.
		/// </summary>
		private void UpdateSiteColumns(SPS2003Site site)
		{
			if (_sitesColumnsTable == null || !(site is SPS2003Wss))
				return;

			string dataCommandKey = "DeleteSiteColumnsCommand" + _infoStore.Title;
			IDbCommand dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
			if (dataCommand == null)
			{
				dataCommand = DbBoundary.CreateDataCommand(string.Format("DELETE FROM {0} WHERE {1} = @siteId", _sitesColumnsTable, _siteColumnSiteIdColumn));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_siteColumnSiteIdColumn, "@siteId"));
				DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
			}
			DbBoundary.SetDataParameterValue(dataCommand, "@siteId", site.Id);
			dataCommand.ExecuteNonQuery();

			InfoItemPropertySet siteColumns = ((SPS2003Wss)site).SiteColumns;
			if (siteColumns == null)
				return;

			dataCommandKey = "InsertSiteColumnCommand" + _infoStore.Title;
			dataCommand = DbBoundary.TryGetDataCommand(dataCommandKey);
			if (dataCommand == null)
			{
				dataCommand = DbBoundary.CreateDataCommand(string.Format("INSERT INTO {0} ({1}, {2}) VALUES (@propertyId, @siteId)",
					_sitesColumnsTable, _siteColumnPropertyIdColumn, _siteColumnSiteIdColumn));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_siteColumnPropertyIdColumn, "@propertyId"));
				dataCommand.Parameters.Add(DbBoundary.CreateDataParameter(_siteColumnSiteIdColumn, "@siteId"));
				DbBoundary.AddCommandToCache(dataCommandKey, dataCommand);
			}
			foreach (InfoItemProperty property in siteColumns)
			{
				if (property.Id <= 0)
					continue;
				DbBoundary.SetDataParameterValue(dataCommand, "@propertyId", property.Id);
				DbBoundary.SetDataParameterValue(dataCommand, "@siteId", site.Id);
				dataCommand.ExecuteNonQuery();
			}
		}
	}
}
