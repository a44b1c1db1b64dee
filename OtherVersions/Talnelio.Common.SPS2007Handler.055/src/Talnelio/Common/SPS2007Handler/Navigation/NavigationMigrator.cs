/*
 * Exports a web's quick launch and top navigation as nested XML and rebuilds them on a target web
 * from that XML, rewriting links through a remote link resolver. Export walks the live node tree,
 * or for the top bar the publishing site map, and writes alternating AllNav and AllNavigation
 * elements under a root AllNavigation carrying QuickLaunchNodeId or TopNavigationNodeId. Import
 * finds that root with a forward-only reader and visits node elements in document order, parents
 * before children, mapping each source id to the id of the newly created node. Resolution returns
 * the input unchanged when the resolver has no answer. Exclusion lists live as semicolon-joined
 * web properties.
 */
namespace Talnelio.Common.SPS2007Handler.Navigation
{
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

    using Talnelio.Common.SPS2007LinkResolverService;

    /// <summary>
    /// Keeps one piece of instance state, the errorUrl list that CreateTopNavigationBar replaces on
    /// each run. The tree walking and link resolution are static helpers that receive the web, node
    /// or reader they act on, so they keep nothing between calls.
    /// </summary>
    public class NavigationMigrator : INavigationMigrator
    {
        #region Fields

        /// <summary>
        /// Error Url List
        /// </summary>
        private List<string> errorUrl;

        internal const int ContentNodeId = 1000;

        /// <summary>
        /// Quick Launch Navigation Id
        /// </summary>
        internal const int QuickLaunchNodeId = 1025;

        /// <summary>
        /// Root Id
        /// </summary>
        internal const int RootNodeId = 0;

        internal const int ExtraNodeId = 1026;

        /// <summary>
        /// Top Navigation Bar Id
        /// </summary>
        internal const int TopNavigationNodeId = 1002;

        #endregion

        #region Public Methods and Operators
        #region Quick Launch

        /// <summary>
        /// Reads Quick Launch
        /// </summary>
        /// <param name="web">The Source SPWeb.</param>
        /// <returns>
        /// The Quick Launch Xml from Source.
        /// </returns>
        public string ReadQuickLaunch(SPWeb web)
        {
            // The XmlWriter writes into this builder with default settings, so the text begins
            // with an XML declaration naming utf-16. ToString is called only after the using block
            // because disposing the writer flushes buffered output and closes any element still
            // open.
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
            {
                // The root element's id attribute is what CreateQuickLaunch matches on: it reads
                // the attribute as an int and compares it with QuickLaunchNodeId before handing
                // the reader to WriteNodes.
                writer.WriteStartElement("AllNavigation");
                writer.WriteAttributeString("id", QuickLaunchNodeId.ToString());

                // Getting the NavigationNodes 
                WriteQuickLaunchNodes(web.Navigation.QuickLaunch, writer);

                // End tag of AllNavigation
                writer.WriteEndElement();
            }

            LogHelper.WriteLevelLog(LogLevel.FINE, "Quick Launch Xml [\n{0}\n]", new object[] { sb.ToString() });
            return sb.ToString();
        }

