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
	private static string DeleteListEntry(SPList spList, XmlNode opNode)
	{
		LogHelper.LogMessage("wss createCamlStrOnDeleteItem 1", new object[0]);
		string innerText = string.Empty;
		string name = "ID";
		XmlNode xmlNode = opNode.SelectSingleNode("Field[@Name='FileSystemObjectType']");
		if (xmlNode != null)
		{
			LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 4", new object[0]);
			innerText = xmlNode.InnerText;
			LogHelper.LogMessage("idValue:{0}", new object[] { innerText });
		}
		int num = -1;
		XmlNode xmlNode2 = opNode.SelectSingleNode("Field[@Name='" + name + "']");
		if (xmlNode2 != null)
		{
			LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 6", new object[0]);
			num = int.Parse(xmlNode2.InnerText);
			LogHelper.LogMessage("idValue:{0}", new object[] { num });
		}
		LogHelper.LogMessage("idValue2:{0}", new object[] { num });
		// The object type decides whether the ID is deleted through the folder collection or the
		// item collection. A missing type field leaves an empty string, and Enum.Parse throws. A
		// missing ID field leaves -1.
		if ((SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), innerText) == SPFileSystemObjectType.Folder)
		{
			LogHelper.LogMessage("wss Folders.size:{0}", new object[] { spList.Folders.Count });
			spList.Folders.DeleteItemById(num);
			LogHelper.LogMessage("wss Folders.size:{0}", new object[] { spList.Folders.Count });
		}
		else
		{
			LogHelper.LogMessage("wss Items.size:{0}", new object[] { spList.Items.Count });
			spList.Items.DeleteItemById(num);
			LogHelper.LogMessage("wss Items.size:{0}", new object[] { spList.Items.Count });
		}
		LogHelper.LogMessage("wss createCamlStrOnDeleteItem End", new object[0]);
		return string.Empty;
	}

	private string AddListEntry(SPList spList, XmlNode opNode)
	{
		SPListItem sPListItem = null;
		LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 1", new object[0]);
		string innerText = string.Empty;
		XmlNode xmlNode = opNode.SelectSingleNode("Field[@Name='FileSystemObjectType']");
		if (xmlNode != null)
		{
			LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 3", new object[0]);
			innerText = xmlNode.InnerText;
			LogHelper.LogMessage("fileSysObjTypeValue:{0}", new object[] { innerText });
		}
		else
		{
			LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 4", new object[0]);
		}
		string text = string.Empty;
		XmlNode xmlNode2 = opNode.SelectSingleNode("Field[@Name='FileLeafRef']");
		if (xmlNode2 != null)
		{
			LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 7", new object[0]);
			text = xmlNode2.InnerText;
			LogHelper.LogMessage("fileLeafRefValue:{0}", new object[] { text });
		}
		else
		{
			LogHelper.LogMessage("wss createCamlStrOnCreateNewItem 8", new object[0]);
		}
		string text2 = CombineWebUrl(spList.ParentWeb, spList.RootFolder.Url);
		// A path in FileLeafRef is split at its last slash: the folder part is appended to the
		// list root URL, and only the leaf name is kept. For example, "a/b/doc.txt" becomes folder
		// root+"/a/b" and name "doc.txt".
		int num = text.LastIndexOf('/');
		if (num != -1)
		{
			int num2 = num;
			string text3 = text.Substring(0, num2);
			if (!text3.StartsWith("/"))
			{
				text3 = "/" + text3;
			}
			text2 += text3;
			text = text.Substring(num2 + 1);
		}
		// Enum.Parse throws when FileSystemObjectType is absent, because the value is then empty.
		// This happens before any item is created.
		SPFileSystemObjectType fileSystemObjectType = (SPFileSystemObjectType)Enum.Parse(typeof(SPFileSystemObjectType), innerText);
		LogHelper.LogMessage("folderValue:{0},fileSysObjTypeValue:{1},fileLeafRefValue:{2}", new object[] { text2, fileSystemObjectType, text });
		if (fileSystemObjectType == SPFileSystemObjectType.Folder)
		{
			LogHelper.LogMessage("wss Folders.size:{0}", new object[] { spList.Folders.Count });
			sPListItem = spList.Folders.Add(text2, fileSystemObjectType, text);
			sPListItem.Update();
			LogHelper.LogMessage("wss Folders.size:{0}", new object[] { spList.Folders.Count });
		}
		else
		{
			LogHelper.LogMessage("wss Items.size:{0}", new object[] { spList.Items.Count });
			sPListItem = spList.Items.Add(text2, fileSystemObjectType, text);
			sPListItem.Update();
			LogHelper.LogMessage("wss Items.size:{0}", new object[] { spList.Items.Count });
		}
		XmlNodeList xmlNodeList = opNode.SelectNodes("Field");
		// A fixed number of control fields always accompanies the new entry, so a count above that
		// threshold means at least one real property is present (more than 5 fields for a folder,
		// more than 4 for a file). Other object types never reach the property update.
		if ((fileSystemObjectType == SPFileSystemObjectType.Folder && xmlNodeList.Count > 5) || (fileSystemObjectType == SPFileSystemObjectType.File && xmlNodeList.Count > 4))
		{
			Dictionary<string, object> dictionary = ReadPropertyNodes(opNode);
			StringBuilder stringBuilder = new StringBuilder();
			foreach (string item3 in dictionary.Keys)
			{
				stringBuilder.Append(item3 + ";");
			}
			string text4 = stringBuilder.ToString();
			try
			{
				LogHelper.LogMessage("wss About to UpdateItemProperties {0} properties: {1}", new object[] { dictionary.Count, text4 });
				UpdateItemProperties(spList.ParentWeb.Url, spList.ID, sPListItem.ID, dictionary);
			}
			catch (Exception ex)
			{
				LogHelper.LogMessage("wss itemName:{0},itemParentListName:{1} {2}", new object[] { sPListItem.Name, spList.RootFolder.ServerRelativeUrl, ex });
				LogHelper.LogMessage("wss removing item that wasn't updated correctly.", new object[0]);
				try
				{
					// The item is removed so that a half-populated entry is not left behind. A
					// failure here is only logged, and the original update exception is rethrown.
					sPListItem.Delete();
				}
				catch (Exception arg)
				{
					LogHelper.LogMessage("wss Failed tp process {0}", new object[] { arg });
				}
				throw;
			}
		}
		LogHelper.LogMessage("not update item value", new object[0]);
		Guid uniqueId = sPListItem.UniqueId;
		// The item is fetched again by its unique id so that the returned XML reflects the
		// property updates applied through the separate call.
		sPListItem = spList.GetItemByUniqueId(uniqueId);
		return sPListItem.Xml;
	}

	private static Dictionary<string, object> ReadPropertyNodes(XmlNode opNode)
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		foreach (XmlNode xmlNode in opNode.SelectNodes("Field"))
		{
			if (!IsFlagAttribute(xmlNode))
			{
				// If the same field name appears more than once, the later value overwrites the
				// earlier one.
				dictionary[xmlNode.Attributes["Name"].Value] = xmlNode.InnerText;
			}
		}
		return dictionary;
	}

	/// <summary>
	/// These names are treated as control fields. They are matched ignoring case and are never
	/// written as item properties.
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
	/// An empty view id selects the list's default view. An unknown id surfaces as the ViewGone
	/// SOAP error, and a null list throws ArgumentNullException.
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

	/// <summary>
	/// Each query setting is taken from the caller when supplied, otherwise from the view,
	/// otherwise from the SPQuery default. The web is disposed in the finally block even when it
	/// was passed in by the caller.
	/// </summary>
	private static string QueryListItemsXml(string strWebId, string rootFolder, string listId, string viewId, string query, string viewFields, string strRowlimit, string strChangeToken, string strRenderType, string strWhere, SPWeb spWeb)
	{
		SPQuery sPQuery = null;
		try
		{
			bool flag = true;
			bool flag2 = false;
			bool flag3 = false;
			bool flag4 = true;
			bool flag5 = false;
			bool flag6 = false;
			bool flag7 = false;
			bool flag8 = false;
			int meetingInstanceId = -2;
			SPListItemCollectionPosition sPListItemCollectionPosition = null;
			string contentTypeXml = null;
			if (spWeb == null)
			{
				spWeb = SharePointHelper.OpenWeb(strWebId);
			}
			SPList list = spWeb.Lists.GetList(new Guid(listId), true);
			SPView sPView = GetViewOrDefault(list, viewId);
			sPQuery = new SPQuery();
			uint num;
			if (RemoteServiceXmlUtils.AssertNotEmpty(strRowlimit))
			{
				num = Convert.ToUInt32(strRowlimit);
			}
			else if (sPView == null)
			{
				num = sPQuery.RowLimit;
			}
			else
			{
				num = sPView.RowLimit;
			}
			string text;
			if (RemoteServiceXmlUtils.AssertNotEmpty(viewFields))
			{
				text = SerializeFieldsXml(viewFields, list);
				XmlNode elementAttrXml = RemoteServiceXmlUtils.GetElementAttrXml(viewFields, "Name", "FileLeafRef");
				if (elementAttrXml != null)
				{
					flag8 = true;
				}
			}
			else
			{
				text = ((sPView == null) ? sPQuery.ViewFields : sPView.ViewFields.SchemaXml);
			}
			string text2;
			if (RemoteServiceXmlUtils.AssertNotEmpty(query))
			{
				text2 = RemoteServiceXmlUtils.GetNamedElementInnerXml(query, "Query");
				// If the supplied query contains no Query element, the view's query is used
				// instead.
				if (!RemoteServiceXmlUtils.AssertNotEmpty(text2) && sPView != null)
				{
					text2 = sPView.Query;
				}
			}
			else
			{
				text2 = ((sPView == null) ? sPQuery.Query : sPView.Query);
			}
			string empty = string.Empty;
			if (strChangeToken != null)
			{
				// The new change token is set 1 minute 30 seconds before the server's current
				// time, so changes made close to this call are returned again on the next call
				// rather than missed. For example, at 10:00:00 server time the token is 09:58:30.
				TimeSpan value = new TimeSpan(0, 1, 30);
				DateTime serverNow = SPUtility.GetServerNow(spWeb);
				empty = SPUtility.CreateISO8601DateTimeFromSystemDateTime(serverNow.Subtract(value));
			}
			// The render options document can supply the paging position, the folder and the view
			// attributes, and it overrides the default flags. The folder is only taken from it
			// when rootFolder was not given.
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
				contentTypeXml = FindNodeOuterXml(xmlDocument);
				flag = ReadRequiredElementOrTrue(xmlDocument);
				flag3 = ReadHiddenElement(xmlDocument);
				flag4 = ReadFlagElementOrTrue(xmlDocument);
				meetingInstanceId = GetChildInt(xmlDocument);
				flag2 = ReadFlagElement(xmlDocument);
				flag5 = ReadEnabledElement(xmlDocument);
				flag6 = ReadActiveElement(xmlDocument);
				flag7 = ReadVisibleElement(xmlDocument);
			}
			sPQuery.ViewFields = text;
			sPQuery.Query = text2;
			sPQuery.IncludePermissions = flag5;
			if (flag5)
			{
				sPQuery.IncludeAllUserPermissions = true;
			}
			sPQuery.IncludeAttachmentUrls = flag6;
			sPQuery.IncludeAttachmentVersion = flag7;
			sPQuery.RecurrenceOrderBy = flag2;
			sPQuery.IndividualProperties = flag8;
			sPQuery.DatesInUtc = flag4;
			sPQuery.RowLimit = num;
			sPQuery.ExpandUserField = flag3;
			sPQuery.ListItemCollectionPosition = sPListItemCollectionPosition;
			sPQuery.MeetingInstanceId = meetingInstanceId;
			// The view schema's start tag provides the view attributes when the render options
			// gave none.
			if (contentTypeXml == null && sPView != null)
			{
				contentTypeXml = sPView.SchemaXml;
			}
			if (contentTypeXml != null)
			{
				StringBuilder stringBuilder = new StringBuilder();
				if (RemoteServiceXmlUtils.CopyXmlElementStartTag2Writer(new XmlTextWriter(new StringWriter(stringBuilder)), contentTypeXml, false))
				{
					sPQuery.ViewAttributes = stringBuilder.ToString();
				}
			}
			sPQuery.IncludeMandatoryColumns = flag;
			if (rootFolder != null)
			{
				sPQuery.Folder = spWeb.GetFolder(rootFolder);
			}
			string text3 = list.GetItems(sPQuery).Xml;
			// Without a change token the plain result is returned after post-processing, and no
			// deleted-item pass is made.
			if (strChangeToken == null)
			{
				text3 = RemoveNestedElement(text3, "eq");
				text3 = ExtractRelativeUrl(text3);
				text3 = ResolveContentTypeNames(list, text3);
				return text3;
			}
			StringBuilder stringBuilder2 = new StringBuilder();
			using (StringReader inStream = new StringReader(ExtractRelativeUrl(text3)))
			{
				using XmlTextReader xmlTextReader = new XmlTextReader(inStream);
				using XmlTextWriter outXmls = new XmlTextWriter(new StringWriter(stringBuilder2));
				xmlTextReader.WhitespaceHandling = WhitespaceHandling.Significant;
				xmlTextReader.MoveToContent();
				if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.IsStartElement())
				{
					outXmls.WriteStartElement(xmlTextReader.Name);
					outXmls.WriteAttributes(xmlTextReader, defattr: true);
					outXmls.WriteAttributeString("LastChangeToken", empty);
					CopyNodesWithPrefix(xmlTextReader, outXmls, "Row");
					DateTime systemDateTime = DateTime.Parse(strChangeToken);
					DateTime dateTime = systemDateTime.ToUniversalTime();
					if (list.LastItemDeletedDate > dateTime)
					{
						// Deleted rows are found by a second query only when the list recorded a
						// deletion after the caller's time, which is converted to UTC before the
						// comparison. Their ID-only rows are appended inside the same root element
						// after the current rows.
						SPQuery sPQuery2 = new SPQuery
						{
							ViewFields = "<FieldRef Name='ID' />"
						};
						if (strWhere != null)
						{
							sPQuery2.Query = "<Where>" + strWhere + "</Where>";
						}
						else
						{
							sPQuery2.Query = "<Where></Where>";
						}
						// RowLimit 0 is applied to the deleted-item query, which is limited to the
						// caller's optional Where clause.
						sPQuery2.RowLimit = 0u;
						sPQuery2.DatesInUtc = strChangeToken != null;
						sPQuery2.ListItemCollectionPosition = null;
						sPQuery2.ViewAttributes = sPQuery.ViewAttributes;
						SPList list2 = ResolveList(spWeb, listId, true, false);
						using StringReader inStream2 = new StringReader(ExtractRelativeUrl(list2.GetItems(sPQuery2).Xml));
						using XmlTextReader xmlTextReader2 = new XmlTextReader(inStream2);
						xmlTextReader2.WhitespaceHandling = WhitespaceHandling.Significant;
						xmlTextReader2.MoveToContent();
						if (xmlTextReader2.NodeType == XmlNodeType.Element && xmlTextReader2.IsStartElement())
						{
							CopyNodesWithPrefix(xmlTextReader2, outXmls, "Row");
						}
					}
					outXmls.WriteEndElement();
				}
			}
			return stringBuilder2.ToString();
		}
		catch (Exception ex)
		{
			// The failing CAML is logged to help diagnose syntax errors, and the exception is
			// still rethrown.
			string text5 = "UnknownQuery";
			if (sPQuery != null)
			{
				text5 = sPQuery.Query;
			}
			LogHelper.LogMessage("qs incorrect excact syntax of Query = {0}   stack {1}", new object[] { text5, ex });
			throw;
		}
		finally
		{
			SharePointHelper.DisposeWebAndSite(spWeb);
		}
	}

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
