/*
 * Static helpers for the remote deployer that read values out of XML nodes, build or rewrite XML
 * text for list fields and views, and find a SharePoint list on a web. The node readers select one
 * child by a resource-string path and convert its text, falling back to a fixed default when the
 * node or child is missing. BuildFieldsXml and ResolveContentTypeNames pair XML with an SPList:
 * the first writes out field internal names, the second swaps content type ids in view XML for
 * their names. List lookup enters at GetListForWeb, which logs around ResolveList; that tries the
 * value as a GUID, then as a title, then as a URL. No member keeps state between calls.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler {

    public partial class RemoteDeployerService
     : IRemoteDeployer, IRedirectorServiceProxy, IDisposable {
        /// <summary>
        /// Returns the value of a named attribute on one selected child of the node, or null when
        /// the node, the child or the attribute is absent.
        /// </summary>
        private static string GetNodeAttributeValue(XmlNode node)
        {
            if (node == null)
            {
                return null;
            }

            XmlNode child = node.SelectSingleNode(ResourceStrings.zm(57907));
            if (child == null)
            {
                return null;
            }

            foreach (XmlAttribute attribute in child.Attributes)
            {
                if (attribute.Name == ResourceStrings.zm(57912))
                {
                    return attribute.Value;
                }
            }

            return null;
        }

        private static string BuildFieldsXml(string fieldsXml, SPList list)
        {
            using (var stream = new MemoryStream())
            {
                using (var streamWriter = new StreamWriter(stream))
                {
                    using (var writer = new XmlTextWriter(streamWriter))
                    {
                        // A null list or empty input gives null before anything is written.
                        if(list == null || !RemoteServiceXmlUtils.AssertNotEmpty(fieldsXml)) return null;
                        string existingFields = RemoteServiceXmlUtils.GetNamedElementInnerXml(fieldsXml, ResourceStrings.zm(46622));
                        // Inner XML already present under the named element wins and is returned
                        // as is, so the list's fields are only listed when the caller supplied
                        // none.
                        if(RemoteServiceXmlUtils.AssertNotEmpty(existingFields))
                        {
                            return existingFields;
                        }
                        SPFieldCollection sPFieldCollection = list.Fields;
                        for(int i = 0; i < sPFieldCollection.Count; i++)
                        {
                            string internalName = sPFieldCollection[i].InternalName;
                            // Three internal names are left out; every other field becomes one
                            // element whose attribute holds its internal name, written as siblings
                            // with no enclosing root.
                            if(internalName != ResourceStrings.zm(57883) && internalName != ResourceStrings.zm(57884) && internalName != ResourceStrings.zm(57867))
                            {
                                writer.WriteStartElement(ResourceStrings.zm(47066));
                                writer.WriteAttributeString(ResourceStrings.zm(9624), internalName);
                                writer.WriteEndElement();
                            }
                        }

                        // The writer buffers into the StreamWriter, so it is flushed and the
                        // stream rewound before reading; without both the reader would get partial
                        // or no text.
                        writer.Flush();
                        stream.Position = 0L;
                        string result;
                        using (var reader = new StreamReader(stream))
                        {
                            result = reader.ReadToEnd();
                        }
                        writer.Close();
                        return result;
                    }
                }
            }
        }

        private static string ResolveContentTypeNames(SPList list, string viewXml)
        {
            XmlDocument XmlDocument = null;
            // The resolver is cleared before loading so the view XML is parsed without fetching
            // external resources.
            XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(new NameTable());
            XmlDocument = new XmlDocument();
            XmlDocument.XmlResolver = null;
            XmlDocument.LoadXml(viewXml);
            xmlNamespaceManager.AddNamespace(ResourceStrings.zm(58345), ResourceStrings.zm(58348));
            xmlNamespaceManager.AddNamespace(ResourceStrings.zm(58361), ResourceStrings.zm(58367));
            XmlNodeList xmlNodeList = XmlDocument.DocumentElement.SelectNodes(ResourceStrings.zm(58317), xmlNamespaceManager);
            // Each selected node whose id attribute parses to a content type on this list gets
            // another attribute overwritten with that content type's name; nodes with an empty id
            // or no match are left unchanged.
            foreach(XmlNode item in xmlNodeList)
            {
                string nodeAttrStr = XmlUtils.GetNodeAttrStr(item, ResourceStrings.zm(58303));
                if(!string.IsNullOrEmpty(nodeAttrStr))
                {
                    SPContentType sPContentType = list.ContentTypes[new SPContentTypeId(nodeAttrStr)];
                    if(sPContentType != null) item.Attributes[ResourceStrings.zm(58285)].Value = sPContentType.Name;
                }
            }

            return XmlDocument.OuterXml;
        }

        private static string BuildTrimmedPath(string path)
        {
            // The kept text runs from just after a leading prefix to just before the last
            // separator, then gets a new prefix and suffix. For example, with a 3-character prefix
            // and the last separator at index 10, characters 3 to 9 (seven of them) are kept. A
            // path without the separator gives -1 here and Substring throws.
            int num = path.LastIndexOf(ResourceStrings.zm(58269));
            StringBuilder stringBuilder = new StringBuilder(path.Length + 20);
            stringBuilder.Append(ResourceStrings.zm(58244));
            stringBuilder.Append(path.Substring(ResourceStrings.zm(58227).Length, num - ResourceStrings.zm(58227).Length));
            stringBuilder.Append(ResourceStrings.zm(58228));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Only nodes that are not inside a copied node are tested: WriteNode copies a whole
        /// element with its subtree, so matching-prefix nodes nested inside it are kept, while a
        /// skipped matching element loses its own tags but its children are still visited and
        /// copied.
        /// </summary>
        private static void CopyNodesWithPrefix(XmlReader reader, XmlWriter writer, string prefix)
        {
            // WriteNode moves the reader past the node it copies, so the loop reads again only
            // after a node that is not copied.
            bool more = reader.Read();
            while(more)
            {
                if(reader.Prefix != prefix) { writer.WriteNode(reader, true); more = !reader.EOF; }
                else more = reader.Read();
            }
        }

        /// <summary>
        /// Gives -2 when the node or its child is missing; child text that is not an integer makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private static int ReadIntChildValue(XmlNode node)
        {
            if(node != null)
            {
                XmlNode xmlNode = node.SelectSingleNode(ResourceStrings.zm(58209));
                if(xmlNode != null) return Convert.ToInt32(xmlNode.InnerXml);
                return -2;
            }

            return -2;
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "true" or "false" in any case, so text like "1" throws a
        /// FormatException rather than falling back to the default.
        /// </summary>
        private static bool ReadBoolChildOne(XmlNode node)
        {
            if(node != null)
            {
                XmlNode xmlNode = node.SelectSingleNode(ResourceStrings.zm(58197));
                if(xmlNode != null) return Convert.ToBoolean(xmlNode.InnerXml);
                return false;
            }

            return false;
        }

        private static bool ReadBoolChildTwo(XmlNode node)
        {
            if(node != null)
            {
                XmlNode xmlNode = node.SelectSingleNode(ResourceStrings.zm(58185));
                if(xmlNode != null) return Convert.ToBoolean(xmlNode.InnerXml);
                return false;
            }

            return false;
        }

        private static bool ReadBoolChildThree(XmlNode node)
        {
            if(node != null)
            {
                XmlNode xmlNode = node.SelectSingleNode(ResourceStrings.zm(58146));
                if(xmlNode != null) return Convert.ToBoolean(xmlNode.InnerXml);
                return false;
            }

            return false;
        }

        private static bool ReadBoolChildFour(XmlNode node)
        {
            if(node != null)
            {
                XmlNode xmlNode = node.SelectSingleNode(ResourceStrings.zm(58138));
                if(xmlNode != null) return Convert.ToBoolean(xmlNode.InnerXml);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Unlike the other boolean readers except ReadBoolChildSeven, a missing node or child here
        /// defaults to true.
        /// </summary>
        private static bool ReadBoolChildFive(XmlNode node)
        {
            if(node != null)
            {
                XmlNode xmlNode = node.SelectSingleNode(ResourceStrings.zm(56561));
                if(xmlNode != null) return Convert.ToBoolean(xmlNode.InnerXml);
                return true;
            }

            return true;
        }

        private static bool ReadBoolChildSix(XmlNode node)
        {
            if(node != null)
            {
                XmlNode xmlNode = node.SelectSingleNode(ResourceStrings.zm(56573));
                if(xmlNode != null) return Convert.ToBoolean(xmlNode.InnerXml);
                return false;
            }

            return false;
        }

        private static bool ReadBoolChildSeven(XmlNode node)
        {
            if(node != null)
            {
                XmlNode xmlNode = node.SelectSingleNode(ResourceStrings.zm(56531));
                if(xmlNode != null) return Convert.ToBoolean(xmlNode.InnerXml);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Removes the first element with this name together with all its content. Example:
        /// "ab&lt;T&gt;x&lt;/T&gt;cd" with "T" finds T at 3, start 2, the closing T at 8 brings
        /// depth to 0, '&gt;' is at 9, and removing 8 characters from 2 leaves "abcd".
        /// </summary>
        private static string RemoveEnclosingElement(string text, string elementName)
        {
            int index = text.IndexOf(elementName, 0);
            // No match, or a match at position 0 where no '<' can precede it, returns the text
            // unchanged.
            if(index <= 0) return text;
            int start = index - 1;
            if(text[start] != '<') throw new Exception(ResourceStrings.zm(56521));
            int depth = 1;
            // Nested elements of the same name are counted by the character before each later
            // match; any match preceded by something other than '<' or '/', such as the name
            // inside text, throws.
            while(depth != 0)
            {
                index = text.IndexOf(elementName, index + 1);
                if(index <= 0) throw new Exception(ResourceStrings.zm(56506));
                if(text[index - 1] == '<')
                    depth++;
                else if(text[index - 1] == '/') depth--;
                else
                    throw new Exception(ResourceStrings.zm(56506));
            }

            index = text.IndexOf('>', index + 1);
            if(index <= 0) throw new Exception(ResourceStrings.zm(56506));
            return text.Remove(start, index - start + 1);
        }

        private static SPList GetListForWeb(SPWeb web, string listId, bool fetchMetadata = true, bool fetchSecurityData = false)
        {
            // Defaults fetch list metadata but not security data.
            LogHelper.LogInfo(ResourceStrings.zm(56494), new object[] { listId, web.Url });
            SPList result = ResolveList(web, listId, fetchMetadata, fetchSecurityData);
            LogHelper.LogInfo(ResourceStrings.zm(56417), new object[] { listId, web.Url });
            return result;
        }

        private static SPList ResolveList(SPWeb web, string listId, bool fetchMetadata, bool fetchSecurityData)
        {
            SPList result = default(SPList);
            LogHelper.LogInfo(ResourceStrings.zm(56375), new object[] { listId, web == null ? ResourceStrings.zm(6604) : web.Url });
            if(web == null || listId == null) {
                LogHelper.LogInfo(ResourceStrings.zm(56335), new object[0]);
                throw new ArgumentNullException();
            }
            // One reserved id bypasses lookup and returns the web's user information list.
            if(listId == ResourceStrings.zm(56815)) {
                LogHelper.LogInfo(ResourceStrings.zm(56788), new object[0]);
                return web.SiteUserInfoList;
            }
            // Any failure falls through to the next form: a non-GUID string makes the Guid
            // constructor throw, so titles and URLs reach the later lookups; an exception from the
            // URL lookup reaches the caller.
            try
            {
                result = web.Lists.GetList(new Guid(listId), fetchMetadata, fetchSecurityData);
                LogHelper.LogInfo(ResourceStrings.zm(56757), new object[0]);
            }
            catch
            {
                try
                {
                    result = GetListByTitle(web, listId);
                    LogHelper.LogInfo(ResourceStrings.zm(56727), new object[0]);
                }
                catch
                {
                    result = GetListByUrl(web, listId);
                    LogHelper.LogInfo(ResourceStrings.zm(56694), new object[0]);
                }
            }

            return result;
        }

        private static SPList GetListByTitle(SPWeb web, string title)
        {
            SPList result = default(SPList);
            LogHelper.LogInfo(ResourceStrings.zm(56659), new object[0]);
            // Unlike the URL lookup, a null web or title here throws ArgumentNullException.
            if(web == null || title == null) throw new ArgumentNullException();
            web.Lists.IncludeRootFolder = true;
            result = web.Lists[title];
            LogHelper.LogInfo(ResourceStrings.zm(56655), new object[0]);
            return result;
        }

        private static SPList GetListByUrl(SPWeb web, string url)
        {
            LogHelper.LogInfo(ResourceStrings.zm(56597), new object[] { url });
            // Only the web is checked; a null web gives ArgumentException, not
            // ArgumentNullException.
            if(web == null) throw new ArgumentException();
            SPList result = web.GetList(url);
            LogHelper.LogInfo(ResourceStrings.zm(57083), new object[0]);
            return result;
        }
    }
}
