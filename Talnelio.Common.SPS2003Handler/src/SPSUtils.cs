using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// SharePoint helpers the handler's data classes call. The XML attribute readers are the ones
    /// ResourceReader holds (values pass through its resource substitution).
    /// </summary>
    public class SPSUtils
    {
        /// <summary>
        /// Managed metadata terms already placed on the target: source term id (or term path) to
        /// target term id.
        /// </summary>
        public static readonly Dictionary<string, string> SourceToTargetTermMapping = new Dictionary<string, string>();

        /// <summary>Source term store, term group and term set ids to the target ones, as the terms are.</summary>
        public static readonly Dictionary<string, string> SourceToTargetTermStoreMapping = new Dictionary<string, string>();
        public static readonly Dictionary<string, string> SourceToTargetTermGroupMapping = new Dictionary<string, string>();
        public static readonly Dictionary<string, string> SourceToTargetTermSetMapping = new Dictionary<string, string>();

        /// <summary>
        /// The item's properties as the remote deployer's item metadata carries them: property name to
        /// the value in service text.
        /// </summary>
        public static Dictionary<string, object> BuildPropertiesDictionary(Item item)
        {
            var result = new Dictionary<string, object>();
            if (item == null || item.Properties == null)
            {
                return result;
            }
            foreach (Property property in item.Properties)
            {
                result[property.Name] = property.Value;
            }
            return result;
        }

        /// <summary>
        /// The same for the upload of a document's version (isVersionDocument): a version carries the
        /// same metadata.
        /// </summary>
        public static Dictionary<string, object> BuildPropertiesDictionary(Item item, bool isVersionDocument)
        {
            return BuildPropertiesDictionary(item);
        }

        /// <summary>
        /// To use with xml method results that include the namespace "xmlns", or those who don't:
        /// </summary>
        public static bool CheckMethodResults(XmlNode ndResult)
        {
            if (ndResult == null)
            {
                return false;
            }
            try
            {
                // Responses that declare a namespace need the prefixed query. An unprefixed XPath
                // does not match namespaced elements, so every result would look successful.
                XmlNodeList ndErrors = ndResult.OuterXml.IndexOf("xmlns") != -1 ?
                    ndResult.SelectNodes("//ns:ErrorCode", XmlNamespaceContants.SharePointSoap) :
                    ndResult.SelectNodes("//ErrorCode");

                bool bSuccess = true;
                if (ndErrors != null)
                {
                    foreach (XmlNode nd in ndErrors)
                    {
                        // Error codes are hexadecimal text, such as "0x00000000". Any nonzero code
                        // marks failure. Text that does not parse lands in the catch below and
                        // also reports failure.
                        uint iErr = Convert.ToUInt32(nd.InnerXml, 16);
                        if (iErr != 0)
                        {
                            bSuccess = false;
                            break;
                        }
                    }
                }
                return bSuccess;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Return the error message Text (including ErrorCode) from the method result. Supports namespace included response. 
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static string GetErrorMessageFromMethodResult(XmlNode ndResult)
        {
            try
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
                if (ndResult == null)
                {
                    return "No response message";
                }
                XmlNode nErrText, nErrCode;
                if (ndResult.OuterXml.IndexOf("xmlns") != -1)
                {
                    // Only the SharePoint SOAP namespace is mapped. Error elements in any other
                    // namespace are not found, and an empty string is returned.
                    nsmgr.AddNamespace("ns", "http://schemas.microsoft.com/sharepoint/soap/");
                    nErrText = ndResult.SelectSingleNode("//ns:ErrorText", nsmgr);
                    nErrCode = ndResult.SelectSingleNode("//ns:ErrorCode", nsmgr);
                }
                else
                {
                    nErrText = ndResult.SelectSingleNode("//ErrorText");
                    nErrCode = ndResult.SelectSingleNode("//ErrorCode");
                }
                string retVal = string.Empty;
                if (nErrText != null)
                {
                    retVal += nErrText.InnerText;
                }
                if (nErrCode != null)
                {
                    retVal += " - ErrorCode:" + nErrCode.InnerText;
                }
                // This is empty when the result has neither element.
                return retVal;
            }
            catch
            {
                return "Unspecified error.";
            }
        }

        /// <summary>
        /// Writes the network configuration (without its passwords) to the log.
        /// </summary>
        public static void DumpNetConfigToLog(SPS2003NetworkConfiguration netConfig)
        {
            Log.WriteLine(WebUtils.MANAGERLOG, "Network configuration: {0}", SPSContentsManager.CleanNetworkConfigXml(netConfig.ExportToXml()));
        }

        /// <summary>
        /// True when url is baseUrl or a path below it ("http://a/b/c" is under "http://a/b", not under "http://a/bc").
        /// </summary>
        public static bool IsUrlUnder(string url, string baseUrl)
        {
            baseUrl = baseUrl.TrimEnd('/');
            return url.StartsWith(baseUrl, StringComparison.OrdinalIgnoreCase) &&
                   (url.Length == baseUrl.Length || url[baseUrl.Length] == '/');
        }

        /// <summary>
        /// The account the remote deployer service is called with, from the appSettings keys
        /// RemoteServiceUserName and RemoteServicePassword (empty when not set: the target credentials are used).
        /// </summary>
        public void GetCredentials(out string userName, out string password)
        {
            userName = System.Configuration.ConfigurationManager.AppSettings["RemoteServiceUserName"];
            password = System.Configuration.ConfigurationManager.AppSettings["RemoteServicePassword"];
        }

        /// <summary>
        /// A SharePoint 2003 column's settings can be changed unless it is built in or read-only.
        /// </summary>
        public static bool Can2003PropertyBeModified(Property property)
        {
            return !property.BuiltIn && !property.ReadOnly;
        }

        /// <summary>
        /// A SharePoint 2007 (and later) column's settings can be changed unless the list settings
        /// hold it sealed or it is read-only.
        /// </summary>
        public static bool Can2007PropertyBeModified(Property property)
        {
            return !property.Sealed && !property.ReadOnly;
        }

        public static string GetNodeAttr(XmlNode node, string attrName)
        {
            return ResourceReader.GetNodeAttr(node, attrName);
        }

        public static string GetNodeAttr(XmlNode node, string attrName, string defaultVal)
        {
            return ResourceReader.GetNodeAttr(node, attrName, defaultVal);
        }

        public static int GetNodeAttrInt(XmlNode node, string attrName, int defaultVal)
        {
            return ResourceReader.GetNodeAttrInt(node, attrName, defaultVal);
        }

        public static bool GetNodeAttrBool(XmlNode node, string attrName)
        {
            return ResourceReader.GetNodeAttrBool(node, attrName);
        }

        public static bool GetNodeAttrBool(XmlNode node, string attrName, bool defaultVal)
        {
            return ResourceReader.GetNodeAttrBool(node, attrName, defaultVal);
        }

        /// <summary>
        /// The property type of a Field element: its BaseType (or BaseRenderingType), else its Type
        /// (taxonomy fields read as lookups); Text when none parses.
        /// </summary>
        public static PropertyType GetPropertyType(XmlNode fieldNode)
        {
            string name = XmlConvert.DecodeName(GetNodeAttr(fieldNode, "Name"));
            try
            {
                string baseType = GetNodeAttr(fieldNode, "BaseType");
                if (baseType == null)
                    baseType = GetNodeAttr(fieldNode, "BaseRenderingType");

                if (baseType == null)
                {
                    if (fieldNode.Attributes != null)
                    {
                        string strPropTypeVal = fieldNode.Attributes["Type"].Value;
                        if (strPropTypeVal.Equals("TaxonomyFieldType"))
                            strPropTypeVal = "Lookup";
                        else if (strPropTypeVal.Equals("TaxonomyFieldTypeMulti"))
                            strPropTypeVal = "LookupMulti";

                        foreach (string s in Enum.GetNames(typeof(PropertyType)))
                        {
                            if (string.Compare(s, strPropTypeVal, true) == 0)
                                return (PropertyType)Enum.Parse(typeof(PropertyType), s);
                        }
                    }
                    Log.WriteLine(WebUtils.MANAGERLOG, "Did not manage to parse property type of '{0}'.", name);
                    return PropertyType.Text;
                }

                Log.WriteLine(WebUtils.MANAGERLOG, "Found custom property type: {0} for property: {1}", baseType, name);
                return (PropertyType)Enum.Parse(typeof(PropertyType), baseType, true);
            }
            catch (Exception exc)
            {
                Log.WriteLine(WebUtils.MANAGERLOG, "Did not manage to parse property type.", exc);
                return PropertyType.Text;
            }
        }

        /// <summary>
        /// Characters SharePoint refuses in site, list, library and area url names.
        /// </summary>
        private static readonly char[] UrlNameInvalidChars = Constants.SPSUrlNameInvalidChars;

        /// <summary>
        /// Characters SharePoint refuses in group names.
        /// </summary>
        private static readonly char[] GroupNameInvalidChars = Constants.SPSGroupInvalidChars;

        /// <summary>
        /// The name without the characters SharePoint refuses in url names.
        /// </summary>
        public static string RemoveInvalidChar(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            var sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                if (Array.IndexOf(UrlNameInvalidChars, c) == -1 && !char.IsControl(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A url name SharePoint accepts: refused characters removed, no run of periods, no period,
        /// space or underscore at either end.
        /// </summary>
        private static string GetValidUrlName(string name)
        {
            string result = RemoveInvalidChar(name ?? string.Empty);
            while (result.Contains(".."))
                result = result.Replace("..", ".");
            return result.Trim('.', ' ', '_');
        }

        public static string GetValidSPSSiteName(string name, int serverVersion)
        {
            return GetValidUrlName(name);
        }

        /// <summary>
        /// The url name of a new site; a root site below a managed path gets the same rules.
        /// </summary>
        public static string GetValidSPSSiteName(string name, string includedPath, bool isRootWss, int serverVersion)
        {
            return GetValidUrlName(name);
        }

        public static string GetValidSPSListName(string name, int serverVersion)
        {
            return GetValidUrlName(name);
        }

        public static string GetValidSPSLibraryName(string name, int serverVersion)
        {
            return GetValidUrlName(name);
        }

        public static string GetValidSPSLibraryName(string name, ref string errorMessage, int serverVersion)
        {
            return GetValidName(name, ref errorMessage);
        }

        public static string GetValidSPSAreaName(string name, ref string errorMessage)
        {
            return GetValidName(name, ref errorMessage);
        }

        /// <summary>
        /// Sets errorMessage when the name had to change.
        /// </summary>
        private static string GetValidName(string name, ref string errorMessage)
        {
            string result = GetValidUrlName(name);
            if (result != name)
                errorMessage = string.Format("The name '{0}' holds characters SharePoint does not allow; '{1}' is used.", name, result);
            return result;
        }

        /// <summary>
        /// A group name SharePoint accepts: refused characters removed, surrounding spaces trimmed.
        /// </summary>
        public static string GetValidGroupName(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            var sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                if (Array.IndexOf(GroupNameInvalidChars, c) == -1)
                    sb.Append(c);
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// The position of the first character of the file name that is in the refused list, or -1.
        /// </summary>
        public static int IndexOfIllegalCharInUrlLeafName(string name, bool isSitePage, List<char> invalidChars)
        {
            if (string.IsNullOrEmpty(name) || invalidChars == null) return -1;
            for (int i = 0; i < name.Length; i++)
            {
                if (invalidChars.Contains(name[i]))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// True when the item is, or lies in, the library of the given type named "Site Pages".
        /// </summary>
        public static bool IsSitePage(InfoItem item, Type libraryType)
        {
            for (InfoItem current = item; current != null; current = current.Parent)
            {
                if (current.GetType() == libraryType)
                    return current.Name == "Site Pages";
            }
            return false;
        }

        public static bool IsUrlOfReportsList(string url)
        {
            return LastUrlSegmentIs(url, "ReportsList");
        }

        public static bool IsUrlOfReusableContent(string url)
        {
            return LastUrlSegmentIs(url, "ReusableContent");
        }

        public static bool IsUrlOfWorkflowTasks(string url)
        {
            return LastUrlSegmentIs(url, "WorkflowTasks");
        }

        private static bool LastUrlSegmentIs(string url, string name)
        {
            if (string.IsNullOrEmpty(url)) return false;
            string trimmed = url.TrimEnd('/');
            string last = trimmed.Substring(trimmed.LastIndexOf('/') + 1);
            return string.Equals(last, name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the modified date passes the incremental-deployment condition against the first
        /// date (between: from the first to the second date, both included).
        /// </summary>
        public static bool FilterItemBasedOnModified(DateTime modified, DateTime[] dates, DeploymentFilter.DeploymentFilterCondition condition)
        {
            DateTime first = dates[0];
            switch (condition)
            {
                case DeploymentFilter.DeploymentFilterCondition.GT: return modified > first;
                case DeploymentFilter.DeploymentFilterCondition.LT: return modified < first;
                case DeploymentFilter.DeploymentFilterCondition.EQ: return modified == first;
                case DeploymentFilter.DeploymentFilterCondition.GE: return modified >= first;
                case DeploymentFilter.DeploymentFilterCondition.LE: return modified <= first;
                case DeploymentFilter.DeploymentFilterCondition.NE: return modified != first;
                case DeploymentFilter.DeploymentFilterCondition.BT: return modified >= first && modified <= dates[1];
                default: return true;
            }
        }

        /// <summary>
        /// A file whose extension the server blocks gets "_" appended to it ("run.exe" gives
        /// "run.exe_"), so it can be uploaded; other names are returned as they are.
        /// </summary>
        public static string AppendAlternativeExtensionToBlockedExtension(string[] blockedExtensions, string name)
        {
            if (blockedExtensions == null || string.IsNullOrEmpty(name)) return name;
            int dot = name.LastIndexOf('.');
            if (dot < 0 || dot == name.Length - 1) return name;
            string extension = name.Substring(dot + 1);
            foreach (string blocked in blockedExtensions)
            {
                if (string.Equals(blocked.TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase))
                    return name + "_";
            }
            return name;
        }
    }
}
