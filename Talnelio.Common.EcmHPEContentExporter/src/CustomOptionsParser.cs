/*
 * Builds a CustomOptions from an XML node, reading each setting from an attribute of that name or
 * else from a child element. A per-setting default applies when neither exists, and for booleans
 * also when the text does not parse. Additional root folders come only from child elements.
 */
using System.Collections.Generic;
using System.Xml;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmHPEContentExporter
{
	public class CustomOptionsParser : ICustomOptionsParser
	{
		public object GetCustomOptions(XmlNode node)
		{
			// Missing string settings become empty strings; RememberPassword is the only flag
			// defaulting to true, and the other flags default to false.
			return new CustomOptions
			       	{
						ServerName = GetStringValue(node, "ServerName", string.Empty),
						Port = GetStringValue(node, "Port", string.Empty),
						DatasetID = GetStringValue(node, "DatasetID", string.Empty),
						Username = GetStringValue(node, "Username", string.Empty),
						Password = GetStringValue(node, "Password", string.Empty),
						RememberPassword = GetBoolValue(node, "RememberPassword", true),
						ExportVersions = GetBoolValue(node, "ExportVersions", false),
						TimeZoneInfoId = GetStringValue(node, "TimeZoneInfoId", string.Empty),
						ExportSecurity = GetBoolValue(node, "ExportSecurity", false),
						ExportLocation = GetBoolValue(node, "ExportLocation", false),
						ExportCustomRecords = GetBoolValue(node, "ExportCustomRecords",false),
						ExportCustomProperties = GetBoolValue(node, "ExportCustomProperties", false),
                        ExportOrpanRootDocument = GetBoolValue(node, "ExportOrpanRootDocument", false),
                        AdditionalRootFolders= GetAdditionalRootFolders(node)
			       	};
		}

	    /// <summary>
	    /// Collects the text of every string element under AdditionalRootFolders; with no such
	    /// elements the list is empty, not null.
	    /// </summary>
	    private List<string> GetAdditionalRootFolders(XmlNode node)
	    {
            List<string> result = new List<string>();

            XmlNodeList subNodes = node.SelectNodes("AdditionalRootFolders/string");
            foreach (XmlNode se in subNodes)
            {
                result.Add(se.InnerText);
            }
	        return result;
	    }

		/// <summary>
		/// An attribute wins even when its value is empty, whereas the bool and int readers skip an
		/// empty attribute and fall through to the child element.
		/// </summary>
		private static string GetStringValue(XmlNode node, string name, string defaultVal)
		{
			var att = node.Attributes[name];
			if (att != null)
			{
				return att.Value;
			}
			var childElement = node.SelectSingleNode(name);
			return childElement != null ? childElement.InnerText : defaultVal;
		}
		/// <summary>
		/// A present but unparsable attribute such as "abc" returns the default at once without
		/// consulting the child element.
		/// </summary>
		private static int GetIntValue(XmlNode node, string name, int defaultVal)
		{
			var att = node.Attributes[name];
			int result;
			if (att != null)
			{
				var val = att.Value;

				if (!string.IsNullOrEmpty(val))
				{
					return int.TryParse(val, out result) ? result : defaultVal;
				}
			}
			var childElement = node.SelectSingleNode(name);

			if (childElement != null)
			{
				return int.TryParse(childElement.InnerText, out result) ? result : defaultVal;
			}
			return defaultVal;
		}
		/// <summary>
		/// bool.TryParse accepts "true" or "false" in any letter case, so "True" yields true while
		/// "1" or "yes" yields the default.
		/// </summary>
		private static bool GetBoolValue(XmlNode node, string name, bool defaultVal)
		{
			var att = node.Attributes[name];
			if (att != null)
			{
				var val = att.Value;
				if (!string.IsNullOrEmpty(val))
				{
					bool result;
					return bool.TryParse(val, out result) ? result : defaultVal;
				}
			}
			var childElement = node.SelectSingleNode(name);
			if (childElement != null)
			{
				bool result;
				return bool.TryParse(childElement.InnerText, out result) ? result : defaultVal;
			}
			return defaultVal;
		}
	}
}
