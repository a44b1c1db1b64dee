/*
 * Moves SharePoint navigation between webs by turning navigation trees into XML strings and
 * rebuilding trees on a target web from that XML. The read side walks SPNavigationNode
 * collections, or the publishing PortalSiteMapProvider, and writes nested node elements inside
 * node-list containers, each carrying ids, parent ids, title, URL, optional property values and
 * flags. The create side streams the XML with a forward-only XmlReader and sends titles and URLs
 * through GetRegisteredUrl, which asks the link resolver service (via TryResolveUrl) for a
 * registered target. It then attaches new nodes under the fixed root ids declared below, keeping a
 * map from exported ids to the new ids. Other members check whether a web is listed in its
 * parent's navigation, carry per-web exclusion lists kept in AllProperties, and prune the quick
 * launch under elevated privileges before it is reordered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Meetings;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;

using Talnelio.Common;
using Talnelio.Common.SPS2007LinkResolverService;


namespace Talnelio.Common.SPS2007Handler.Navigation
{
    /// <summary>
    /// The Navigation Migrator.
    /// </summary>
    public class NavigationMigrator : INavigationMigrator
    {
        /// <summary>
        /// Backing store for ErrorUrl. It stays null until CreateTopNavigationBar assigns the list
        /// returned by CreateYetAnotherNodes for a matching block.
        /// </summary>
        private List<string> errorUrl;

        /// <summary>
        /// Fixed navigation node ids. QuickLaunchNodeId and TopNavigationNodeId are passed to
        /// GetNodeById to find the roots that new nodes are attached to. They are also written as
        /// the id attribute of the outer XML element, so the create methods can pick out the block
        /// that belongs to each root.
        /// </summary>
        internal const int SearchNodeId = 1000;
        internal const int QuickLaunchNodeId = 1025;
        internal const int RootNodeId = 0;
        internal const int ContentNodeId = 1026;
        internal const int TopNavigationNodeId = 1002;

        #region Public methods

        /// <summary>
        /// Reads the quick launch.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <returns></returns>
        public String ReadQuickLaunch(SPWeb web)
        {
            // The XmlWriter writes into this StringBuilder. The text is only read after the writer
            // is disposed, because disposing flushes any buffered output into the builder.
            StringBuilder returnValue = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(returnValue);

            try
            {
                // The outer element is stamped with QuickLaunchNodeId. CreateQuickLaunch skips any
                // outer element whose id attribute differs, so the two must stay in step.
                writer.WriteStartElement(StringTable.zm(69959));
                writer.WriteAttributeString(StringTable.zm(68073), QuickLaunchNodeId.ToString());

                // Recurses through the whole quick launch tree, so the nesting of the XML mirrors
                // the nesting of the nodes.
                WriteNodes(web.Navigation.QuickLaunch, writer);

                writer.WriteEndElement();
            }
            finally
            {
                // Must run before returnValue is read. Without it the builder can hold incomplete
                // XML.
                if (writer != null) writer.Dispose();
            }

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68076), new object[] { returnValue.ToString() });

            return returnValue.ToString();
        }

        /// <summary>
        /// Wraps one level of nodes in a container element. parentId here is not the real parent.
        /// It is the id of the previously written sibling, and 0 for the first one. For siblings
        /// with ids 2001, 2002 and 2003 the values passed are 0, 2001 and 2002. The real parent id
        /// is written separately by WriteNode from node.ParentId.
        /// </summary>
        private static void WriteNodes(SPNavigationNodeCollection nodes, XmlWriter writer)
        {
            writer.WriteStartElement(StringTable.zm(68057));

            int parentId = 0;
            foreach (SPNavigationNode node in nodes)
            {
                // Nodes with this title are left out along with their subtrees, and the
                // previous-sibling id is not advanced for them.
                if (node.Title.Equals(StringTable.zm(68063))) continue;
                // On farms whose build major version is 15, nodes whose parent carries the same
                // excluded title are also left out.
                if (node.Parent != null && node.Parent.Title.Equals(StringTable.zm(68063)) &&
                    SPFarm.Local.BuildVersion.Major == 15)
                {
                    continue;
                }

                WriteNode(node, parentId, writer);
                // Updated only after the node is written, so the next sibling receives this node's
                // id. Skipped nodes never become the "previous" value.
                parentId = node.Id;
            }
            writer.WriteEndElement();
        }
     

        /// <summary>
        /// Writes one node as an element with these attributes: its own id, node.ParentId, title
        /// and URL; two property-bag values, only when their keys exist; IsExternal and IsVisible
        /// as bool.ToString text; and the previous-sibling id supplied by WriteNodes. It then
        /// recurses into the children before closing the element, so children nest inside their
        /// parent's element.
        /// </summary>
        private static void WriteNode(SPNavigationNode node, int parentId, XmlWriter writer)
        {
            writer.WriteStartElement(StringTable.zm(69959));
            writer.WriteAttributeString(StringTable.zm(68073), node.Id.ToString());
            writer.WriteAttributeString(StringTable.zm(67849), node.ParentId.ToString());
            writer.WriteAttributeString(StringTable.zm(30913), node.Title);
            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68054), new object[] { node.Title });

            writer.WriteAttributeString(StringTable.zm(45543), node.Url);
            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67867), new object[] { node.Url });

            // Written only when the key is in the property bag, so the attribute can be absent.
            // ReadNodes reads the same attribute names back and stores the values on the new node.
            if (node.Properties.ContainsKey(StringTable.zm(67842)))
            {
                writer.WriteAttributeString(StringTable.zm(67842), node.Properties[StringTable.zm(67842)].ToString());
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67964), new object[] { node.Properties[StringTable.zm(67842)] });
            }

            if (node.Properties.ContainsKey(StringTable.zm(67922)))
            {
                writer.WriteAttributeString(StringTable.zm(67922), node.Properties[StringTable.zm(67922)].ToString());
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69291), new object[] { node.Properties[StringTable.zm(67922)] });
            }

            // These are the attributes that ReadNodes reads back, through
            // XmlUtils.GetAttribute<bool>, as the flag for the SPNavigationNode constructor.
            writer.WriteAttributeString(StringTable.zm(69249), node.IsExternal.ToString());
            writer.WriteAttributeString(StringTable.zm(69355), node.IsVisible.ToString());
            writer.WriteAttributeString(StringTable.zm(69276), parentId.ToString());
            WriteNodes(node.Children, writer);
            writer.WriteEndElement();
        }


        /// <summary>
        /// Rebuilds quick launch nodes on the web from XML produced by ReadQuickLaunch. Null or
        /// empty input is logged and nothing on the web changes. The root is fetched by its fixed
        /// id, and every outer element whose id attribute equals QuickLaunchNodeId hands the shared
        /// reader to ReadNodes. The settings argument is not consulted here.
        /// </summary>
        public void CreateQuickLaunch(SPWeb web, String quickLaunch, NavigationMigratorSettings settings)
        {
            if (string.IsNullOrEmpty(quickLaunch))
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69349), new object[] { });
                return;
            }

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69338), new object[] { web.Title, quickLaunch });
            // Fetched once, before reading. Every node created or reordered by ReadNodes is placed
            // relative to this root.
            SPNavigationNode root = web.Navigation.GetNodeById(QuickLaunchNodeId);

            using (StringReader sGroupSettings = new StringReader(quickLaunch))
            {
                using (XmlReader r = XmlReader.Create(sGroupSettings))
                {
                    while (r.Read())
                    {
                        if (!r.IsStartElement(StringTable.zm(69959)))
                            continue;

                        // Blocks stamped with any other root id are passed over. For example, a
                        // block stamped 1002 by the top-bar writers is skipped.
                        if (XmlUtils.GetAttribute<int>(r, StringTable.zm(68073)) != QuickLaunchNodeId)
                            continue;

                        // ReadNodes advances this same reader, so when it returns, this loop
                        // resumes wherever ReadNodes stopped reading.
                        ReadNodes(web, root, r);
                    }
                }
            }

            LogHelper.LogInfo(StringTable.zm(69173), new object[] { web.Title });
        }

        /// <summary>
        /// Collects the title attribute of every element selected by the XPath expression, in
        /// document order and duplicates included. It prunes the site's quick launch under elevated
        /// privileges, keeping those titles, and then hands the same list to the IUtilities
        /// implementation resolved through DataUtils.GetIOC to set the order. The method either
        /// returns true or throws after logging.
        /// </summary>
        public bool Fix2013NodeOrders(string siteUrl, string quickLaunch)
        {
            var success = false;
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // input.
            doc.XmlResolver = null;
            doc.LoadXml(quickLaunch);
            var titles = new List<string> { };

            foreach (XmlElement xmlel in doc.SelectNodes(StringTable.zm(69227)))
            {
                // Elements without a title attribute add nothing to the list.
                if (xmlel.HasAttribute(StringTable.zm(30913)))
                    titles.Add(xmlel.Attributes[StringTable.zm(30913)].Value);
            }

            try
            {
                // Pruning runs first, so OrderQuickLaunch works on the collection with unlisted
                // nodes already cleared.
                RunWithElevatedPrivs(siteUrl, titles.ToArray());

                DataUtils.GetIOC<IUtilities>().OrderQuickLaunch(titles.ToArray(), siteUrl);

                success = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(69231), new object[] { ex });
                success = false;
                throw ex;
            }

            return success;
        }

        /// <summary>
        /// SPSecurity.RunWithElevatedPrivileges takes a parameterless delegate. The URL and titles
        /// therefore travel as fields on an ElevatedQuickLaunchCleaner instance, and its
        /// CleanQuickLaunch method is passed as the delegate.
        /// </summary>
        private static void RunWithElevatedPrivs(string url, string[] array)
        {
            SPSecurity.RunWithElevatedPrivileges(
                new ElevatedQuickLaunchCleaner { siteUrl = url, keepTitles = array }.CleanQuickLaunch);
        }

        /// <summary>
        /// Deletes the nodes.
        /// </summary>
        /// <param name="node">The node.</param>
        private static void DeleteNodes(SPNavigationNode node)
        {
            // Always takes the child at index 0 and re-checks Count, so the loop ends exactly when
            // the collection is empty, whatever its size. Each pass deletes the child, removes it
            // from the collection and updates the parent. CreateTopNavigationBar uses this to
            // clear a meeting workspace's top bar before import.
            while (node.Children.Count > 0)
            {
                SPNavigationNode child = node.Children[0];
                child.Delete();
                node.Children.Delete(child);
                node.Update();
            }
        }

        /// <summary>
        /// Reads the quick launch entries that follow a matched outer element, up to the end of the
        /// reader. It first skips to the container element; if there is none, it logs and returns.
        /// It then treats every later node element as one entry, whatever its depth. Placement
        /// comes from the parent-id attribute and document order, not from XML nesting. Each entry
        /// either reorders an existing root child with the same title or creates a new node.
        /// </summary>
        private static void ReadNodes(SPWeb web, SPNavigationNode node, XmlReader r)
        {
            // Read once per call. The major version (14 or 15) switches several branches below.
            Version farmVersion = SPFarm.Local.BuildVersion;
            bool foundNodes = false;

            // Advances to the first node-list container. If none is found, the reader is left at
            // its end.
            while (r.Read())
            {
                if (r.IsStartElement(StringTable.zm(68057)))
                {
                    foundNodes = true;
                    break;
                }
            }

            if (!foundNodes)
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69234), new object[] { });
                return;
            }

            // Maps an exported node id to the id of the node created for it. Example: a heading
            // exported as id 2005 with parent 1025 is created under the root as, say, 2042, and
            // the entry 2005 → 2042 is stored. A link exported with parent 2005 then gets parent
            // 2042, which is not the root id, so it takes the else branch and is attached under
            // the root's last child, which is that heading.
            Dictionary<int, int> oldNodeMap = new Dictionary<int, int>();

            while (r.Read())
            {
                // Only start elements with the node element name count. Container start elements
                // and end tags are read past.
                if (!r.IsStartElement(StringTable.zm(69959))) continue;

                bool foundStart = false;
                string title = XmlUtils.GetAttribute<string>(r, StringTable.zm(30913));
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69564), new object[] { title });
                try
                {
                    bool isResolved = true;
                    // The title goes through GetRegisteredUrl only when it begins with one of the
                    // two prefixes that GetRegisteredUrl also tests. Otherwise the title is kept
                    // as is, isResolved stays true and nothing is reported.
                    if (!string.IsNullOrEmpty(title) &&
                        (title.StartsWith(StringTable.zm(7766), StringComparison.OrdinalIgnoreCase) ||
                         title.StartsWith(StringTable.zm(8110), StringComparison.OrdinalIgnoreCase)))
                    {
                        title = GetRegisteredUrl(title, out isResolved);
                    }
                    // When resolution fails, GetRegisteredUrl has returned the input unchanged,
                    // and that value is reported through LogHelper2 together with the web URL.
                    if (!isResolved)
                        LogHelper2.LogIfNotEmpty(title, web.Url);
                }
                catch (Exception ex)
                {
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69511), new object[] { ex.Message });
                    throw;
                }
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69619), new object[] { title });

                int pId = XmlUtils.GetAttribute<int>(r, StringTable.zm(67849));
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69421), new object[] { pId });

                // On farms with major version 14, two specific titles bypass the match-by-title
                // step. Such entries go straight to the creation path instead of moving an
                // existing node.
                bool skipReorder = (title.Equals(StringTable.zm(69591), StringComparison.OrdinalIgnoreCase) ||
                                    title.Equals(StringTable.zm(69388), StringComparison.OrdinalIgnoreCase)) &&
                                   farmVersion != null && farmVersion.Major == 14;

                // When the entry's exported parent is the root and an existing root child has the
                // same title (ignoring case), that child is moved to the end and nothing new is
                // created. Repeating this for each entry rebuilds the exported order. Example:
                // existing A, B, C with exported entries C then A gives A, B, C and then B, C, A.
                if (!skipReorder && pId == node.Id)
                {
                    // On major version 14 one exported title is replaced by another before
                    // matching, so the entry matches the heading stored under the replacement
                    // title.
                    if (title.Equals(StringTable.zm(69406), StringComparison.OrdinalIgnoreCase) &&
                        farmVersion != null && farmVersion.Major == 14)
                    {
                        title = StringTable.zm(69480);
                    }

                    foreach (SPNavigationNode tmp in node.Children)
                    {
                        if (title.Equals(tmp.Title, StringComparison.OrdinalIgnoreCase))
                        {
                            tmp.MoveToLast(node.Children);
                            foundStart = true;
                            break;
                        }
                    }
                }

                SPNavigationNode childNode = null;
                // A reordered entry skips creation, node.Update and the id map. Its exported
                // children then attach under the root's last child, which after MoveToLast is this
                // heading.
                if (foundStart)
                    continue;

                // The exported id becomes the key for oldNodeMap if a node is created below.
                int oldNodeId = XmlUtils.GetAttribute<int>(r, StringTable.zm(68073));
                bool isExternal = XmlUtils.GetAttribute<bool>(r, StringTable.zm(69249));
                string url = XmlUtils.GetAttribute<string>(r, StringTable.zm(45543));

                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69474), new object[] { url });
                try
                {
                    bool isUrlResolved;
                    // Unlike the title, the URL is always sent for resolution. When it is not
                    // resolved, the original text comes back and is reported.
                    url = GetRegisteredUrl(url, out isUrlResolved);
                    if (!isUrlResolved)
                        LogHelper2.LogIfNotEmpty(url, web.Url);
                }
                catch (Exception ex)
                {
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69451), new object[] { ex.Message });
                    throw;
                }
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68773), new object[] { url });

                int newParentId;
                // An entry whose exported parent was created earlier in this call takes the new
                // id. Otherwise the exported parent id is used as is.
                if (oldNodeMap.TryGetValue(pId, out newParentId))
                    pId = newParentId;

                try
                {
                    // A direct child of the quick launch root: it is created at the end of the
                    // root's children.
                    if (pId == node.Id)
                    {
                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68743), new object[] { title, url });
                        if (!isExternal)
                        {
                            Uri tmp = new Uri(url, UriKind.RelativeOrAbsolute);
                            url = tmp.IsAbsoluteUri ? tmp.AbsolutePath : tmp.ToString();
                            url = Talnelio.Common.Utils.UrlDecode(url);
                        }

                        childNode = new SPNavigationNode(title, url, isExternal);
                        // AddAsLast returns the node attached to the collection. Later reads of
                        // Properties and Id, and the Update call, work on that returned object.
                        childNode = node.Children.AddAsLast(childNode);

                        // A failure while storing the value read as audience is only logged, so
                        // the node is still kept. A failure while storing the description, which
                        // is not wrapped, goes to the outer catch.
                        try
                        {
                            string audience = XmlUtils.GetAttribute<string>(r, StringTable.zm(67842));
                            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68853), new object[] { audience });
                            // Sets the value through the indexer when the key exists, and adds it
                            // otherwise.
                            if (childNode.Properties.Contains(StringTable.zm(67842)))
                                childNode.Properties[StringTable.zm(67842)] = audience;
                            else
                                childNode.Properties.Add(StringTable.zm(67842), audience);

                            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68819), new object[] { audience, childNode.Title });
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(52352), new object[] { ex });
                        }

                        string description = XmlUtils.GetAttribute<string>(r, StringTable.zm(67922));
                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68617), new object[] { description, title });
                        if (childNode.Properties.Contains(StringTable.zm(67922)))
                            childNode.Properties[StringTable.zm(67922)] = description;
                        else
                            childNode.Properties.Add(StringTable.zm(67922), description);

                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68705), new object[] { description, childNode.Title });
                        childNode.Update();
                    }
                    else
                    {
                        // The entry is not a root child. It is attached relative to the root's
                        // current last child. If the root has no children, nothing is created for
                        // this entry and no map entry is stored.
                        SPNavigationNode lastNode = null;
                        if (node.Children.Count > 0) lastNode = node.Children[node.Children.Count - 1];
                        if (lastNode != null)
                        {
                            bool found = false;
                            // A child of lastNode whose URL matches (ignoring case) is moved to
                            // the end instead of being added again. The comparison uses the
                            // resolved URL before it is cut down to a path.
                            foreach (SPNavigationNode o in lastNode.Children)
                            {
                                if (url.Equals(o.Url, StringComparison.OrdinalIgnoreCase))
                                {
                                    o.MoveToLast(lastNode.Children);
                                    found = true;
                                    break;
                                }
                            }

                            bool found2 = false;
                            // A root child with exactly this title (case-sensitive here) also
                            // stops a new node from being created.
                            foreach (SPNavigationNode tmp2 in node.Children)
                            {
                                if (tmp2.Title.Equals(title))
                                {
                                    found2 = true;
                                    break;
                                }
                            }

                            if ((found || found2) == false)
                            {
                                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68743), new object[] { title, url });

                                if (!isExternal)
                                {
                                    Uri tmp3 = new Uri(url, UriKind.RelativeOrAbsolute);
                                    url = tmp3.IsAbsoluteUri ? tmp3.AbsolutePath : tmp3.ToString();
                                    url = Talnelio.Common.Utils.UrlDecode(url);
                                }

                                childNode = new SPNavigationNode(title, url, isExternal);

                                // On major version 15 the new node is added directly under the
                                // root, giving a flat list. On other versions it goes under
                                // lastNode.
                                if (farmVersion != null && farmVersion.Major == 15)
                                    childNode = node.Children.AddAsLast(childNode);
                                else
                                    childNode = lastNode.Children.AddAsLast(childNode);

                                try
                                {
                                    string audience = XmlUtils.GetAttribute<string>(r, StringTable.zm(67842));
                                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68853), new object[] { audience });
                                    if (childNode.Properties.Contains(StringTable.zm(67842)))
                                        childNode.Properties[StringTable.zm(67842)] = audience;
                                    else
                                        childNode.Properties.Add(StringTable.zm(67842), audience);

                                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68819), new object[] { audience, childNode.Title });
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(52352), new object[] { ex });
                                }

                                string description = XmlUtils.GetAttribute<string>(r, StringTable.zm(67922));
                                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68617), new object[] { description, title });
                                if (childNode.Properties.Contains(StringTable.zm(67922)))
                                    childNode.Properties[StringTable.zm(67922)] = description;
                                else
                                    childNode.Properties.Add(StringTable.zm(67922), description);

                                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68705), new object[] { description, childNode.Title });
                                childNode.Update();
                            }

                            // Runs whether a node was moved, created or neither.
                            lastNode.Update();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors while creating or filling a node are logged and not rethrown, so one
                    // bad entry does not stop the rest. The message check only chooses which log
                    // entry is written, including the URL for one case.
                    if (childNode != null)
                    {
                        if (ex.Message.Contains(StringTable.zm(68679)))
                        {
                            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69038),
                                new object[] { childNode.Title, url, ex.Message, ex });
                        }
                        else
                        {
                            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69101),
                                new object[] { childNode.Title, ex });
                        }
                    }
                    else
                    {
                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69057), new object[] { title, ex });
                    }
                }

                // Saves the root after each entry that gets past the reorder check, including
                // entries that failed in the block above.
                node.Update();

                if (childNode != null)
                {
                    // Only created nodes are mapped. Children of a skipped or failed entry keep
                    // their exported parent id, so they fall into the non-root branch.
                    oldNodeMap[oldNodeId] = childNode.Id;
                }
            }
        }

        /// <summary>
        /// Convenience overload for callers that do not need to know whether resolution succeeded.
        /// </summary>
        public static string GetRegisteredUrl(string sourceUrl)
        {
            bool isResolved;
            return GetRegisteredUrl(sourceUrl, out isResolved);
        }

        /// <summary>
        /// Resolves a URL through the link resolver. Input that contains a marker and starts with
        /// one of two prefixes is split: the query is stripped, and one query value may be resolved
        /// separately; the text from a fixed marker onward is kept as a suffix, and only the part
        /// before it is resolved. On success the pieces are joined again. Any other input is
        /// resolved whole. isResolved reflects only the main lookup, never the query value. When
        /// the lookup fails, the original input is returned unchanged.
        /// </summary>
        public static string GetRegisteredUrl(string sourceUrl, out bool isResolved)
        {
            isResolved = true;
            string linkSource;
            bool resolved;
            string originalUrl = sourceUrl;

            if (sourceUrl.Contains(StringTable.zm(68899)) &&
                (sourceUrl.StartsWith(StringTable.zm(7766), StringComparison.OrdinalIgnoreCase) ||
                 sourceUrl.StartsWith(StringTable.zm(8110), StringComparison.OrdinalIgnoreCase)))
            {
                string queryTarget = null;
                bool isQueryResolved = false;

                // Query handling is skipped entirely when the input contains this second marker.
                if (!sourceUrl.Contains(StringTable.zm(68925)))
                {
                    Uri sourceUri = new Uri(sourceUrl);
                    if (!string.IsNullOrEmpty(sourceUri.Query))
                    {
                        // Finds where the parsed query text sits in the original string. Cutting
                        // happens only when it is found past position 0. Because Uri.Query can be
                        // escaped differently from the input, a miss leaves the query attached to
                        // sourceUrl.
                        int index = sourceUrl.IndexOf(sourceUri.Query);
                        if (index < sourceUrl.Length && index > 0)
                            sourceUrl = sourceUrl.Substring(0, index);

                        if (sourceUri.Query.Contains(StringTable.zm(68875)))
                        {
                            try
                            {
                                // Takes everything after the first '=' as the value to resolve.
                                // For the query "?k=v", IndexOf gives 2, so the start is 3 and
                                // queryPart is "v".
                                int indexOfEqual = sourceUri.Query.IndexOf('=') + 1;
                                string queryPart = null;
                                if (indexOfEqual != -1)
                                {
                                    queryPart = sourceUri.Query.Substring(indexOfEqual,
                                                                          sourceUri.Query.Length - indexOfEqual);
                                    if (!string.IsNullOrEmpty(queryPart))
                                    {
                                        try
                                        {
                                            // A separate lookup for the query value. Its result is
                                            // appended only if the main URL also resolves.
                                            isQueryResolved = TryResolveUrl(queryPart, out queryTarget);
                                        }
                                        catch (Exception ex)
                                        {
                                            LogHelper.LogInfo(StringTable.zm(68866), new object[] { sourceUrl, ex });
                                            throw;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // The rethrow from the inner catch lands here and is logged, so a
                                // failed query lookup never stops the main URL from being
                                // resolved.
                                LogHelper.LogInfo(StringTable.zm(68977), new object[] { sourceUri.Query, ex });
                            }
                        }
                    }
                }

                // Everything from this marker onward is kept as sourceExtentionSource, and only
                // the text before it is sent to the resolver.
                var indexOfLayoutSource = sourceUrl.IndexOf(StringTable.zm(66219));
                var sourceExtentionSource = sourceUrl.Substring(indexOfLayoutSource);
                sourceUrl = sourceUrl.Substring(0, indexOfLayoutSource);

                // Exceptions that reach this point are ones TryResolveUrl chose to rethrow. They
                // are logged with the URL and passed on to the caller.
                try { isResolved = resolved = TryResolveUrl(sourceUrl, out linkSource); }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(StringTable.zm(66212), new object[] { sourceUrl, ex });
                    throw;
                }

                // The suffix, and the resolved query value when there is one, are joined back on
                // only after a successful lookup. Otherwise the original input is returned below.
                if (!string.IsNullOrEmpty(linkSource) && resolved)
                {
                    linkSource = linkSource + StringTable.zm(10127) + sourceExtentionSource;
                    if (isQueryResolved)
                        linkSource = linkSource + StringTable.zm(68875) + queryTarget;
                }
            }
            else
            {
                // Input without the marker-and-prefix shape is resolved in one piece, with no
                // splitting.
                try { isResolved = resolved = TryResolveUrl(sourceUrl, out linkSource); }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(StringTable.zm(66212), new object[] { sourceUrl, ex });
                    throw;
                }
            }

            // Falls back to the original input, including any page path and query.
            return !string.IsNullOrEmpty(linkSource) && resolved ? linkSource : originalUrl;
        }

        /// <summary>
        /// Holds the unresolved internal URLs from the last top-bar import run by
        /// CreateTopNavigationBar. It is null before any run.
        /// </summary>
        public List<string> ErrorUrl
        {
            get
            {
                return this.errorUrl;
            }
            set
            {
                this.errorUrl = value;
            }
        }



        /// <summary>
        /// Rebuilds the top navigation bar from XML written by ReadTopNavigationBar or
        /// ReadTopNavigationNode. Empty input returns straight away. The steps run in this order:
        /// first the web may be added to its parent's top bar; next a web that inherits its
        /// parent's bar stops there; then a meeting workspace may have its bar cleared when
        /// settings.OverrideExisting is set; last the nodes are created. Two separate readers are
        /// needed because the clearing pass consumes the forward-only reader.
        /// </summary>
        public void CreateTopNavigationBar(SPWeb web, String topNavigationBarXml, NavigationMigratorSettings settings, bool onTopNavigationBar, bool inheritParentNavigationBar, bool isParentDeploySourceNull)
        {
            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66195), new object[] { topNavigationBarXml });

            if (string.IsNullOrEmpty(topNavigationBarXml))
                return;

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66243), new object[] { isParentDeploySourceNull });
            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66058), new object[] { onTopNavigationBar });

            // Runs only for a subweb that has a parent. RemoteDeployerService adds the web to its
            // parent's bar. A FileNotFoundException is logged and import continues; other
            // exceptions propagate.
            if (isParentDeploySourceNull && onTopNavigationBar)
            {
                if (!web.IsRootWeb)
                {
                    if (web.ParentWeb != null)
                    {
                        try
                        {
                            RemoteDeployerService.AddToParentTopNavigationBar(web);
                        }
                        catch (FileNotFoundException ex)
                        {
                            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(52352), new object[] { ex });
                        }
                    }
                }
            }

            // A non-root web that inherits the parent bar takes no nodes of its own. The
            // parent-bar step above has already run by this point.
            if (inheritParentNavigationBar && !web.IsRootWeb)
                return;

            SPNavigationNode TNBTop = web.Navigation.GetNodeById(TopNavigationNodeId);

            if (SPMeeting.IsMeetingWorkspaceWeb(web))
            {
                using (StringReader sGroupSettings = new StringReader(topNavigationBarXml))
                {
                    using (XmlReader r = XmlReader.Create(sGroupSettings))
                    {
                        while (r.Read())
                        {
                            if (!r.IsStartElement(StringTable.zm(69959)))
                                continue;

                            if (XmlUtils.GetAttribute<int>(r, StringTable.zm(68073)) != TopNavigationNodeId)
                                continue;

                            // Clearing happens only when the matching block actually has a
                            // node-list container, so an empty export never wipes the existing
                            // bar.
                            if (settings.OverrideExisting)
                            {
                                bool foundNodes = false;
                                while (r.Read())
                                {
                                    if (r.IsStartElement(StringTable.zm(68057)))
                                    {
                                        foundNodes = true;
                                        break;
                                    }
                                }

                                if (foundNodes)
                                {
                                    // After clearing, the loop ends. The fresh reader below then
                                    // adds the exported nodes to the now-empty root.
                                    DeleteNodes(TNBTop);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            using (StringReader sGroupSettings = new StringReader(topNavigationBarXml))
            {
                using (XmlReader r = XmlReader.Create(sGroupSettings))
                {
                    while (r.Read())
                    {
                        if (!r.IsStartElement(StringTable.zm(69959)))
                            continue;

                        if (XmlUtils.GetAttribute<int>(r, StringTable.zm(68073)) != TopNavigationNodeId)
                            continue;

                        // Assigned once per matching block, so ErrorUrl holds the list from the
                        // last block read.
                        ErrorUrl = CreateYetAnotherNodes(TNBTop, r, web.Url);
                    }
                }
            }
        }

        /// <summary>
        /// Creates top-bar nodes from the entries after the container element and returns the URLs
        /// that could not be resolved. The id and parent attributes read here are the ones written
        /// by WriteSPNodes and WriteNavigationNodes, not by WriteNode. Nesting is two levels deep:
        /// entries whose parent is the top-bar root, and entries whose remapped parent matches one
        /// of the root's direct children. Entries of any other kind are dropped.
        /// </summary>
        private static List<string> CreateYetAnotherNodes(SPNavigationNode node, XmlReader r, string webURL)
        {
            bool foundNodes = false;
            List<string> brokenLinks = new List<string>();

            while (r.Read())
            {
                if (r.IsStartElement(StringTable.zm(68057)))
                {
                    foundNodes = true;
                    break;
                }
            }

            if (!foundNodes)
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66171), new object[] { });
                return brokenLinks;
            }

            // Maps an exported id to the new node id. Example: a heading exported as 3001 with
            // parent 1002 is created as 3107, and an entry with parent 3001 is remapped to 3107,
            // which is then found among the root's children.
            Dictionary<int, int> oldNodeMap = new Dictionary<int, int>();

            while (r.Read())
            {
                if (!r.IsStartElement(StringTable.zm(69959))) continue;

                int oldNodeId = XmlUtils.GetAttribute<int>(r, StringTable.zm(12427));
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66491), new object[] { oldNodeId });

                string title = XmlUtils.GetAttribute<string>(r, StringTable.zm(30913));
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69564), new object[] { title });

                try
                {
                    bool isResolved;
                    // Every title is sent for resolution here, with no prefix check. An unresolved
                    // title comes back unchanged and is reported.
                    title = GetRegisteredUrl(title, out isResolved);
                    if (!isResolved)
                        LogHelper2.LogIfNotEmpty(title, webURL);
                }
                catch (Exception ex)
                {
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66435), new object[] { ex.Message });
                    throw;
                }
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69619), new object[] { title });

                bool isExternal = XmlUtils.GetAttribute<bool>(r, StringTable.zm(69249));
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66559), new object[] { title, isExternal.ToString() });

                string url = XmlUtils.GetAttribute<string>(r, StringTable.zm(45543));
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69474), new object[] { url });

                string audience = XmlUtils.GetAttribute<string>(r, StringTable.zm(67842));
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68853), new object[] { audience });

                string registeredUrl;
                try
                {
                    bool isUrlResolved = true;
                    // An empty URL is not sent to the resolver and becomes "".
                    registeredUrl = !string.IsNullOrEmpty(url) ? GetRegisteredUrl(url, out isUrlResolved) : "";
                    if (!isUrlResolved)
                        LogHelper2.LogIfNotEmpty(url, webURL);
                }
                catch (Exception ex)
                {
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69451), new object[] { ex.Message });
                    throw;
                }
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68773), new object[] { registeredUrl });

                // An internal entry whose URL came back unchanged counts as unresolved. It is
                // recorded and no node is created. An empty internal URL also lands here, adding
                // "" to the list. External entries are created even when unresolved.
                if (registeredUrl.Equals(url, StringComparison.OrdinalIgnoreCase) && !isExternal)
                {
                    brokenLinks.Add(registeredUrl);
                    continue;
                }

                url = registeredUrl;
                SPNavigationNode childNode = null;

                try
                {
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68743), new object[] { title, url });

                    int pId = XmlUtils.GetAttribute<int>(r, StringTable.zm(66526));
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66347), new object[] { pId });

                    int newParentId;
                    if (oldNodeMap.TryGetValue(pId, out newParentId))
                        pId = newParentId;

                    // The entry's parent is the top-bar root, after remapping, so it is added at
                    // the end of the root's children.
                    if (pId == TopNavigationNodeId)
                    {
                        if (!isExternal)
                        {
                            // Same path reduction as in ReadNodes: an absolute URI keeps only its
                            // path, a relative one is kept, and both then go through
                            // Utils.UrlDecode.
                            Uri tmp = new Uri(url, UriKind.RelativeOrAbsolute);
                            url = tmp.IsAbsoluteUri ? tmp.AbsolutePath : tmp.ToString();
                            url = Talnelio.Common.Utils.UrlDecode(url);
                        }

                        childNode = new SPNavigationNode(title, url, isExternal);
                        childNode = node.Children.AddAsLast(childNode);

                        // A failure while storing the audience value is only logged. The node is
                        // still kept and its description is still written.
                        try
                        {
                            if (childNode.Properties.Contains(StringTable.zm(67842)))
                                childNode.Properties[StringTable.zm(67842)] = audience;
                            else
                                childNode.Properties.Add(StringTable.zm(67842), audience);

                            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68819),
                                  new object[] { audience, childNode.Title });
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(52352), new object[] { ex });
                        }

                        string description = XmlUtils.GetAttribute<string>(r, StringTable.zm(67922));
                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68617), new object[] { description, title });
                        if (childNode.Properties.Contains(StringTable.zm(67922)))
                            childNode.Properties[StringTable.zm(67922)] = description;
                        else
                            childNode.Properties.Add(StringTable.zm(67922), description);

                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68705), new object[] { description, childNode.Title });
                        childNode.Update();
                    }
                    else
                    {
                        // Only the root's direct children are searched for the parent. An entry
                        // whose parent is deeper, or not found at all, creates nothing.
                        foreach (SPNavigationNode parent in node.Children)
                        {
                            if (pId == parent.Id)
                            {
                                if (!isExternal)
                                {
                                    Uri tmp = new Uri(url, UriKind.RelativeOrAbsolute);
                                    url = tmp.IsAbsoluteUri ? tmp.AbsolutePath : tmp.ToString();
                                    url = Talnelio.Common.Utils.UrlDecode(url);
                                }

                                childNode = new SPNavigationNode(title, url, isExternal);
                                childNode = parent.Children.AddAsLast(childNode);

                                try
                                {
                                    if (childNode.Properties.Contains(StringTable.zm(67842)))
                                        childNode.Properties[StringTable.zm(67842)] = audience;
                                    else
                                        childNode.Properties.Add(StringTable.zm(67842), audience);

                                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68819),
                                          new object[] { audience, childNode.Title });
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(52352), new object[] { ex });
                                }

                                string description = XmlUtils.GetAttribute<string>(r, StringTable.zm(67922));
                                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68617), new object[] { description, title });
                                if (childNode.Properties.Contains(StringTable.zm(67922)))
                                    childNode.Properties[StringTable.zm(67922)] = description;
                                else
                                    childNode.Properties.Add(StringTable.zm(67922), description);

                                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68705), new object[] { description, childNode.Title });
                                childNode.Update();
                                parent.Update();
                            }
                        }
                    }

                    // With no node created, the entry skips the root update and the map entry.
                    if (childNode != null)
                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66305), new object[] { childNode.Title, childNode.Url });
                    else
                        continue;
                }
                catch (Exception ex)
                {
                    // Creation errors are logged and not rethrown, so the remaining entries are
                    // still processed.
                    if (childNode != null)
                    {
                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69101),
                              new object[] { childNode.Title, ex });
                    }
                    else
                    {
                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69057), new object[] { title, ex });
                    }
                }

                node.Update();

                if (childNode != null)
                {
                    oldNodeMap[oldNodeId] = childNode.Id;
                }
            }

            return brokenLinks;
        }



        /// <summary>
        /// Copies one SPNavigationNode into a NavigationNode and adds it to the flat collection;
        /// children are not copied. Property 67842 is read only when present and otherwise stays
        /// empty. Property 67922 is read without a check, so callers must confirm it exists, as
        /// ReadTopNavigationNode does before each call.
        /// </summary>
        public static void AudienceIncludedGlobalNode(SPNavigationNode node, NavigationNodeCollections nodeCollection)
        {
            string audiences = string.Empty;

            var title = node.Title;
            var id = node.Id;

            if (node.Properties.ContainsKey(StringTable.zm(67842)))
            {
                audiences = node.Properties[StringTable.zm(67842)].ToString();
            }
            var pId = node.ParentId;

            string url = node.Url;
            string description = node.Properties[StringTable.zm(67922)].ToString();
            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68617), new object[] { description, title });

            NavigationNode newNode = new NavigationNode(title, url, audiences, id, pId, description);
            nodeCollection.Add(newNode);
        }

        #region New Nodes Extracting

        /// <summary>
        /// Serialises a top-bar node collection under an outer element stamped with
        /// TopNavigationNodeId. The node list is written only when the collection has nodes.
        /// CreateYetAnotherNodes reads this shape back.
        /// </summary>
        public string ReadTopNavigationBar(SPNavigationNodeCollection nodes)
        {
            StringBuilder strBuilder = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(strBuilder);

            try
            {
                writer.WriteStartElement(StringTable.zm(69959));
                writer.WriteAttributeString(StringTable.zm(68073), TopNavigationNodeId.ToString());
                if (nodes.Count > 0)
                {
                    WriteSPNodes(nodes, writer);
                    writer.WriteEndElement();
                }
            }
            finally
            {
                if (writer != null) writer.Dispose();
            }

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66430), new object[] { strBuilder.ToString() });

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(65709), new object[] { });

            return strBuilder.ToString();
        }

        /// <summary>
        /// Like WriteNodes, but it uses the id and parent attribute names that
        /// CreateYetAnotherNodes reads, and writes the real ParentId instead of a previous-sibling
        /// id. Nodes whose title matches the excluded title (ignoring case) are logged and left out
        /// along with their subtrees. Each kept node recurses into its children before its element
        /// is closed.
        /// </summary>
        private static void WriteSPNodes(SPNavigationNodeCollection nodes, XmlWriter writer)
        {
            writer.WriteStartElement(StringTable.zm(68057));

            foreach (SPNavigationNode node in nodes)
            {
                if (node.Title.Equals(StringTable.zm(65684), StringComparison.OrdinalIgnoreCase))
                {
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(65769), new object[] { node.Title });
                    continue;
                }

                writer.WriteStartElement(StringTable.zm(69959));
                writer.WriteAttributeString(StringTable.zm(12427), node.Id.ToString());
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(65749), new object[] { node.Id });
                writer.WriteAttributeString(StringTable.zm(30913), node.Title);
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68054), new object[] { node.Title });
                writer.WriteAttributeString(StringTable.zm(45543), node.Url);
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67867), new object[] { node.Url });

                if (node.Properties.ContainsKey(StringTable.zm(67842)))
                {
                    writer.WriteAttributeString(StringTable.zm(67842), node.Properties[StringTable.zm(67842)].ToString());
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67964), new object[] { node.Properties[StringTable.zm(67842)] });
                }

                writer.WriteAttributeString(StringTable.zm(66526), node.ParentId.ToString());
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(65589), new object[] { node.ParentId });

                if (node.Properties.ContainsKey(StringTable.zm(67922)))
                {
                    writer.WriteAttributeString(StringTable.zm(67922), node.Properties[StringTable.zm(67922)].ToString());
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69291), new object[] { node.Properties[StringTable.zm(67922)] });
                }

                writer.WriteAttributeString(StringTable.zm(69249), node.IsExternal.ToString());
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(65627), new object[] { node.IsExternal });
                writer.WriteAttributeString(StringTable.zm(69355), node.IsVisible.ToString());
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(65647), new object[] { node.IsVisible });

                WriteSPNodes(node.Children, writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Builds top-bar XML from the publishing site map and, for publishing webs, from the
        /// classic top bar. An HTTP context is set up for the web before the provider is used. It
        /// is cleared in finally, so it is removed even when reading throws.
        /// </summary>
        public string ReadTopNavigationNode(SPWeb web, bool includeSubSiteNavigation, bool includePageNavigation)
        {
            string result;
            try
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(65928), new object[] { web.Title });

                SharePointHelper.EnsureHttpContext(web);

                NavigationNodeCollections nodeCollection = ReadPublishingNavigationNodes(web, includeSubSiteNavigation, includePageNavigation);

                // Any one of these three checks lets classic top-bar nodes be added to the
                // provider results. Only nodes and their direct children with a non-empty value in
                // property 67922 are copied.
                if (RemoteDeployerService.IsPublishingWeb(web) ||
                    SharePointHelper.HasPublishingInfrastructure(web.Site) ||
                    SharePointHelper.HasPublishingFeature(web))
                {
                    foreach (SPNavigationNode node in web.Navigation.TopNavigationBar)
                    {
                        if (node.Properties.ContainsKey(StringTable.zm(67922)) &&
                            !string.IsNullOrEmpty(node.Properties[StringTable.zm(67922)].ToString()))
                        {
                            AudienceIncludedGlobalNode(node, nodeCollection);
                        }

                        if (node.Children.Count > 0)
                        {
                            foreach (SPNavigationNode child in node.Children)
                            {
                                if (child.Properties.ContainsKey(StringTable.zm(67922)) &&
                                    !string.IsNullOrEmpty(child.Properties[StringTable.zm(67922)].ToString()))
                                {
                                    AudienceIncludedGlobalNode(child, nodeCollection);
                                }
                            }
                        }
                    }
                }

                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66022), new object[] { web.Title });

                result = SerializeNavigationNodes(nodeCollection);
            }
            finally
            {
                SharePointHelper.ClearHttpContext();
            }

            return result;
        }

        /// <summary>
        /// Same outer shape as ReadTopNavigationBar, but built from NavigationNode objects. An
        /// empty collection yields only the outer element's opening data, with no node list.
        /// </summary>
        private static string SerializeNavigationNodes(ICollection<NavigationNode> nodes)
        {
            StringBuilder strBuilder = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(strBuilder);

            try
            {
                writer.WriteStartElement(StringTable.zm(69959));
                writer.WriteAttributeString(StringTable.zm(68073), TopNavigationNodeId.ToString());
                if (nodes.Count > 0)
                {
                    WriteNavigationNodes(nodes, writer);
                    writer.WriteEndElement();
                }
            }
            finally
            {
                if (writer != null) writer.Dispose();
            }

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66430), new object[] { strBuilder.ToString() });

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(65709), new object[] { });

            return strBuilder.ToString();
        }

        /// <summary>
        /// Writes each NavigationNode and recurses into ChildNodes. NodeType goes into the
        /// attribute that CreateYetAnotherNodes reads as audience. ParentNodeId goes into its
        /// parent attribute, and Audience into the attribute it reads as description.
        /// </summary>
        private static void WriteNavigationNodes(IEnumerable<NavigationNode> nodes, XmlWriter writer)
        {
            writer.WriteStartElement(StringTable.zm(68057));

            foreach (NavigationNode node in nodes)
            {
                writer.WriteStartElement(StringTable.zm(69959));
                writer.WriteAttributeString(StringTable.zm(12427), node.Id.ToString());
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(65749), new object[] { node.Id });
                writer.WriteAttributeString(StringTable.zm(30913), node.Title);
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(68054), new object[] { node.Title });
                writer.WriteAttributeString(StringTable.zm(45543), node.Url);
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67867), new object[] { node.Url });
                writer.WriteAttributeString(StringTable.zm(67842), node.NodeType);
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67964), new object[] { node.NodeType });
                writer.WriteAttributeString(StringTable.zm(66526), node.ParentNodeId.ToString());
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66003), new object[] { node.ParentNodeId });
                writer.WriteAttributeString(StringTable.zm(67922), node.Audience);
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69291), new object[] { node.Audience });

                WriteNavigationNodes(node.ChildNodes, writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the global navigation beneath the web's own site map node. It returns an empty
        /// collection when there is no provider, when a non-root web inherits navigation, when the
        /// web has no server-relative URL, when the lookup fails, or when the node is missing, not
        /// an Area, or childless. Otherwise each child becomes either a leaf with id -1 or an entry
        /// with its navigation NodeId and one level of children.
        /// </summary>
        private static NavigationNodeCollections ReadPublishingNavigationNodes(SPWeb web, bool includeSubSites, bool includePages)
        {
            NavigationNodeCollections nodeCollection = new NavigationNodeCollections();
            PortalSiteMapProvider provider = PortalSiteMapProvider.WebSiteMapProvider;

            if (provider == null)
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(65806), new object[] { web.Title });
                return nodeCollection;
            }

            // These settings are applied to the provider instance before any node is read, so the
            // lookups below see global navigation with authored links and without flattened
            // headings.
            provider.NavigationType = PortalNavigationType.Global;
            provider.FlattenHeadings = false;
            provider.IncludeAuthoredLinks = true;

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(65906), new object[] { includeSubSites });
            // Always includes every subsite. PerWeb leaves the choice to each web's own setting.
            // The same applies to pages below.
            if (includeSubSites)
                provider.IncludeSubSites = PortalSiteMapProvider.IncludeOption.Always;
            else
                provider.IncludeSubSites = PortalSiteMapProvider.IncludeOption.PerWeb;

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67244), new object[] { includePages });
            if (includePages)
                provider.IncludePages = PortalSiteMapProvider.IncludeOption.Always;
            else
                provider.IncludePages = PortalSiteMapProvider.IncludeOption.PerWeb;

            bool inheritNavigation = false;
            try
            {
                // InheritNavigation is known only when the current node is a PortalWebSiteMapNode.
                // In every other case, including an exception, the web is treated as not
                // inheriting.
                if (provider.CurrentNode is PortalWebSiteMapNode)
                    inheritNavigation = (provider.CurrentNode as PortalWebSiteMapNode).InheritNavigation;
                else
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67207), new object[] { });
            }
            catch (Exception ex)
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67085), new object[] { ex });
            }

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67136), new object[] { inheritNavigation, web.Title });
            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67471), new object[] { web.Title, web.IsRootWeb });

            if (inheritNavigation && !web.IsRootWeb)
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67554), new object[] { web.Title });
                return nodeCollection;
            }

            if (string.IsNullOrEmpty(web.ServerRelativeUrl))
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67365), new object[] { web.Title });
                return nodeCollection;
            }

            PortalSiteMapNode webNode;
            try
            {
                webNode = (PortalSiteMapNode)provider.FindSiteMapNode(web.ServerRelativeUrl);
            }
            catch (Exception ex)
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67448), new object[] { web.Title, ex });
                return nodeCollection;
            }

            // Only an Area node, meaning a web, is expanded. A null result and a node of another
            // type are logged separately before returning.
            if (webNode == null || webNode.Type != NodeTypes.Area)
            {
                if (webNode == null)
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66734), new object[] { });
                else
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66703), new object[] { webNode.Title });
                return nodeCollection;
            }

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66790), new object[] { webNode.Title, webNode.HasChildNodes });

            if (!webNode.HasChildNodes)
                return nodeCollection;

            SiteMapNodeCollection childNodes = webNode.ChildNodes;
            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66778), new object[] { childNodes.Count });

            if (childNodes.Count > 0)
            {
                bool isPublishingWeb = RemoteDeployerService.IsPublishingWeb(web);
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66574), new object[] { isPublishingWeb });

                foreach (SiteMapNode siteMapNode in childNodes)
                {
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66685), new object[] { web.Title, siteMapNode.Title });
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(69474), new object[] { siteMapNode.Url });
                    NodeTypes nodeType = ((PortalSiteMapNode)siteMapNode).Type;
                    string nodeTypeName = nodeType.ToString();
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66999), new object[] { nodeTypeName });

                    NavigationNode navigationNode = null;
                    try
                    {
                        // Area, Page and None children become leaf entries with id -1 under the
                        // top-bar root, and their children are not read.
                        if (nodeTypeName.Equals(NodeTypes.Area.ToString(), StringComparison.OrdinalIgnoreCase) ||
                            nodeTypeName.Equals(NodeTypes.Page.ToString(), StringComparison.OrdinalIgnoreCase) ||
                            nodeTypeName.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            // Area and Page entries are kept only for publishing webs; None
                            // entries are kept always. For example, a Page child on a
                            // non-publishing web is logged and dropped.
                            if (isPublishingWeb || nodeTypeName.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                navigationNode = new NavigationNode(siteMapNode.Title, siteMapNode.Url, nodeTypeName, -1, TopNavigationNodeId);
                                nodeCollection.Add(navigationNode);
                            }
                            else
                            {
                                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(67049), new object[] { });
                                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66878), new object[] { siteMapNode.Title, nodeTypeName });
                            }
                            // Leaves the loop body here, so these entries are not added a second
                            // time at the bottom.
                            continue;
                        }

                        int nodeId = -1;
                        try
                        {
                            // Other node types are expected to be SPNavigationSiteMapNode. If the
                            // cast fails, the entry keeps id -1 and is still recorded.
                            nodeId = ((SPNavigationSiteMapNode)siteMapNode).NodeId;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66917), new object[] { siteMapNode.Title, ex });
                        }

                        navigationNode = new NavigationNode(siteMapNode.Title, siteMapNode.Url, nodeTypeName, nodeId, TopNavigationNodeId);

                        if (siteMapNode.ChildNodes.Count > 0)
                        {
                            foreach (SiteMapNode subNode in siteMapNode.ChildNodes)
                            {
                                int subNodeId = -1;
                                try
                                {
                                    string subNodeTypeName = ((PortalSiteMapNode)subNode).Type.ToString();
                                    if (!subNodeTypeName.Equals(NodeTypes.Area.ToString(), StringComparison.OrdinalIgnoreCase) &&
                                        !subNodeTypeName.Equals(NodeTypes.Page.ToString(), StringComparison.OrdinalIgnoreCase) &&
                                        !subNodeTypeName.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Only child types other than Area, Page and None take
                                        // their own NodeId. The rest keep -1.
                                        subNodeId = ((SPNavigationSiteMapNode)subNode).NodeId;
                                    }

                                    // The parent id comes from the parent's NodeId. If this cast
                                    // fails, that child alone is logged and left out.
                                    int parentNodeId = ((SPNavigationSiteMapNode)subNode.ParentNode).NodeId;
                                    NavigationNode subNavigationNode = new NavigationNode(subNode.Title, subNode.Url, subNodeTypeName, subNodeId, parentNodeId);
                                    navigationNode.AddChildNode(subNavigationNode);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(66904), new object[] { siteMapNode.Title, ex });
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error anywhere in this child's handling is logged, and the loop goes
                        // on with the remaining children.
                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96958), new object[] { ex });
                    }

                    nodeCollection.Add(navigationNode);
                    LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96900), new object[] { siteMapNode.Title });
                }
            }

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96969), new object[] { nodeCollection.Count });

            return nodeCollection;
        }

        #endregion

        #endregion

        /// <summary>
        /// A web with no parent counts as listed. Otherwise the parent's top bar is searched
        /// (ignoring case) for a node URL matching the web's server-relative URL. When the root
        /// folder has no welcome page a fixed suffix is appended. Example: "/sites/a/b" with a
        /// welcome page set is compared as is. A second pass compares against the web's full Url.
        /// Any error yields false.
        /// </summary>
        public bool OnTopNavigationBar(SPWeb web)
        {
            if (web.ParentWeb == null)
                return true;

            try
            {
                string url = (string.IsNullOrEmpty(web.RootFolder.WelcomePage)) ?
                    web.ServerRelativeUrl + StringTable.zm(43546) :
                    web.ServerRelativeUrl;

                SPNavigationNodeCollection nodes = web.ParentWeb.Navigation.TopNavigationBar;

                if (nodes != null)
                {
                    foreach (SPNavigationNode tmp in nodes)
                    {
                        if (tmp.Url.Equals(url, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }

                    foreach (SPNavigationNode tmp in nodes)
                    {
                        if (tmp.Url.Equals(web.Url, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96820), new object[] { ex });
            }

            return false;
        }

        /// <summary>
        /// A web with no parent counts as listed. Otherwise only the children of one quick launch
        /// heading in the parent are checked. That heading is found by exact title and by a URL
        /// containing a marker; if it is missing, the result is false. The expected URL is the
        /// server-relative URL plus either a fixed suffix or a separator and the welcome page. A
        /// second pass compares against the full web Url.
        /// </summary>
        public bool OnQuickLaunchNav(SPWeb web)
        {
            if (web.ParentWeb == null)
                return true;

            try
            {
                string url = (string.IsNullOrEmpty(web.RootFolder.WelcomePage)) ?
                    web.ServerRelativeUrl + StringTable.zm(43546) :
                    web.ServerRelativeUrl + StringTable.zm(10127) + web.RootFolder.WelcomePage;

                SPNavigationNodeCollection nodes = web.ParentWeb.Navigation.QuickLaunch;
                SPNavigationNode root = null;

                foreach (SPNavigationNode tmp in nodes)
                {
                    if (tmp.Title.Equals(StringTable.zm(69591)) && tmp.Url.Contains(StringTable.zm(96862)))
                    {
                        root = tmp;
                        break;
                    }
                }

                if (root == null)
                    return false;

                foreach (SPNavigationNode tmp in root.Children)
                {
                    if (tmp.Url.Equals(url, StringComparison.OrdinalIgnoreCase))
                        return true;
                }

                foreach (SPNavigationNode tmp in root.Children)
                {
                    if (tmp.Url.Equals(web.Url, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(97193), new object[] { ex });
            }

            return false;
        }

        /// <summary>
        /// Turns the web's stored list of excluded global-navigation ids into a table keyed by URL,
        /// with the id text as the value. Each id is tried first as a direct subweb and then as an
        /// item in a named list. An id found by neither lookup is logged and dropped. A missing
        /// property gives an empty table.
        /// </summary>
        public Hashtable GetExcludedGlobalNavURLsWithGuid(SPWeb web)
        {
            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(97230), new object[] { web.Title });

            Hashtable ht = new Hashtable();

            if (!web.AllProperties.ContainsKey(StringTable.zm(97038)))
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(97129), new object[] { web.Title });
                return ht;
            }

            string list = (string)web.AllProperties[StringTable.zm(97038)];

            if (!string.IsNullOrEmpty(list))
            {
                string[] ids = list.Split(StringSplits.SemiColon);
                // Every segment is read; empty ones are skipped.
                for (int i = 0; i < ids.Length; i++)
                {
                    string id = ids[i];
                    if (string.IsNullOrEmpty(id))
                    {
                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96505), new object[] { });
                        continue;
                    }

                    // Each non-empty segment must parse as a GUID. new Guid throws on any other
                    // text, and this call sits outside the try blocks.
                    Guid webGuid = new Guid(id);

                    try
                    {
                        // If the subweb lookup or the Add throws, the id is retried as a list
                        // item. That item's URL is appended to the web's server-relative URL with
                        // a separator.
                        SPWeb childWeb = web.Webs[webGuid];
                        ht.Add(childWeb.ServerRelativeUrl, id);
                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96479), new object[] { childWeb.ServerRelativeUrl, id });
                    }
                    catch
                    {
                        try
                        {
                            SPListItem childItem = web.Lists[StringTable.zm(96278)].Items[webGuid];
                            string se = web.ServerRelativeUrl + StringTable.zm(10127) + childItem.Url;
                            ht.Add(se, id);
                            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96364), new object[] { se, id });
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96685), new object[] { id, ex });
                        }
                    }
                }
            }

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96666), new object[] { web.Title });

            return ht;
        }

        /// <summary>
        /// Appends one entry per table value to the web's global exclusion property. The id text is
        /// uppercased, wrapped between two fixed pieces, passed through GetRegisteredUrl (which
        /// returns it unchanged if unregistered), and has StringSplits.BracketsCurly characters
        /// trimmed from both ends. Each append is saved with web.Update. Hashtable enumeration
        /// order is unspecified, so the appended order need not match insertion.
        /// </summary>
        public void ExcludeHiddenGlobalNavigationNode(SPWeb web, Hashtable excludedGlobalNavURLsWithGuid)
        {
            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96723), new object[] { web.Title });

            // A missing key gets an empty value, so the ToString reads below have something to
            // read. A key that exists but is empty is left as it is.
            if (string.IsNullOrEmpty((string)web.AllProperties[StringTable.zm(97038)]))
            {
                if (!web.AllProperties.ContainsKey(StringTable.zm(97038)))
                    web.AllProperties.Add(StringTable.zm(97038), "");
            }

            IDictionaryEnumerator ide = excludedGlobalNavURLsWithGuid.GetEnumerator();
            while (ide.MoveNext())
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96622), new object[] { ide.Key.ToString() });
                string url = StringTable.zm(61507) + ide.Value.ToString().ToUpper() + StringTable.zm(61509);
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96601), new object[] { url });
                string registeredUrl = GetRegisteredUrl(url);
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(97978), new object[] { registeredUrl });
                registeredUrl = registeredUrl.Trim(StringSplits.BracketsCurly);
                string existingList = web.AllProperties[StringTable.zm(97038)].ToString();
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(97946), new object[] { existingList });
                // The first value is stored alone and later ones are joined with a separator. For
                // ids X then Y the property becomes "X", then X, the separator and Y.
                if (!string.IsNullOrEmpty(existingList))
                {
                    web.AllProperties[StringTable.zm(97038)] = existingList + StringTable.zm(19022) + registeredUrl;
                }
                else
                {
                    web.AllProperties[StringTable.zm(97038)] = registeredUrl;
                }

                web.Update();
            }

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(97993), new object[] { web.Title });
        }

        /// <summary>
        /// Same lookup as GetExcludedGlobalNavURLsWithGuid, but it reads the current-navigation
        /// exclusion property. The same GUID parsing rule and fallback to a list item apply.
        /// </summary>
        public Hashtable GetExcludedCurrentNavURLsWithGuid(SPWeb web)
        {
            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(97798), new object[] { web.Title });

            Hashtable ht = new Hashtable();

            if (!web.AllProperties.ContainsKey(StringTable.zm(97863)))
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(98211), new object[] { web.Title });
                return ht;
            }

            string list = (string)web.AllProperties[StringTable.zm(97863)];

            if (!string.IsNullOrEmpty(list))
            {
                string[] ids = list.Split(StringSplits.SemiColon);
                for (int i = 0; i < ids.Length; i++)
                {
                    string id = ids[i];
                    if (string.IsNullOrEmpty(id))
                    {
                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96505), new object[] { });
                        continue;
                    }

                    // Text that is not a GUID throws here, outside the try blocks, just as in the
                    // global version.
                    Guid webGuid = new Guid(id);

                    try
                    {
                        SPWeb childWeb = web.Webs[webGuid];
                        ht.Add(childWeb.ServerRelativeUrl, id);
                        LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96479), new object[] { childWeb.ServerRelativeUrl, id });
                    }
                    catch
                    {
                        try
                        {
                            SPListItem childItem = web.Lists[StringTable.zm(96278)].Items[webGuid];
                            string sspe = web.ServerRelativeUrl + StringTable.zm(10127) + childItem.Url;
                            ht.Add(sspe, id);
                            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96364), new object[] { sspe, id });
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96685), new object[] { id, ex });
                        }
                    }
                }
            }

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(98100), new object[] { web.Title });

            return ht;
        }

        /// <summary>
        /// Same procedure as ExcludeHiddenGlobalNavigationNode, applied to the current-navigation
        /// exclusion property. Each entry is saved with web.Update.
        /// </summary>
        public void ExcludeHiddenCurrentNavigationNode(SPWeb web, Hashtable excludedCurrentNavURLsWithGuid)
        {
            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(98126), new object[] { web.Title });

            if (string.IsNullOrEmpty((string)web.AllProperties[StringTable.zm(97863)]))
            {
                if (!web.AllProperties.ContainsKey(StringTable.zm(97863)))
                    web.AllProperties.Add(StringTable.zm(97863), "");
            }

            IDictionaryEnumerator ide = excludedCurrentNavURLsWithGuid.GetEnumerator();
            while (ide.MoveNext())
            {
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96622), new object[] { ide.Key.ToString() });
                string url = StringTable.zm(61507) + ide.Value.ToString().ToUpper() + StringTable.zm(61509);
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(96601), new object[] { url });
                string registeredUrl = GetRegisteredUrl(url);
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(97978), new object[] { registeredUrl });
                registeredUrl = registeredUrl.Trim(StringSplits.BracketsCurly);

                string existingList = web.AllProperties[StringTable.zm(97863)].ToString();
                LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(97433), new object[] { existingList });
                if (!string.IsNullOrEmpty(existingList))
                {
                    web.AllProperties[StringTable.zm(97863)] = existingList + StringTable.zm(19022) + registeredUrl;
                }
                else
                {
                    web.AllProperties[StringTable.zm(97863)] = registeredUrl;
                }

                web.Update();
            }

            LogHelper.LogWithLevel(LogLevel.Verbose, StringTable.zm(97481), new object[] { web.Title });
        }

        /// <summary>
        /// Asks the link resolver for a registered target. targetUrl starts as the input, so a
        /// failed lookup leaves the caller with the original text. A null or empty answer, and any
        /// exception except one with a specific message, returns false. That one exception is
        /// logged as an error and rethrown, so it passes through GetRegisteredUrl and stops the
        /// importing loops. On success the first array element, passed through Utils.UrlDecode,
        /// becomes the target.
        /// </summary>
        public static bool TryResolveUrl(string sourceUrl, out string targetUrl)
        {
            targetUrl = sourceUrl;

            string[] arr;
            try
            {
                arr = GetRegisteredItem(sourceUrl);
                if (arr == null || arr.Length == 0)
                    return false;
            }
            catch (Exception ex)
            {
                if (ex.Message.Equals(StringTable.zm(97286), StringComparison.OrdinalIgnoreCase))
                {
                    Log.WriteLine(LogLevel.Error, ex.Message);
                    throw;
                }

                Log.WriteLine(LogLevel.Info, StringTable.zm(77118), sourceUrl, new object[] { ex });
                return false;
            }

            targetUrl = Talnelio.Common.Utils.UrlDecode(arr[0]);
            return true;
        }

        /// <summary>
        /// Sends the URL as SourceItemId with a fixed EcmType to LinkResolverServiceClient.
        /// Exceptions are logged and rethrown so TryResolveUrl can decide between rethrowing and
        /// returning false.
        /// </summary>
        private static string[] GetRegisteredItem(string sourceUrl)
        {
            try
            {
                return LinkResolverServiceClient.GetRegisteredItem(
                    new GetUrlRequest { SourceItemId = sourceUrl, EcmType = StringTable.zm(97406) }, true);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(StringTable.zm(97353), new object[] { sourceUrl, ex });
                throw;
            }
        }

        /// <summary>
        /// Carries the site URL and the titles to keep into the parameterless delegate run by
        /// SPSecurity.RunWithElevatedPrivileges. The SPSite is opened inside that delegate, so it
        /// is created under the elevated identity.
        /// </summary>
        private sealed class ElevatedQuickLaunchCleaner
        {
            public string siteUrl;
            public string[] keepTitles;

            internal void CleanQuickLaunch()
            {
                SPSite site = new SPSite(siteUrl);
                SPWeb web = site.OpenWeb();
                try
                {
                    SPNavigationNodeCollection qlNodes = web.Navigation.QuickLaunch;
                    // Walks the collection from the end, so deleting a node does not shift the
                    // indexes still to be visited. The inner loop over children also runs
                    // backwards for the same reason.
                    for (int i = qlNodes.Count - 1; i >= 0; i--)
                    {
                        // A node whose title is not in keepTitles loses all its children. The node
                        // itself is deleted only when its title equals one fixed entry. Example:
                        // with keepTitles {"A","B"}, a node "C" with three children keeps its own
                        // entry but loses the children.
                        if (Array.IndexOf(keepTitles, qlNodes[i].Title) == -1)
                        {
                            if (qlNodes[i].Children.Count > 0)
                            {
                                for (int j = qlNodes[i].Children.Count - 1; j >= 0; j--)
                                    qlNodes[i].Children[j].Delete();
                            }

                            if (qlNodes[i].Title.Equals(StringTable.zm(97712)))
                                qlNodes[i].Delete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogWithLevel(LogLevel.Error, StringTable.zm(97678), new object[] { ex });
                    // Logged and rethrown, so Fix2013NodeOrders logs it again and also rethrows.
                    // The finally block still disposes the web and site.
                    throw ex;
                }
                finally
                {
                    // The web and the SPSite it came from were opened here, so they are disposed
                    // here.
                    if (web != null) web.Dispose();
                    site.Dispose();
                }
            }
        }
    }
}
