/*
 * Resolves $Resources placeholders in strings read from XML nodes, using .resx files loaded into a
 * static cache. The cache is keyed by base file name, then by locale identifier, then by resource
 * key. Init loads the Resources folder under the contents manager's web server extension location.
 * Each file is read through the contents manager, decompressed and parsed, and its data entries
 * are merged into the cache. The GetNodeAttr and GetNodeValue helpers read attribute or element
 * text and pass it through CheckAndGetResourceString, which replaces each placeholder with a
 * cached value, trying the current LCID before the 1033 tables. All state is static and shared by
 * every caller, and ClearResources empties the cache so that the next file lookup reloads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace Talnelio.Common.SPS2003Handler
{
    using System.Globalization;

    using Talnelio.Common.Commands;

    public class ResourceReader
    {
        /// <summary>
        /// Matches $Resources: or $ResourcesNoEncode: followed by the shortest key up to the next
        /// ';' or the end of the string; both prefixes are handled the same. For "Title:
        /// $Resources:core,Caption;" the key group is "core,Caption".
        /// </summary>
        private static readonly Regex ResourceStringRegex = new Regex(@"\$Resources(|NoEncode)\:(?<key>.*?)(;|$)", RegexOptions.Compiled);

        // Dictionaryof filename mapped to Dictionary of LCID mapped to Dictionary of key to value
        private static readonly Dictionary<string, Dictionary<int, Dictionary<string, string>>> FileNameToResources = new Dictionary<string, Dictionary<int, Dictionary<string, string>>>();
        /// <summary>
        /// Kept from the last Init so that Resources can reload the cache by itself after
        /// ClearResources empties it.
        /// </summary>
        private static SPSContentsManagerBase _contentsManager;
        /// <summary>
        /// Set by Init and reset by ClearResources; while it is set, Init without force does
        /// nothing.
        /// </summary>
        private static bool _initalized;
        /// <summary>
        /// The locale used for lookups; it is process-wide, and EvaluateMatch briefly sets it to
        /// 1033 to retry a missing key.
        /// </summary>
        private static int _lcid = 1033;

        private static void WriteLog(string messageFormat, params object[] args)
        {
            Log.WriteLineToLogFile("TEMPLATE", messageFormat, args);
        }

        #region Static Methods

        #region Public

        public static int LCID
        {
            get { return _lcid; }
            set { _lcid = value; }
        }

        //Get the attributes from an XnlNode
        public static string GetNodeAttr(XmlNode node, string attrName)
        {
            // Returns the attribute text with placeholders resolved, or null when the node has no
            // attributes or lacks this one. A null node throws inside the try, is logged and also
            // yields null.
            try
            {
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    XmlAttribute attrNode = node.Attributes[attrName];
                    if (attrNode != null)
                    {
                        return CheckAndGetResourceString(attrNode.Value);
                    }
                }
            }
            catch (Exception x)
            {
                WriteLog("An error occurred in GetNodeAttr", x);
            }
            return null;
        }

        public static string GetNodeAttr(XmlNode node, string attrName, string defaultVal)
        {
            try
            {
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    XmlAttribute attrNode = node.Attributes[attrName];
                    if (attrNode != null)
                    {
                        // Unlike the overload above, a missing attribute or a failure returns
                        // defaultVal instead of null; a present attribute returns its resolved
                        // text, even if that text is empty.
                        return CheckAndGetResourceString(Convert.ToString(attrNode.Value));
                    }
                }
            }
            catch (Exception x)
            {
                WriteLog("An error occurred in GetNodeAttr", x);
            }
            return defaultVal;
        }

        public static int GetNodeAttrInt(XmlNode node, string attrName, int defaultVal)
        {
            try
            {
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    XmlAttribute attrNode = node.Attributes[attrName];
                    if (attrNode != null)
                    {
                        int iRes;
                        // Unlike the string and bool readers, this parses the raw text without
                        // resolving placeholders: "42" gives 42, while "abc" or a $Resources
                        // reference gives defaultVal.
                        if (!Int32.TryParse(attrNode.Value, out iRes))
                        {
                            return defaultVal;
                        }
                        else
                        {
                            return iRes;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                WriteLog("An error occurred in GetNodeAttrInt", x);
            }
            return defaultVal;
        }

        public static bool GetNodeAttrBool(XmlNode node, string attrName)
        {
            return GetNodeAttrBool(node, attrName, false);
        }

        public static bool GetNodeAttrBool(XmlNode node, string attrName, bool defaultVal)
        {
            try
            {
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    XmlAttribute attrNode = node.Attributes[attrName];
                    if (attrNode != null)
                    {
                        bool bRes;
                        // Placeholders are resolved before parsing, and the parse accepts only
                        // true or false in any letter case; "1" or "yes" returns defaultVal.
                        if (!Boolean.TryParse(CheckAndGetResourceString(attrNode.Value), out bRes))
                        {
                            return defaultVal;
                        }
                        else
                        {
                            return bRes;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                WriteLog("An error occurred in GetNodeAttrBool", x);
            }
            return defaultVal;
        }

        //Get the value of a child element akak a name of the element + the element value
        public static string GetNodeValue(XmlNode node, string sNodeName)
        {
            // node[name] picks the first child element with that name, and its InnerText, which
            // joins all nested text, is then resolved.
            try
            {
                XmlElement sNodeValue = node[sNodeName];
                if (sNodeValue != null)
                {
                    return CheckAndGetResourceString(sNodeValue.InnerText);
                }
            }
            catch (Exception x)
            {
                WriteLog("An error occurred in GetNodeValue", x);
            }
            return null;
        }

        public static string GetNodeValue(XmlNode node, string nodeName, string ns)
        {
            try
            {
                // Looks the child up by local name and namespace URI rather than by qualified
                // name.
                XmlElement element = node[nodeName, ns];
                return element == null ? null : CheckAndGetResourceString(element.InnerText);
            }
            catch (Exception x)
            {
                WriteLog("An error occurred in GetNodeValue", x);
            }
            return null;
        }

        public static string GetNodeValue(XmlNode node, string nodeName, XmlNamespaceManager nsmgr)
        {
            try
            {
                // nodeName is an XPath expression evaluated against nsmgr's prefixes; a malformed
                // expression throws, is logged, and null is returned.
                XmlNode element = node.SelectSingleNode(nodeName, nsmgr);
                if (element != null)
                {
                    return CheckAndGetResourceString(element.InnerText);
                }
            }
            catch (Exception x)
            {
                WriteLog("An error occurred in GetNodeValue", x);
            }
            return null;
        }

        public static void ClearResources()
        {
            // The inner tables are cleared before the outer one, so any table reference that
            // Resources handed out earlier is emptied too.
            foreach (Dictionary<int, Dictionary<string, string>> langMap in FileNameToResources.Values)
            {
                foreach (Dictionary<string, string> resourceMap in langMap.Values)
                {
                    resourceMap.Clear();
                }
                langMap.Clear();
            }
            FileNameToResources.Clear();
            // _contentsManager is kept, so the next Resources call finds the cache empty and
            // forces Init again.
            _initalized = false;
        }

        #endregion

        #region Internal

        private static Dictionary<string, string> Resources(string fileName)
        {
            // This lazy reload happens only after Init has run at least once, and only when the
            // whole cache is empty.
            if (FileNameToResources.Count == 0 && _contentsManager != null)
            {
                Init(_contentsManager, true);
            }
            // Cache keys are base names up to the first dot, so "core.fr-FR" and "core" both map
            // to "core"; a name that starts with a dot stays whole.
            int firstDot = fileName.IndexOf('.');
            if (firstDot > 0)
            {
                fileName = fileName.Substring(0, firstDot);
            }

            Dictionary<int, Dictionary<string, string>> lcidToStrMap;
            Dictionary<string, string> strMap;

            if (FileNameToResources.TryGetValue(fileName, out lcidToStrMap))
            {
                // The current LCID is tried first, then 1033. A file loaded only for other locales
                // returns null here rather than falling through to core.
                if (lcidToStrMap.TryGetValue(LCID, out strMap))
                {
                    return strMap;
                }
                if (lcidToStrMap.TryGetValue(1033, out strMap))
                {
                    return strMap;
                }
                return null;
            }

            WriteLog("Did not find file: {0}", fileName);
            WriteLog(String.Join("\r\nfile: ", FileNameToResources.Keys).Trim());

            Dictionary<string, string> dblStrMap;
            // An unknown file name falls back to the 1033 table of the core file when one was
            // loaded, whatever the current LCID.
            if (FileNameToResources.TryGetValue("core", out lcidToStrMap) && lcidToStrMap.TryGetValue(1033, out dblStrMap))
            {
                return dblStrMap;
            }
            return null;
        }

        public static void Init(SPSContentsManagerBase contentsManager, bool force)
        {
            // force reloads into the existing cache without clearing it, so keys are added or
            // overwritten but keys no longer in the files remain.
            if (!_initalized || force)
            {
                _contentsManager = contentsManager;
                WriteLog("Analyzing resources under the path: {0}", contentsManager.NetworkConfiguration.WebServerExtensionLocation);
                // Resource files are read from a Resources folder directly under the web server
                // extension location.
                LoadResourcesDirectory(contentsManager, Path.Combine(contentsManager.NetworkConfiguration.WebServerExtensionLocation, "Resources"));
                _initalized = true;
            }
        }

        /// <summary>
        /// Captures an optional culture of two word characters, a dash and two more, just before
        /// .resx, ignoring case; "core.fr-FR.resx" gives fr-FR, and "core.resx" gives no culture.
        /// </summary>
        private static readonly Regex ResRegex = new Regex(@".*?(\.(?<culture>\w\w-\w\w))?\.resx", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static int GetLCIDOfResourceFile(string filename, XmlNode document)
        {
            try
            {
                string justName = Path.GetFileName(filename);
                var regexMatch = ResRegex.Match(justName);
                // CreateSpecificCulture maps the culture name to its LCID, for example fr-FR to
                // 1036. An unknown name throws and is logged, and the comment scan below decides
                // instead.
                if (regexMatch.Success && regexMatch.Groups["culture"] != null && regexMatch.Groups["culture"].Success)
                {
                    var culture = regexMatch.Groups["culture"].Value;
                    if (!String.IsNullOrEmpty(culture))
                    {
                        var cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture(culture);
                        return cultureInfo.LCID;
                    }
                }
            }
            catch (Exception exc)
            {
                WriteLog("Failed retrieving LCID from filename '{0}'", filename, exc);
            }

            // Fallback: scans only the document's top-level nodes for a comment containing
            // lcid="...". The first comment with a non-empty value decides, and a non-numeric
            // value gives 1033.
            foreach (XmlNode node in document.ChildNodes)
            {
                var nodeAsXmlComment = node as XmlComment;
                if (nodeAsXmlComment != null)
                {
                    string commentData = nodeAsXmlComment.Data;
                    WriteLog("Comment data for filename '{0}' is '{1}'", filename, commentData);

                    var match = Regex.Match(commentData, @"lcid=\""(?<lcid>.*?)\""");

                    if (match.Groups["lcid"] != null && !String.IsNullOrEmpty(match.Groups["lcid"].Value))
                    {
                        int lcid;
                        if (!Int32.TryParse(match.Groups["lcid"].Value, out lcid))
                        {
                            return 1033;
                        }
                        else
                        {
                            return lcid;
                        }
                    }
                }
            }

            return 1033;
        }

        public static void LoadResourcesDirectory(SPSContentsManagerBase contentsManager, string path)
        {
            WriteLog("Loading resource directory: {0}", path);
            try
            {
                // Captured once so that each file iteration can check the command's stop signal.
                var cmd = CommandManager.ThreadCommand;
                // A missing directory is not an error: nothing is loaded and Init still marks the
                // reader initialised.
                if (!contentsManager.GetRemoteDirectoryExists(path)) return;

                var resxFiles = contentsManager.GetRemoteDirectoryFiles(path, @"*.resx");

                foreach (var filename in resxFiles)
                {
                    try
                    {
                        // On a stop signal the loop breaks, leaving the files already read in the
                        // cache.
                        if (cmd != null && cmd.RequiresProgressStatusIndicator)
                        {
                            if (cmd.CurrentSubIndicator.StopSignaled)
                                break;
                        }

                        XmlDocument doc = new XmlDocument();
                        // Bytes from the contents manager pass through CompressorHelper.Decompress
                        // before XML parsing.
                        using (var stream = new MemoryStream(CompressorHelper.Decompress(contentsManager.GetRemoteFile(filename))))
                        {
                            try
                            {
                                doc.Load(stream);
                            }
                            catch (Exception x)
                            {
                                WriteLog("Failed loading resource xml file: {0}. Trying to fix...", filename, x);
                                // Rewinding is required because the failed Load already consumed
                                // part of the stream. If the repaired read also fails, the rethrow
                                // is caught by the per-file handler below, so one bad file does
                                // not stop the others.
                                try
                                {
                                    //Move to the begining of the xml file
                                    stream.Position = 0;
                                    doc = XmlUtils.GetFixedXml(new StreamReader(stream));
                                }
                                catch
                                {
                                    WriteLog("Failed loading resource xml file: {0}.", filename, x);
                                    throw;
                                }
                            }
                        }
                        // Uses the same first-dot truncation as Resources, so "core.fr-FR.resx" is
                        // stored under "core" and found by lookups of "core".
                        string fileNameWoExtension = Path.GetFileNameWithoutExtension(filename);
                        
                        int firstDot = fileNameWoExtension.IndexOf('.');
                        if (firstDot > 0)
                        {
                            fileNameWoExtension = fileNameWoExtension.Substring(0, firstDot);
                        }

                        // XML names are case-sensitive, so both Data and data elements are
                        // collected; data entries are merged second and win on duplicate keys.
                        XmlNodeList dataNodes = doc.GetElementsByTagName("Data");

                        XmlNodeList lowercaseDataNodes = doc.GetElementsByTagName("data");
                        
                        // Entries merge into existing tables, so a later file with the same base
                        // name and LCID overwrites keys from an earlier one.
                        if (!FileNameToResources.ContainsKey(fileNameWoExtension))
                        {
                            FileNameToResources.Add(fileNameWoExtension, new Dictionary<int, Dictionary<string, string>>());
                        }

                        var lcidToStrMap = FileNameToResources[fileNameWoExtension];

                        int lcid = GetLCIDOfResourceFile(filename, doc);

                        if (!lcidToStrMap.ContainsKey(lcid))
                        {
                            lcidToStrMap.Add(lcid, new Dictionary<string, string>());
                        }

                        var resourceMap = lcidToStrMap[lcid];

                        GetDataFromXmlNodes(resourceMap, dataNodes);
                        GetDataFromXmlNodes(resourceMap, lowercaseDataNodes);
                    }
                    catch (Exception exc)
                    {
                        WriteLog("Failed loading resource file: {0}.", filename, exc);
                    }
                }
            }
            catch (Exception eLoading)
            {
                // Only failures outside the per-file loop, such as checking or listing the
                // directory, reach here, and they are rethrown to Init's caller.
                WriteLog("Error in loading resources form directory: '{0}'", path ?? "<NULL>", eLoading);
                throw;
            }
        }

        private static void GetDataFromXmlNodes(IDictionary<string, string> resources, XmlNodeList nodeList)
        {
            if (nodeList == null)
            {
                return;
            }
            foreach (var node in nodeList)
            {
                var element = node as XmlElement;
                if (element == null) continue;

                //Obtain name and attribute
                string strKey = element.GetAttribute("Name");
                // GetAttribute returns an empty string for a missing attribute, so Name is
                // preferred and name is the fallback.
                if (strKey == String.Empty)
                {
                    strKey = element.GetAttribute("name");
                }

                XmlNode valueNode = element["Value"];
                XmlNode lowercaseValueNode = element["value"];
                
                    // Entries without a Value or value child are skipped; Value wins when both
                    // exist, and the text is trimmed.
                    if (valueNode != null || lowercaseValueNode != null)
                    {
                        var strValue = (valueNode ?? lowercaseValueNode).InnerText.Trim();

                        // Entries with no name are dropped; a repeated name keeps the last value
                        // seen.
                        if (strKey != null && strKey != String.Empty)
                        {
                            if (!resources.ContainsKey(strKey))
                            {
                                resources.Add(strKey, strValue);
                            }
                            else
                            {
                                resources[strKey] = strValue;
                            }
                        }
                    }
                }
            }

        #region string analyzes

        public static string CheckAndGetResourceString(string fullResourceStr)
        {
            try
            {
                // The cheap '$' check avoids running the regex on ordinary text; null, empty or
                // '$'-free input comes back unchanged.
                if (!MightBeResourceString(fullResourceStr))
                {
                    return fullResourceStr;
                }
                return AnalyzeResourceString(fullResourceStr);
            }
            catch (Exception ep)
            {
                // On any failure the original string is returned unchanged after logging.
                WriteLog("Exception occurred while checking string for resources", ep);
            }
            return fullResourceStr;
        }

        private static bool MightBeResourceString(string str)
        {
            if (str == null)
                return false;
            if (str.Length == 0)
                return false;
            if (str.IndexOf('$') == -1)
                return false;

            return true;
        }

        /// <summary>
        /// A stricter public test for the literal $Resources marker; it does not check that a key
        /// follows.
        /// </summary>
        public static bool IsResourceString(string str)
        {
            if (String.IsNullOrEmpty(str))
                return false;

            if (str.IndexOf("$Resources") == -1)
                return false;

            return true;
        }

        private static string EvaluateMatch(Match m)
        {
            Group capturedKey = m.Groups["key"];
            if (capturedKey != null)
            {
                // A key written as "file,key" is split into file and key, so "core,Caption" looks
                // up Caption in core; a key with no comma searches every loaded file.
                string key = capturedKey.Value;
                string file  = String.Empty;
                if (key.IndexOf(',') != -1)
                {
                    string[] strs = key.Split(StringSplits.Comma);
                    file = strs[0];
                    key = strs[1];
                }
                string value = GetResourceString(key, file);
                if (value != null)
                {
                    return value;
                }

                // Fall back to the en-US (1033) resources when the current LCID has no value
                if (LCID != 1033)
                {
                    // Needed because Resources falls back to 1033 only when the current LCID has
                    // no table at all. When that table exists but lacks the key, this swap retries
                    // the 1033 table and then restores the previous LCID.
                    var prevLcid = LCID;
                    LCID = 1033;
                    value = GetResourceString(key, file);
                    LCID = prevLcid;
                    if (value != null)
                    {
                        return value;
                    }
                }
            }

            WriteLog("Did not find resource string {0}", m.Value);
            // An unresolved placeholder is left in place exactly as matched, including its
            // $Resources prefix and any trailing ';'.
            return m.Value;
        }

        private static string AnalyzeResourceString(string str)
        {
            // Each placeholder in the string is replaced on its own; "$Resources:core,A; -
            // $Resources:core,B;" resolves both and keeps the text between them.
            return ResourceStringRegex.Replace(str, EvaluateMatch);
        }

        private static string GetResourceString(string key)
        {
            // Searches files in the dictionary's enumeration order and returns the first hit, so a
            // key present in several files takes its value from whichever file comes first.
            foreach(var fileName in FileNameToResources.Keys)
            {
                var res = GetResourceString(key, fileName);
                if(res != null)
                {
                    return res;
                }
            }
            return null;
        }

        private static string GetResourceString(string key, string fileName)
        {
            // An empty file name means the placeholder named no file, so every loaded file is
            // searched.
            if (String.IsNullOrEmpty(fileName))
            {
                return GetResourceString(key);
            }
            // An unknown file name may still return the core table through the fallback in
            // Resources.
            var resources = Resources(fileName);
            if (resources == null)
            {
                WriteLog("Did not find value in resources for key. File {1} is missing. {0}", key, fileName);
                return null;
            }

            if (!resources.ContainsKey(key))
            {
                WriteLog("Did not find value in resources for key: {0}", key);
                return null;
            }
            return Resources(fileName)[key];
        }
        #endregion

        #endregion

        #endregion
    }
}
