/*
 * Static helpers for a SharePoint deployer service that read settings from XML nodes, write or
 * rewrite list XML, cut an element out of raw XML text, and find an SPList in a web from a string
 * signature. None of them keep shared state. Each XML reader takes a parent node and returns a
 * fixed default when the parent or its child element is absent. List lookup flows GetListByName to
 * ResolveList, which tries the signature as a GUID, then as a title through FindListByTitle, then
 * as a URL through FindListByUrl.
 */
#region Using {

using System;
using System.IO;
using System.Xml;
using System.Text;
using Microsoft.SharePoint;
using Talnelio.Common;

#endregion}

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable {
        /// <summary>
        /// Looks only at the first child element named Field and returns its StaticName attribute,
        /// compared case-sensitively, or null when the parent, the Field child or the attribute is
        /// absent.
        /// </summary>
        static string ReadNestedAttributeValue(XmlNode parent)
        {
            if (parent == null)
                return null;
            XmlNode field = parent.SelectSingleNode("Field");
            if (field == null)
                return null;
            foreach (XmlAttribute attr in field.Attributes)
                if (attr.Name == "StaticName")
                    return attr.Value;
            return null;
        }
    
        static string SerializeListFields(string listXml, SPList list)
        {
            using (var stream = new MemoryStream())
            using (var sw = new StreamWriter(stream))
            using (var xtw = new XmlTextWriter(sw))
            {
                // The early returns sit inside the using blocks, so the writers and stream are
                // still disposed.
                if (list == null || !RemoteServiceXmlUtils.AssertNotEmpty(listXml))
                    return null;
                string result = RemoteServiceXmlUtils.um(listXml, StringTable.zm(45157));
                // A non-empty result from um is returned as is, and the field list is built only
                // when it is empty.
                if (RemoteServiceXmlUtils.AssertNotEmpty(result))
                    return result;
                SPFieldCollection fields = list.Fields;
                for (int i = 0; i < fields.Count; i++) { 
                    string internalName = fields[i].InternalName;
                    // Three internal names are left out of the output, Attachments and two names
                    // taken from StringTable.
                    if (internalName == "Attachments"
                        || internalName == StringTable.zm(58471)
                        || internalName == StringTable.zm(58482))
                        continue;
                    xtw.WriteStartElement(
                    "Field");
                    xtw.WriteAttributeString("", internalName);
                    xtw.WriteEndElement();
                }
                // Flushing pushes buffered text into the stream, and rewinding lets the reader
                // start at the first byte; without both the result could be empty.
                xtw.Flush();
                stream.Position = 0;
                using (var sr = new StreamReader(stream))
                    result = sr.ReadToEnd();
                xtw.Close();
                return result;
            }
        }
    
        static string ResolveContentTypeNames(SPList list, string rowsXml)
        {
            var nsmgr   = new XmlNamespaceManager(new NameTable());
            // Rows are matched through the z prefix, so only z:row elements directly under the
            // root are visited.
            nsmgr.AddNamespace("z", "#RowsetSchema");
            nsmgr.AddNamespace("", "http://schemas.microsoft.com/sharepoint/soap/");
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities named in the
            // input.
            doc.XmlResolver = null;
            doc.LoadXml(rowsXml);
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("z:row", nsmgr)) { 
                var nam = XmlUtils.GetNodeAttrStr(node, "ows_ContentType");
                if (!String.IsNullOrEmpty(nam)) {
                    // The ows_ContentType value is parsed as a content type id and looked up in
                    // the list; when a match is found, the row's ows_ContentTypeId attribute is
                    // overwritten with that content type's display name.
                    var ct = list.ContentTypes[new SPContentTypeId(nam)];
                    if (ct!=null)
                        node.Attributes["ows_ContentTypeId"].Value = ct.Name;
                }
            }
            return doc.OuterXml;
        }
    
        static string BuildTrimmedPath(string path)
        {
            // The path must start with the office URN and contain "_0" after it. For
            // "urn:schemas-microsoft-com:office:office#Title_0" the kept middle is "#Title" and
            // the result is "urn:schemas-microsoft-com:office:office#Title#ows_MetaInfo". Without
            // "_0", index is -1 and Substring throws ArgumentOutOfRangeException.
            int index = path.LastIndexOf("_0");
            StringBuilder builder = new StringBuilder(path.Length + 20);
            builder.Append("urn:schemas-microsoft-com:office:office" + path.Substring("urn:schemas-microsoft-com:office:office".Length, index - "urn:schemas-microsoft-com:office:office".Length) + "#ows_MetaInfo");
            return builder.ToString();
        }
    
        static void CopyNodesExceptPrefix(XmlReader reader, XmlWriter writer, string prefix)
        {
            // WriteNode moves the reader past the node it copies, so the loop reads again only
            // after a node that is not copied.
            bool more = reader.Read();
            while (more)
            {
                // A node with another prefix is copied with its whole subtree, even prefixed
                // descendants. A node with the given prefix is dropped alone, and its children are
                // still visited one by one.
                bool otherPrefix = reader.Prefix != prefix;
                if (otherPrefix)
                {
                    writer.WriteNode(reader, true);
                    more = !reader.EOF;
                }
                else
                    more = reader.Read();
            }
        }
    
        /// <summary>
        /// Missing parent or Field child gives -2, while InnerXml that is not an integer makes
        /// Convert.ToInt32 throw FormatException.
        /// </summary>
        static int ReadIntValue(XmlNode parent)
        {
            if (parent != null)
            {
                XmlNode node = parent.SelectSingleNode("Field");
                if (node != null)
                    return Convert.ToInt32(node.InnerXml);
            }
        
            return -2;
        }
    
        static bool ReadBoolSettingC(XmlNode parent)
        {
            if (parent == null)
                return false;
            XmlNode node = parent.SelectSingleNode("CustomType");
            if (node != null)
                return Convert.ToBoolean(node.InnerXml);
            return false;
        }
    
        static bool ReadBoolSettingD(XmlNode parent)
        {
            if (parent == null)
                return false;
            XmlNode node = parent.SelectSingleNode("SetAsTitle");
            if (node != null)
                return Convert.ToBoolean(node.InnerXml);
            return false;
        }
    
        static bool ReadBoolSettingE(XmlNode parent)
        {
            if (parent == null)
                return false;
            XmlNode node = parent.SelectSingleNode("DisplayAsURL");
            if (node != null)
                return Convert.ToBoolean(node.InnerXml);
            return false;
        }
    
        static bool ReadBoolSettingF(XmlNode parent)
        {
            if (parent == null)
                return false;
            XmlNode node = parent.SelectSingleNode("IsPathColumn");
            if (node != null)
                return Convert.ToBoolean(node.InnerXml);
            return false;
        }
    
        static bool ReadBoolSettingG(XmlNode parent)
        {
            // Unlike most readers here, this one and ReadBoolSettingI default to true when the
            // node is missing.
            if (parent == null)
                return true;
            XmlNode node = parent.SelectSingleNode("ReadOnly");
            if (node != null)
                return Convert.ToBoolean(node.InnerXml);
            return true;
        }
    
        static bool ReadBoolSettingH(XmlNode parent)
        {
            if (parent == null)
                return false;
            XmlNode node = parent.SelectSingleNode("Versioning");
            if (node != null)
                return Convert.ToBoolean(node.InnerXml);
            return false;
        }
    
        static bool ReadBoolSettingI(XmlNode parent)
        {
            if (parent == null)
                return true;
            XmlNode node = parent.SelectSingleNode("Attachments");
            if (node != null)
                return Convert.ToBoolean(node.InnerXml);
            return true;
        }
    
        static string RemoveXmlElement(string xml, string tagName)
        {
            int pos = xml.IndexOf(tagName, 0);
            // A match at index 0 has no room for '<', so it is treated like no match and the text
            // comes back unchanged.
            if (pos <= 0)
                return xml;
            int start = pos - 1;
            if (xml[start] != '<')
                throw new Exception("Couldn't find the right starting '<'");
            // Each later match preceded by '<' opens a nested element, unless the tag closes
            // itself, and one preceded by '/' closes one. Any other match, such as the name inside
            // text, throws.
            int depth = 1;
            do
            {
                pos = xml.IndexOf(tagName, pos + 1);
                if (pos <= 0) throw new Exception("Couldn't find the right starting '<'");
                if (xml[pos - 1] == '<') {
                    int tagEnd = xml.IndexOf('>', pos);
                    if (tagEnd < 0 || xml[tagEnd - 1] != '/')
                        depth++;
                } else {
                    if (xml[pos - 1] != '/') 
                        throw new Exception("Couldn't find the right starting '<'");
                    depth--;
                }
            } while (depth != 0);
            pos = xml.IndexOf('>', pos + 1);
            if (pos <= 0)
                throw new Exception("Couldn't find the right starting '<'");
            // For "<a><b>x</b></a>" and tag "b", start is 3, the next match at 9 follows '/',
            // depth reaches 0, the '>' is at 10, and removing 8 characters leaves "<a></a>".
            return xml.Remove(start, (pos - start) + 1);
        }

        static SPList GetListByName(SPWeb web, string listSignature, bool checkPermissions = true, bool bypassEvents = false)
        {
            SPList result = null;
    
            // The first log reads web.Url, so a null web fails here with NullReferenceException
            // before ResolveList's own null check.
            LogHelper.LogInfo("GetListEx: {0} in {1}", new object[] { listSignature, web.Url });
            result = ResolveList(web, listSignature, checkPermissions, bypassEvents);
            LogHelper.LogInfo("GetListEx: {0} in {1} completed", new object[] { listSignature, web.Url });
            return result;
    
        }

        static SPList ResolveList(SPWeb web, string listSignature, bool checkPermissions, bool bypassEvents)
        {
            LogHelper.LogInfo("GetList: {0} in {1}", new object[] { listSignature, web == null ? "null" : web.Url });
    
            if (web == null || listSignature == null)
            {
                LogHelper.LogInfo("Excepion in GetList : web == null || listSignature == null", new object[0]);
                throw new ArgumentNullException();
            }
    
            // This literal signature short-circuits to the site user information list without any
            // GUID or name lookup.
            if (listSignature == "SiteUserInfoList")
            {
                LogHelper.LogInfo("Returning SiteUserInfoList", new object[0]);
                return web.SiteUserInfoList;
            }
            SPList list;
            try
            {
                // A signature that is not a GUID makes the Guid constructor throw, and that
                // exception, like a failed GetList, falls through to the title lookup.
                list = web.Lists.GetList(new Guid(listSignature), checkPermissions, bypassEvents);
                LogHelper.LogInfo("List retrieved by Guid", new object[0]);
            }
            catch
            {
                try
                {
                    list = FindListByTitle(web, listSignature);
                    LogHelper.LogInfo("GetListBySafeSignature Returned the List", new object[0]);
                }
                catch 
                {
                    // Only a failed title lookup reaches this URL lookup, and any exception it
                    // throws goes to the caller.
                    list = FindListByUrl(web, listSignature);
                    LogHelper.LogInfo("GetListBySafeSignature Returned the List", new object[0]);
                }
            }
            return list;
        }
    
    
        static SPList FindListByTitle(SPWeb web, string listSignature)
        {
            LogHelper.LogInfo("GetListBySafeSignature: {0} in {1}", new object[0]);
            if (web == null || listSignature == null) throw new ArgumentNullException();
            // IncludeRootFolder is set on the web's list collection before the lookup by title,
            // which throws when no list has that title.
            web.Lists.IncludeRootFolder = true;
            var list = web.Lists[listSignature];
            LogHelper.LogInfo("Match by Title Found", new object[0]);
            return list;
        }
    
    
        static SPList FindListByUrl(SPWeb web, string listSignature)
        {
            LogHelper.LogInfo("GetListByPath: {0} in {1}", new object[] { listSignature }); 
            if (web == null)
                throw new ArgumentException();
            // SPWeb.GetList resolves the list from a URL, and it throws when the URL does not
            // point to a list.
            SPList sys = web.GetList(listSignature);
            LogHelper.LogInfo("GetListByPath completed", new object[0]);
            return sys;
        }
    }
}
