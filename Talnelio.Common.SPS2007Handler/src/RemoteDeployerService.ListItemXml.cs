/*
 * Creates and deletes list entries described by XML operation nodes, and returns list items as XML
 * from a query assembled from arguments, the list's view and an optional parameter document.
 * DeleteListEntry and AddListEntry read Field children by their Name attribute and use
 * FileSystemObjectType to choose between the folder and item collections. AddListEntry passes any
 * extra fields through ReadPropertyNodes and IsFlagAttribute to UpdateItemProperties, and deletes
 * the new item if that call fails. QueryListItemsXml disposes the web in its finally block,
 * including a web supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;

namespace Talnelio.Common.SPS2007Handler;

public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
{
	/// <summary>
	/// Returns an empty string on every successful path. A missing FileSystemObjectType field
	/// leaves an empty string, which makes Enum.Parse throw ArgumentException. A missing ID field
	/// leaves itemId at -1, which is then passed to DeleteItemById.
	/// </summary>
	private static string DeleteListEntry(SPList spList, XmlNode opNode)
	{
		LogHelper.LogMessage("wss createCamlStrOnDeleteItem 1", new object[0]);
		string objectTypeValue = string.Empty;
		string name = "ID";
		XmlNode typeField = opNode.SelectSingleNode("Field[@Name='FileSystemObjectType']");
		if (typeField != null)
		{
			LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 4", new object[0]);
			objectTypeValue = typeField.InnerText;
			LogHelper.LogMessage("idValue:{0}", new object[] { objectTypeValue });
		}
		int itemId = -1;
		XmlNode idField = opNode.SelectSingleNode("Field[@Name='" + name + "']");
		if (idField != null)
		{
			LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 6", new object[0]);
			// int.Parse throws FormatException when the ID text is not numeric.
			itemId = int.Parse(idField.InnerText);
			LogHelper.LogMessage("idValue:{0}", new object[] { itemId });
		}
		LogHelper.LogMessage("idValue2:{0}", new object[] { itemId });
		// Enum.Parse accepts either a member name such as "Folder" or numeric text. Folders are
		// removed through the Folders collection and everything else through Items.
		if ((SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), objectTypeValue) == SPFileSystemObjectType.Folder)
		{
			LogHelper.LogMessage("wss Folders.size:{0}", new object[] { spList.Folders.Count });
			spList.Folders.DeleteItemById(itemId);
			LogHelper.LogMessage("wss Folders.size:{0}", new object[] { spList.Folders.Count });
		}
		else
		{
			LogHelper.LogMessage("wss Items.size:{0}", new object[] { spList.Items.Count });
			spList.Items.DeleteItemById(itemId);
			LogHelper.LogMessage("wss Items.size:{0}", new object[] { spList.Items.Count });
		}
		LogHelper.LogMessage("wss createCamlStrOnDeleteItem End", new object[0]);
		return string.Empty;
	}

	/// <summary>
	/// Creates a folder or item from the operation's Field nodes and commits it. It copies any
	/// remaining fields onto the item and returns the item's XML after reloading it.
	/// </summary>
	private string AddListEntry(SPList spList, XmlNode opNode)
	{
		SPListItem listItem = null;
		LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 1", new object[0]);
		string fileSysObjTypeValue = string.Empty;
		XmlNode fileSysObjTypeField = opNode.SelectSingleNode("Field[@Name='FileSystemObjectType']");
		if (fileSysObjTypeField != null)
		{
			LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 3", new object[0]);
			fileSysObjTypeValue = fileSysObjTypeField.InnerText;
			LogHelper.LogMessage("fileSysObjTypeValue:{0}", new object[] { fileSysObjTypeValue });
		}
		else
		{
			LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 4", new object[0]);
		}
		string fileLeafRefValue = string.Empty;
		XmlNode fileLeafRefField = opNode.SelectSingleNode("Field[@Name='FileLeafRef']");
		if (fileLeafRefField != null)
		{
			LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 7", new object[0]);
			fileLeafRefValue = fileLeafRefField.InnerText;
			LogHelper.LogMessage("fileLeafRefValue:{0}", new object[] { fileLeafRefValue });
		}
		else
		{
			LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 8", new object[0]);
		}
		// The target starts as the absolute URL of the list's root folder. Any folder part of
		// FileLeafRef is appended to it.
		string folderUrl = CombineWebUrl(spList.ParentWeb, spList.RootFolder.Url);
		// Example: FileLeafRef "Docs/Sub/a.txt" gives folderPath "/Docs/Sub" and leaf "a.txt".
		// With no slash, the entry goes into the root folder under its full value.
		int slashIndex = fileLeafRefValue.LastIndexOf('/');
		if (slashIndex != -1)
		{
			string folderPath = fileLeafRefValue.Substring(0, slashIndex);
			if (!folderPath.StartsWith("/"))
			{
				folderPath = "/" + folderPath;
			}
			folderUrl += folderPath;
			fileLeafRefValue = fileLeafRefValue.Substring(slashIndex + 1);
		}
		// This parse runs before anything is created, so a missing or invalid type fails without
		// leaving a partial item.
		SPFileSystemObjectType fileSystemObjectType = (SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), fileSysObjTypeValue);
		LogHelper.LogMessage("folderValue:{0},fileSysObjTypeValue:{1},fileLeafRefValue:{2}", new object[] { folderUrl, fileSystemObjectType, fileLeafRefValue });
		if (fileSystemObjectType == SPFileSystemObjectType.Folder)
		{
			LogHelper.LogMessage("wss Folders.size:{0}", new object[] { spList.Folders.Count });
			listItem = spList.Folders.Add(folderUrl, fileSystemObjectType, fileLeafRefValue);
			// Update commits the new entry, which gives it the ID used by UpdateItemProperties
			// below.
			listItem.Update();
			LogHelper.LogMessage("wss Folders.size:{0}", new object[] { spList.Folders.Count });
		}
		else
		{
			LogHelper.LogMessage("wss Items.size:{0}", new object[] { spList.Items.Count });
			listItem = spList.Items.Add(folderUrl, fileSystemObjectType, fileLeafRefValue);
			listItem.Update();
			LogHelper.LogMessage("wss Items.size:{0}", new object[] { spList.Items.Count });
		}
		XmlNodeList xmlNodeList = opNode.SelectNodes("Field");
		// Properties are copied only when there are more Field nodes than the threshold for the
		// type. For example, a file operation with exactly four Field nodes skips the copy. Types
		// other than Folder and File never copy properties.
		if ((fileSystemObjectType == SPFileSystemObjectType.Folder && xmlNodeList.Count > 5) || (fileSystemObjectType == SPFileSystemObjectType.File && xmlNodeList.Count > 4))
		{
			Dictionary<string, object> properties = ReadPropertyNodes(opNode);
			StringBuilder stringBuilder = new StringBuilder();
			foreach (string propertyName in properties.Keys)
			{
				stringBuilder.Append(propertyName + ";");
			}
			// The names are joined only for logging, for example "Title;Author;".
			string propertyNames = stringBuilder.ToString();
			try
			{
				LogHelper.LogMessage("wss About to UpdateItemProperties {0} properties: {1}", new object[] { properties.Count, propertyNames });
				UpdateItemProperties(spList.ParentWeb.Url, spList.ID, listItem.ID, properties);
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("wss itemName:{0},itemParentListName:{1} {2}", new object[] { listItem.Name, spList.RootFolder.ServerRelativeUrl, ex });
				LogHelper.LogMessage("wss removing item that wasn't updated correctly.", new object[0]);
				// Removes the half-created entry so a failed property copy does not leave it in
				// the list. A failure while deleting is logged and swallowed, so the original
				// exception is still the one rethrown.
				try
				{
					listItem.Delete();
				}
				catch (Exception arg)
				{
					LogHelper.LogMessage("wss Failed tp process {0}", new object[] { arg });
				}
				throw;
			}
		}
		// This message is logged whether or not the property copy ran.
		LogHelper.LogMessage("not update item value", new object[0]);
		// The item is fetched again by UniqueId so the returned XML comes from a fresh object, not
		// the instance created before the property update.
		Guid uniqueId = listItem.UniqueId;
		listItem = spList.GetItemByUniqueId(uniqueId);
		return listItem.Xml;
	}

	/// <summary>
	/// Maps each Field's Name attribute to its raw inner text and skips the names IsFlagAttribute
	/// reports. When a name repeats, the later node wins. A Field without a Name attribute causes a
	/// NullReferenceException.
	/// </summary>
	private static Dictionary<string, object> ReadPropertyNodes(XmlNode opNode)
	{
		Dictionary<string, object> fieldValues = new Dictionary<string, object>();
		foreach (XmlNode xmlNode in opNode.SelectNodes("Field"))
		{
			if (!IsFlagAttribute(xmlNode))
			{
				fieldValues[xmlNode.Attributes["Name"].Value] = xmlNode.InnerText;
			}
		}
		return fieldValues;
	}

	/// <summary>
	/// Matches case-insensitively, so "id" and "ID" are both treated as flags. The five names are
	/// ID, FileLeafRef, FileSystemObjectType, ContentTypeId and ExcludedFieldName.
	/// </summary>
	private static bool IsFlagAttribute(XmlNode node)
	{
		string value = node.Attributes["Name"].Value;
		if (string.Compare("ID", value, ignoreCase: true) == 0 || string.Compare("FileLeafRef", value, ignoreCase: true) == 0 || string.Compare("FileSystemObjectType", value, ignoreCase: true) == 0 || string.Compare("ContentTypeId", value, ignoreCase: true) == 0)
		{
			return true;
		}
		return string.Compare("ExcludedFieldName", value, ignoreCase: true) == 0;
	}

	/// <summary>
	/// An empty viewId selects the list's default view. An ArgumentException from the view lookup
	/// becomes a ViewGone SOAP error. A malformed GUID string raises FormatException from the Guid
	/// constructor, which this catch does not handle. A null list throws ArgumentNullException.
	/// </summary>
	private static SPView GetViewOrDefault(SPList splist, string viewId)
	{
		if (splist != null)
		{
			try
			{
				SPViewCollection views = splist.Views;
				if (!string.IsNullOrEmpty(viewId))
				{
					return views[new Guid(viewId)];
				}
				return splist.DefaultView;
			}
			catch (ArgumentException)
			{
				throw SoapErrors.MakeCOMException(SoapErrors.SoapErrorsEnum.ViewGone, Talnelio.Common.Collection.EmptyArray<object>.Instance);
			}
		}
		throw new ArgumentNullException();
	}

	private static string QueryListItemsXml(string strWebId, string rootFolder, string listId, string viewId, string query, string viewFields, string strRowlimit, string strChangeToken, string strRenderType, string strWhere, SPWeb spWeb)
	{
		SPQuery sPQuery = null;
		try
		{
			// These defaults stay in effect unless strRenderType supplies a parameter document
			// that overrides them.
			bool includeMandatoryColumns = true;
			bool recurrenceOrderBy = false;
			bool expandUserField = false;
			bool datesInUtc = true;
			bool includePermissions = false;
			bool includeAttachmentUrls = false;
			bool includeAttachmentVersion = false;
			bool individualProperties = false;
			int meetingInstanceId = -2;
			SPListItemCollectionPosition sPListItemCollectionPosition = null;
			string viewSchemaXml = null;
			// A web opened here and a web passed in are both disposed in the finally block. A
			// caller must not use its web after this call.
			if (spWeb == null)
			{
				spWeb = SharePointHelper.OpenWeb(strWebId);
			}
			SPList list = spWeb.Lists.GetList(new Guid(listId), true);
			SPView sPView = GetViewOrDefault(list, viewId);
			sPQuery = new SPQuery();
			uint rowLimit;
			// Row limit precedence is the explicit string first, then the view, then the default
			// of a new SPQuery. For example, "100" gives 100. Negative text makes Convert.ToUInt32
			// throw.
			if (RemoteServiceXmlUtils.AssertNotEmpty(strRowlimit))
			{
				rowLimit = Convert.ToUInt32(strRowlimit);
			}
			else if (sPView == null)
			{
				rowLimit = sPQuery.RowLimit;
			}
			else
			{
				rowLimit = sPView.RowLimit;
			}
			string viewFieldsXml;
			// Explicit view fields are serialized against the list. If they include FileLeafRef,
			// IndividualProperties is switched on.
			if (RemoteServiceXmlUtils.AssertNotEmpty(viewFields))
			{
				viewFieldsXml = SerializeFieldsXml(viewFields, list);
				XmlNode elementAttrXml = RemoteServiceXmlUtils.GetElementAttrXml(viewFields, "Name", "FileLeafRef");
				if (elementAttrXml != null)
				{
					individualProperties = true;
				}
			}
			else
			{
				viewFieldsXml = ((sPView == null) ? sPQuery.ViewFields : sPView.ViewFields.SchemaXml);
			}
			string queryXml;
			// Uses the inner XML of the Query element from the argument. If that comes out empty
			// and a view exists, the view's query is used instead.
			if (RemoteServiceXmlUtils.AssertNotEmpty(query))
			{
				queryXml = RemoteServiceXmlUtils.GetNamedElementInnerXml(query, "Query");
				if (!RemoteServiceXmlUtils.AssertNotEmpty(queryXml) && sPView != null)
				{
					queryXml = sPView.Query;
				}
			}
			else
			{
				queryXml = ((sPView == null) ? sPQuery.Query : sPView.Query);
			}
			string lastChangeToken = string.Empty;
			// Any non-null token sets LastChangeToken to server time minus 1 minute 30 seconds.
			// For example, a server time of 12:00:00 gives 11:58:30.
			if (strChangeToken != null)
			{
				TimeSpan value = new TimeSpan(0, 1, 30);
				DateTime serverNow = SPUtility.GetServerNow(spWeb);
				lastChangeToken = SPUtility.CreateISO8601DateTimeFromSystemDateTime(serverNow.Subtract(value));
			}
			// The parameter document can supply the paging position, a folder (only if rootFolder
			// was not passed), view attributes and the query flags.
			if (strRenderType != null)
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.LoadXml(strRenderType);
				string nextPage = GetChildAttribute(xmlDocument);
				if (nextPage != null)
				{
					sPListItemCollectionPosition = new SPListItemCollectionPosition(nextPage);
				}
				if (rootFolder == null)
				{
					rootFolder = FindNodeInnerText(xmlDocument);
				}
				viewSchemaXml = FindNodeOuterXml(xmlDocument);
				includeMandatoryColumns = ReadRequiredElementOrTrue(xmlDocument);
				expandUserField = ReadHiddenElement(xmlDocument);
				datesInUtc = ReadFlagElementOrTrue(xmlDocument);
				meetingInstanceId = GetChildInt(xmlDocument);
				recurrenceOrderBy = ReadFlagElement(xmlDocument);
				includePermissions = ReadEnabledElement(xmlDocument);
				includeAttachmentUrls = ReadActiveElement(xmlDocument);
				includeAttachmentVersion = ReadVisibleElement(xmlDocument);
			}
			sPQuery.ViewFields = viewFieldsXml;
			sPQuery.Query = queryXml;
			sPQuery.IncludePermissions = includePermissions;
			// Requesting permissions also requests them for all users.
			if (includePermissions)
			{
				sPQuery.IncludeAllUserPermissions = true;
			}
			sPQuery.IncludeAttachmentUrls = includeAttachmentUrls;
			sPQuery.IncludeAttachmentVersion = includeAttachmentVersion;
			sPQuery.RecurrenceOrderBy = recurrenceOrderBy;
			sPQuery.IndividualProperties = individualProperties;
			sPQuery.DatesInUtc = datesInUtc;
			sPQuery.RowLimit = rowLimit;
			sPQuery.ExpandUserField = expandUserField;
			sPQuery.ListItemCollectionPosition = sPListItemCollectionPosition;
			sPQuery.MeetingInstanceId = meetingInstanceId;
			// View attributes come from the parameter's Query element, or else from the view
			// schema. Only the start tag is copied into ViewAttributes.
			if (viewSchemaXml == null && sPView != null)
			{
				viewSchemaXml = sPView.SchemaXml;
			}
			if (viewSchemaXml != null)
			{
				StringBuilder stringBuilder = new StringBuilder();
				if (RemoteServiceXmlUtils.CopyXmlElementStartTag2Writer(new XmlTextWriter(new StringWriter(stringBuilder)), viewSchemaXml, false))
				{
					sPQuery.ViewAttributes = stringBuilder.ToString();
				}
			}
			sPQuery.IncludeMandatoryColumns = includeMandatoryColumns;
			if (rootFolder != null)
			{
				sPQuery.Folder = spWeb.GetFolder(rootFolder);
			}
			string itemsXml = list.GetItems(sPQuery).Xml;
			// Without a change token, the raw XML goes through nested-element removal, URL
			// extraction and content type name resolution.
			if (strChangeToken == null)
			{
				itemsXml = RemoveNestedElement(itemsXml, "eq");
				itemsXml = ExtractRelativeUrl(itemsXml);
				itemsXml = ResolveContentTypeNames(list, itemsXml);
				return itemsXml;
			}
			// With a change token, the root element and its attributes are rewritten,
			// LastChangeToken is added, and rows are copied after URL extraction. The content type
			// resolution step is skipped.
			StringBuilder resultBuilder = new StringBuilder();
			using (StringReader inStream = new StringReader(ExtractRelativeUrl(itemsXml)))
			{
				using XmlTextReader xmlTextReader = new XmlTextReader(inStream);
				using XmlTextWriter outXmls = new XmlTextWriter(new StringWriter(resultBuilder));
				xmlTextReader.WhitespaceHandling = WhitespaceHandling.Significant;
				xmlTextReader.MoveToContent();
				if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.IsStartElement())
				{
					outXmls.WriteStartElement(xmlTextReader.Name);
					outXmls.WriteAttributes(xmlTextReader, defattr: true);
					outXmls.WriteAttributeString("LastChangeToken", lastChangeToken);
					CopyNodesWithPrefix(xmlTextReader, outXmls, "Row");
					// The token is parsed as a date and converted to UTC. Rows from the deletion
					// query are added only when the list's last deletion is later than that time.
					DateTime systemDateTime = DateTime.Parse(strChangeToken);
					DateTime dateTime = systemDateTime.ToUniversalTime();
					if (list.LastItemDeletedDate > dateTime)
					{
						// The second query requests only ID, with no row limit and no paging. It
						// filters with strWhere if given, otherwise with an empty Where.
						SPQuery deletedItemsQuery = new SPQuery
						{
							ViewFields = "<FieldRef Name='ID' />"
						};
						if (strWhere != null)
						{
							deletedItemsQuery.Query = "<Where>" + strWhere + "</Where>";
						}
						else
						{
							deletedItemsQuery.Query = "<Where></Where>";
						}
						deletedItemsQuery.RowLimit = 0u;
						// strChangeToken is non-null on this path, so this value is always true
						// here.
						deletedItemsQuery.DatesInUtc = strChangeToken != null;
						deletedItemsQuery.ListItemCollectionPosition = null;
						deletedItemsQuery.ViewAttributes = sPQuery.ViewAttributes;
						SPList deletedItemsList = ResolveList(spWeb, listId, true, false);
						using StringReader deletedItemsStream = new StringReader(ExtractRelativeUrl(deletedItemsList.GetItems(deletedItemsQuery).Xml));
						using XmlTextReader deletedItemsReader = new XmlTextReader(deletedItemsStream);
						deletedItemsReader.WhitespaceHandling = WhitespaceHandling.Significant;
						deletedItemsReader.MoveToContent();
						if (deletedItemsReader.NodeType == XmlNodeType.Element && deletedItemsReader.IsStartElement())
						{
							// These rows are written inside the same root element, before its end
							// tag is closed.
							CopyNodesWithPrefix(deletedItemsReader, outXmls, "Row");
						}
					}
					outXmls.WriteEndElement();
				}
			}
			return resultBuilder.ToString();
		}
		catch (Exception ex)
		{
			string failedQuery = "UnknownQuery";
			if (sPQuery != null)
			{
				failedQuery = sPQuery.Query;
			}
			LogHelper.LogMessage("qs incorrect excact syntax of Query = {0}   stack {1}", new object[] { failedQuery, ex });
			throw;
		}
		finally
		{
			SharePointHelper.DisposeWebAndSite(spWeb);
		}
	}

	/// <summary>
	/// The absolute path means Query must sit directly under a root Parameter element. Returns null
	/// otherwise or for a null node.
	/// </summary>
	private static string FindNodeOuterXml(XmlNode docNode)
	{
		if (docNode != null)
		{
			XmlNode x = docNode.SelectSingleNode("/Parameter/Query");
			if (x != null)
			{
				return x.OuterXml;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the text of /Parameter/QueryString, which the caller uses as a folder URL, or null
	/// when it is absent.
	/// </summary>
	private static string FindNodeInnerText(XmlNode docNode)
	{
		if (docNode != null)
		{
			XmlNode x = docNode.SelectSingleNode("/Parameter/QueryString");
			if (x != null)
			{
				return x.InnerText;
			}
		}
		return null;
	}
}