        /// <summary>
        /// Recursively writes quick launch nodes.
        /// </summary>
        /// <param name="spNavigationNodeCollection">The SPNavigationNodeCollection to export.</param>
        /// <param name="writer">The XmlWriter.</param>
        private static void WriteQuickLaunchNodes(
            SPNavigationNodeCollection spNavigationNodeCollection,
            XmlWriter writer)
        {
            // Each collection becomes one AllNav wrapper holding an AllNavigation element per
            // node, and each of those holds its own AllNav for its children. The levels therefore
            // alternate: root AllNavigation, AllNav, node, AllNav, child node, and so on. A node
            // without children still gets an empty AllNav.
            const string AllNavigationNode = "AllNav";
            writer.WriteStartElement(AllNavigationNode);

            // Holds the id of the sibling written just before, starting at 0 for the first. It is
            // updated only after a node is actually written, so skipped nodes don't shift it:
            // siblings A (id 2001), skipped S, B (id 2003) record 0 for A and 2001 for B.
            int nodeId = 0;
            foreach (SPNavigationNode node in spNavigationNodeCollection)
            {
                // A node titled CM_PAGE_DEFAULTQUICKLAUNCH is dropped together with its whole
                // subtree, because the recursion into children happens inside
                // WriteQuickLaunchNode, which is never called for it. The comparison is ordinal
                // and case-sensitive.
                if (node.Title.Equals("CM_PAGE_DEFAULTQUICKLAUNCH"))
                {
                    continue;
                }

                // Nodes whose parent carries that same title are dropped only on a farm whose
                // build major version is 15; on any other major version they are exported like
                // ordinary nodes. Parent is checked for null first, so a node without a parent
                // passes straight through.
                if (node.Parent != null && node.Parent.Title.Equals("CM_PAGE_DEFAULTQUICKLAUNCH"))
                {
                    if (SPFarm.Local.BuildVersion.Major == 15)
                    {
                        continue;
                    }
                }

                WriteQuickLaunchNode(node, nodeId, writer);
                nodeId = node.Id;
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Recursively writes quick launch node.
        /// </summary>
        /// <param name="node">The SPNavigationNode to export.</param>
        /// <param name="nodeId">The Id of the previously written sibling node.</param>
        /// <param name="writer">The nodes XmlWriter.</param>
        private static void WriteQuickLaunchNode(SPNavigationNode node, int nodeId, XmlWriter writer)
        {
            // Writes one node as an AllNavigation element with its id, parentId, Title, Url,
            // IsExternal and IsVisible, plus NodeType and Audience only when the node's property
            // bag has those keys. The importer reads these back by attribute name, so renaming one
            // here needs the same change in WriteNodes.
            writer.WriteStartElement("AllNavigation");

            writer.WriteAttributeString("id", node.Id.ToString());

            writer.WriteAttributeString("parentId", node.ParentId.ToString());

            writer.WriteAttributeString("Title", node.Title);

            LogHelper.WriteLevelLog(LogLevel.FINE, "Title of the node for export [{0}]", new object[] { node.Title });

            writer.WriteAttributeString("Url", node.Url);

            LogHelper.WriteLevelLog(LogLevel.FINE, "Node url for export [{0}]", new object[] { node.Url });

            if (node.Properties.ContainsKey("NodeType"))
            {
                writer.WriteAttributeString("NodeType", node.Properties["NodeType"].ToString());
                LogHelper.WriteLevelLog(LogLevel.FINE, "NodeType of the node for export [{0}]", new object[] { node.Properties["NodeType"] });
            }

            if (node.Properties.ContainsKey("Audience"))
            {
                writer.WriteAttributeString("Audience", node.Properties["Audience"].ToString());
                LogHelper.WriteLevelLog(LogLevel.FINE, "Audience of the node for export [{0}]", new object[] { node.Properties["Audience"] });
            }

            // Booleans are written with bool.ToString, giving True or False, which is the text the
            // importer reads back for IsExternal.
            writer.WriteAttributeString("IsExternal", node.IsExternal.ToString());

            writer.WriteAttributeString("IsVisible", node.IsVisible.ToString());

            // The attribute name comes from StringResolver, and its value is the previous
            // sibling's id passed in by WriteQuickLaunchNodes, 0 for the first child of any
            // parent.
            writer.WriteAttributeString(StringResolver.GetString(67865), nodeId.ToString());

            // Children are written before this element is closed, so they nest inside it and the
            // XML depth matches the navigation depth.
            WriteQuickLaunchNodes(node.Children, writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Migration of Quick Launch.
        /// </summary>
        /// <param name="web">The target Web.</param>
        /// <param name="quickLaunch">Xml to take apart and migrate.</param>
        /// <param name="settings">Global Settings.</param>
        public void CreateQuickLaunch(SPWeb web, string quickLaunch, NavigationMigratorSettings settings)
        {
            // Null or empty XML is treated as nothing to migrate and returns without touching the
            // web, so callers can pass an empty export straight through.
            if (string.IsNullOrEmpty(quickLaunch))
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, "Migration of Quick Launch Skipped as quickLaunch xml is empty.", new object[0]);
                return;
            }

            LogHelper.WriteLevelLog(LogLevel.FINE, "Attempting Migration of Quick Launch on [{0}]--[{1}]", new object[] { web.Title, quickLaunch });

            // The target web's own quick launch root is fetched by the fixed id; WriteNodes
            // compares each node's source parentId against this node's Id to decide what is top
            // level.
            SPNavigationNode quickLaunchNode = web.Navigation.GetNodeById(QuickLaunchNodeId);

            using (var sr = new StringReader(quickLaunch))
            using (var reader = XmlReader.Create(sr))
            {
                // Every element is visited, but WriteNodes keeps reading the same reader to the
                // end of the document, so once the root with the quick launch id is found the
                // outer loop has nothing left to read. A document with no such root changes
                // nothing and still logs success.
                while (reader.Read())
                {
                    if (reader.IsStartElement("AllNavigation") && XmlUtils.GetAttribute<int>(reader, "id") == QuickLaunchNodeId)
                    {
                        WriteNodes(web, quickLaunchNode, reader);
                    }
                }
            }

            LogHelper.WriteInfoLog("[{0}] Quick Launch successfully migrated", new object[] { web.Title });
        }

        /// <summary>
        /// Invokes Remote Service For Ordering QuickLaunch
        /// </summary>
        /// <param name="siteUrl">The SiteUrl.</param>
        /// <param name="quickLaunch">The Navigation Xml.</param>
        /// <returns>HasMoved - where nodes was moved.</returns>
        public bool Fix2013NodeOrders(string siteUrl, string quickLaunch)
        {
            // Returns true when both the pruning pass and the remote ordering call succeed; any
            // exception from either is logged and rethrown, so callers see failure as an
            // exception.
            bool hasMoved = false;

            var doc = new XmlDocument();
            // With no XmlResolver, external DTDs or entities referenced by the text are not
            // fetched while loading. LoadXml sits outside the try block, so malformed or null
            // input throws straight to the caller without the log entry below.
            doc.XmlResolver = null;
            doc.LoadXml(quickLaunch);

            // Collects, in document order, the Title of every Sitemap element anywhere in the
            // document that has a Url attribute; such elements without a Title are skipped. This
            // list is both the keep list for the pruning pass and the order handed to the remote
            // call.
            var navigationNodes = new List<string>();

            // Only Reorder Parent Node.
            foreach (XmlElement element in doc.SelectNodes("//Sitemap[@Url]"))
            {
                if (element.HasAttribute("Title"))
                {
                    navigationNodes.Add(element.Attributes["Title"].Value);
                }
            }

            try
            {
                // Order matters: the top-level quick launch is pruned first under elevated rights,
                // then IUtilities, obtained from DataUtils.GetIOC, reorders what remains to match
                // the titles. Both receive arrays with the same contents.
                FixParentNodeOrders(siteUrl, navigationNodes.ToArray());
                DataUtils.GetIOC<IUtilities>().OrderQuickLaunch(navigationNodes.ToArray(), siteUrl);
                hasMoved = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error ordering quick launch: {0}", new object[] { ex });
                hasMoved = false;

                throw ex;
            }

            return hasMoved;
        }

        /// <summary>
        /// Fixes Parent Node Orders.
        /// </summary>
        /// <param name="rootUrl">The Root Site Url.</param>
        /// <param name="orderedTitles">The ordered Titles.</param>
        private static void FixParentNodeOrders(string rootUrl, string[] orderedTitles)
        {
            // Runs with elevated privileges and opens its own SPSite and SPWeb from the url inside
            // the delegate, since SharePoint objects created outside it keep the caller's
            // identity; both are disposed by the using blocks.
            SPSecurity.RunWithElevatedPrivileges(
                delegate()
                    {
                        using (var site = new SPSite(rootUrl))
                        using (SPWeb web = site.OpenWeb())
                        {
                            try
                            {
                                SPNavigationNodeCollection nodes = web.Navigation.QuickLaunch;

                                // Walks the top-level nodes from last to first so deleting one
                                // doesn't shift the indices still to visit. A node whose title is
                                // absent from orderedTitles loses all its children, again removed
                                // back to front, and is itself deleted only if titled Other.
                                // Example: keep list Home, Docs with nodes Home, Lists, Other
                                // leaves Home untouched, Lists empty and Other gone.
                                for (int i = nodes.Count - 1; i >= 0; i--)
                                {
                                    // Array.IndexOf uses default string equality, so the title
                                    // match is exact and case-sensitive; Docs and docs count as
                                    // different titles.
                                    if (Array.IndexOf(orderedTitles, nodes[i].Title) == -1)
                                    {
                                        if (nodes[i].Children.Count > 0)
                                        {
                                            for (int j = nodes[i].Children.Count - 1; j >= 0; j--)
                                            {
                                                nodes[i].Children[j].Delete();
                                            }
                                        }

                                        if (nodes[i].Title.Equals("Other")) 
                                        {
                                            nodes[i].Delete();
                                        }                                        
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures are logged at ERROR and rethrown out of the delegate,
                                // so they reach the ordering method above, which logs and rethrows
                                // again.
                                LogHelper.WriteLevelLog(LogLevel.ERROR, "Error fixing navigation node order [FATAL]", new object[] { ex });
                                throw ex;
                            }
                        }                            
                    });
        }

        /// <summary>
        /// Removes all child nodes of the given navigation node.
        /// </summary>
        /// <param name="node">The parent SPNavigationNode.</param>
        private static void RemoveAllChildNodes(SPNavigationNode node)
        {
            // Always takes the child at index 0 and rechecks Count after removing it, so the loop
            // ends only once the collection reports no children; the parent is updated after every
            // removal.
            while (node.Children.Count > 0)
            {
                SPNavigationNode child = node.Children[0];
                child.Delete();
                node.Children.Delete(child);
                node.Update();
            }
        }

        /// <summary>
        /// Recursively writes the given xml to sharepoint when migrating.
        /// </summary>
        /// <param name="web">The SPWeb.</param>
        /// <param name="node">The web's SPNavigationNode.</param>
        /// <param name="reader">The XmlReader.</param>
        private static void WriteNodes(SPWeb web, SPNavigationNode node, XmlReader reader)
        {
            // The farm build version is read once and steers three choices below: the title rename
            // and the skipped reuse on major version 14, and where new nested nodes are attached
            // on major version 15.
            Version farmVersion = SPFarm.Local.BuildVersion;
            bool isSSPPath = false;

            // Advances the shared reader to the first AllNav after the root. If none follows, the
            // root has no node list and nothing is migrated.
            while (reader.Read())
            {
                if (reader.IsStartElement("AllNav"))
                {
                    isSSPPath = true;
                    break;
                }
            }

            if (!isSSPPath)
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, "WriteNodes() No Nodes to migrate as the XML is of managed path", new object[0]);
                return;
            }

            // Maps each source node id from the XML to the id SharePoint assigned to the node
            // created for it. Example: source node 2001 is created as 3010, so a later child whose
            // parentId is 2001 is treated as having parent 3010.
            var childIdLookup = new Dictionary<int, int>();
            // Every AllNavigation start element is processed in document order whatever its depth,
            // flattening the tree; because parents are written before their children, a parent is
            // always handled before anything nested in it.
            while (reader.Read())
            {
                if (!reader.IsStartElement("AllNavigation"))
                {
                    continue;
                }

                bool isTreeAdded = false;
                // A title that starts with either resolver-known prefix is itself treated as a
                // link and replaced by its registered target; any other title is kept as written.
                string nodeText = XmlUtils.GetAttribute<string>(reader, "Title");
                LogHelper.WriteLevelLog(LogLevel.FINE, "Adding Top Nav Node {0}", new object[] { nodeText });

                try
                {
                    bool isTitleResolved = true;
                    if (!string.IsNullOrEmpty(nodeText) &&
                        (nodeText.StartsWith(StringResolver.GetString(14842), StringComparison.OrdinalIgnoreCase) ||
                         nodeText.StartsWith(StringResolver.GetString(14786), StringComparison.OrdinalIgnoreCase)))
                    {
                        nodeText = GetRegisteredUrl(nodeText, out isTitleResolved);
                    }

                    // An unresolved title stays as it was and is recorded against the target web
                    // url; resolver exceptions are logged and rethrown, which ends the whole
                    // migration.
                    if (!isTitleResolved)
                    {
                        ItemLogHelper.LogPathMessage(nodeText, web.Url);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLevelLog(LogLevel.FINE, "Node URL resolution failed [{0}]", new object[] { ex.Message });
                    throw;
                }

                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(69244), new object[] { nodeText });

                // This is the raw source parentId; the top-level test just below compares it with
                // the target root's Id before any remapping through childIdLookup.
                int parentId = XmlUtils.GetAttribute<int>(reader, "parentId");
                LogHelper.WriteLevelLog(LogLevel.FINE, " the node's parent is {0}", new object[] { parentId });

                // True only on major version 14 for the two titles named by StringResolver,
                // compared case-insensitively. When true, the reuse step below is skipped and the
                // node goes on to be created like any other.
                bool isKeptOnFarm14 = (nodeText.Equals(StringResolver.GetString(69305), StringComparison.OrdinalIgnoreCase) ||
                                       nodeText.Equals(StringResolver.GetString(69251), StringComparison.OrdinalIgnoreCase)) &&
                                      farmVersion != null && farmVersion.Major == 14;

                // A top-level node whose title matches an existing child of the target root,
                // ignoring case, is reused: it is moved to the end and no new node is made. Moving
                // each match to the end in XML order rebuilds the source order, e.g. existing
                // Lists, Libraries with XML order Libraries, Lists ends as Libraries, Lists. A
                // reused node gets no childIdLookup entry.
                if (!isKeptOnFarm14 && parentId == node.Id)
                {
                    // On major version 14 the title Admin Dashboard is rewritten to Manage before
                    // matching, so it reuses an existing Manage node, or, if none exists, the
                    // created node is titled Manage.
                    if (nodeText.Equals("Admin Dashboard", StringComparison.OrdinalIgnoreCase) &&
                        farmVersion != null && farmVersion.Major == 14)
                    {
                        nodeText = "Manage";
                    }

                    // The loop breaks right after MoveToLast, so the enumeration doesn't continue
                    // over the collection it just reordered.
                    foreach (SPNavigationNode childNode in node.Children)
                    {
                        if (!nodeText.Equals(childNode.Title, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        childNode.MoveToLast(node.Children);
                        isTreeAdded = true;
                        break;
                    }
                }

                // Stays null unless a node is created below; only a non-null sitenode adds a
                // childIdLookup entry at the end of the iteration.
                SPNavigationNode sitenode = null;
                if (isTreeAdded)
                {
                    // Reused nodes skip everything after this point, including the root Update and
                    // the lookup entry.
                    continue;
                }

                // These attributes are read while the reader still sits on the start element;
                // reading further would move past them.
                int nodeId = XmlUtils.GetAttribute<int>(reader, "id");
                bool isExternal = XmlUtils.GetAttribute<bool>(reader, "IsExternal");
                string nodeurl = XmlUtils.GetAttribute<string>(reader, "Url");
                LogHelper.WriteLevelLog(LogLevel.FINE, "Migrating Nav Node Node url {0}...", new object[] { nodeurl });

                try
                {
                    bool isResolved;
                    // Unlike the title, the url is always passed to the resolver; an unresolved
                    // url comes back unchanged and is logged against the target web.
                    nodeurl = GetRegisteredUrl(nodeurl, out isResolved);

                    if (!isResolved)
                    {
                        ItemLogHelper.LogPathMessage(nodeurl, web.Url);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLevelLog(LogLevel.FINE, "Node URL resolution failed with Error Message [{0}]", new object[] { ex.Message });
                    throw;
                }

                LogHelper.WriteLevelLog(LogLevel.FINE, "URL resolution succedded... URL is {0}", new object[] { nodeurl });

                int childId;
                // Children of a node created earlier are redirected to that node's new id; ids
                // with no entry, such as the root or a reused node, stay as in the source.
                if (childIdLookup.TryGetValue(parentId, out childId))
                {
                    parentId = childId;
                }

                try
                {
                    // A remapped parentId equal to the target root's Id marks a top-level node,
                    // which is appended at the end of the root's children.
                    if (parentId == node.Id)
                    {
                        LogHelper.WriteLevelLog(LogLevel.FINE, "Adding Node {0}: {1}", new object[] { nodeText, nodeurl });

                        if (!isExternal)
                        {
                            var uri = new Uri(nodeurl, UriKind.RelativeOrAbsolute);
                            nodeurl = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                            nodeurl = Utils.UrlDecode(nodeurl);
                        }

                        sitenode = new SPNavigationNode(nodeText, nodeurl, isExternal);

                        // AddAsLast returns the node as stored in the collection; the reassignment
                        // makes the property changes, Update and the Id recorded later refer to
                        // that stored node.
                        sitenode = node.Children.AddAsLast(sitenode);
                        // NodeType is applied in its own try, so a failure there is only logged
                        // and the node is kept; Audience below has no such guard, and a failure
                        // there goes to the outer catch.
                        try
                        {
                            string nodeType = XmlUtils.GetAttribute<string>(reader, "NodeType");
                            LogHelper.WriteLevelLog(LogLevel.FINE, "NodeType based on source ECM XML: {0}", new object[] { nodeType });

                            // Properties is a Hashtable, whose Add throws when the key already
                            // exists, so an existing key is overwritten through the indexer
                            // instead.
                            if (sitenode.Properties.Contains("NodeType"))
                            {
                                sitenode.Properties["NodeType"] = nodeType;
                            }
                            else
                            {
                                sitenode.Properties.Add("NodeType", nodeType);
                            }

                            LogHelper.WriteLevelLog(LogLevel.FINE, "Set the target navigation NodeType[{0}] for Title [{1}]", new object[] { nodeType, sitenode.Title });
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(53007), new object[] { ex });
                        }

                        string audience = XmlUtils.GetAttribute<string>(reader, "Audience");
                        LogHelper.WriteLevelLog(LogLevel.FINE, "Audience targeting info based on source ECM XML: {0} for node url: {0}", new object[] { audience, nodeText });

                        if (sitenode.Properties.Contains("Audience"))
                        {
                            sitenode.Properties["Audience"] = audience;
                        }
                        else
                        {
                            sitenode.Properties.Add("Audience", audience);
                        }

                        LogHelper.WriteLevelLog(LogLevel.FINE, "Set the target navigation Audience[{0}] for Title [{1}]", new object[] { audience, sitenode.Title });

                        // Update saves the property values set above on the stored node.
                        sitenode.Update();
                    }
                    else
                    {
                        // For a non-top-level node the parent chosen is the last child of the
                        // root, not the node named by parentId. That works because top-level nodes
                        // are added or moved to the end as they are met, so the last one is the
                        // nearest preceding top-level node; deeper descendants land in that same
                        // section.
                        SPNavigationNode childsSection = null;
                        if (node.Children.Count > 0)
                        {
                            childsSection = node.Children[node.Children.Count - 1];
                        }

                        if (childsSection != null)
                        {
                            bool foundThis = false;
                            // If the section already has a child with the same url, ignoring case,
                            // that child is moved to the end instead of adding a duplicate.
                            foreach (SPNavigationNode childs in childsSection.Children)
                            {
                                if (nodeurl.Equals(childs.Url, StringComparison.OrdinalIgnoreCase))
                                {
                                    childs.MoveToLast(childsSection.Children);
                                    foundThis = true;
                                    break;
                                }
                            }

                            // A node whose title equals a top-level node's title exactly, case
                            // included, is not created either.
                            bool foundTitle = false;
                            foreach (SPNavigationNode child in node.Children)
                            {
                                if (child.Title.Equals(nodeText))
                                {
                                    foundTitle = true;
                                    break;
                                }
                            }

                            // A new node is added only when neither the url nor the title matched;
                            // the non-short-circuit operator makes no difference, since both flags
                            // are already computed.
                            if (!(foundThis | foundTitle))
                            {
                                LogHelper.WriteLevelLog(LogLevel.FINE, "Adding Node {0}: {1}", new object[] { nodeText, nodeurl });

                                if (!isExternal)
                                {
                                    var uri = new Uri(nodeurl, UriKind.RelativeOrAbsolute);
                                    nodeurl = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                                    nodeurl = Utils.UrlDecode(nodeurl);
                                }

                                sitenode = new SPNavigationNode(nodeText, nodeurl, isExternal);

                                // On major version 15 the new node goes to the end of the root
                                // rather than into the section, so it becomes the root's last
                                // child and later nested nodes are placed under it instead.
                                if (farmVersion != null && farmVersion.Major == 15)
                                {
                                    sitenode = node.Children.AddAsLast(sitenode);
                                }
                                else
                                {
                                    sitenode = childsSection.Children.AddAsLast(sitenode);
                                }

                                try
                                {
                                    string nodeType = XmlUtils.GetAttribute<string>(reader, "NodeType");
                                    LogHelper.WriteLevelLog(LogLevel.FINE, "NodeType based on source ECM XML: {0}", new object[] { nodeType });

                                    if (sitenode.Properties.Contains("NodeType"))
                                    {
                                        sitenode.Properties["NodeType"] = nodeType;
                                    }
                                    else
                                    {
                                        sitenode.Properties.Add("NodeType", nodeType);
                                    }

                                    LogHelper.WriteLevelLog(LogLevel.FINE, "Set the target navigation NodeType[{0}] for Title [{1}]", new object[] { nodeType, sitenode.Title });
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(53007), new object[] { ex });
                                }

                                string audience = XmlUtils.GetAttribute<string>(reader, "Audience");
                                LogHelper.WriteLevelLog(LogLevel.FINE, "Audience targeting info based on source ECM XML: {0} for node url: {0}", new object[] { audience, nodeText });

                                if (sitenode.Properties.Contains("Audience"))
                                {
                                    sitenode.Properties["Audience"] = audience;
                                }
                                else
                                {
                                    sitenode.Properties.Add("Audience", audience);
                                }

                                LogHelper.WriteLevelLog(LogLevel.FINE, "Set the target navigation Audience[{0}] for Title [{1}]", new object[] { audience, sitenode.Title });

                                sitenode.Update();
                            }

                            // The section is saved whether a node was added, moved or left
                            // unchanged.
                            childsSection.Update();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while placing a node is logged and the loop moves on to the next
                    // element. A node created before the failure still gets its lookup entry
                    // below; a message mentioning onet.xml gets its own log text.
                    if (sitenode != null)
                    {
                        if (ex.Message.Contains("onet.xml"))
                        {
                            LogHelper.WriteLevelLog(
                                LogLevel.FINE,
                                "Navigation node {0}: {1} not added. Site Navigation node template requires an update and should be used from a stand alone migration.",
                                new object[] { sitenode.Title, nodeurl, ex.Message, ex });
                        }
                        else
                        {
                            LogHelper.WriteLevelLog(LogLevel.FINE, "Failed to add the child node created for [{0}]::{1}", new object[] { sitenode.Title, ex });
                        }
                    }
                    else
                    {
                        LogHelper.WriteLevelLog(LogLevel.FINE, "Failed to add the child node created for [{0}]::{1}", new object[] { nodeText, ex });
                    }
                }

                // The root is saved after every processed element, including ones that failed.
                node.Update();

                if (sitenode != null)
                {
                    // The indexer overwrites, so if two elements share a source id, the later
                    // one's target id wins.
                    childIdLookup[nodeId] = sitenode.Id;
                }
            }
        }

        /// <summary>
        /// Gets the Registered Url.
        /// </summary>
        /// <param name="sourceUrl">The Url to query.</param>
        /// <returns>The Registered Url.</returns>
        public static string GetRegisteredUrl(string sourceUrl)
        {
            // Same resolution as the two-argument overload with the resolved flag discarded;
            // callers can't tell an unresolved url from one that resolved to itself.
            bool isResolved;
            return GetRegisteredUrl(sourceUrl, out isResolved);
        }

        /// <summary>
        /// Gets the Registered Url.
        /// </summary>
        /// <param name="sourceUrl">The Url to query.</param>
        /// <param name="isResolved">Whether given url is resolved.</param>
        /// <returns>
        /// The Registered Url.
        /// </returns>
        public static string GetRegisteredUrl(string sourceUrl, out bool isResolved)
        {
            // Two paths: a url containing one resolver token and starting with either known prefix
            // is split into a base, an optional separator suffix and an optional lookup value from
            // the query, each handled separately; any other url goes to TryResolveUrl whole.
            string targetUrl;
            bool urlResolved;
            // The untouched input is kept because sourceUrl is trimmed below; it is what the
            // caller gets back when resolution fails.
            string originalUrl = sourceUrl;
            // isResolved starts true and is overwritten only where the main url is resolved, so it
            // reflects the main url, never the lookup value.
            isResolved = true;

            if (sourceUrl.Contains(StringResolver.GetString(68780)) &&
                (sourceUrl.StartsWith(StringResolver.GetString(14842), StringComparison.OrdinalIgnoreCase) ||
                 sourceUrl.StartsWith(StringResolver.GetString(14786), StringComparison.OrdinalIgnoreCase)))
            {
                string lookupTargetUrl = null;
                bool lookupResolved = false;

                // Query handling is skipped for urls containing a second token. new Uri(string)
                // accepts only absolute urls, and a failure here is not caught.
                if (!sourceUrl.Contains(StringResolver.GetString(68786)))
                {
                    Uri sourceUri = new Uri(sourceUrl);
                    if (!string.IsNullOrEmpty(sourceUri.Query))
                    {
                        // The query text is located in the original string and cut off. The base
                        // lookup then no longer carries the query.
                        int tmpQueryIndex = sourceUrl.IndexOf(sourceUri.Query);

                        if ((tmpQueryIndex > 0) && (tmpQueryIndex < sourceUrl.Length))
                        {
                            sourceUrl = sourceUrl.Substring(0, tmpQueryIndex);
                        }

                        // Only the text after the first equals sign in the query is resolved as a
                        // lookup: ?key=abc gives valueIndex 5 and value abc. With no equals sign
                        // IndexOf returns -1, valueIndex becomes 0, and the whole query, question
                        // mark included, is tried.
                        if (sourceUri.Query.Contains(StringResolver.GetString(68740)))
                        {
                            try
                            {
                                int valueIndex = sourceUri.Query.IndexOf('=') + 1;
                                string tmpLookupIdQueryValue = sourceUri.Query.Substring(valueIndex, sourceUri.Query.Length - valueIndex);
                                if (!string.IsNullOrEmpty(tmpLookupIdQueryValue))
                                {
                                    try
                                    {
                                        // An exception from this lookup is logged, rethrown to the
                                        // outer catch, logged again and swallowed, so a failed
                                        // lookup never stops resolution of the base url;
                                        // lookupResolved then stays false.
                                        lookupResolved = TryResolveUrl(tmpLookupIdQueryValue, out lookupTargetUrl);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.WriteInfoLog(StringResolver.GetString(68749), new object[] { sourceUrl, ex });
                                        throw;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteInfoLog(StringResolver.GetString(68862), new object[] { sourceUri.Query, ex });
                            }
                        }
                    }
                }

                // The suffix keeps the separator, and only the part before it is resolved.
                // Without the separator the whole link is resolved.
                int separatorIndex = sourceUrl.IndexOf(StringResolver.GetString(68900));
                string urlSuffix = separatorIndex >= 0 ? sourceUrl.Substring(separatorIndex) : string.Empty;
                if (separatorIndex >= 0) sourceUrl = sourceUrl.Substring(0, separatorIndex);

                try
                {
                    // Unlike the lookup, an exception while resolving the base is logged and
                    // rethrown to the caller.
                    isResolved = urlResolved = TryResolveUrl(sourceUrl, out targetUrl);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Cannot resolve Url [{0}] in LinkResolver [FATAL]", new object[] { sourceUrl, ex });
                    throw;
                }

                // The suffix and lookup parts are added only when the base resolved. The suffix
                // already starts with the separator, so the result is the target, a slash, then
                // the separator and the rest; the lookup target is joined with the same token the
                // query was checked for.
                if (!string.IsNullOrEmpty(targetUrl) && urlResolved)
                {
                    if (!string.IsNullOrEmpty(urlSuffix))
                        targetUrl = targetUrl + "/" + urlSuffix;

                    if (lookupResolved)
                    {
                        targetUrl = targetUrl + StringResolver.GetString(68740) + lookupTargetUrl;
                    }
                }
            }
            else
            {
                try
                {
                    isResolved = urlResolved = TryResolveUrl(sourceUrl, out targetUrl);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog("Cannot resolve Url [{0}] in LinkResolver [FATAL]", new object[] { sourceUrl, ex });
                    throw;
                }
            }

            // On failure the caller gets the full input back.
            if (!string.IsNullOrEmpty(targetUrl) && urlResolved)
            {
                // The resolved target, with any suffix and lookup parts, is returned only when
                // resolution succeeded with a non-empty result.
                return targetUrl;
            }

            return originalUrl;
        }

        /// <summary>
        /// Gets or sets ErrorUrl value.
        /// </summary>
        public List<string> ErrorUrl
        {
            get
            {
                // Returns the list instance itself, so changes a caller makes to it are visible
                // through this property.
                return this.errorUrl;
            }

            set
            {
                this.errorUrl = value;
            }
        }

        #endregion
        #region Top Navigation Bar

        /// <summary>
        /// Migrates the Top NavigationBar.
        /// </summary>
        /// <param name="web">The Destination SPWeb.</param>
        /// <param name="topNavigationBarXml">The Top Navigation Xml.</param>
        /// <param name="settings">The Global Settings.</param>
        /// <param name="onTopNavigationBar">Whether on Top navigation bar.</param>
        /// <param name="inheritParentNavigationBar">Whether to inherit parent navigation bar.</param>
        /// <param name="isParentDeploySourceNull">Whether is parent deployment source null.</param>
        public void CreateTopNavigationBar(
            SPWeb web,
            string topNavigationBarXml,
            NavigationMigratorSettings settings,
            bool onTopNavigationBar,
            bool inheritParentNavigationBar,
            bool isParentDeploySourceNull)
        {
            // The XML is logged before the empty check; null or empty input returns without
            // touching the web or its parent.
            LogHelper.WriteLevelLog(LogLevel.FINE, "Creating Top navigation bar:: {0}", new object[] { topNavigationBarXml });
            if (string.IsNullOrEmpty(topNavigationBarXml))
            {
                return;
            }

            LogHelper.WriteLevelLog(LogLevel.FINE, "The parameter isParentDeploySourceNull Value:{0}", new object[] { isParentDeploySourceNull });

            LogHelper.WriteLevelLog(LogLevel.FINE, "OnTopNavigationBar {0}", new object[] { onTopNavigationBar });
            // When the parent-deployment flag is set and the web belongs on the top bar, a
            // non-root web with a parent asks RemoteDeployerService to add it to the parent's top
            // bar. Only FileNotFoundException is absorbed; other exceptions reach the caller.
            if (isParentDeploySourceNull && onTopNavigationBar)
            {
                if ((!web.IsRootWeb) && (web.ParentWeb != null))
                {
                    try
                    {
                        RemoteDeployerService.AddToParentTopNavigationBar(web);
                    }
                    catch (FileNotFoundException ex)
                    {
                        LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(53007), new object[] { ex });
                    }
                }
            }

            // A non-root web that inherits its parent's bar stops here, after the parent step
            // above, so its own top bar is left as it is.
            if (inheritParentNavigationBar && (!web.IsRootWeb))
            {
                return;
            }

            SPNavigationNode node = web.Navigation.GetNodeById(TopNavigationNodeId);

            // Existing top bar children are removed first only on meeting workspace webs with
            // OverrideExisting, and only when the root element with the top bar id actually
            // contains an AllNav. Other webs keep their existing nodes and get the imported ones
            // appended.
            if (SPMeeting.IsMeetingWorkspaceWeb(web))
            {
                using (var sr = new StringReader(topNavigationBarXml))
                using (var reader = XmlReader.Create(sr))
                {
                    while (reader.Read())
                    {
                        if (reader.IsStartElement("AllNavigation") &&
                            XmlUtils.GetAttribute<int>(reader, "id") == TopNavigationNodeId &&
                            settings.OverrideExisting)
                        {
                            bool hasNodes = false;
                            while (reader.Read())
                            {
                                if (reader.IsStartElement("AllNav"))
                                {
                                    hasNodes = true;
                                    break;
                                }
                            }

                            if (hasNodes)
                            {
                                RemoveAllChildNodes(node);
                                break;
                            }
                        }
                    }
                }
            }

            // A fresh reader is needed because the clearing pass above consumed its own. Each
            // matching root replaces errorUrl with the list from ReadNavigationNodes, so only the
            // last run's unresolved urls are kept.
            using (var sr = new StringReader(topNavigationBarXml))
            using (var reader = XmlReader.Create(sr))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement("AllNavigation") && XmlUtils.GetAttribute<int>(reader, "id") == TopNavigationNodeId)
                    {
                        this.errorUrl = ReadNavigationNodes(node, reader, web.Url);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively reads navigation nodes from the given xml to sharepoint.
        /// </summary>
        /// <param name="node">The web's SPNavigationNode.</param>
        /// <param name="reader">The XmlReader.</param>
        /// <param name="siteRoot">The Site Root url.</param>
        /// <returns>The urls which could not be resolved.</returns>
        private static List<string> ReadNavigationNodes(SPNavigationNode node, XmlReader reader, string siteRoot)
        {
            // Same flattened, document-order walk as WriteNodes, with these differences: source
            // ids come from the nodeId attribute, the title is always passed to the resolver, top
            // level is recognized by comparing with TopNavigationNodeId, nothing is reused or
            // moved, and nodes whose url doesn't resolve are skipped and returned in the list.
            var errorUrls = new List<string>();

            var isSSPPath = false;

            while (reader.Read())
            {
                if (reader.IsStartElement("AllNav"))
                {
                    isSSPPath = true;
                    break;
                }
            }

            if (!isSSPPath)
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(69108), new object[0]);
                return errorUrls;
            }

            var childIdLookup = new Dictionary<int, int>();
            while (reader.Read())
            {
                if (!reader.IsStartElement("AllNavigation"))
                {
                    continue;
                }

                // nodeId is the key under which this node's new target id is recorded, matching
                // the attribute WriteTopNavigationNodes and WriteNavigationNodes write.
                var id = XmlUtils.GetAttribute<int>(reader, "nodeId");
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70196), new object[] { id });

                string nodeText = XmlUtils.GetAttribute<string>(reader, "Title");
                LogHelper.WriteLevelLog(LogLevel.FINE, "Adding Top Nav Node {0}", new object[] { nodeText });

                try
                {
                    bool isTitleResolved;
                    // Every title goes through the resolver; plain text that isn't registered
                    // comes back unchanged and is logged as unresolved against the site root.
                    nodeText = GetRegisteredUrl(nodeText, out isTitleResolved);

                    if (!isTitleResolved)
                    {
                        ItemLogHelper.LogPathMessage(nodeText, siteRoot);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70156), new object[] { ex.Message });
                    throw;
                }

                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(69244), new object[] { nodeText });

                bool isExternal = XmlUtils.GetAttribute<bool>(reader, "IsExternal");
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70256), new object[] { nodeText, isExternal.ToString() });

                string nodeurl = XmlUtils.GetAttribute<string>(reader, "Url");
                LogHelper.WriteLevelLog(LogLevel.FINE, "Migrating Nav Node Node url {0}...", new object[] { nodeurl });

                string nodeType = XmlUtils.GetAttribute<string>(reader, "NodeType");
                LogHelper.WriteLevelLog(LogLevel.FINE, "NodeType based on source ECM XML: {0}", new object[] { nodeType });

                string resolvedUrl;
                try
                {
                    // This will return you the url which needs to be set in the target.
                    bool isResolved = true;
                    // A null or empty url is not sent to the resolver: resolvedUrl becomes an
                    // empty string and isResolved stays true.
                    resolvedUrl = string.IsNullOrEmpty(nodeurl) ? "" : GetRegisteredUrl(nodeurl, out isResolved);

                    if (!isResolved)
                    {
                        ItemLogHelper.LogPathMessage(nodeurl, siteRoot);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLevelLog(LogLevel.FINE, "Node URL resolution failed with Error Message [{0}]", new object[] { ex.Message });
                    throw;
                }

                LogHelper.WriteLevelLog(LogLevel.FINE, "URL resolution succedded... URL is {0}", new object[] { resolvedUrl });

                // Because GetRegisteredUrl returns its input on failure, an internal url that
                // comes back equal to itself, ignoring case, counts as unresolved: it is recorded
                // and the node is not created. An empty url is caught here too, since an empty
                // string equals itself; a null one is not, as the empty result doesn't equal null.
                // Children of a skipped node get no remapped parent.
                if (resolvedUrl.Equals(nodeurl, StringComparison.OrdinalIgnoreCase) && !isExternal)
                {
                    errorUrls.Add(resolvedUrl);
                    continue;
                }

                nodeurl = resolvedUrl;
                SPNavigationNode sitenode = null;
                try
                {
                    LogHelper.WriteLevelLog(LogLevel.FINE, "Adding Node {0}: {1}", new object[] { nodeText, nodeurl });

                    int parentId = XmlUtils.GetAttribute<int>(reader, "parentId");
                    LogHelper.WriteLevelLog(LogLevel.FINE, "Parent node's ID is [{0}]", new object[] { parentId });

                    int childId;
                    if (childIdLookup.TryGetValue(parentId, out childId))
                    {
                        parentId = childId;
                    }

                    // Top level means a remapped parentId equal to TopNavigationNodeId, which
                    // GetTopNavigationNodes gives its top-level entries; the root passed in is the
                    // target web's node with that same id.
                    if (parentId == TopNavigationNodeId)
                    {
                        if (!isExternal)
                        {
                            var uri = new Uri(nodeurl, UriKind.RelativeOrAbsolute);
                            nodeurl = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                            nodeurl = Utils.UrlDecode(nodeurl);
                        }

                        sitenode = new SPNavigationNode(nodeText, nodeurl, isExternal);
                        sitenode = node.Children.AddAsLast(sitenode);

                        try
                        {
                            if (sitenode.Properties.Contains("NodeType"))
                            {
                                sitenode.Properties["NodeType"] = nodeType;
                            }
                            else
                            {
                                sitenode.Properties.Add("NodeType", nodeType);
                            }

                            LogHelper.WriteLevelLog(LogLevel.FINE, "Set the target navigation NodeType[{0}] for Title [{1}]", new object[] { nodeType, sitenode.Title });
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(53007), new object[] { ex });
                        }

                        string audience = XmlUtils.GetAttribute<string>(reader, "Audience");
                        LogHelper.WriteLevelLog(LogLevel.FINE, "Audience targeting info based on source ECM XML: {0} for node url: {0}", new object[] { audience, nodeText });

                        if (sitenode.Properties.Contains("Audience"))
                        {
                            sitenode.Properties["Audience"] = audience;
                        }
                        else
                        {
                            sitenode.Properties.Add("Audience", audience);
                        }

                        LogHelper.WriteLevelLog(LogLevel.FINE, "Set the target navigation Audience[{0}] for Title [{1}]", new object[] { audience, sitenode.Title });

                        sitenode.Update();
                    }
                    else
                    {
                        // Otherwise the parent is searched only among the root's direct children
                        // by id, so nodes are placed at most two levels deep; a node whose parent
                        // is deeper finds no match, sitenode stays null and the node is skipped.
                        foreach (SPNavigationNode parentNode in node.Children)
                        {
                            if (parentId != parentNode.Id)
                            {
                                continue;
                            }

                            if (!isExternal)
                            {
                                var uri = new Uri(nodeurl, UriKind.RelativeOrAbsolute);
                                nodeurl = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.ToString();
                                nodeurl = Utils.UrlDecode(nodeurl);
                            }

                            sitenode = new SPNavigationNode(nodeText, nodeurl, isExternal);
                            sitenode = parentNode.Children.AddAsLast(sitenode);

                            try
                            {
                                if (sitenode.Properties.Contains("NodeType"))
                                {
                                    sitenode.Properties["NodeType"] = nodeType;
                                }
                                else
                                {
                                    sitenode.Properties.Add("NodeType", nodeType);
                                }

                                LogHelper.WriteLevelLog(LogLevel.FINE, "Set the target navigation NodeType[{0}] for Title [{1}]", new object[] { nodeType, sitenode.Title });
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(53007), new object[] { ex });
                            }

                            string audience = XmlUtils.GetAttribute<string>(reader, "Audience");
                            LogHelper.WriteLevelLog(LogLevel.FINE, "Audience targeting info based on source ECM XML: {0} for node url: {0}", new object[] { audience, nodeText });

                            if (sitenode.Properties.Contains("Audience"))
                            {
                                sitenode.Properties["Audience"] = audience;
                            }
                            else
                            {
                                sitenode.Properties.Add("Audience", audience);
                            }

                            LogHelper.WriteLevelLog(LogLevel.FINE, "Set the target navigation Audience[{0}] for Title [{1}]", new object[] { audience, sitenode.Title });

                            sitenode.Update();
                            parentNode.Update();
                        }
                    }

                    // Nothing placed means no root update and no lookup entry for this element.
                    if (sitenode == null)
                    {
                        continue;
                    }

                    LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70286), new object[] { sitenode.Title, sitenode.Url });
                }
                catch (Exception ex)
                {
                    if (sitenode != null)
                    {
                        LogHelper.WriteLevelLog(LogLevel.FINE, "Failed to add the child node created for [{0}]::{1}", new object[] { sitenode.Title, ex });
                    }
                    else
                    {
                        LogHelper.WriteLevelLog(LogLevel.FINE, "Failed to add the child node created for [{0}]::{1}", new object[] { nodeText, ex });
                    }
                }

                // Records the source nodeId against the new id. Example: nodeId 2003 created as
                // 3015 lets a later element with parentId 2003 be placed under the root child
                // whose Id is 3015.
                node.Update();
                if (sitenode != null)
                {
                    childIdLookup[id] = sitenode.Id;
                }
            }

            return errorUrls;
        }

        /// <summary>
        /// Adds an audience targeted navigation node to the given collection.
        /// </summary>
        /// <param name="node">The source SPNavigationNode.</param>
        /// <param name="nodeCollection">The collection to add to.</param>
        public static void AudienceIncludedGlobalNode(SPNavigationNode node, NavigationNodeCollections nodeCollection)
        {
            // Callers must first check that the node has a non-empty Audience property, as
            // ReadTopNavigationNode does; the value is read here without a key check. NodeType
            // falls back to an empty string when absent.
            string nodeType = string.Empty;
            string title = node.Title;
            int id = node.Id;

            if (node.Properties.ContainsKey("NodeType"))
            {
                nodeType = node.Properties["NodeType"].ToString();
            }

            int parentId = node.ParentId;
            string url = node.Url;
            string audience = node.Properties["Audience"].ToString();
            LogHelper.WriteLevelLog(LogLevel.FINE, "Audience targeting info based on source ECM XML: {0} for node url: {0}", new object[] { audience, title });

            // The entry is added flat to the collection even when it is a child in the source
            // tree; its own ParentId travels with it instead.
            var navigationNode = new NavigationNode(title, url, nodeType, id, parentId, audience);
            nodeCollection.Add(navigationNode);
        }

        /// <summary>
        /// Reads the Top Navigation Bar.
        /// </summary>
        /// <param name="nodes">The top navigation nodes.</param>
        /// <returns>The Top Navigation Xml.</returns>
        public string ReadTopNavigationBar(SPNavigationNodeCollection nodes)
        {
            // With an empty collection only the root element is written, with no AllNav inside; in
            // both cases disposing the writer completes the document before ToString.
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
            {
                writer.WriteStartElement("AllNavigation");
                writer.WriteAttributeString("id", TopNavigationNodeId.ToString());

                if (nodes.Count > 0)
                {
                    WriteTopNavigationNodes(nodes, writer);
                    writer.WriteEndElement();
                }
            }

            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70385), new object[] { sb.ToString() });
            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70434), new object[0]);
            return sb.ToString();
        }

        /// <summary>
        /// Recursively writes top navigation nodes.
        /// </summary>
        /// <param name="nodes">The SPNavigationNodeCollection to export.</param>
        /// <param name="writer">The XmlWriter.</param>
        private static void WriteTopNavigationNodes(SPNavigationNodeCollection nodes, XmlWriter writer)
        {
            // Nodes whose title matches the StringResolver value, ignoring case, are left out
            // together with their children. Ids go into a nodeId attribute, not id as in the quick
            // launch export, because ReadNavigationNodes reads nodeId; there is no
            // previous-sibling attribute here.
            writer.WriteStartElement("AllNav");

            foreach (SPNavigationNode node in nodes)
            {
                if (node.Title.Equals(StringResolver.GetString(70427), StringComparison.OrdinalIgnoreCase))
                {
                    LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70502), new object[] { node.Title });
                    continue;
                }

                writer.WriteStartElement("AllNavigation");

                writer.WriteAttributeString("nodeId", node.Id.ToString());
                LogHelper.WriteLevelLog(LogLevel.FINE, "Id of the node for export [{0}]", new object[] { node.Id });

                writer.WriteAttributeString("Title", node.Title);
                LogHelper.WriteLevelLog(LogLevel.FINE, "Title of the node for export [{0}]", new object[] { node.Title });

                writer.WriteAttributeString("Url", node.Url);
                LogHelper.WriteLevelLog(LogLevel.FINE, "Node url for export [{0}]", new object[] { node.Url });

                if (node.Properties.ContainsKey("NodeType"))
                {
                    writer.WriteAttributeString("NodeType", node.Properties["NodeType"].ToString());
                    LogHelper.WriteLevelLog(LogLevel.FINE, "NodeType of the node for export [{0}]", new object[] { node.Properties["NodeType"] });
                }

                writer.WriteAttributeString("parentId", node.ParentId.ToString());
                LogHelper.WriteLevelLog(LogLevel.FINE, "Parent Id of the node for export [{0}]", new object[] { node.ParentId });

                if (node.Properties.ContainsKey("Audience"))
                {
                    writer.WriteAttributeString("Audience", node.Properties["Audience"].ToString());
                    LogHelper.WriteLevelLog(LogLevel.FINE, "Audience of the node for export [{0}]", new object[] { node.Properties["Audience"] });
                }

                writer.WriteAttributeString("IsExternal", node.IsExternal.ToString());
                LogHelper.WriteLevelLog(LogLevel.FINE, "Whether node is external of the node for export [{0}]", new object[] { node.IsExternal });

                writer.WriteAttributeString("IsVisible", node.IsVisible.ToString());
                LogHelper.WriteLevelLog(LogLevel.FINE, "Whether node is visible of the node for export [{0}]", new object[] { node.IsVisible });

                // Recursion writes children inside the current element, giving the same
                // alternating nesting as the quick launch export.
                WriteTopNavigationNodes(node.Children, writer);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the Top Navigation nodes of the given web.
        /// </summary>
        /// <param name="web">The source SPWeb.</param>
        /// <param name="includeSubSiteNavigation">Whether to include sub sites.</param>
        /// <param name="includePageNavigation">Whether to include pages.</param>
        /// <returns>The Top Navigation Xml.</returns>
        public string ReadTopNavigationNode(SPWeb web, bool includeSubSiteNavigation, bool includePageNavigation)
        {
            // Sets an HTTP context for the web before querying the site map and clears it in
            // finally, so the context is removed even when collection or serialization throws; the
            // exception still reaches the caller.
            string result;
            try
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(69639), new object[] { web.Title });

                SharePointUtils.SetHttpContextWeb(web);

                NavigationNodeCollections navigationNodes = GetTopNavigationNodes(web, includeSubSiteNavigation, includePageNavigation);

                // On publishing webs, or sites with the publishing infrastructure or feature, the
                // web's own top bar is also scanned two levels deep, and every node with a
                // non-empty Audience is appended after the site-map entries.
                if (RemoteDeployerService.IsPublishingWeb(web) ||
                    SharePointUtils.HasPublishingInfrastructure(web.Site) ||
                    SharePointUtils.HasPublishingFeature(web))
                {
                    foreach (SPNavigationNode topNode in web.Navigation.TopNavigationBar)
                    {
                        if (topNode.Properties.ContainsKey("Audience") &&
                            !string.IsNullOrEmpty(topNode.Properties["Audience"].ToString()))
                        {
                            AudienceIncludedGlobalNode(topNode, navigationNodes);
                        }

                        if (topNode.Children.Count > 0)
                        {
                            foreach (SPNavigationNode childNode in topNode.Children)
                            {
                                if (childNode.Properties.ContainsKey("Audience") &&
                                    !string.IsNullOrEmpty(childNode.Properties["Audience"].ToString()))
                                {
                                    AudienceIncludedGlobalNode(childNode, navigationNodes);
                                }
                            }
                        }
                    }
                }

                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(69737), new object[] { web.Title });

                result = SerializeNavigationNodes(navigationNodes);
            }
            finally
            {
                SharePointUtils.ClearHttpContext();
            }

            return result;
        }

        /// <summary>
        /// Serializes the navigation nodes to Xml.
        /// </summary>
        /// <param name="nodes">The navigation nodes.</param>
        /// <returns>The navigation Xml.</returns>
        private static string SerializeNavigationNodes(ICollection<NavigationNode> nodes)
        {
            // Produces the same layout as ReadTopNavigationBar, a root with id TopNavigationNodeId
            // and an AllNav only when there are nodes, but from the collected NavigationNode
            // objects instead of live nodes.
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
            {
                writer.WriteStartElement("AllNavigation");
                writer.WriteAttributeString("id", TopNavigationNodeId.ToString());

                if (nodes.Count > 0)
                {
                    WriteNavigationNodes(nodes, writer);
                    writer.WriteEndElement();
                }
            }

            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70385), new object[] { sb.ToString() });
            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70434), new object[0]);
            return sb.ToString();
        }

        /// <summary>
        /// Recursively writes navigation nodes.
        /// </summary>
        /// <param name="nodes">The navigation nodes.</param>
        /// <param name="writer">The XmlWriter.</param>
        private static void WriteNavigationNodes(IEnumerable<NavigationNode> nodes, XmlWriter writer)
        {
            // Unlike the live-node writer, NodeType and Audience are written on every element;
            // XmlWriter writes a null value as an empty attribute.
            writer.WriteStartElement("AllNav");

            foreach (NavigationNode node in nodes)
            {
                writer.WriteStartElement("AllNavigation");

                writer.WriteAttributeString("nodeId", node.Id.ToString());
                LogHelper.WriteLevelLog(LogLevel.FINE, "Id of the node for export [{0}]", new object[] { node.Id });

                writer.WriteAttributeString("Title", node.Title);
                LogHelper.WriteLevelLog(LogLevel.FINE, "Title of the node for export [{0}]", new object[] { node.Title });

                writer.WriteAttributeString("Url", node.Url);
                LogHelper.WriteLevelLog(LogLevel.FINE, "Node url for export [{0}]", new object[] { node.Url });

                writer.WriteAttributeString("NodeType", node.NodeType);
                LogHelper.WriteLevelLog(LogLevel.FINE, "NodeType of the node for export [{0}]", new object[] { node.NodeType });

                writer.WriteAttributeString("parentId", node.ParentNodeId.ToString());
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(69724), new object[] { node.ParentNodeId });

                writer.WriteAttributeString("Audience", node.Audience);
                LogHelper.WriteLevelLog(LogLevel.FINE, "Audience of the node for export [{0}]", new object[] { node.Audience });

                WriteNavigationNodes(node.ChildNodes, writer);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Collects the Top Navigation nodes of the given web from the publishing site map.
        /// </summary>
        /// <param name="web">The source SPWeb.</param>
        /// <param name="includeSubSites">Whether to include sub sites.</param>
        /// <param name="includePages">Whether to include pages.</param>
        /// <returns>The navigation nodes.</returns>
        private static NavigationNodeCollections GetTopNavigationNodes(SPWeb web, bool includeSubSites, bool includePages)
        {
            // Works on the provider returned by the static WebSiteMapProvider property and sets
            // its options before reading, so those settings stay on that provider afterwards. If
            // no provider is available, an empty collection is returned.
            var navigationNodes = new NavigationNodeCollections();
            PortalSiteMapProvider provider = PortalSiteMapProvider.WebSiteMapProvider;

            if (provider == null)
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(69761), new object[] { web.Title });
                return navigationNodes;
            }

            // Global navigation, with headings kept as separate nodes and authored links included.
            provider.NavigationType = PortalNavigationType.Global;
            provider.FlattenHeadings = false;
            provider.IncludeAuthoredLinks = true;

            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(69885), new object[] { includeSubSites });
            // Always includes the item kind regardless of each web's own setting; PerWeb defers to
            // that setting.
            if (includeSubSites)
            {
                provider.IncludeSubSites = PortalSiteMapProvider.IncludeOption.Always;
            }
            else
            {
                provider.IncludeSubSites = PortalSiteMapProvider.IncludeOption.PerWeb;
            }

            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(69923), new object[] { includePages });
            if (includePages)
            {
                provider.IncludePages = PortalSiteMapProvider.IncludeOption.Always;
            }
            else
            {
                provider.IncludePages = PortalSiteMapProvider.IncludeOption.PerWeb;
            }

            // Inheritance is read from the provider's current node when it is a
            // PortalWebSiteMapNode; any other node type or an error leaves it false, so the web is
            // treated as having its own navigation.
            bool inheritNavigation = false;
            try
            {
                if (provider.CurrentNode is PortalWebSiteMapNode)
                {
                    inheritNavigation = (provider.CurrentNode as PortalWebSiteMapNode).InheritNavigation;
                }
                else
                {
                    LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(69896), new object[0]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70018), new object[] { ex });
            }

            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70095), new object[] { inheritNavigation, web.Title });
            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71168), new object[] { web.Title, web.IsRootWeb });

            // A non-root web that inherits navigation contributes no entries.
            if (inheritNavigation && !web.IsRootWeb)
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71277), new object[] { web.Title });
                return navigationNodes;
            }

            // A web with an empty server-relative url is not looked up, and an empty collection
            // comes back.
            if (string.IsNullOrEmpty(web.ServerRelativeUrl))
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71338), new object[] { web.Title });
                return navigationNodes;
            }

            PortalSiteMapNode webNode;
            try
            {
                // The found node is cast to PortalSiteMapNode; a lookup error or a node of another
                // type throws, is logged, and yields an empty collection.
                webNode = (PortalSiteMapNode)provider.FindSiteMapNode(web.ServerRelativeUrl);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71415), new object[] { web.Title, ex });
                return navigationNodes;
            }

            // Only an Area node is expanded; a null result or any other type ends with an empty
            // collection.
            if (webNode == null || webNode.Type != NodeTypes.Area)
            {
                if (webNode == null)
                {
                    LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71457), new object[0]);
                }
                else
                {
                    LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71424), new object[] { webNode.Title });
                }

                return navigationNodes;
            }

            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71529), new object[] { webNode.Title, webNode.HasChildNodes });
            if (!webNode.HasChildNodes)
            {
                return navigationNodes;
            }

            SiteMapNodeCollection childNodes = webNode.ChildNodes;
            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71558), new object[] { childNodes.Count });

            if (childNodes.Count > 0)
            {
                bool isPublishingWeb = RemoteDeployerService.IsPublishingWeb(web);
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71509), new object[] { isPublishingWeb });

                // Each child becomes one entry. Area, Page and None children become flat entries
                // with id -1 and parent TopNavigationNodeId, kept only on publishing webs or when
                // the type is None, and they carry no children. Any other type keeps its
                // navigation NodeId, or -1 if the cast fails, together with its own children.
                foreach (SiteMapNode childNode in childNodes)
                {
                    LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71632), new object[] { web.Title, childNode.Title });
                    LogHelper.WriteLevelLog(LogLevel.FINE, "Migrating Nav Node Node url {0}...", new object[] { childNode.Url });

                    string nodeType = ((PortalSiteMapNode)childNode).Type.ToString();
                    LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71666), new object[] { nodeType });

                    NavigationNode navigationNode = null;
                    try
                    {
                        if (nodeType.Equals(NodeTypes.Area.ToString(), StringComparison.OrdinalIgnoreCase) ||
                            nodeType.Equals(NodeTypes.Page.ToString(), StringComparison.OrdinalIgnoreCase) ||
                            nodeType.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            if (isPublishingWeb || nodeType.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                navigationNode = new NavigationNode(childNode.Title, childNode.Url, nodeType, -1, TopNavigationNodeId);
                                navigationNodes.Add(navigationNode);
                            }
                            else
                            {
                                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70758), new object[0]);
                                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70833), new object[] { childNode.Title, nodeType });
                            }

                            // continue skips the Add after the try, so these entries are never
                            // added twice.
                            continue;
                        }

                        int nodeId = -1;
                        try
                        {
                            nodeId = ((SPNavigationSiteMapNode)childNode).NodeId;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70890), new object[] { childNode.Title, ex });
                        }

                        navigationNode = new NavigationNode(childNode.Title, childNode.Url, nodeType, nodeId, TopNavigationNodeId);

                        if (childNode.ChildNodes.Count > 0)
                        {
                            // A sub-entry's own id is read only for types other than Area, Page
                            // and None, else it is -1, and its parent id is the NodeId of its
                            // site-map parent. Example: a sub-entry under a node with NodeId 2040
                            // gets parentNodeId 2040. A failing cast skips only that sub-entry.
                            foreach (SiteMapNode subNode in childNode.ChildNodes)
                            {
                                int subNodeId = -1;
                                try
                                {
                                    string subNodeType = ((PortalSiteMapNode)subNode).Type.ToString();
                                    if (!subNodeType.Equals(NodeTypes.Area.ToString(), StringComparison.OrdinalIgnoreCase) &&
                                        !subNodeType.Equals(NodeTypes.Page.ToString(), StringComparison.OrdinalIgnoreCase) &&
                                        !subNodeType.Equals(NodeTypes.None.ToString(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        subNodeId = ((SPNavigationSiteMapNode)subNode).NodeId;
                                    }

                                    int parentNodeId = ((SPNavigationSiteMapNode)subNode.ParentNode).NodeId;
                                    var subNavigationNode = new NavigationNode(subNode.Title, subNode.Url, subNodeType, subNodeId, parentNodeId);
                                    navigationNode.AddChildNode(subNavigationNode);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70871), new object[] { childNode.Title, ex });
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70961), new object[] { ex });
                    }

                    // The entry is added with whatever children were attached before any failure.
                    navigationNodes.Add(navigationNode);
                    LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70923), new object[] { childNode.Title });
                }
            }

            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(70982), new object[] { navigationNodes.Count });
            return navigationNodes;
        }

        /// <summary>
        /// Whether On Top Navigation Bar
        /// </summary>
        /// <param name="web">The destination SPWeb.</param>
        /// <returns>
        /// Whether OnTopNavigationBar.
        /// </returns>
        public bool OnTopNavigationBar(SPWeb web)
        {
            // A web without a parent counts as being on the top bar. For the others, the parent's
            // top bar nodes are matched first against a path and then against the absolute
            // web.Url, both ignoring case, and the first match returns true; errors are logged and
            // give false.
            if (web.ParentWeb == null)
            {
                return true;
            }

            try
            {
                // With no welcome page set, the path is the web's server-relative url plus
                // /default.aspx, e.g. /sites/a/sub/default.aspx; with one set, it is the bare
                // server-relative url /sites/a/sub.
                string webWelcomePage = string.IsNullOrEmpty(web.RootFolder.WelcomePage) ? 
                        web.ServerRelativeUrl + "/default.aspx" : web.ServerRelativeUrl;

                SPNavigationNodeCollection navCollection = web.ParentWeb.Navigation.TopNavigationBar;
                if (navCollection == null)
                {
                    return false;
                }

                foreach (SPNavigationNode navNode in navCollection)
                {
                    if (navNode.Url.Equals(webWelcomePage, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                foreach (SPNavigationNode navNode in navCollection)
                {
                    if (navNode.Url.Equals(web.Url, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71099), new object[] { ex });
            }

            return false;
        }

        /// <summary>
        /// Whether On Quick Launch Navigation.
        /// </summary>
        /// <param name="web">The destination SPWeb.</param>
        /// <returns>
        /// Whether OnQuickLaunchNav.
        /// </returns>
        public bool OnQuickLaunchNav(SPWeb web)
        {
            // A root web counts as listed. Otherwise the first quick launch node of the parent
            // whose title exactly equals the StringResolver title and whose url contains a second
            // StringResolver value is taken as the container; without one the answer is false. Its
            // children are then matched against the welcome page path and then web.Url, ignoring
            // case.
            if (web.ParentWeb == null)
            {
                return true;
            }

            try
            {
                // Here the welcome page is appended: /sites/a/sub with welcome page
                // Pages/home.aspx gives /sites/a/sub/Pages/home.aspx, and no welcome page gives
                // /sites/a/sub/default.aspx.
                string webWelcomePage = string.IsNullOrEmpty(web.RootFolder.WelcomePage) ? 
                    web.ServerRelativeUrl + "/default.aspx" : 
                    web.ServerRelativeUrl + "/" + web.RootFolder.WelcomePage;

                SPNavigationNodeCollection navCollection = web.ParentWeb.Navigation.QuickLaunch;

                SPNavigationNode siteContentNode = null;
                foreach (SPNavigationNode node in navCollection)
                {
                    if (!node.Title.Equals(StringResolver.GetString(69305)))
                    {
                        continue;
                    }

                    if (node.Url.Contains(StringResolver.GetString(71121)))
                    {
                        siteContentNode = node;
                        break;
                    }
                }

                if (siteContentNode == null)
                {
                    return false;
                }

                foreach (SPNavigationNode node in siteContentNode.Children)
                {
                    if (node.Url.Equals(webWelcomePage, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                foreach (SPNavigationNode node in siteContentNode.Children)
                {
                    if (node.Url.Equals(web.Url, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(72230), new object[] { ex });
            }

            return false;
        }

        /// <summary>
        /// Get a list of URLs which are hidden on global navigation with guids
        /// </summary>
        public Hashtable GetExcludedGlobalNavURLsWithGuid(SPWeb web)
        {
            // Reads the semicolon-joined id list from the web property bag and maps each id to a
            // server-relative url. A missing key or empty value gives an empty table; an id that
            // is not valid Guid text makes new Guid throw, and that is not caught.
            LogHelper.WriteLevelLog(LogLevel.FINE, "get list of excluded urls in global navigation for {0}", new object[] { web.Title });
            Hashtable excludedNavURLs = new Hashtable();

            // Check the value for key "talnelio_ExcludedGlobalNavURLsWithGuid"
            if (!web.AllProperties.ContainsKey("talnelio_ExcludedGlobalNavURLsWithGuid"))
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, "talnelio_ExcludedGlobalNavURLsWithGuid doesn't exist for {0}", new object[] { web.Title });
                return excludedNavURLs;
            }

            // Get the value for key "talnelio_ExcludedGlobalNavURLsWithGuid"
            string talnelio_ExcludedGlobalNavURLsWithGuid = (string)web.AllProperties["talnelio_ExcludedGlobalNavURLsWithGuid"];
            if (!string.IsNullOrEmpty(talnelio_ExcludedGlobalNavURLsWithGuid))
            {
                // Split the values with ';' which lists IDs
                string[] excludedNavTempIDs = talnelio_ExcludedGlobalNavURLsWithGuid.Split(StringSplits.SemiColon);
                // Every segment is read. For a value like "g1;g2;" or "g1;g2", g1 and g2 are
                // processed, and an empty segment is skipped.
                for (int i = 0; i < excludedNavTempIDs.Length; i++)
                {
                    string currentID = excludedNavTempIDs[i];
                    if (string.IsNullOrEmpty(currentID))
                    {
                        LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(72566), new object[0]);
                        continue;
                    }

                    // Define and assign temporary variable (ID) of Guid type 
                    Guid tmpID = new Guid(currentID);

                    // Try getting subWeb with ID
                    try
                    {
                        // An id is first tried as a subweb; if that lookup or the Add fails, it is
                        // tried as an item of the Site Pages list, whose url is joined to the web
                        // path, e.g. /sites/a plus SitePages/x.aspx gives
                        // /sites/a/SitePages/x.aspx. If both fail, the id is only logged. A
                        // repeated id makes Add throw and so falls into the list branch.
                        SPWeb subWeb = web.Webs[tmpID];
                        excludedNavURLs.Add(subWeb.ServerRelativeUrl, currentID);
                        LogHelper.WriteLevelLog(LogLevel.FINE, "add URL! [{0}] [{1}]", new object[] { subWeb.ServerRelativeUrl, currentID });
                    }
                    catch
                    {
                        try
                        {
                            // sub webs might not be the cases. The url might be in other content sites
                            SPListItem item = web.Lists["Site Pages"].Items[tmpID];
                            string url = web.ServerRelativeUrl + "/" + item.Url;
                            excludedNavURLs.Add(url, currentID);
                            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(72675), new object[] { url, currentID });
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLevelLog(LogLevel.FINE, "skip adding [{0}] as the page doesn't exist anymore {1}", new object[] { currentID, ex });
                        }
                    }
                }
            }

            LogHelper.WriteLevelLog(LogLevel.FINE, "Done getting list of excluded urls in global navigation for {0}", new object[] { web.Title });
            return excludedNavURLs;
        }

        /// <summary>
        /// Exclude the items from global navigations when handling hidden nodes.
        /// </summary>
        public void ExcludeHiddenGlobalNavigationNode(SPWeb web, Hashtable excludedGlobalNavURLsWithGuid)
        {
            // Makes sure the property key exists, adding an empty value only when the key is
            // missing, then appends one resolved value per table entry. Hashtable order is
            // unspecified, so the appended values need not follow the order of the list they came
            // from.
            LogHelper.WriteLevelLog(LogLevel.FINE, "Excluding nodes from the global navigation if migrating hidden nodes of {0}", new object[] { web.Title });

            // check if the exlude list exists. Otherwise, add a blank value
            if (string.IsNullOrEmpty((string)web.AllProperties["talnelio_ExcludedGlobalNavURLsWithGuid"]))
            {
                if (!web.AllProperties.ContainsKey("talnelio_ExcludedGlobalNavURLsWithGuid"))
                {
                    web.AllProperties.Add("talnelio_ExcludedGlobalNavURLsWithGuid", "");    
                }
            }

            // Add urls to excluded lists
            IDictionaryEnumerator itr = excludedGlobalNavURLsWithGuid.GetEnumerator();
            while (itr.MoveNext())
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71905), new object[] { itr.Key.ToString() });

                // Build a url
                string url = StringResolver.GetString(58316) + itr.Value.ToString().ToUpper() + StringResolver.GetString(58314);
                LogHelper.WriteLevelLog(LogLevel.FINE, "talnelio URL to Exclude {0}", new object[] { url });
                // The id is upper-cased and wrapped between two StringResolver pieces, then
                // resolved; an unregistered result comes back as the built text itself.
                string resolvedURL = GetRegisteredUrl(url);
                LogHelper.WriteLevelLog(LogLevel.FINE, "talnelio URL to Exclude {0}", new object[] { resolvedURL });

                // take the squared brackets away
                resolvedURL = resolvedURL.Trim(StringSplits.BracketsCurly);

                // read excluded urls
                string newExcludedNavURLs = web.AllProperties["talnelio_ExcludedGlobalNavURLsWithGuid"].ToString();
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71957), new object[] { newExcludedNavURLs });
                // Values are joined with a semicolon, matching the split in
                // GetExcludedGlobalNavURLsWithGuid: existing a plus resolved b gives a;b, and an
                // empty current value is simply replaced. That reader parses each piece as a Guid,
                // so what is stored here must be Guid text for a later read not to throw. The
                // property bag is saved after each value.
                if (!string.IsNullOrEmpty(newExcludedNavURLs))
                {
                    web.AllProperties["talnelio_ExcludedGlobalNavURLsWithGuid"] = newExcludedNavURLs + ";" + resolvedURL;
                }
                else
                {
                    web.AllProperties["talnelio_ExcludedGlobalNavURLsWithGuid"] = resolvedURL;
                }

                // save it to the web property bag
                web.Update();
            }

            LogHelper.WriteLevelLog(LogLevel.FINE, "Done excluding nodes from the global navigation if migrating hidden nodes of {0}", new object[] { web.Title });
        }

        /// <summary>
        /// Get a list of URLs which are hidden on current navigation with guids
        /// </summary>
        public Hashtable GetExcludedCurrentNavURLsWithGuid(SPWeb web)
        {
            // Same lookup as the global variant, reading the current-navigation key instead; the
            // same Guid parsing and subweb-then-Site-Pages order apply.
            LogHelper.WriteLevelLog(LogLevel.FINE, "get list of excluded urls in current navigation for {0}", new object[] { web.Title });
            Hashtable excludedNavURLsWithGuid = new Hashtable();

            // Check the value for key "talnelio_ExcludedCurrentNavURLsWithGuid"
            if (!web.AllProperties.ContainsKey("talnelio_ExcludedCurrentNavURLsWithGuid"))
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, "talnelio_ExcludedCurrentNavURLsWithGuid doesn't exist for {0}", new object[] { web.Title });
                return excludedNavURLsWithGuid;
            }

            // Get the value for key "talnelio_ExcludedCurrentNavURLsWithGuid"
            string talnelio_ExcludedCurrentNavURLsWithGuid = (string)web.AllProperties["talnelio_ExcludedCurrentNavURLsWithGuid"];
            if (!string.IsNullOrEmpty(talnelio_ExcludedCurrentNavURLsWithGuid))
            {
                // Split the values with ';' which lists IDs
                string[] excludedNavTempIDs = talnelio_ExcludedCurrentNavURLsWithGuid.Split(StringSplits.SemiColon);
                // As with the global list, every segment is read and empty ones are skipped.
                for (int i = 0; i < excludedNavTempIDs.Length; i++)
                {
                    string currentID = excludedNavTempIDs[i];
                    if (string.IsNullOrEmpty(currentID))
                    {
                        LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(72566), new object[0]);
                        continue;
                    }

                    // Define and assign temporary variable (ID) of Guid type 
                    Guid tmpID = new Guid(currentID);

                    // Try getting subWeb with ID
                    try
                    {
                        SPWeb subWeb = web.Webs[tmpID];
                        excludedNavURLsWithGuid.Add(subWeb.ServerRelativeUrl, currentID);
                        LogHelper.WriteLevelLog(LogLevel.FINE, "add URL! [{0}] [{1}]", new object[] { subWeb.ServerRelativeUrl, currentID });
                    }
                    catch
                    {
                        try
                        {
                            // sub webs might not be the cases. The url might be in other content sites
                            SPListItem item = web.Lists["Site Pages"].Items[tmpID];
                            string url = web.ServerRelativeUrl + "/" + item.Url;
                            excludedNavURLsWithGuid.Add(url, currentID);
                            LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(72675), new object[] { url, currentID });
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLevelLog(LogLevel.FINE, "skip adding [{0}] as the page doesn't exist anymore {1}", new object[] { currentID, ex });
                        }
                    }
                }
            }

            LogHelper.WriteLevelLog(LogLevel.FINE, "Done getting list of excluded urls in current navigation for {0}", new object[] { web.Title });
            return excludedNavURLsWithGuid;
        }

        /// <summary>
        /// Exclude the items from current navigations when handling hidden nodes.
        /// </summary>
        public void ExcludeHiddenCurrentNavigationNode(SPWeb web, Hashtable excludedCurrentNavURLsWithGuid)
        {
            // Same steps as the global variant, written to the current-navigation key, whose
            // values GetExcludedCurrentNavURLsWithGuid reads back as Guids.
            LogHelper.WriteLevelLog(LogLevel.FINE, "Excluding nodes from the current navigation if migrating hidden nodes of {0}", new object[] { web.Title });

            // check if the exlude list exists. Otherwise, add a blank value
            if (string.IsNullOrEmpty((string)web.AllProperties["talnelio_ExcludedCurrentNavURLsWithGuid"]))
            {
                if (!web.AllProperties.ContainsKey("talnelio_ExcludedCurrentNavURLsWithGuid"))
                {
                    web.AllProperties.Add("talnelio_ExcludedCurrentNavURLsWithGuid", "");    
                }
            }

            // Add urls to excluded lists
            IDictionaryEnumerator itr = excludedCurrentNavURLsWithGuid.GetEnumerator();
            while (itr.MoveNext())
            {
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(71905), new object[] { itr.Key.ToString() });

                // Build a url
                string url = StringResolver.GetString(58316) + itr.Value.ToString().ToUpper() + StringResolver.GetString(58314);
                LogHelper.WriteLevelLog(LogLevel.FINE, "talnelio URL to Exclude {0}", new object[] { url });
                string resolvedURL = GetRegisteredUrl(url);
                LogHelper.WriteLevelLog(LogLevel.FINE, "talnelio URL to Exclude {0}", new object[] { resolvedURL });

                // take the squared brackets away
                resolvedURL = resolvedURL.Trim(StringSplits.BracketsCurly);

                // read excluded urls
                string newExcludedNavURLs = web.AllProperties["talnelio_ExcludedCurrentNavURLsWithGuid"].ToString();
                LogHelper.WriteLevelLog(LogLevel.FINE, StringResolver.GetString(73494), new object[] { newExcludedNavURLs });
                if (!string.IsNullOrEmpty(newExcludedNavURLs))
                {
                    web.AllProperties["talnelio_ExcludedCurrentNavURLsWithGuid"] = newExcludedNavURLs + ";" + resolvedURL;
                }
                else
                {
                    web.AllProperties["talnelio_ExcludedCurrentNavURLsWithGuid"] = resolvedURL;
                }

                // save it to the web property bag
                web.Update();
            }

            LogHelper.WriteLevelLog(LogLevel.FINE, "Done excluding nodes from the current navigation if migrating hidden nodes of {0}", new object[] { web.Title });
        }
        #endregion

        #region Misc Resolution Methods

        /// <summary>
        /// Try Resolving Url.
        /// </summary>
        /// <param name="sourceUrl">The source url.</param>
        /// <param name="targetUrl">The target url.</param>
        /// <returns>
        /// Whether url is resolved.
        /// </returns>
        public static bool TryResolveUrl(string sourceUrl, out string targetUrl)
        {
            // targetUrl is preset to the input so callers get it back on every false result. A
            // null or empty answer from the service gives false; an exception whose message is the
            // Uri scheme-mismatch text is rethrown, and any other is logged at INFO and gives
            // false.
            targetUrl = sourceUrl;
            string[] registeredItems;
            try
            {
                registeredItems = GetRegisteredItem(sourceUrl);
                if (registeredItems == null || registeredItems.Length == 0)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Equals("URIs with different schemes can never be equal.", StringComparison.OrdinalIgnoreCase))
                {
                    Log.WriteLine(LogLevel.ERROR, ex.Message);
                    throw;
                }

                Log.WriteLine(LogLevel.INFO, @"Could not Email {0} to Link Resolver : Exception {1}", sourceUrl, ex);
                return false;
            }

            // Only the first registered item is used, URL-decoded; any further entries are
            // ignored.
            targetUrl = Utils.UrlDecode(registeredItems[0]);
            return true;
        }

        /// <summary>
        /// Gets Registered Item.
        /// </summary>
        /// <param name="url">The Url.</param>
        /// <returns>
        /// The registered items.
        /// </returns>
        private static string[] GetRegisteredItem(string url)
        {
            try
            {
                // Asks the link resolver service for the registration of url, sent as SourceItemId
                // with an EcmType taken from StringResolver; exceptions are logged and rethrown so
                // TryResolveUrl decides whether they end the run.
                return LinkResolverServiceClient.GetRegisteredItem(
                    new GetUrlRequest { SourceItemId = url, EcmType = StringResolver.GetString(73713) }, true);    
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("Error while invoking Link Resolver to get registered item for [{0}] details [{1}]", new object[] { url, ex });
                throw;
            }
        }        
        #endregion
        #endregion
    }
}
