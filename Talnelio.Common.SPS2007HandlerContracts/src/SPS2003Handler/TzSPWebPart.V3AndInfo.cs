/*
 * Reads and edits a v3 web part's XML definition through XPath, binding the "ns" prefix to the v3
 * web part namespace with a new namespace manager on every query. Reads, writes and deletes find
 * property elements by their name attribute, and a write creates a missing property under the
 * properties or propertyList element. Field names come from attribute elements whose name starts
 * with one of two prefixes. Zone id and index are kept in plain fields and never touch the XML. A
 * second type carries a web part's key, placement, id, title, type and assembly as data contract
 * strings.
 */
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.SPS2003Handler
{
	#region disable warnings

#pragma warning disable 1591

	#endregion

	using System.Runtime.Serialization;
	using System.Xml;

	/// <summary>
	/// Web part definition read and edited through XPath in the WebPart v3 namespace, with zone id
	/// and index held in plain fields.
	/// </summary>
	[DataContract]
	public class TzSPWebPartV3 : TzSPWebPartV2
	{
		public TzSPWebPartV3()
		{
		}
		public TzSPWebPartV3(XmlElement webPartXml, string type, string assembly)
			: base(webPartXml, type, assembly)
		{
		}

		protected override void PopulateFields()
		{
			// try to find all fields in webpart:
			while (_webPartXml != null)
			{

				// Names starting with "_SPFieldNames" are tried first, and "_SPFieldName_" is used
				// only when none match; "//" searches from the document root, not only under this
				// element.
				XmlNodeList nodes = _webPartXml.SelectNodes(@"//ns:attribute[starts-with(@name, '_SPFieldNames')]", GetNamespaceManager());
				if (nodes.Count <= 0)
					nodes = _webPartXml.SelectNodes(@"//ns:attribute[starts-with(@name, '_SPFieldName_')]", GetNamespaceManager());

				_fields = new List<string>(0);
				if (nodes != null)
				{
					foreach (XmlNode node in nodes)
					{
						// Each entry is the full name attribute value, prefix included.
						_fields.Add(XmlUtils.GetNodeAttrStr(node, "name"));
					}
				}
				break;
			}
		}

		public override string GetPropertyValue(string property)
		{
			// Throws XmlException instead of returning null when no property element has this
			// name.
			var node = _webPartXml.SelectSingleNode("//ns:property[@name='" + property + "']", GetNamespaceManager());
			if (node == null)
				throw new XmlException(string.Format("Could not find {0} in webpart", property));
			return node.InnerText;
		}
		public override void SetPropertyValue(string property, string value)
		{
			// A null or empty value is ignored, so the existing value stays and no empty element
			// is created.
			if (string.IsNullOrEmpty(value))
				return;

			var node = _webPartXml.SelectSingleNode("//ns:property[@name='" + property + "']", GetNamespaceManager());

			if (node == null)
				node = CreateNewXmlNode(property);

			node.InnerText = value;
		}


		/// <summary>
		/// Creates and appends element under the propertyList node
		/// </summary>
		/// <param name="property"></param>
		/// <returns></returns>
		private XmlNode CreateNewXmlNode(string property)
		{
			// The new element takes the namespace mapped to the "ns" prefix, so later lookups find it.
			XmlNode newNode = _webPartXml.OwnerDocument.CreateElement("property", GetNamespaceManager().LookupNamespace("ns"));
			// The name attribute has no namespace, which matches the plain @name test used by the
			// lookups.
			XmlAttribute typeAttr = _webPartXml.OwnerDocument.CreateAttribute("name");

			typeAttr.InnerText = property;

			newNode.Attributes.Append(typeAttr);
			// The ".//" search stays under this web part element, preferring properties over
			// propertyList.
			var list =
			   _webPartXml.SelectSingleNode(".//ns:properties", GetNamespaceManager())
			   ?? _webPartXml.SelectSingleNode(".//ns:propertyList", GetNamespaceManager());

			list.AppendChild(newNode);


			return newNode;
		}

		public override void DeletePropertyValue(string property)
		{
			// Nothing is removed unless both a properties element and a matching property exist.
			var node = _webPartXml.SelectSingleNode("//ns:properties", GetNamespaceManager());
			if (node != null)
			{
				XmlNode propertyNode = _webPartXml.SelectSingleNode("//ns:property[@name='" + property + "']", GetNamespaceManager());
				if (propertyNode != null)
				{
					node.RemoveChild(propertyNode);
				}
			}
		}

		private XmlNamespaceManager GetNamespaceManager()
		{
			// Built on the owner document's name table so that the prefixed queries resolve
			// against it.
			var nsmgr = new XmlNamespaceManager(_webPartXml.OwnerDocument.NameTable);
			nsmgr.AddNamespace("ns", V3_WEB_PART_NAMESPACE);
			return nsmgr;
		}


		public override TzSPWebPartVType VType
		{
			get { return TzSPWebPartVType.V3; }
		}

		/// <summary>
		/// Zone values live only in memory; setting them does not change the web part XML.
		/// </summary>
		private string _zoneId;
		public override string ZoneId
		{
			get { return _zoneId; }
			set { _zoneId = value; }
		}

		private string _zIndex;
		public override string ZoneIndex
		{
			get { return _zIndex; }
			set { _zIndex = value; }
		}
	}

	[DataContract]
	public class TzWebPartInfo
	{
		public TzWebPartInfo()
		{

		}
		public TzWebPartInfo(string storageKey, string zoneId, string zoneIndex, string uniqueId, string wpTitle, string wpType, string wpAssembly)
		{
			StorageKey = storageKey;
			ZoneId = zoneId;
			ZoneIndex = zoneIndex;
			UniqueId = uniqueId;
			WpTitle = wpTitle;
			WpType = wpType;
			WpAssembly = wpAssembly;
		}

		#region proeprties

		[DataMember]
		public string StorageKey { get; set; }

		[DataMember]
		public string ZoneId { get; set; }

		[DataMember]
		public string ZoneIndex { get; set; }

		[DataMember]
		public string UniqueId { get; set; }

		[DataMember]
		public string WpTitle { get; set; }

		[DataMember]
		public string WpType { get; set; }

		[DataMember]
		public string WpAssembly { get; set; }

		#endregion proeprties
	}
}
