/*
 * Static helpers that read SharePoint list data out of XML and find lists in a web. Several
 * helpers read one named child element of an item row node, returning a fixed default when the
 * node or child is missing, and throwing when the child's text does not convert. Others rebuild or
 * edit XML: writing field names, filling in content type names, skipping prefixed nodes while
 * copying, and cutting an element out of raw markup by text search. List lookup tries a GUID, then
 * a title, then a URL, each step run only when the one before it threw. No state is shared between
 * the helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2007SCANNER;
using Talnelio.Common.SPS;
using System.ServiceModel;
using System.Linq;

namespace Talnelio.Common.SPS2007Handler
{
	/// <summary>
	/// Summary description for RemoteDeployerService.
	/// </summary>
	public partial class RemoteDeployerService : IRemoteDeployer, Talnelio.Common.IRedirectorServiceProxy, IDisposable
	{
		#region helpers
		/// <summary>
		/// Returns the value of the onetid attribute on the row's ows_HTML_x0020_File_x0020_Type
		/// child, or null when the node, the child or the attribute is missing.
		/// </summary>
		private static string GetNodeAttributeValue(XmlNode node)
		{
			if (node == null)
				return null;
			XmlNode fileTypeNode = node.SelectSingleNode("ows_HTML_x0020_File_x0020_Type");
			if (fileTypeNode == null)
				return null;
			foreach (XmlAttribute attribute in fileTypeNode.Attributes)
			{
				if (attribute.Name == "onetid")
				{
					return attribute.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null for a null list or empty input; returns the inner XML of an xml element
		/// found in the input when that is not empty; otherwise returns one viewdata element per
		/// list field, named by its internal name.
		/// </summary>
		private static string BuildFieldsXml(string xml, SPList list)
		{
			using (MemoryStream stream = new MemoryStream())
			using (StreamWriter streamWriter = new StreamWriter(stream))
			using (XmlTextWriter writer = new XmlTextWriter(streamWriter))
			{
				if (list == null)
					return null;

				if (!RemoteServiceXmlUtils.AssertNotEmpty(xml))
					return null;

				string result = RemoteServiceXmlUtils.FindElementInnerXml(xml, "xml");
				if (RemoteServiceXmlUtils.AssertNotEmpty(result))
				{
					return result;
				}
				// FileDirRef, FirstUniqueAncestorSecurableObject and ScopeId are left out, so a
				// list with 10 fields yields 7 viewdata elements if all three are among them.
				SPFieldCollection fields = list.Fields;
				for (int i = 0; i < fields.Count; i++)
				{
					String internalName = fields[i].InternalName;
					if (internalName == "FileDirRef" || internalName == "FirstUniqueAncestorSecurableObject" || internalName == "ScopeId")
					{
						continue;
					}
					writer.WriteStartElement("viewdata");
					writer.WriteAttributeString("name", internalName);
					writer.WriteEndElement();
				}
				// Flushing before rewinding is needed, or the buffered elements would not yet be
				// in the stream that the reader reads back.
				writer.Flush();
				stream.Position = 0;
				using (StreamReader reader = new StreamReader(stream))
				{
					result = reader.ReadToEnd();
				}
				writer.Close();
				return result;
			}
		}

		/// <summary>
		/// Each promoted Field element with an ID gets its sps2:Name attribute set to the name of
		/// the list content type with that ID; IDs that match no content type leave the node
		/// unchanged.
		/// </summary>
		private static string ResolveContentTypeNames(SPList list, String xml)
		{
			XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());
			namespaceManager.AddNamespace("sps", "urn:Microsoft.Search.Response.Document.Document");
			namespaceManager.AddNamespace("sps2", "urn:deployment-exported-properties");
			XmlDocument document = new XmlDocument();
			// With no resolver set, loading does not fetch external DTDs or entities.
			document.XmlResolver = null;
			document.LoadXml(xml);

			XmlNodeList nodes = document.DocumentElement.SelectNodes("//sps:Field[@IsPromoted='TRUE']", namespaceManager);
			foreach (XmlNode node in nodes)
			{
				String contentTypeId = Talnelio.Common.XmlUtils.GetNodeAttrStr(node, "ID");

				if (!string.IsNullOrEmpty(contentTypeId))
				{
					SPContentType contentType = list.ContentTypes[new SPContentTypeId(contentTypeId)];
					if (contentType != null)
					{
						node.Attributes["sps2:Name"].Value = contentType.Name;
					}
				}
			}
			return document.OuterXml;
		}

		private static string BuildServerRelativePath(String url)
		{
			int formsIndex = url.LastIndexOf("/Forms");
			StringBuilder builder = new StringBuilder(url.Length + 20);
			builder.Append("vti_decode:SR|");
			builder.Append(url.Substring("file://".Length, formsIndex - "file://".Length));
			builder.Append("/Attachments");
			return builder.ToString();
		}

		private static void CopyNodesExcludingPrefix(XmlReader reader, XmlWriter writer, String prefix)
		{
			// WriteNode moves the reader past the node it copies, so the loop reads again only
			// after a node that is not copied.
			bool more = reader.Read();
			while (more)
			{
				if (reader.Prefix != prefix)
				{
					// Nodes whose prefix matches are skipped one at a time with Read, so the
					// children of a skipped element are still visited and copied if their prefix
					// differs.
					writer.WriteNode(reader, true);
					more = !reader.EOF;
				}
				else
				{
					more = reader.Read();
				}
			}
		}
		#endregion

		/// <summary>
		/// The loop runs at most once and works as an if; the result is -2 when there is no node or
		/// no ows_Attachments child, and Convert.ToInt32 throws on non-numeric text.
		/// </summary>
		private static int GetChildIntValue(XmlNode node)
		{
			while (node != null)
			{
				XmlNode child = node.SelectSingleNode("ows_Attachments");
				if (child != null)
					return System.Convert.ToInt32(child.InnerXml);
				break;
			}
			return -2;
		}

		/// <summary>
		/// Convert.ToBoolean accepts only True or False, in any case, so text such as 1 or 0 throws
		/// FormatException instead of falling back to false.
		/// </summary>
		private static bool ParseOptionalBool(XmlNode node)
		{
			while (node != null)
			{
				XmlNode child = node.SelectSingleNode("ows_FSObjType");
				if (child != null)
					return System.Convert.ToBoolean(child.InnerXml);
				break;
			}
			return false;
		}

		private static bool ParseOptionalFlag(XmlNode node)
		{
			while (node != null)
			{
				XmlNode child = node.SelectSingleNode("ows_Lookup_x0020_Enabled");
				if (child != null)
					return System.Convert.ToBoolean(child.InnerXml);
				break;
			}
			return false;
		}

		private static bool ParseOptionalSwitch(XmlNode node)
		{
			while (node != null)
			{
				XmlNode child = node.SelectSingleNode("ows_Show_x0020_Multiple_x0020_Values");
				if (child != null)
					return System.Convert.ToBoolean(child.InnerXml);
				break;
			}
			return false;
		}

		private static bool ParseOptionalToggle(XmlNode node)
		{
			while (node != null)
			{
				XmlNode child = node.SelectSingleNode("ows_Lookup_x0020_WebId");
				if (child != null)
					return System.Convert.ToBoolean(child.InnerXml);
				break;
			}
			return false;
		}

		/// <summary>
		/// Same pattern as the helpers above, but the child name comes from StringResolver and a
		/// missing node or child yields true.
		/// </summary>
		private static bool ParseDefaultTrueFlag(XmlNode node)
		{
			while (node != null)
			{
				XmlNode child = node.SelectSingleNode(StringResolver.GetString(62659));
				if (child != null)
					return System.Convert.ToBoolean(child.InnerXml);
				break;
			}
			return true;
		}

		private static bool ParseOptionalEnabled(XmlNode node)
		{
			while (node != null)
			{
				XmlNode child = node.SelectSingleNode("ows_Allow_x0020_Deletion");
				if (child != null)
					return System.Convert.ToBoolean(child.InnerXml);
				break;
			}
			return false;
		}

		/// <summary>
		/// A missing node or ows_ReadOnly_x0020_Field child yields true, not false.
		/// </summary>
		private static bool ParseDefaultTrueSwitch(XmlNode node)
		{
			while (node != null)
			{
				XmlNode child = node.SelectSingleNode("ows_ReadOnly_x0020_Field");
				if (child != null)
				{
					return System.Convert.ToBoolean(child.InnerXml);
				}
				break;
			}
			return true;
		}

		/// <summary>
		/// Removes the first element with the given name, with all its content, from raw markup; a
		/// name not found or found at index 0 returns the markup unchanged.
		/// </summary>
		private static String RemoveXmlElement(String markup, String elementName)
		{
			int position = -1;
			position = markup.IndexOf(elementName, position + 1);
			if (position <= 0)
			{
				return markup;
			}

			// Worked example: for <a><b/><x>1</x></a> and name x, the first match is at 8, start
			// is 7, the closing match at 13 brings depth to 0, the next > is at 14, and 8
			// characters are removed, leaving <a><b/></a>.
			int start = position - 1;
			if (markup[start] != '<')
			{
				throw new Exception(StringResolver.GetString(62779));
			}

			// Depth counts matches preceded by '<' as openings, unless the tag closes itself, and
			// by '/' as closings. Any other
			// occurrence of the name throws, including inside text or attribute values.
			int depth = 1;
			int end;
			do
			{
				position = markup.IndexOf(elementName, position + 1);
				if (position > 0)
				{
					if (markup[position - 1] == '<')
					{
						int tagEnd = markup.IndexOf('>', position);
						if (tagEnd < 0 || markup[tagEnd - 1] != '/')
						{
							depth++;
						}
					}
					else if (markup[position - 1] == '/')
					{
						depth--;
					}
					else
					{
						throw new Exception("Non valid markup in result XML");
					}
				}
				else
				{
					throw new Exception("Non valid markup in result XML");
				}

			} while (depth != 0);

			// The element ends at the first > after the matching closing name.
			position = markup.IndexOf('>', position + 1);

			if (position > 0)
			{
				end = position;
				return markup.Remove(start, end - start + 1);
			}
			else
			{
				throw new Exception("Non valid markup in result XML");
			}
		}

		/// <summary>
		/// Logs the request and the result around ResolveWebList, which does the lookup.
		/// </summary>
		private static SPList GetWebList(SPWeb web, String listId, Boolean fetchMetadata = true, Boolean fetchSecurityData = false)
		{
			LogHelper.WriteInfoLog("GetDocLibById: '{0}' in web '{1}'", new object[] { listId, web.Url });
			SPList list = ResolveWebList(web, listId, fetchMetadata, fetchSecurityData);

			LogHelper.WriteInfoLog("Got list '{0}' in web '{1}'", new object[] { listId, web.Url });
			return list;
		}

		private static SPList ResolveWebList(SPWeb web, String listId, Boolean fetchMetadata, Boolean fetchSecurityData)
		{
			String format = "RemoteDeployService:GetDocLibById(string name, web: {0}, list: {1}";
			object[] args = new object[2];
			args[0] = listId;
			args[1] = (web == null) ? "null" : web.Url;
			LogHelper.WriteInfoLog(format, args);

			// A null web or list id throws instead of returning null.
			if (web == null || listId == null)
			{
				LogHelper.WriteInfoLog("RemoteDeployService:GetDocLibById - returning NULL !", new object[0]);
				throw new ArgumentNullException();
			}

			// This exact GUID string, braces and case included, is answered with the site's user
			// information list and no lookup.
			if (listId == "{8C06BEB6-DE79-4E49-ADE0-2BDACDFC758F}")
			{
				LogHelper.WriteInfoLog("RemoteDeployService:GetDocLibById - it's .siteUserInfoList", new object[0]);
				return web.SiteUserInfoList;
			}

			SPList list = null;
			try
			{
				// new Guid throws FormatException for text that is not a GUID, which sends a title
				// or URL to the next attempt.
				list = web.Lists.GetList(new System.Guid(listId), fetchMetadata, fetchSecurityData);
				LogHelper.WriteInfoLog("RemoteDeployService:GetDocLibById Attempt 1 - getting list returned NULL !", new object[0]);
			}
			catch
			{
				try
				{
					// The title lookup is reached only when the GUID attempt threw, and the URL
					// lookup only when this one also threw; an exception from the URL lookup goes
					// to the caller.
					list = GetListByTitle(web, listId);
					LogHelper.WriteInfoLog("RemoteDeployService:GetDocLibById Attempt 2 - getting list returned NULL !", new object[0]);
				}
				catch
				{
					list = GetListByUrl(web, listId);
					LogHelper.WriteInfoLog("RemoteDeployService:GetDocLibById Attempt 3 - getting list returned NULL !", new object[0]);
				}
			}

			return list;
		}

		private static SPList GetListByTitle(SPWeb web, String listTitle)
		{
			LogHelper.WriteInfoLog(StringResolver.GetString(64165), new object[0]);

			if (web == null)
				throw new ArgumentNullException();
			if (listTitle == null)
				throw new ArgumentNullException();

			// Set before the indexer runs so that lists fetched through this collection carry
			// their root folder.
			web.Lists.IncludeRootFolder = true;
			SPList list = web.Lists[listTitle];
			LogHelper.WriteInfoLog("RemoteDeployService:GetDocLibById Attempt 1b - getting the lib completed.", new object[0]);
			return list;
		}

		/// <summary>
		/// Last fallback of ResolveWebList; it passes the given text to SPWeb.GetList as a URL, and
		/// any exception it raises is not caught.
		/// </summary>
		private static SPList GetListByUrl(SPWeb web, String listUrl)
		{
			LogHelper.WriteInfoLog(StringResolver.GetString(64239), new object[] { listUrl });

			if (web == null)
			{
				throw new ArgumentException();
			}

			SPList list = web.GetList(listUrl);
			LogHelper.WriteInfoLog("RemoteDeployService:GetDocLibById Attempt 3 - getting the lib completed.", new object[0]);
			return list;
		}
	}
}
