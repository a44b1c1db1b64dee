/*
 * Builds a CustomOptions object from an XML configuration node. For each setting, GetCustomOptions
 * looks first for an attribute with that name, then for a child element, and otherwise uses a
 * default. The default is true for the three flags and an empty string for the text settings.
 * RememberPassword and ServerStandardTimeZone are not read, so they keep their field defaults.
 */
using System.Xml;

using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmDM5Exporter
{
    public class CustomOptionsParser : ICustomOptionsParser
    {
        #region ICustomOptionsParser Members

        public object GetCustomOptions(XmlNode node)
        {
            return new CustomOptions
            {
                ExportDuplicateItemsOneTime = GetBoolValue(node, "ExportDuplicateItemsOneTime", true),
                LibraryName = GetStringValue(node, "LibraryName", string.Empty),
                Password = GetStringValue(node, "Password", string.Empty),
                Username = GetStringValue(node, "Username", string.Empty),
                ExportVersions = GetBoolValue(node, "ExportVersions", true),
                ExportSecurity = GetBoolValue(node, "ExportSecurity", true)
            };
        }

        /// <summary>
        /// A non-empty attribute takes precedence and decides alone, so "yes" yields defaultVal
        /// without the child element being consulted. An empty attribute is ignored and the child
        /// element is checked. bool.TryParse accepts True or False in any letter case, so "1" or
        /// "0" also give defaultVal.
        /// </summary>
        private static bool GetBoolValue(XmlNode node, string name, bool defaultVal)
        {
            bool retVal;

            XmlAttribute attr = node.Attributes[name];
            if (attr != null)
            {
                string strVal = attr.Value;
                if (!string.IsNullOrEmpty(strVal))
                {
                    if (bool.TryParse(strVal, out retVal))
                    {
                        return retVal;
                    }
                    else
                    {
                        return defaultVal;
                    }
                }
            }

            XmlNode namedNode = node.SelectSingleNode(name);
            if (namedNode != null)
            {
                if (bool.TryParse(namedNode.InnerText, out retVal))
                {
                    return retVal;
                }
                else
                {
                    return defaultVal;
                }
            }
            return defaultVal;
        }

        /// <summary>
        /// Unlike GetBoolValue, an attribute that is present but empty is returned as an empty
        /// string, and the child element is not consulted.
        /// </summary>
        private static string GetStringValue(XmlNode node, string name, string defaultVal)
        {
            XmlAttribute attr = node.Attributes[name];
            if (attr != null)
            {
                return attr.Value;
            }

            XmlNode namedNode = node.SelectSingleNode(name);
            if (namedNode != null)
            {
                return namedNode.InnerText;
            }

            return defaultVal;
        }

        #endregion
    }
}
