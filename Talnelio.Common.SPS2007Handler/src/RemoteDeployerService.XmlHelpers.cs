/*
 * Static helpers that read values out of XML nodes, build or extract a view's field references,
 * and look up SharePoint lists. The readers pull an attribute, an integer or a boolean from a
 * child node, and each falls back to a fixed default when the node or child is absent. Other
 * helpers rewrite content type ids in list XML into the names found on the live list, and cut one
 * element subtree out of raw XML text. List lookup runs from FindList, which logs around
 * ResolveList, which tries a fixed identifier, then a GUID, then a title, then a URL. No state is
 * kept between calls, but GetListByTitle changes the passed web's Lists collection.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.IO;
using System.ServiceModel;

using Microsoft.SharePoint;
using SPFolder = Microsoft.SharePoint.SPFolder;
using Talnelio.Common;
using Microsoft.SharePoint.Administration;
using System.Runtime.Remoting;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    { 
        #region method names

        /// <summary>
        /// Returns the value of the first attribute with a matching qualified name on the child the
        /// XPath selects. Returns null when the node is null, the child is missing or no attribute
        /// matches.
        /// </summary>
        private static string GetChildAttribute(XmlNode a_xnNode)
        {
            if (a_xnNode == null) return null;
            XmlNode xmlNode = a_xnNode.SelectSingleNode(ResourceStrings.wd(40969));
            if (xmlNode == null) return null;
            foreach (XmlAttribute xmlAttribute in xmlNode.Attributes)
                if (xmlAttribute.Name == ResourceStrings.wd(40978)) return xmlAttribute.Value;
            return null;
        }
        #endregion

        #region List

        /// <summary>
        /// Returns the view's own field list when the view XML has a non-empty named element.
        /// Otherwise it builds one element per list field carrying its internal name. Returns null
        /// when the list is null or the view string is empty.
        /// </summary>
        private static string SerializeFieldsXml(string a_strListView, SPList a_oList)
        {
            using (var ms = new MemoryStream())
            using (var writer = new StreamWriter(ms))
            using (var buffer = new System.Xml.XmlTextWriter(writer))
            {
                if (a_oList != null && RemoteServiceXmlUtils.AssertNotEmpty(a_strListView))
                {
                    string strViewFields = RemoteServiceXmlUtils.GetNamedElementInnerXml(a_strListView, ResourceStrings.wd(7321));
                    if (RemoteServiceXmlUtils.AssertNotEmpty(strViewFields))
                        return strViewFields;
                    var fields = a_oList.Fields;
                    for (int i = 0; i < fields.Count; ++i)
                    {
                        var internalName = fields[i].InternalName;
                        // Three internal names are left out; every other field gets one element,
                        // in the order of the list's Fields collection.
                        if (internalName == ResourceStrings.wd(41457))
                            continue;
                        if (internalName == ResourceStrings.wd(41470))
                            continue;
                        if (internalName == ResourceStrings.wd(41409))
                            continue;
                        buffer.WriteStartElement(ResourceStrings.wd(7261));
                        buffer.WriteAttributeString(ResourceStrings.wd(27227), internalName);
                        buffer.WriteEndElement();
                    }
                    // Flush pushes the writer's buffered text into the memory stream before
                    // rewinding, otherwise the read could come back short or empty. No root
                    // element is written, so the result is a run of sibling elements rather than a
                    // document.
                    buffer.Flush();
                    ms.Position = 0;
                    using (var sr = new StreamReader(ms))                    
                        strViewFields = sr.ReadToEnd();       
                    buffer.Close();
                    return strViewFields;
                }
                else return null;
            }
        }

        /// <summary>
        /// Loads list XML with external resolution disabled. For each node matched by the
        /// namespace-qualified XPath that carries a content type id, it looks the id up in the list
        /// and overwrites a second attribute with that content type's name. Nodes with no id, or an
        /// id the list lacks, are left as they are; malformed XML makes LoadXml throw.
        /// </summary>
        private static string ResolveContentTypeNames(SPList a_oList, string a_strList)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            var xnm = new XmlNamespaceManager(new NameTable());
            xmlDoc.LoadXml(a_strList);
            // Both prefixes must be registered before SelectNodes, because the XPath refers to
            // them through this manager.
            xnm.AddNamespace(ResourceStrings.wd(41427), ResourceStrings.wd(41438));
            xnm.AddNamespace(ResourceStrings.wd(41407), ResourceStrings.wd(41401));
            foreach (XmlNode xnFolder in xmlDoc.DocumentElement.SelectNodes(ResourceStrings.wd(41359), xnm))
            {
                var strCTypeId = Talnelio.Common.XmlUtils.GetNodeAttrStr(xnFolder, ResourceStrings.wd(41373));
                if (string.IsNullOrEmpty(strCTypeId)) continue;
                var spCType = a_oList.ContentTypes[new SPContentTypeId(strCTypeId)];
                if (spCType == null) continue;
                xnFolder.Attributes[ResourceStrings.wd(41327)].Value = spCType.Name;
            };
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Keeps the text between a fixed-length leading prefix and the last occurrence of a
        /// marker, and wraps it in a fixed lead and tail. For example, with a prefix of length 5
        /// and the marker at index 12, the 7 characters at indexes 5 to 11 are kept. Only the
        /// prefix's length is skipped, its text is not checked; a missing marker gives idx -1, and
        /// Substring then throws ArgumentOutOfRangeException.
        /// </summary>
        private static string ExtractRelativeUrl(string a_strListView)
        {
            int idx = a_strListView.LastIndexOf(ResourceStrings.wd(41502));
            var sb = new StringBuilder(a_strListView.Length + 20);
            sb.Append(ResourceStrings.wd(41507));
            sb.Append(a_strListView.Substring((ResourceStrings.wd(41497)).Length, idx - (ResourceStrings.wd(41497)).Length));
            sb.Append(ResourceStrings.wd(41479));
            return sb.ToString();
        }
        #endregion
        #region License for SPS

        private static void CopyNodesWithPrefix(XmlReader a_rdr, XmlWriter a_wtr, string a_strPrefix)
        {
            // Copies only nodes whose prefix matches; WriteNode advances the reader past each
            // copied subtree, so the loop reads again only after a node that is not copied.
            bool more = a_rdr.Read();
            while (more)
                if (a_rdr.Prefix == a_strPrefix)
                {
                    // WriteNode copies the current node and its whole subtree. Passing true also
                    // writes default attributes supplied by a DTD or schema.
                    a_wtr.WriteNode(a_rdr, true);
                    more = !a_rdr.EOF;
                }
                else
                    more = a_rdr.Read();
        }

        /// <summary>
        /// Parses the selected child's inner XML as an Int32, or returns -2 when the node is null
        /// or has no such child. The loop body returns on its first pass, so it acts as a null
        /// check; non-numeric text makes Convert.ToInt32 throw FormatException.
        /// </summary>
        private static int GetChildInt(XmlNode a_xnLic)
        {
            while (a_xnLic != null)
            {
                var xn = a_xnLic.SelectSingleNode(ResourceStrings.wd(41307));        
                if (xn != null)
                    return Convert.ToInt32(xn.InnerXml);
                return -2;
            }
            return -2;
        }

        /// <summary>
        /// This and the readers below each select one child by their own XPath and parse it with
        /// Convert.ToBoolean, which accepts True or False in any case and throws FormatException on
        /// other text. A null node or missing child gives false here and in the enabled, active,
        /// visible and hidden readers.
        /// </summary>
        private static bool ReadFlagElement(XmlNode a_xnLic)
        {
            while (a_xnLic != null)
            {         
                var xn = a_xnLic.SelectSingleNode(ResourceStrings.wd(41271));
                if (xn != null)
                    return Convert.ToBoolean(xn.InnerXml);
                return false;
            }
            return false;
        }

        private static bool ReadEnabledElement(XmlNode a_xnLic)
        {
            while (a_xnLic != null)
            {         
                var xn = a_xnLic.SelectSingleNode(ResourceStrings.wd(41219));
                if (xn != null)
                    return Convert.ToBoolean(xn.InnerXml);
                return false;
            }
            return false;
        }

        private static bool ReadActiveElement(XmlNode a_xnLic)
        {
            while (a_xnLic != null)
            {
                var xn = a_xnLic.SelectSingleNode(ResourceStrings.wd(41240));
                if (xn != null)
                    return Convert.ToBoolean(xn.InnerXml);
                return false;
            }
            return false;
        }

        private static bool ReadVisibleElement(XmlNode a_xnLic)
        {
            while (a_xnLic != null)
            {         
                var xn = a_xnLic.SelectSingleNode(ResourceStrings.wd(41712));
                if (xn != null)
                    return Convert.ToBoolean(xn.InnerXml);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same pattern, but an absent node or child counts as true.
        /// </summary>
        private static bool ReadFlagElementOrTrue(XmlNode a_xnLic)
        {
            while (a_xnLic != null)
            {
                var xn = a_xnLic.SelectSingleNode(ResourceStrings.wd(41675));
                         
                if (xn != null)
                    return Convert.ToBoolean(xn.InnerXml);
                return true;
            }
            return true;
        }

        private static bool ReadHiddenElement(XmlNode a_xnLic)
        {
            while (a_xnLic != null)
            {
                var xn = a_xnLic.SelectSingleNode(ResourceStrings.wd(41695));
                         
                if (xn != null)
                    return Convert.ToBoolean(xn.InnerXml);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Also defaults to true when the node or child is absent.
        /// </summary>
        private static bool ReadRequiredElementOrTrue(XmlNode a_xnLic)
        {
            while (a_xnLic != null)
            {
                var xn = a_xnLic.SelectSingleNode(ResourceStrings.wd(41641));
                         
                if (xn != null)
                    return Convert.ToBoolean(xn.InnerXml);
                return true;
            }
            return true;
        }
        #endregion       

        /// <summary>
        /// Removing an entire tree of elements from an xml structure.
        /// </summary>
        private static string RemoveNestedElement(string a_xmlStr, string a_strElName)
        {
            int ixStart = 0;
            int currIdx = -1;
            do
            {
                // Matching is plain text search. A hit at index 0 counts as no hit, because a
                // match needs a '<' before it; with no hit the input comes back unchanged.
                currIdx = a_xmlStr.IndexOf(a_strElName, currIdx + 1);
                if (currIdx > 0)
                {
                    ixStart = currIdx - 1;
                    if (a_xmlStr[ixStart] != '<') throw new Exception(ResourceStrings.wd(41603));
                    // Tracks depth from the first opening tag: a later match preceded by '<' opens
                    // a level, and one preceded by '/' closes one. Any other preceding character,
                    // or running out of matches, throws. Example: in <r><x><x>t</x></x></r> with
                    // name x, matches at 4, 7, 12 and 16 give depths 1, 2, 1 and 0.
                    int nested = 1;
                    do
                    {
                        currIdx = a_xmlStr.IndexOf(a_strElName, currIdx + 1);
                        if (currIdx <= 0) throw new Exception(ResourceStrings.wd(41616));
                        if (a_xmlStr[currIdx - 1] == '<') nested++;
                        else if (a_xmlStr[currIdx - 1] == '/') nested--;
                        else throw new Exception(ResourceStrings.wd(41616));
                    } while (nested != 0);
                    // Once the depth is back to zero, the closing tag's '>' marks the end. In the
                    // example it sits at 17, so Remove(3, 15) leaves <r></r>.
                    currIdx = a_xmlStr.IndexOf('>', currIdx + 1);
                    if (currIdx <= 0) throw new Exception(ResourceStrings.wd(41616));
                    // Only the first outermost element is removed; later occurrences stay in the
                    // result.
                    break;
                }
                else return a_xmlStr;
            } while (true);
            int ixEnd = currIdx;
            return a_xmlStr.Remove(ixStart, ixEnd - ixStart + 1);
        }

        /// <summary>
        /// Logs before and after the lookup and returns whatever ResolveList finds; both flags go
        /// straight through to the GUID lookup.
        /// </summary>
        private static SPList FindList(SPWeb a_spWeb, string a_strListId, bool a_bException = true, bool a_bUseRootFolder = false)
        {
            LogHelper.LogMessage(ResourceStrings.wd(41580), a_strListId, a_spWeb.Url);
            var spList = ResolveList(a_spWeb, a_strListId, a_bException, a_bUseRootFolder);
            LogHelper.LogMessage(ResourceStrings.wd(41563), a_strListId, a_spWeb.Url);
            return spList;
        }

        /// <summary>
        /// Tries a fixed identifier that maps to the site's user information list, then a GUID
        /// lookup, a title lookup and a URL lookup. Any exception from one step moves on to the
        /// next, so a missing list falls through. An exception from the URL lookup reaches the
        /// caller.
        /// </summary>
        private static SPList ResolveList(SPWeb a_spWeb, string a_strListId, bool a_value, bool a_bUseRootFolder)
        {
            LogHelper.LogMessage(ResourceStrings.wd(41493), a_strListId ,a_spWeb == null ? ResourceStrings.wd(26453) : a_spWeb.Url);
            if (a_spWeb == null || a_strListId == null) { LogHelper.LogMessage(ResourceStrings.wd(41933)); throw new ArgumentNullException(); }
            if (a_strListId == ResourceStrings.wd(41901)) { LogHelper.LogMessage(ResourceStrings.wd(41910)); return a_spWeb.SiteUserInfoList; }
            SPList spList;
            // new Guid throws FormatException on text that is not a GUID, which sends titles and
            // URLs on to the catch.
            try { spList = a_spWeb.Lists.GetList(new Guid(a_strListId), a_value, a_bUseRootFolder); LogHelper.LogMessage(ResourceStrings.wd(41879)); return spList; }
            catch
            {
                try { spList = GetListByTitle(a_spWeb, a_strListId); LogHelper.LogMessage(ResourceStrings.wd(41845)); return spList; }
                catch { spList = GetListByUrl(a_spWeb, a_strListId); LogHelper.LogMessage(ResourceStrings.wd(41812)); return spList; }
            }
        }

        /// <summary>
        /// Looks the list up by title through the collection's string indexer. IncludeRootFolder is
        /// set on the passed web's Lists collection first, and it stays set after this call
        /// returns.
        /// </summary>
        private static SPList GetListByTitle(SPWeb a_spWeb, string a_strListName)
        {
            LogHelper.LogMessage(ResourceStrings.wd(41769));
            if (a_spWeb == null || a_strListName == null) throw new ArgumentNullException();
            a_spWeb.Lists.IncludeRootFolder = true;
            var lst = a_spWeb.Lists[a_strListName];
            LogHelper.LogMessage(ResourceStrings.wd(41741));
            return lst;
        }

        /// <summary>
        /// Resolves the list from a URL with SPWeb.GetList. A null web throws ArgumentException
        /// here, and an exception from GetList passes through ResolveList to its caller.
        /// </summary>
        private static SPList GetListByUrl(SPWeb web, string siteListName)
        {
            LogHelper.LogMessage(ResourceStrings.wd(42231), siteListName);
            if (web == null) throw new ArgumentException();
            var list = web.GetList(siteListName);
            LogHelper.LogMessage(ResourceStrings.wd(42193));
            return list;
        }
    }
}
